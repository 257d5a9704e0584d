/*
 * Drives the moon light opposite to intensity. At 1 the gradient is read at 0 and the brightness
 * is 0.05; at 0 the brightness is baseIntensity plus 0.05.
 */
using UnityEngine;

public class MoonModule : DN_ModuleBase
{
    [SerializeField] private Light moon;
    [SerializeField] private Gradient moonColor;
    [SerializeField] private float baseIntensity;

    public override void UpdateModule(float intensity)
    {
        moon.color = moonColor.Evaluate(1- intensity);
        moon.intensity = (1f - intensity ) * baseIntensity + 0.05f;
    }
}
