/*
 * Multiplies QualitySettings.lodBias by a configured factor, clamped with bounds 0.5 and 4, with 4
 * passed as the flyover value. The result is always relative to the captured stock value.
 */
using UnityEngine;

namespace SBGVisuals
{
    // lodBias as a multiple of the stock value. Higher values switch to finer LODs sooner.
    // During the flyover the multiplier is raised.

    internal sealed class LodBiasFeature : Feature
    {
        private readonly StockStore st = new StockStore();
        public override string Name { get { return "A4 LOD bias"; } }
        protected override bool Enabled { get { return Cfg.LodOn.Value; } }

        private float Mul
        {
            get
            {
                return Pure.FlyoverValue(
                    Rt.Flyover,
                    Pure.Clamp(Cfg.LodMul.Value, 0.5f, 4f, 1f),
                    4f);
            }
        }

        protected override void Apply()
        {
            // A multiplier of one would leave stock unchanged, so stock is restored instead of
            // storing an entry.
            if (Pure.IsIdentity(Mul))
            {
                Restore();
                return;
            }
            // Wanted is stock times Mul: with stock 2 and Mul 1.5, every pass writes 3, never 4.5
            // on a second pass.
            Put(st, Urp.Global, "lod", QualitySettings.lodBias,
                s => s * Mul, v => QualitySettings.lodBias = (float)v);
        }

        protected override void Restore()
        {
            st.RestoreAll((k, n, v) => QualitySettings.lodBias = (float)v, null);
        }

        public override bool Drift()
        {
            return st.AnyDrift((k, n) => (double?)QualitySettings.lodBias);
        }
    }
}
