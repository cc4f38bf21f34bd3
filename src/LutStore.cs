using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGVisuals
{
    /// <summary>
    /// One look. Table is null only for the "None" entry.
    /// </summary>
    sealed class LutEntry
    {
        public string Name = "";
        public CubeTable Table;                 // null = none (no grading)
        // Ramp statistics from PureCam.RampStats, measured for every loaded look.
        public float Lift, Slope;
    }

    sealed class LutBuilt { public LutEntry Entry; public int Size; public byte[] Px; public string Error; }

    static class LutStore
    {
        /// <summary>
        /// At most 32 files, each at most 8 MB. Built-in looks use 33 points per axis.
        /// </summary>
        const int MaxFiles = 32, MaxBytes = 8 * 1024 * 1024, BuiltInSize = 33;

        /// <summary>
        /// Arrays are only ever replaced whole. Entries stays null until the first scan finishes.
        /// </summary>
        static volatile LutEntry[] entries;
        static volatile string[] errors = Array.Empty<string>();
        static volatile LutBuilt built;
        static int req;
        static readonly object gate = new object();

        public static LutEntry[] Entries { get { return entries; } }
        public static string[] Errors { get { return errors; } }

        // Background thread: the built-in looks as 33-point tables, then up to 32 .cube
        // files from the config folder, 8 MB each max, sorted by name.
        public static void Start(string configDir)
        {
            Task.Run(delegate
            {
                List<LutEntry> m = new List<LutEntry>(); List<string> errs = new List<string>();
                // "None" is always first, even when the scan fails.
                m.Add(new LutEntry { Name = "None" });
                try
                {
                    foreach (Looks.Look l in Looks.All) m.Add(Measure(new LutEntry { Name = l.Name, Table = CubeLut.Build(BuiltInSize, l.Fn) }));
                    string dir = Path.Combine(configDir, "SBGVisuals", "luts");
                    Directory.CreateDirectory(dir);
                    // The sort runs before Take, so the 32 kept files are the first by name. Files
                    // beyond that are dropped without an error line.
                    string[] files = Directory.GetFiles(dir, "*.cube").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Take(MaxFiles).ToArray();
                    foreach (string path in files)
                    {
                        string name = Path.GetFileNameWithoutExtension(path);
                        try
                        {
                            // Size is checked before the file is read.
                            if (new FileInfo(path).Length > MaxBytes) { errs.Add(name + ".cube skipped: over 8 MB"); continue; }
                            CubeTable t; string err;
                            if (!CubeLut.TryParse(File.ReadAllText(path), out t, out err)) { errs.Add(name + ".cube skipped: " + err); continue; }
                            m.Add(Measure(new LutEntry { Name = name, Table = t }));
                        }
                        catch (Exception e) { errs.Add(name + ".cube skipped: " + e.GetType().Name + ": " + e.Message); }
                    }
                }
                catch (Exception e) { errs.Add("lut scan failed: " + e.GetType().Name + ": " + e.Message); }
                // Errors are published before entries, so a reader who sees entries also sees
                // their errors.
                errors = errs.ToArray(); entries = m.ToArray();
            });
        }

        static LutEntry Measure(LutEntry e)
        {
            // Samples 32 points per channel.
            float[] r, g, b; CubeLut.Ramp(e.Table, 32, out r, out g, out b);
            PureCam.RampStats(r, g, b, out e.Lift, out e.Slope);
            return e;
        }

        // Main thread: build the current pick in the background; only the newest request is published.
        public static void Request(LutEntry e, int size)
        {
            // Each request gets a higher id.
            int id;
            lock (gate) id = ++req;
            Task.Run(delegate
            {
                LutBuilt b;
                // A failed build is still published, with Error set and no pixels.
                try { b = new LutBuilt { Entry = e, Size = size, Px = CubeLut.Resample(e.Table, size) }; }
                catch (Exception ex) { b = new LutBuilt { Entry = e, Size = size, Error = ex.GetType().Name + ": " + ex.Message }; }
                // Published only if no newer request began. Older results are dropped; the lock keeps
                // a newer request from starting between the check and the write.
                lock (gate) if (id == req) built = b;
            });
        }

        // Main thread, once per frame: the newest finished table, if any.
        public static LutBuilt TakeBuilt()
        {
            // Takes and clears in one step, so each table is handed out once. Null when nothing
            // new is ready.
            return Interlocked.Exchange(ref built, null);
        }
    }
}
