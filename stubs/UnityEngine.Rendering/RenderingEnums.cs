// Stand-in for UnityEngine.Rendering: the renderer settings src sets.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    public enum LightProbeUsage
    {
        Off,
        BlendProbes,
        UseProxyVolume = 4,
        CustomProvided
    }
}
