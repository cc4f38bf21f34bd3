/*
 * Sets the post-process antialiasing mode and its quality on the game camera's URP camera data,
 * mapping the config's choices onto URP's enums. Both values share one StockStore keyed by the
 * camera data object and told apart by the names aa and aaq. Restore uses those names to pick the
 * property to put back.
 */
using UnityEngine.Rendering.Universal;

namespace SBGVisuals
{
    // Post-process AA (FXAA / SMAA / TAA) and its quality on the game camera.

    internal sealed class PostAaFeature : Feature
    {
        private readonly StockStore st = new StockStore();

        public override string Name { get { return "A2 post AA"; } }
        protected override bool Enabled { get { return Cfg.AaOn.Value; } }

        private static AntialiasingMode Map(AaChoice c)
        {
            switch (c)
            {
                case AaChoice.FXAA: return AntialiasingMode.FastApproximateAntialiasing;
                case AaChoice.SMAA: return AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                case AaChoice.TAA: return AntialiasingMode.TemporalAntiAliasing;
                // Any other choice, including Off, maps to None.
                default: return AntialiasingMode.None;
            }
        }

        protected override void Apply()
        {
            var cam = GameManager.Camera;
            // With no camera, nothing is applied or restored this pass.
            if (cam == null) return;
            if (Cfg.Aa.Value == AaChoice.Off) { Restore(); return; }
            var d = cam.GetUniversalAdditionalCameraData();
            Put(st, d, "aa", (int)d.antialiasing, _ => (int)Map(Cfg.Aa.Value), v => d.antialiasing = (AntialiasingMode)(int)v);
            // Any quality other than Low or Medium becomes High.
            var q = Cfg.AaQ.Value == FxQuality.Low ? AntialiasingQuality.Low
                : Cfg.AaQ.Value == FxQuality.Medium ? AntialiasingQuality.Medium : AntialiasingQuality.High;
            Put(st, d, "aaq", (int)d.antialiasingQuality, _ => (int)q, v => d.antialiasingQuality = (AntialiasingQuality)(int)v);
        }

        protected override void Restore()
        {
            st.RestoreAll((k, n, v) =>
            {
                // Each key is taken to be camera data, the only owner type Apply stores.
                var d = (UniversalAdditionalCameraData)k;
                if (n == "aaq") d.antialiasingQuality = (AntialiasingQuality)(int)v;
                else d.antialiasing = (AntialiasingMode)(int)v;
            }, Dead);
        }

        public override bool Drift()
        {
            var cam = GameManager.Camera;
            var d = cam == null ? null : cam.GetUniversalAdditionalCameraData();
            return st.AnyDrift((k, n) =>
                d != null && ReferenceEquals(k, d) ? (double?)Fsr3Math.AaLiveValue(n, (int)d.antialiasing, (int)d.antialiasingQuality) : null);
        }
    }
}
