/*
 * Base for day–night modules. On enable it looks for a DayNightCycle on the same GameObject and
 * registers with it, and on disable it unregisters; subclasses implement UpdateModule for a given
 * intensity.
 */
using UnityEngine;

public abstract class DN_ModuleBase : MonoBehaviour
{
    protected DayNightCycle dayNightControl;

    public abstract void UpdateModule(float intensity);

    void OnEnable()
    {
        dayNightControl = gameObject.GetComponent<DayNightCycle>();

        if (dayNightControl != null)
        {
            dayNightControl.AddModule(this);
        }
    }

    void OnDisable()
    {
        if (dayNightControl != null)
        {
            dayNightControl.RemoveModule(this);
        }
    }
}
