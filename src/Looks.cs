/*
 * Eight named looks, each a ColorLook that rewrites an RGB triple in place. Most of them call
 * Adjust with different numbers. Noir and Sepia collapse the colour to luma, and Teal and orange
 * picks its gains from luma.
 */
using UnityEngine;

namespace SBGVisuals
{
    /// <summary>Named colour looks, each a per-pixel colour function.</summary>
    internal static class Looks
    {
        /// <summary>
        /// Rec. 709 luma weights.
        /// </summary>
        private static float Lum(float r, float g, float b)
        {
            return 0.2126f * r + 0.7152f * g + 0.0722f * b;
        }

        private static float Sat01(float v)
        {
            if (v < 0f) return 0f;
            if (v > 1f) return 1f;
            return v;
        }

        /// <summary>Saturation around luma, contrast around mid grey, then
        /// per-channel gain plus lift, clamped.</summary>
        private static void Adjust(ref float r, ref float g, ref float b, float sat, float contrast, float gr, float gg, float gb, float lift)
        {
            // Saturation scales each channel's distance from luma, so a grey input comes out
            // unchanged.
            float l = Lum(r, g, b);
            r = l + (r - l) * sat;
            g = l + (g - l) * sat;
            b = l + (b - l) * sat;
            r = (r - 0.5f) * contrast + 0.5f;
            g = (g - 0.5f) * contrast + 0.5f;
            b = (b - 0.5f) * contrast + 0.5f;
            // Clamping happens only at this step, so values may leave 0..1 during the earlier
            // steps. For Warm, mid grey 0.5 becomes r 0.535, g 0.5, b 0.45.
            r = Sat01(r * gr + lift);
            g = Sat01(g * gg + lift);
            b = Sat01(b * gb + lift);
        }

        public static readonly Look[] All =
        {
            new Look("Warm", (ref float r, ref float g, ref float b) => Adjust(ref r, ref g, ref b, 1.05f, 1f, 1.07f, 1f, 0.9f, 0f)),
            new Look("Cool", (ref float r, ref float g, ref float b) => Adjust(ref r, ref g, ref b, 1f, 1f, 0.92f, 1f, 1.08f, 0f)),
            new Look("Vivid", (ref float r, ref float g, ref float b) => Adjust(ref r, ref g, ref b, 1.35f, 1.08f, 1f, 1f, 1f, 0f)),
            new Look("Soft", (ref float r, ref float g, ref float b) => Adjust(ref r, ref g, ref b, 0.85f, 0.92f, 1.02f, 1f, 1f, 0.01f)),
            new Look("Faded", (ref float r, ref float g, ref float b) => Adjust(ref r, ref g, ref b, 0.8f, 0.85f, 1f, 1f, 1f, 0.05f)),
            new Look("Noir", (ref float r, ref float g, ref float b) =>
            {
                // Contrast of 1.15 around mid grey, applied to luma. The result goes to all three
                // channels.
                float l = Lum(r, g, b);
                l = Sat01((l - 0.5f) * 1.15f + 0.5f);
                r = g = b = l;
            }),
            new Look("Sepia", (ref float r, ref float g, ref float b) =>
            {
                // Tints luma by fixed factors. White becomes r 1 (clamped from 1.1), g 0.92 and b
                // 0.72.
                float l = Lum(r, g, b);
                r = Sat01(l * 1.1f);
                g = Sat01(l * 0.92f);
                b = Sat01(l * 0.72f);
            }),
            new Look("Teal and orange", (ref float r, ref float g, ref float b) =>
            {
                // Luma of 0.25 or less gives t = 0, which means cool gains (red 0.88, blue 1.08).
                // Luma of 0.75 or more gives t = 1, which means warm gains (red 1.08, blue 0.88).
                // Luma 0.5 gives gains of 0.98, 0.99 and 0.98.
                float t = Sat01(Lum(r, g, b) * 2f - 0.5f);
                Adjust(ref r, ref g, ref b, 1.1f, 1.05f, Mathf.Lerp(0.88f, 1.08f, t), Mathf.Lerp(1f, 0.98f, t), Mathf.Lerp(1.08f, 0.88f, t), 0f);
            })
        };

        public readonly struct Look
        {
            public readonly string Name;
            public readonly ColorLook Fn;

            public Look(string n, ColorLook f)
            {
                Name = n;
                Fn = f;
            }
        }
    }
}
