using UnityEngine;

/// <summary>
/// Turns the object's outline on (1) and off (0): the last material of each of its renderers is the
/// outline material.
/// </summary>
public class Outline : MonoBehaviour
{
    private int outlineActive;

    public int OutlineActive
    {
        get { return outlineActive; }
        set
        {
            outlineActive = value;
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
            {
                if (renderer.sharedMaterials.Length > 0 && renderer.sharedMaterials[renderer.sharedMaterials.Length - 1] != null)
                {
                    renderer.sharedMaterials[renderer.sharedMaterials.Length - 1].SetInt("_OutlineActive", value);
                }
            }
        }
    }
}
