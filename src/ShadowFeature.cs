/*
 * Adjusts the URP asset's main light shadow map resolution and shadow distance from their stock
 * values. It then rescales the cascade splits for the asset's cascade count so they stay matched
 * to the new distance. Each value goes through Put into one StockStore keyed by the asset and a
 * short name, and Restore switches on that name to write the right property back. Drift compares
 * only resolution and distance.
 */
using UnityEngine.Rendering.Universal;

namespace SBGVisuals
{
    // Main light shadow resolution and distance on the URP asset, with the cascade splits
    // rescaled to the new distance. Only applied while the game's quality settings have shadows
    // active; otherwise stock is restored.

    internal sealed class ShadowFeature : Feature
    {
        private readonly StockStore st = new StockStore();
        public override string Name { get { return "A5 shadows"; } }
        protected override bool Enabled { get { return Cfg.ShadowOn.Value; } }

        protected override void Apply()
        {
            var a = Urp.Asset;
            // With no asset, the pass does nothing and leaves earlier writes in place.
            if (a == null) return;
            var set = GameManager.UrpQualitySettings;
            // Missing quality settings count as shadows off, so stock is restored.
            if (set == null || !set.IsFeatureActive(UrpQualitySettingsCollection.Features.Shadows))
            {
                Restore();
                return;
            }
            // During the flyover, 500 is passed as the wanted distance instead of the configured
            // one.
            var wantDist = Pure.FlyoverValue(Rt.Flyover, Cfg.ShadowDist.Value, 500f);
            Put(st, a, "res", a.mainLightShadowmapResolution,
                s => Pure.ShadowRes((int)s, Cfg.ShadowRes.Value), v => a.mainLightShadowmapResolution = (int)v);
            Put(st, a, "dist", a.shadowDistance,
                s => Pure.ShadowDistance((float)s, wantDist), v => a.shadowDistance = (float)v);
            // Must follow the dist Put, which captures the stock distance on first run. Splits are
            // rescaled from stock split and stock distance to nd, the same distance written above.
            double sd; st.TryGetStock(a, "dist", out sd);
            var nd = Pure.ShadowDistance((float)sd, wantDist);
            // Cascade counts other than 2, 3 or 4 leave the splits untouched.
            switch (a.shadowCascadeCount)
            {
                case 2:
                    Put(st, a, "c2", a.cascade2Split, s => Pure.RescaleSplit((float)s, (float)sd, nd), v => a.cascade2Split = (float)v);
                    break;
                case 3:
                    // Each component is written by rebuilding the vector from the other live
                    // components, so setting x then y keeps both new values.
                    Put(st, a, "c3x", a.cascade3Split.x, s => Pure.RescaleSplit((float)s, (float)sd, nd), v => a.cascade3Split = new UnityEngine.Vector2((float)v, a.cascade3Split.y));
                    Put(st, a, "c3y", a.cascade3Split.y, s => Pure.RescaleSplit((float)s, (float)sd, nd), v => a.cascade3Split = new UnityEngine.Vector2(a.cascade3Split.x, (float)v));
                    break;
                case 4:
                    Put(st, a, "c4x", a.cascade4Split.x, s => Pure.RescaleSplit((float)s, (float)sd, nd), v => a.cascade4Split = new UnityEngine.Vector3((float)v, a.cascade4Split.y, a.cascade4Split.z));
                    Put(st, a, "c4y", a.cascade4Split.y, s => Pure.RescaleSplit((float)s, (float)sd, nd), v => a.cascade4Split = new UnityEngine.Vector3(a.cascade4Split.x, (float)v, a.cascade4Split.z));
                    Put(st, a, "c4z", a.cascade4Split.z, s => Pure.RescaleSplit((float)s, (float)sd, nd), v => a.cascade4Split = new UnityEngine.Vector3(a.cascade4Split.x, a.cascade4Split.y, (float)v));
                    break;
            }
        }

        protected override void Restore()
        {
            st.RestoreAll((k, n, v) =>
            {
                // Each key is the asset, the only owner Apply stores.
                var a = (UniversalRenderPipelineAsset)k;
                switch (n)
                {
                    case "res":
                        a.mainLightShadowmapResolution = (int)v;
                        break;
                    case "dist":
                        a.shadowDistance = (float)v;
                        break;
                    case "c2":
                        a.cascade2Split = (float)v;
                        break;
                    case "c3x":
                        // Same rebuild as in Apply, so components can be restored in any order.
                        a.cascade3Split = new UnityEngine.Vector2((float)v, a.cascade3Split.y);
                        break;
                    case "c3y":
                        a.cascade3Split = new UnityEngine.Vector2(a.cascade3Split.x, (float)v);
                        break;
                    case "c4x":
                        a.cascade4Split = new UnityEngine.Vector3((float)v, a.cascade4Split.y, a.cascade4Split.z);
                        break;
                    case "c4y":
                        a.cascade4Split = new UnityEngine.Vector3(a.cascade4Split.x, (float)v, a.cascade4Split.z);
                        break;
                    case "c4z":
                        a.cascade4Split = new UnityEngine.Vector3(a.cascade4Split.x, a.cascade4Split.y, (float)v);
                        break;
                }
            }, Dead);
        }

        public override bool Drift()
        {
            var a = Urp.Asset;
            return st.AnyDrift((k, n) =>
            {
                // Entries from a different asset, or all entries when there is no asset, yield
                // null.
                if (a == null || !ReferenceEquals(k, a)) return null;
                switch (n)
                {
                    case "res":
                        return a.mainLightShadowmapResolution;
                    case "dist":
                        return a.shadowDistance;
                    // Split entries are not checked for drift.
                    default:
                        return null;
                }
            });
        }
    }
}
