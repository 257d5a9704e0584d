using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the time of day from 0 to 1 (under 0.5 is day, 0.25 is noon) and hands every registered module
/// the light intensity of that time each frame.
/// </summary>
public class DayNightCycle : MonoBehaviour
{
    [Range(0f, 1f)] public float timeOfDay;
    [SerializeField] private float dayDuration = 600f;

    private List<DN_ModuleBase> moduleList = new List<DN_ModuleBase>();

    void Update()
    {
        timeOfDay += Time.deltaTime / dayDuration;
        if (timeOfDay >= 1f)
        {
            timeOfDay -= 1f;
        }

        float intensity = Mathf.Clamp01(Mathf.Sin(timeOfDay * 2f * Mathf.PI));
        foreach (DN_ModuleBase module in moduleList)
        {
            module.UpdateModule(intensity);
        }
    }

    public void AddModule(DN_ModuleBase _module)
    {
        moduleList.Add(_module);
    }

    public void RemoveModule(DN_ModuleBase _module)
    {
        moduleList.Remove(_module);
    }
}
