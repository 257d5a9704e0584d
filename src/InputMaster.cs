using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The class Unity generates from the game's input actions: it owns the action asset and its maps.
/// </summary>
public class InputMaster : IDisposable
{
    public InputActionAsset asset { get; }

    public InputMaster()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        foreach (string map in new[] { "Player", "UI", "Chat", "Death" })
        {
            asset.actionMaps.Add(new InputActionMap(map));
        }
    }

    public void Enable()
    {
        foreach (InputActionMap map in asset.actionMaps)
        {
            map.Enable();
        }
    }

    public void Disable()
    {
        foreach (InputActionMap map in asset.actionMaps)
        {
            map.Disable();
        }
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }
}
