/*
 * Tints the current skybox material by intensity, writing the sky and horizon gradient colors into
 * its _SkyTint and _GroundColor properties.
 */
using UnityEngine;

public class SkyboxModule : DN_ModuleBase
{
    [SerializeField] private Gradient skyColor;
    [SerializeField] private Gradient horizonColor;

    public override void UpdateModule(float intensity)
    {
        RenderSettings.skybox.SetColor("_SkyTint", skyColor.Evaluate(intensity));
        RenderSettings.skybox.SetColor("_GroundColor", horizonColor.Evaluate(intensity));
    }
}
