/*
 * Quality presets as fixed bundles of render-scale, shadow, ambient-occlusion, grass, reflection
 * and effect settings. For builds the bundle for a preset. Match runs the other way: it compares a
 * set of applied values against each preset's bundle to find which preset, if any, they amount to.
 * PresetValues is immutable, so a bundle is only ever built whole through its constructor.
 */
namespace SBGVisuals;

/// <summary>The values a quality preset applies.</summary>
public readonly struct PresetValues
{
    public readonly float RenderScale;
    public readonly float ShadowDist;
    public readonly float GrassDensity;
    public readonly float GrassScale;
    public readonly float GrassFade;
    public readonly int ShadowRes;
    public readonly int AoQ;
    public readonly int SsrQ;
    public readonly int RaysQ;
    public readonly bool AoOn;
    public readonly bool SsrOn;
    public readonly bool CloudsOn;
    public readonly bool WaterFxOn;
    public readonly bool RaysOn;
    public readonly bool AaOn;

    /// <summary>
    /// The last five parameters are optional and default to clouds, water effects, rays and
    /// anti-aliasing on, with rays quality 2. A caller that passes only the first ten arguments
    /// therefore gets every extra effect enabled.
    /// </summary>
    public PresetValues(float renderScale, int shadowRes, float shadowDist,
        bool aoOn, int aoQ,
        float grassDensity, float grassScale, float grassFade,
        bool ssrOn, int ssrQ,
        bool cloudsOn = true, bool waterFxOn = true, bool raysOn = true, int raysQ = 2,
        bool aaOn = true)
    {
        RenderScale = renderScale;
        ShadowRes = shadowRes;
        ShadowDist = shadowDist;
        AoOn = aoOn; AoQ = aoQ;
        GrassDensity = grassDensity; GrassScale = grassScale; GrassFade = grassFade;
        SsrOn = ssrOn; SsrQ = ssrQ;
        CloudsOn = cloudsOn;
        WaterFxOn = waterFxOn;
        RaysOn = raysOn;
        RaysQ = raysQ;
        AaOn = aaOn;
    }
}

public static class Presets
{
    /// <summary>Default grass density and scale; 1.0 leaves the grass as it is.</summary>
    public const float DefaultGrassDensity = 1f;
    public const float DefaultGrassScale = 1f;

    public static PresetValues For(QualityPreset p)
    {
        switch (p)
        {
            // Low: clouds, water effects and rays off; native render scale with no AO/SSR/AA.
            case QualityPreset.Low: return new PresetValues(1.0f, 2048, 100f, false, 0, 1f, 1f, 60f, false, 0,
                false, false, false, 0, false);
            case QualityPreset.Medium: return new PresetValues(1.25f, 4096, 150f, true, 1, 1f, 1f, 85f, true, 0,
                true, true, true, 1, true);
            // Ultra: denser, taller grass that fades out farther away
            case QualityPreset.Ultra: return new PresetValues(1.75f, 8192, 300f, true, 2, 1.25f, 1.25f, 130f, true, 2,
                true, true, true, 2, true);
            // Any value other than Low, Medium and Ultra lands here and gets render scale 1.5,
            // 8192 shadows out to 200, and a grass fade of 110.
            default: return new PresetValues(1.5f, 8192, 200f, true, 1, 1f, 1f, 110f, true, 2,
                true, true, true, 2, true);
        }
    }

    /// <summary>The preset the applied values match, or -1 for custom / user tuned.</summary>
    public static int Match(PresetValues v)
    {
        // Each index below Names.Length is cast to QualityPreset, and its bundle is compared field
        // by field; the first match wins. Floats use tolerances: 0.01 on scales and density, 0.5
        // on distances. So a render scale of 1.255 still matches Medium's 1.25, while any
        // differing integer or flag rejects the preset outright.
        for (int i = 0; i < Names.Length; i++)
        {
            var p = For((QualityPreset)i);
            if (System.Math.Abs(p.RenderScale - v.RenderScale) < 0.01f &&
                p.ShadowRes == v.ShadowRes &&
                System.Math.Abs(p.ShadowDist - v.ShadowDist) < 0.5f &&
                p.AoOn == v.AoOn && p.AoQ == v.AoQ &&
                System.Math.Abs(p.GrassDensity - v.GrassDensity) < 0.01f &&
                System.Math.Abs(p.GrassScale - v.GrassScale) < 0.01f &&
                System.Math.Abs(p.GrassFade - v.GrassFade) < 0.5f &&
                p.SsrOn == v.SsrOn && p.SsrQ == v.SsrQ &&
                p.CloudsOn == v.CloudsOn && p.WaterFxOn == v.WaterFxOn &&
                p.RaysOn == v.RaysOn && p.RaysQ == v.RaysQ && p.AaOn == v.AaOn)
                return i;
        }
        return -1;
    }

    public static readonly string[] Names = { "Low", "Medium", "High", "Ultra" };
}
