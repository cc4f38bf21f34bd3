/*
 * Forces anisotropic filtering on globally and pins the global anisotropic level to one configured
 * value. It also switches the diffuse and normal textures of each terrain's material template to
 * trilinear filtering. Those changes go through Put into one StockStore, so Restore can put stock
 * back and Drift can compare live values with what was written. The global level limits are kept
 * out of the store and tracked by a flag instead.
 */
using System;
using UnityEngine;

namespace SBGVisuals
{
    // Anisotropic filtering: the global mode, the global level limits, and trilinear
    // filtering on the textures of every Terrain's material template.

    internal sealed class AnisoFeature : Feature
    {
        private readonly StockStore st = new StockStore();
        private bool limitsSet;

        // Texture slots of a terrain's material template that get trilinear filtering.
        private static readonly string[] TerrainArrays = { "_Diffuse", "_NormalSAO" };

        public override string Name { get { return "A3 anisotropic"; } }
        protected override bool Enabled { get { return Cfg.AnisoOn.Value; } }

        protected override void Apply()
        {
            Put(st, Urp.Global, "aniso", (int)QualitySettings.anisotropicFiltering,
                _ => (int)AnisotropicFiltering.ForceEnable,
                v => QualitySettings.anisotropicFiltering = (AnisotropicFiltering)(int)v);

            // The configured level is clamped with bounds 2 and 16 and passed as both the minimum
            // and the maximum limit.
            var level = (int)Pure.Clamp(Cfg.AnisoLevel.Value, 2f, 16f, 16f);
            Texture.SetGlobalAnisotropicFilteringLimits(level, level);
            limitsSet = true;

            foreach (var t in UnityEngine.Object.FindObjectsByType<Terrain>(FindObjectsSortMode.None))
            {
                var m = t.materialTemplate;
                if (m == null) continue;
                foreach (var slot in TerrainArrays)
                {
                    // Declared inside the loop body so each setter lambda captures its own
                    // texture, not the last one visited.
                    Texture tex;
                    if (!m.HasTexture(slot)) continue;
                    tex = m.GetTexture(slot);
                    if (tex == null) continue;
                    Put(st, tex, "filter", (int)tex.filterMode, _ => (int)FilterMode.Trilinear,
                        v => tex.filterMode = (FilterMode)(int)v);
                }
            }
        }

        protected override void Restore()
        {
            st.RestoreAll((k, n, v) =>
            {
                var tex = k as Texture;
                if (tex != null) tex.filterMode = (FilterMode)(int)v;
                else QualitySettings.anisotropicFiltering = (AnisotropicFiltering)(int)v;
            }, Dead);
            // The limits have no StockStore entry, so they are reset with -1, -1 here, and only if
            // Apply set them.
            if (limitsSet) { Texture.SetGlobalAnisotropicFilteringLimits(-1, -1); limitsSet = false; }
        }

        public override bool Drift()
        {
            // Texture keys read their live filter mode, or null once destroyed; any other key is
            // the global mode entry.
            return st.AnyDrift((k, n) => k is Texture
                ? (Dead(k) ? (double?)null : (double)(int)((Texture)k).filterMode)
                : (double)(int)QualitySettings.anisotropicFiltering);
        }
    }
}
