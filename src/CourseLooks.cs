using System.Collections.Generic;
using System.Text;
using BepInEx;
using UnityEngine;

namespace SBGVisuals
{
    /// <summary>
    /// Per-course looks. The time of day, weather and filter picked at a
    /// course are remembered and restored when the course is entered again.
    /// The table is saved to a file after a second of quiet.
    /// </summary>
    internal static class CourseLooks
    {
        private const string FileName = "course-looks.txt";

        /// <summary>The file's text, captured when the read lands. Nothing
        /// parses until the LUT store has its entries.</summary>
        private static string raw;
        private static bool rawReady;
        private static bool loaded;
        private static bool hole;
        private static bool dirty;
        private static string applied;
        private static float saveAt;

        private static Dictionary<string, CourseLook> table = new Dictionary<string, CourseLook>();

        public static void Start()
        {
            // The callback may land on any later frame; Tick waits on rawReady.
            Bg.Read(FileName, delegate (string text) { raw = text; rawReady = true; });
        }

        /// <summary>A hole was loaded: apply the course's look on the next tick.</summary>
        public static void OnHole() { hole = true; }

        /// <summary>The player changed something while at a course: bank the
        /// current look. One second of quiet before the disc write.</summary>
        public static void Changed()
        {
            string id = CourseProfiles.Id();
            if (!Cfg.CourseLooksOn.Value || id == null) return;
            // Before load this still records; the merge in Tick lets it win over the file.
            table[id] = new CourseLook(Tod.Choice, WeatherFeature.Current, FiltersFeature.Current);
            dirty = true;
            saveAt = Time.unscaledTime + 1f;
        }

        public static void Tick()
        {
            // No write before load, so the file is never replaced by a table holding only this
            // session's entries.
            if (dirty && loaded && Time.unscaledTime >= saveAt) Flush();
            if (!loaded)
            {
                LutEntry[] luts = LutStore.Entries;
                // Parsing needs the LUT names, so it waits for both the file text and the store.
                if (!rawReady || luts == null) return;
                var names = new List<string>();
                foreach (LutEntry e in luts) names.Add(e.Name);
                Dictionary<string, CourseLook> from = PureTools.ParseCourseLooks(raw, names);
                // The in-game record wins over the file: a course you
                // remembered this session keeps what you gave it.
                foreach (KeyValuePair<string, CourseLook> kv in table) from[kv.Key] = kv.Value;
                table = from;
                loaded = true;
            }
            if (!hole || !Cfg.CourseLooksOn.Value) return;
            string id = CourseProfiles.Id();
            // A repeat of the course already applied does nothing, leaving changes made there in
            // place. A null id drops the request.
            if (id == null || id == applied)
            {
                hole = false;
                return;
            }
            if (table.TryGetValue(id, out CourseLook l))
            {
                Tod.Set(l.Tod);
                WeatherFeature.Set(l.Weather);
                FiltersFeature.Set(l.Filter);
            }
            // Set even when the course has no entry, so it isn't looked up again until another
            // course is entered.
            applied = id;
            hole = false;
        }

        /// <summary>Write pending changes now.</summary>
        public static void Flush()
        {
            if (!dirty || !loaded) return;
            dirty = false;
            // The text is formatted now; changes after this mark dirty again and wait for another
            // write.
            byte[] data = Encoding.UTF8.GetBytes(PureTools.FormatCourseLooks(table));
            Bg.Write(FileName, delegate () { return data; }, null);
        }
    }
}
