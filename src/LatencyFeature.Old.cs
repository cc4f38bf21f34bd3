/*
 * Sets QualitySettings.maxQueuedFrames to the configured count, keeping the stock value for
 * Restore and Drift.
 */
using UnityEngine;

namespace SBGVisuals
{
    // maxQueuedFrames: how many frames the CPU may run ahead of the GPU. Fewer queued
    // frames means less input latency.

    internal sealed class LatencyFeature : Feature
    {
        private readonly StockStore st = new StockStore();
        public override string Name { get { return "A12 low latency"; } }
        protected override bool Enabled { get { return Pure.QueuedFrames(Cfg.QueuedFrames.Value).HasValue; } }

        protected override void Apply()
        {
            var want = Pure.QueuedFrames(Cfg.QueuedFrames.Value);
            // A null from QueuedFrames means off, so stock is put back rather than writing
            // anything.
            if (want == null) { Restore(); return; }
            Put(st, Urp.Global, "queued", QualitySettings.maxQueuedFrames,
                _ => want.Value, v => QualitySettings.maxQueuedFrames = (int)v);
        }

        protected override void Restore()
        {
            // There is one global entry and no Unity owner, so no Dead check is passed.
            st.RestoreAll((k, n, v) => QualitySettings.maxQueuedFrames = (int)v, null);
        }

        public override bool Drift()
        {
            return st.AnyDrift((k, n) => (double?)QualitySettings.maxQueuedFrames);
        }
    }
}
