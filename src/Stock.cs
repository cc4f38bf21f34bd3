using System;
using System.Collections.Generic;

namespace SBGVisuals
{
    /// <summary>
    /// The contract behind every restore path: engine-facing floats have exactly one keyed store, values
    /// are written stock-relative, and restore is only ever "write the stored stock value back".
    /// </summary>
    public sealed class StockStore
    {
        /// <summary>
        /// One slot: the value the game set, our last write, and whether that write is still
        /// current.
        /// </summary>
        private sealed class Entry
        {
            public double Stock;
            public double Written;
            public bool HasWritten;
        }

        /// <summary>
        /// Keyed by owner and property name, so the same name on two owners is two slots.
        /// </summary>
        private readonly Dictionary<(object key, string name), Entry> map = new Dictionary<(object, string), Entry>();

        public int Count { get { return map.Count; } }

        /// <summary>
        /// First sighting records the stock value; a sighting different from our last write adopts
        /// the new value as stock, so our own writes never leak in.
        /// </summary>
        public void Capture(object key, string name, double current)
        {
            Entry e;
            if (!map.TryGetValue((key, name), out e))
            { map[(key, name)] = new Entry { Stock = current }; return; }
            // Before any write, later captures keep the first stock value. After a write, only a
            // differing value is adopted as stock.
            if (e.HasWritten && !Pure.Same(e.Written, current))
            { e.Stock = current; e.HasWritten = false; }
        }

        /// <summary>Record a stock-relative write. Ignored if the slot was dropped meanwhile.</summary>
        public void Wrote(object key, string name, double value)
        { Entry e; if (map.TryGetValue((key, name), out e)) { e.Written = value; e.HasWritten = true; } }

        public bool TryGetStock(object key, string name, out double stock)
        { Entry e; if (map.TryGetValue((key, name), out e)) { stock = e.Stock; return true; } stock = 0; return false; }

        /// <summary>
        /// True when any stored value was changed externally since our last write.
        /// </summary>
        public bool AnyDrift(Func<object, string, double?> read)
        {
            foreach (var kv in map)
            {
                // Slots never written cannot drift.
                if (!kv.Value.HasWritten) continue;
                var cur = read(kv.Key.key, kv.Key.name);
                // A read that returns null counts as no drift.
                if (cur.HasValue && !Pure.Same(kv.Value.Written, cur.Value)) return true;
            }
            return false;
        }

        /// <summary>
        /// Restore every slot to its stock value through the supplied setter, then drop the slots.
        /// Keys reported dead are skipped.
        /// </summary>
        public void RestoreAll(Action<object, string, double> setter, Func<object, bool> isDead = null)
        {
            // The map is emptied before the setters run, so writes they report are ignored and a
            // throwing setter still leaves the store empty.
            var all = new List<KeyValuePair<(object key, string name), Entry>>(map);
            map.Clear();
            foreach (var kv in all)
                if (isDead == null || !isDead(kv.Key.key)) setter(kv.Key.key, kv.Key.name, kv.Value.Stock);
        }
    }

    /// <summary>
    /// An optional feature's failure boundary: the FIRST exception from a feature disables ONLY
    /// that named feature for the session, logged once, while every other feature keeps running.
    /// </summary>
    public sealed class FeatureGuard
    {
        private readonly Action<string> log;
        private readonly HashSet<string> off = new HashSet<string>();

        public FeatureGuard(Action<string> log) { this.log = log; }

        public bool IsOff(string feature) { return off.Contains(feature); }

        /// <summary>Run a feature's optional work behind its boundary; false if that feature is disabled.</summary>
        public bool Run(string feature, Action body)
        {
            if (off.Contains(feature)) return false;
            try { body(); return true; }
            catch (Exception ex)
            {
                // Add is true only the first time, so each feature is logged once.
                if (off.Add(feature))
                    log(feature + " disabled until restart: " + ex.GetType().Name + ": " + ex.Message);
                return false;
            }
        }
    }
}
