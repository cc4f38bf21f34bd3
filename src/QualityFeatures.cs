/*
 * Three features that change QualitySettings and texture state, plus a helper that returns the
 * active URP asset, or null when the current pipeline is not URP. Each feature records what it
 * writes in its own StockStore through Feature.Put, keyed by an owner object and a name. Restore
 * hands RestoreAll a setter that writes a stored value back, chosen by key type or name. Drift
 * hands AnyDrift a reader for each key's live value. Urp.Global serves as the owner key for
 * process-wide settings that have no object of their own.
 */
using System;
using BepInEx;
using HTraceAO.Rendering;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals
{
    static class Urp
    {
        public static UniversalRenderPipelineAsset Asset
        {
            get { return GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset; }
        }

        // Stock-key owner for render-pipeline globals (QualitySettings, Texture).
        public static readonly object Global = new object();
    }

    // Anisotropic filtering: forces anisotropic filtering on, sets the global limits to
    // the configured level and puts the terrains' texture arrays on trilinear.
    internal sealed class AnisoFeature : Feature
    {
        readonly StockStore st = new StockStore();
        /// <summary>
        /// Set once the global limits have been changed, so Restore resets them only after Apply
        /// has set them.
        /// </summary>
        bool limitsSet;

        public override string Name { get { return "A3 anisotropic"; } }
        protected override bool Enabled { get { return Cfg.AnisoOn.Value; } }

        // Terrain material slots whose textures get trilinear filtering.
        static readonly string[] TerrainArrays = { "_Diffuse", "_NormalSAO" };

        protected override void Apply()
        {
            // The stock mode goes under Urp.Global with the name "aniso".
            Feature.Put(st, Urp.Global, "aniso", (int)QualitySettings.anisotropicFiltering,
                _ => (int)AnisotropicFiltering.ForceEnable,
                v => QualitySettings.anisotropicFiltering = (AnisotropicFiltering)(int)v);
            // The configured level is clamped to 2..16 and used as both the minimum and the
            // maximum limit.
            int level = (int)Pure.Clamp(Cfg.AnisoLevel.Value, 2f, 16f, 16f);
            UnityEngine.Texture.SetGlobalAnisotropicFilteringLimits(level, level);
            limitsSet = true;
            // Only terrains present when Apply runs are searched; a missing material template,
            // slot or texture is skipped.
            foreach (Terrain t in UnityEngine.Object.FindObjectsByType<Terrain>(FindObjectsSortMode.None))
            {
                Material m = t.materialTemplate;
                if (m == null) continue;
                foreach (string slot in TerrainArrays)
                {
                    if (!m.HasTexture(slot)) continue;
                    Texture tex = m.GetTexture(slot);
                    if (tex == null) continue;
                    // Each texture is its own owner key.
                    Feature.Put(st, tex, "filter", (int)tex.filterMode,
                        _ => (int)FilterMode.Trilinear,
                        v => tex.filterMode = (FilterMode)(int)v);
                }
            }
        }

        protected override void Restore()
        {
            // Texture keys get their filter mode back; the only other key is Urp.Global, which
            // gets the anisotropic mode back.
            st.RestoreAll((k, n, v) =>
            {
                Texture tex = k as Texture;
                if (tex != null) tex.filterMode = (FilterMode)(int)v;
                else QualitySettings.anisotropicFiltering = (AnisotropicFiltering)(int)v;
            }, Feature.Dead);
            if (limitsSet)
            {
                // Both limits are reset with -1 and the flag is cleared, so a second Restore makes
                // no further call.
                UnityEngine.Texture.SetGlobalAnisotropicFilteringLimits(-1, -1);
                limitsSet = false;
            }
        }

        public override bool Drift()
        {
            return st.AnyDrift((k, n) =>
            {
                Texture tex = k as Texture;
                if (tex == null) return (int)QualitySettings.anisotropicFiltering;
                // A texture that Feature.Dead reports yields null instead of a value.
                return Feature.Dead(tex) ? (int?)null : (int)tex.filterMode;
            });
        }
    }

    // Low latency: the queued frame count.
    internal sealed class LatencyFeature : Feature
    {
        readonly StockStore st = new StockStore();
        public override string Name { get { return "A12 low latency"; } }
        /// <summary>
        /// The feature counts as enabled only when QueuedFrames maps the configured value to a
        /// number.
        /// </summary>
        protected override bool Enabled { get { return Pure.QueuedFrames(Cfg.QueuedFrames.Value).HasValue; } }

        protected override void Apply()
        {
            int? want = Pure.QueuedFrames(Cfg.QueuedFrames.Value);
            // When there is no number, Apply falls back to Restore instead of writing.
            if (!want.HasValue) { Restore(); return; }
            Feature.Put(st, Urp.Global, "queued", QualitySettings.maxQueuedFrames, _ => want.Value,
                v => QualitySettings.maxQueuedFrames = (int)v);
        }

        protected override void Restore()
        {
            // Apply only ever stores the "queued" entry, so the setter ignores owner and name.
            st.RestoreAll((k, n, v) => QualitySettings.maxQueuedFrames = (int)v, null);
        }

        public override bool Drift() { return st.AnyDrift((k, n) => QualitySettings.maxQueuedFrames); }
    }

    // LOD bias: live on the flyover's close-up slider.
    internal sealed class LodBiasFeature : Feature
    {
        readonly StockStore st = new StockStore();
        public override string Name { get { return "A4 LOD bias"; } }
        protected override bool Enabled { get { return Cfg.LodOn.Value; } }

        float Mul
        {
            // The configured multiplier is clamped to 0.5..4 before FlyoverValue is applied to it.
            get { return Pure.FlyoverValue(Rt.Flyover, Pure.Clamp(Cfg.LodMul.Value, 0.5f, 4f, 1f), 4f); }
        }

        protected override void Apply()
        {
            // A multiplier that IsIdentity accepts changes nothing, so stock is restored instead
            // of written.
            if (Pure.IsIdentity(Mul)) { Restore(); return; }
            // The value written is the value passed in times Mul: 1.5 with Mul 2 gives 3.
            Feature.Put(st, Urp.Global, "lod", QualitySettings.lodBias, s => s * Mul,
                v => QualitySettings.lodBias = (float)v);
        }

        protected override void Restore()
        {
            st.RestoreAll((k, n, v) => QualitySettings.lodBias = (float)v, null);
        }

        public override bool Drift() { return st.AnyDrift((k, n) => QualitySettings.lodBias); }
    }
}
