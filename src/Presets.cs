/*
 * Defines the four graphics quality presets and small value holders for settings and status.
 * Presets.For maps a QualityPreset to a fixed PresetValues set. Presets.Match goes the other way:
 * it compares a value set against each preset in Names order and returns the first index that
 * agrees within small tolerances, or -1. The remaining structs only carry the values they are
 * built with.
 */
using System;

namespace SBGVisuals
{
    // One graphics quality preset's settings.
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
        /// Parameter order differs from field order (ShadowRes comes before ShadowDist here), so
        /// the positional calls in Presets.For follow this list. The last five parameters default
        /// to effects on, RaysQ 2 and AA on.
        /// </summary>
        public PresetValues(float renderScale, int shadowRes, float shadowDist, bool aoOn, int aoQ,
            float grassDensity, float grassScale, float grassFade, bool ssrOn, int ssrQ,
            bool cloudsOn = true, bool waterFxOn = true, bool raysOn = true, int raysQ = 2, bool aaOn = true)
        {
            RenderScale = renderScale;
            ShadowRes = shadowRes;
            ShadowDist = shadowDist;
            AoOn = aoOn;
            AoQ = aoQ;
            GrassDensity = grassDensity;
            GrassScale = grassScale;
            GrassFade = grassFade;
            SsrOn = ssrOn;
            SsrQ = ssrQ;
            CloudsOn = cloudsOn;
            WaterFxOn = waterFxOn;
            RaysOn = raysOn;
            RaysQ = raysQ;
            AaOn = aaOn;
        }
    }

    public static class Presets
    {
        public const float DefaultGrassDensity = 1f;
        public const float DefaultGrassScale = 1f;

        public static PresetValues For(QualityPreset p)
        {
            // Any value other than Low, Medium and Ultra, including values outside the enum's
            // names, falls to the last branch with render scale 1.5.
            switch (p)
            {
                case QualityPreset.Low:
                    return new PresetValues(1f, 2048, 100f, false, 0, 1f, 1f, 60f, false, 0, false, false, false, 0, false);
                case QualityPreset.Medium:
                    return new PresetValues(1.25f, 4096, 150f, true, 1, 1f, 1f, 85f, true, 0, true, true, true, 1, true);
                case QualityPreset.Ultra:
                    return new PresetValues(1.75f, 8192, 300f, true, 2, 1.25f, 1.25f, 130f, true, 2, true, true, true, 2, true);
                default:
                    return new PresetValues(1.5f, 8192, 200f, true, 1, 1f, 1f, 110f, true, 2, true, true, true, 2, true);
            }
        }

        // The index of the preset these values match, or -1 for custom.
        public static int Match(PresetValues v)
        {
            // Each index of Names is cast to QualityPreset, so Names order must line up with the
            // enum's numeric values for the returned index to name the right preset.
            for (int i = 0; i < Names.Length; i++)
            {
                PresetValues p = For((QualityPreset)i);
                // Floats compare within tolerances (0.01 for scales and densities, 0.5 for
                // distances) and the rest compare exactly. Example: values equal to Low's except
                // ShadowDist 100.3 still match Low, while 100.6 matches nothing and gives -1.
                if (Math.Abs(p.RenderScale - v.RenderScale) < 0.01f
                    && p.ShadowRes == v.ShadowRes
                    && Math.Abs(p.ShadowDist - v.ShadowDist) < 0.5f
                    && p.AoOn == v.AoOn && p.AoQ == v.AoQ
                    && Math.Abs(p.GrassDensity - v.GrassDensity) < 0.01f
                    && Math.Abs(p.GrassScale - v.GrassScale) < 0.01f
                    && Math.Abs(p.GrassFade - v.GrassFade) < 0.5f
                    && p.SsrOn == v.SsrOn && p.SsrQ == v.SsrQ
                    && p.CloudsOn == v.CloudsOn && p.WaterFxOn == v.WaterFxOn
                    && p.RaysOn == v.RaysOn && p.RaysQ == v.RaysQ
                    && p.AaOn == v.AaOn)
                {
                    // The first agreeing preset wins.
                    return i;
                }
            }
            return -1;
        }

        public static readonly string[] Names = { "Low", "Medium", "High", "Ultra" };
    }

    public readonly struct CompareStep
    {
        public readonly StepKind Kind;
        public readonly string Value;
        public readonly string Label;

        public CompareStep(StepKind kind, string value, string label)
        {
            Kind = kind;
            Value = value;
            Label = label;
        }
    }

    public readonly struct CourseLook
    {
        public readonly string Tod;
        public readonly string Weather;
        public readonly string Filter;

        public CourseLook(string tod, string weather, string filter)
        {
            Tod = tod;
            Weather = weather;
            Filter = filter;
        }
    }

    public readonly struct StatusView
    {
        public readonly string[] Lines;
        public readonly int Highlight;

        public StatusView(string[] lines, int highlight)
        {
            Lines = lines;
            Highlight = highlight;
        }
    }
}
