/*
 * Two features on the URP render path: one sets the pipeline asset's render scale, the other sets
 * the post anti-aliasing mode and quality on the game camera's additional camera data. Both follow
 * the same Apply, Restore and Drift pattern over a StockStore, and both restore stock when the
 * wanted setting needs no change. Render scale checks the stealth state on each Tick and reapplies
 * only when it flips. Post AA forces AA off while the FSR3 probe or run is armed.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;
using AAMode = UnityEngine.Rendering.Universal.AntialiasingMode;
using AAQRaw = UnityEngine.Rendering.Universal.AntialiasingQuality;

namespace SBGVisuals
{
    // Render scale: the URP asset's render scale, held at stock while
    // stealth is active.
    internal sealed class RenderScaleFeature : Feature
    {
        readonly StockStore st = new StockStore();
        bool stealth;   // StealthState.Active() as of the last Tick

        public override string Name { get { return "A1 render scale"; } }
        protected override bool Enabled { get { return Cfg.RenderScaleOn.Value; } }
        float Want { get { return Pure.Clamp(Cfg.RenderScale.Value, 0.5f, 2f, 1f); } }

        protected override void Tick()
        {
            bool now = StealthState.Active();
            // Apply is skipped while the stealth state is unchanged.
            if (now == stealth) return;
            stealth = now;
            Apply();   // re-derives the value
        }

        protected override void Apply()
        {
            UniversalRenderPipelineAsset a = Urp.Asset;
            // Without a URP asset nothing is written or restored.
            if (a == null) return;
            // While stealth is active, or when the wanted scale needs no change, stock is put back
            // rather than written.
            if (stealth || Pure.IsIdentity(Want)) { Restore(); return; }
            Feature.Put(st, a, "scale", a.renderScale, _ => Want, v => a.renderScale = (float)v);
        }

        protected override void Restore()
        {
            st.RestoreAll((k, n, v) => ((UniversalRenderPipelineAsset)k).renderScale = (float)v, Feature.Dead);
        }

        public override bool Drift()
        {
            UniversalRenderPipelineAsset a = Urp.Asset;
            // Only the entry keyed by the asset that is active now is compared; every other entry
            // yields null.
            return st.AnyDrift((k, n) => k == a && a != null ? a.renderScale : null);
        }
    }

    // Post AA: FXAA/SMAA/TAA on the game camera via UniversalAdditionalCameraData.
    internal sealed class PostAaFeature : Feature
    {
        readonly StockStore st = new StockStore();

        public override string Name { get { return "A2 post AA"; } }
        /// <summary>
        /// Either FSR3 flag enables the feature even when post AA is off in config, so AA can still
        /// be forced off.
        /// </summary>
        protected override bool Enabled { get { return Cfg.AaOn.Value || Fsr3Probe.Armed || Fsr3Run.Armed; } }

        static AAMode Map(AaChoice c)
        {
            switch (c)
            {
                case AaChoice.FXAA: return AAMode.FastApproximateAntialiasing;
                case AaChoice.SMAA: return AAMode.SubpixelMorphologicalAntiAliasing;
                case AaChoice.TAA: return AAMode.TemporalAntiAliasing;
                default: return AAMode.None;
            }
        }

        protected override void Apply()
        {
            Camera cam = GameManager.Camera;
            if (cam == null) return;
            UniversalAdditionalCameraData d = cam.GetUniversalAdditionalCameraData();
            if (Fsr3Probe.Armed || Fsr3Run.Armed)
            {
                // While FSR3 is armed, post AA stays off.
                Feature.Put(st, d, "aa", (int)d.antialiasing, _ => (int)AAMode.None, v => d.antialiasing = (AAMode)(int)v);
                return;
            }
            // Choosing Off restores the stock mode and quality rather than writing None.
            if (Cfg.Aa.Value == AaChoice.Off) { Restore(); return; }
            Feature.Put(st, d, "aa", (int)d.antialiasing, _ => (int)Map(Cfg.Aa.Value), v => d.antialiasing = (AAMode)(int)v);
            // Low and Medium map directly; any other quality maps to High.
            AAQRaw q = Cfg.AaQ.Value == FxQuality.Low ? AAQRaw.Low : Cfg.AaQ.Value == FxQuality.Medium ? AAQRaw.Medium : AAQRaw.High;
            Feature.Put(st, d, "aaq", (int)d.antialiasingQuality, _ => (int)q, v => d.antialiasingQuality = (AAQRaw)(int)v);
        }

        protected override void Restore()
        {
            st.RestoreAll((k, n, v) =>
            {
                UniversalAdditionalCameraData d = (UniversalAdditionalCameraData)k;
                // Both entries share the camera data as owner, so the name picks which property is
                // written.
                if (n == "aaq") d.antialiasingQuality = (AAQRaw)(int)v; else d.antialiasing = (AAMode)(int)v;
            }, Feature.Dead);
        }

        public override bool Drift()
        {
            Camera cam = GameManager.Camera;
            UniversalAdditionalCameraData d = cam == null ? null : cam.GetUniversalAdditionalCameraData();
            // Only entries owned by the current camera's data are read; AaLiveValue picks the live
            // value for each name from the mode and quality.
            return st.AnyDrift((k, n) => d != null && k == d
                ? Fsr3Math.AaLiveValue(n, (int)d.antialiasing, (int)d.antialiasingQuality) : (int?)null);
        }
    }
}
