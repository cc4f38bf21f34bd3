/*
 * Shared runtime state and the base class for each visual tweak. Rt holds the feature list, the
 * global on switch, a bench switch naming one feature to skip, and a one-shot re-apply request.
 * Mark sets that request and TakeDirty consumes it no earlier than the next frame. Sync, RunTick
 * and CheckDrift wrap each feature's Apply, Restore, Tick and Drift in the guard, so a feature
 * that throws is rolled back or skipped.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;

namespace SBGVisuals
{
    internal static class Rt
    {
        public const string Guid = "com.galverel.sbgvisuals";
        public const string Name = "SBG Visuals";
        public const string Version = "0.9.1";
        public static ManualLogSource Log;
        public static FeatureGuard Guard;
        public static bool On = true;
        public static readonly List<Feature> Features = new List<Feature>();
        public static string BenchOff;
        public static int SceneEpoch;

        /// Frame from which a pending re-apply may be taken, and the reason it was requested.
        private static int dirtyFrame;
        private static string dirtyWhy = "";
        public static bool Flyover { get { return Cfg.FlyoverOn.Value && CourseManager.MatchState == MatchState.HoleFlyover; } }
        /// <summary>
        /// Only the first request since the last take is kept, with its reason; later calls change
        /// nothing. An exception is rethrown inside Guard.Run under the events name so the guard
        /// sees it.
        /// </summary>
        public static void Mark(string why) { try { if (dirtyFrame == 0) { dirtyFrame = Time.frameCount + 1; dirtyWhy = why; } } catch (Exception e) { Guard.Run("events", () => { throw e; }); } }
        public static bool TakeDirty(out string why)
        { why = dirtyWhy; if (dirtyFrame == 0 || Time.frameCount < dirtyFrame) return false; dirtyFrame = 0; return true; }
        public static void ApplyAll(string why)
        { foreach (var f in Features) f.Sync(); if (why != "config changed") Log.LogInfo("apply (" + why + "): " + (On ? "on" : "off")); }
        public static void RestoreAll() { foreach (var f in Features) f.ForceRestore(); }
    }

    internal abstract class Feature
    {
        public abstract string Name { get; }
        protected abstract bool Enabled { get; }
        protected abstract void Apply();
        protected abstract void Restore();
        public virtual bool Drift() { return false; }
        protected virtual void Tick() { }

        private bool Live { get { return Rt.On && Enabled && Rt.BenchOff != Name && !Rt.Guard.IsOff(Name); } }

        // Applies when on and enabled, restores otherwise; a failed pass is rolled back to stock.
        public void Sync()
        {
            if (Rt.Guard.IsOff(Name)) return;
            // If the guarded pass fails, stock is restored outside the guard; a feature the guard
            // has switched off is left untouched.
            if (!Rt.Guard.Run(Name, () => { if (Rt.On && Enabled && Rt.BenchOff != Name) Apply(); else Restore(); }))
                ForceRestore();
        }

        public void ForceRestore()
        {
            // Errors are logged and swallowed so RestoreAll still reaches the remaining features.
            try { Restore(); }
            catch (Exception e) { Rt.Log.LogWarning(Name + " restore failed: " + e.GetType().Name + ": " + e.Message); }
        }

        public bool IsLive { get { return Live; } }

        public void RunTick()
        {
            if (Live) Rt.Guard.Run(Name, Tick);
        }

        public bool CheckDrift()
        {
            var d = false;
            // Stays false when the feature is not live or Drift throws.
            if (Live) Rt.Guard.Run(Name, () => { d = Drift(); });
            return d;
        }

        // Captures the stock value once, derives the wanted value from stock, writes it only if it
        // differs from the current value, and records what was written.
        protected static void Put(StockStore st, object owner, string name, double cur,
                                  Func<double, double> wantFromStock, Action<double> set)
        {
            st.Capture(owner, name, cur);
            double s;
            // Reading stock back instead of using cur keeps the wanted value independent of
            // earlier writes, so repeated passes don't compound.
            st.TryGetStock(owner, name, out s);
            var want = wantFromStock(s);
            if (!Pure.Same(cur, want)) set(want);
            st.Wrote(owner, name, want);
        }

        /// Unity objects compare equal to null when destroyed.
        public static bool Dead(object o) { var u = o as UnityEngine.Object; return !ReferenceEquals(u, null) && u == null; }
    }
}
