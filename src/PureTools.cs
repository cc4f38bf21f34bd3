/*
 * Turns settings and captured data into plain values: file names for shots and comparison sweeps,
 * the ordered sweep and benchmark plans, frame-time statistics, the text form of per-course looks,
 * the status overlay lines and a water highlight line. UpscalerMath maps an upscaler choice to an
 * UpscalerPlan. The plan also depends on whether STP resources and FSR3 are available, and it says
 * whether to drive scale, filter, sharpness and MSAA. Course names and labels reach file names
 * only through SafeName, as lowercase ASCII letters, digits, underscores and dashes.
 * ParseCourseLooks reads the same pipe-separated line format that FormatCourseLooks writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using AAMode = UnityEngine.Rendering.Universal.AntialiasingMode;
using AAQRaw = UnityEngine.Rendering.Universal.AntialiasingQuality;

namespace SBGVisuals
{
    // Unity-free logic, kept out of the MonoBehaviours on purpose: the natives
    // only have to apply what these decide.
    public static class PureTools
    {
        /// <summary>
        /// ParseCourseLooks keeps a saved line only if its weather matches one of these exactly,
        /// case included.
        /// </summary>
        public static readonly string[] WeatherNames = { "Clear", "Rain", "Cartoon rain", "Snow", "Overcast" };

        /// <summary>
        /// ParseCourseLooks checks saved times of day against this list with exact, case-sensitive
        /// matching.
        /// </summary>
        public static readonly string[] TodChoices = BuildTod();

        /// <summary>
        /// Puts Dynamic first, then every preset name in PureLight's order.
        /// </summary>
        static string[] BuildTod()
        {
            var list = new List<string>();
            list.Add("Dynamic");
            list.AddRange(PureLight.PresetNames);
            return list.ToArray();
        }

        // A key may be bound to one action only; returns whether `wanted` is
        // taken by someone else. 0 = None never conflicts.
        public static bool KeyConflict(int[] keys, int index, int wanted)
        {
            if (wanted == 0) return false;
            // Slot `index` is skipped, so keeping the key an action already has is not a conflict;
            // an index outside the array, such as -1, skips nothing and checks every slot.
            for (int i = 0; i < keys.Length; i++)
                if (i != index && keys[i] == wanted) return true;
            return false;
        }

        // Shot names: no course spelling reaches a file name raw.
        public static string SafeName(string s)
        {
            StringBuilder sb = new StringBuilder();
            string src = s ?? "";
            // The loop stops once 40 characters are written, so only the first 40 input characters
            // count, and the trim below can shorten the result further.
            for (int i = 0; i < src.Length && sb.Length < 40; i++)
            {
                char c = src[i];
                // Non-ASCII characters and punctuation each become one '-', and runs are not
                // merged: "Öde Bay!" gives "-de-bay-", which is trimmed to "de-bay".
                sb.Append(c < 128 && (char.IsLetterOrDigit(c) || c == '_') ? char.ToLowerInvariant(c) : '-');
            }
            string r = sb.ToString().Trim('-');
            // Null input, or input made only of replaced characters, becomes "unknown", so a file
            // name never gets an empty part.
            return r.Length == 0 ? "unknown" : r;
        }

        /// <summary>
        /// Invariant culture keeps the digits and separators fixed whatever the player's locale:
        /// eight date digits, a dash, then six 24-hour time digits, which also sort in time order.
        /// </summary>
        public static string Stamp(DateTime t)
        {
            return t.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
        }

        public static string ShotName(string stamp, string course, int hole)
        {
            // Course "Pine Hills" and hole 3 give SBG_<stamp>_pine-hills_h3.png; the stamp is used
            // exactly as given.
            return "SBG_" + stamp + "_" + SafeName(course) + "_h" + hole.ToString(CultureInfo.InvariantCulture) + ".png";
        }

        // Compare sweep files: course, hole and the step's label.
        public static string CompareName(string course, int hole, string label)
        {
            // The label goes through SafeName again; labels from CompareSteps are already safe, so
            // this pass changes them only by cutting them to 40 characters.
            return SafeName(course) + "_h" + hole.ToString(CultureInfo.InvariantCulture) + "_" + SafeName(label) + ".png";
        }

        // The sweep as data: which setting to drive and the label it names its
        // files with.
        public static CompareStep[] CompareSteps(IReadOnlyList<string> times, IReadOnlyList<string> weathers, IReadOnlyList<string> filters)
        {
            var steps = new List<CompareStep>();
            // The order is fixed: off, on, each time, each weather, each filter, then restore. N
            // inputs therefore give N + 3 steps, so two times, one weather and no filters give
            // six.
            steps.Add(new CompareStep(StepKind.Off, "", "f4off"));
            steps.Add(new CompareStep(StepKind.On, "", "f4on"));
            foreach (string t in times) steps.Add(new CompareStep(StepKind.Time, t, "time-" + SafeName(t)));
            foreach (string w in weathers) steps.Add(new CompareStep(StepKind.Weather, w, "weather-" + SafeName(w)));
            foreach (string f in filters) steps.Add(new CompareStep(StepKind.Filter, f, "filter-" + SafeName(f)));
            steps.Add(new CompareStep(StepKind.Restore, "", "restore"));
            return steps.ToArray();
        }

        public static readonly string[] KeyNames =
            { "None", "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8", "F9", "F10", "F11", "F12",
              "Insert", "Home", "End", "PageUp", "PageDown", "Pause" };

        /// <summary>
        /// Returns the features in their given order with a null entry before and after them; an
        /// empty list gives just two nulls.
        /// </summary>
        public static string[] BenchPlan(IReadOnlyList<string> features)
        {
            var plan = new List<string>();
            plan.Add(null);
            foreach (string f in features) plan.Add(f);
            plan.Add(null);
            return plan.ToArray();
        }

        // Sorts the prefix of dt in place.
        public static void FrameStats(float[] dt, int n, out double meanMs, out double low1Fps)
        {
            meanMs = 0;
            low1Fps = 0;
            // No samples leaves both results at 0.
            if (n <= 0) return;
            // n is capped at the array length so the sum, the sort and the tail loop stay in
            // range.
            if (n > dt.Length) n = dt.Length;
            double sum = 0;
            for (int i = 0; i < n; i++) sum += dt[i];
            // The samples are summed as seconds and scaled to milliseconds: 250 frames totalling 4
            // s give a mean of 16 ms.
            meanMs = sum / n * 1000.0;
            Array.Sort(dt, 0, n);
            // The slowest 1% of frames is averaged, never fewer than one. With 250 frames k = 2,
            // so after the ascending sort the two largest times are used. If those are 0.02 and
            // 0.03 s, worst is 0.025 and low1Fps is 40.
            int k = Math.Max(1, n / 100);
            double worst = 0;
            for (int i = n - k; i < n; i++) worst += dt[i];
            worst /= k;
            // An average near zero gives 0 rather than an unbounded rate.
            low1Fps = worst > 1e-9 ? 1.0 / worst : 0;
        }

        // Per-course last-manual look. lines: "course|tod|weather|filter".
        // Unknown tod/weather lines drop; a filter the install doesn't know
        // loads as None.
        public static Dictionary<string, CourseLook> ParseCourseLooks(string text, IReadOnlyCollection<string> filterNames)
        {
            Dictionary<string, CourseLook> m = new Dictionary<string, CourseLook>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(text)) return m;
            // Each line is trimmed, so CRLF endings leave no '\r' on the filter field.
            string[] lines = text.Split('\n');
            foreach (string raw in lines)
            {
                string[] f = raw.Trim().Split('|');
                // Lines with fewer than four fields are skipped, and fields past the fourth are
                // ignored.
                if (f.Length < 4) continue;
                string course = f[0].Trim();
                string tod = f[1].Trim();
                string weather = f[2].Trim();
                string filter = f[3].Trim();
                if (course.Length == 0) continue;
                // Time of day and weather must match exactly, case included. The filter below is
                // matched ignoring case and stored in the install's own spelling, so "bloom"
                // against a known "Bloom" is kept as "Bloom".
                if (Array.IndexOf(TodChoices, tod) < 0 || Array.IndexOf(WeatherNames, weather) < 0) continue;
                string real = null;
                foreach (string name in filterNames)
                    if (string.Equals(name, filter, StringComparison.OrdinalIgnoreCase)) { real = name; break; }
                // A later line for the same course replaces an earlier one.
                m[course] = new CourseLook(tod, weather, real ?? "None");
            }
            return m;
        }

        public static string FormatCourseLooks(IDictionary<string, CourseLook> looks)
        {
            // Keys are sorted ordinally so the same looks always produce the same text; an empty
            // dictionary gives an empty string.
            List<string> keys = new List<string>(looks.Keys);
            keys.Sort(StringComparer.Ordinal);
            StringBuilder sb = new StringBuilder();
            foreach (string k in keys)
            {
                CourseLook l = looks[k];
                // A '|' inside a course name becomes '-' so ParseCourseLooks still finds four
                // fields, though that course is then read back under the changed name.
                sb.Append(k.Replace('|', '-')).Append('|').Append(l.Tod).Append('|')
                  .Append(l.Weather).Append('|').Append(l.Filter).Append('\n');
            }
            return sb.ToString();
        }

        // Status overlay: the four sections, and the one a key press just
        // changed (changed is "Section: value" or empty).
        public static StatusView StatusLines(string changed, string time, string weather, string filter, string firstPerson)
        {
            List<string> lines = new List<string>();
            lines.Add("Time: " + time);
            lines.Add("Weather: " + weather);
            lines.Add("Filter: " + filter);
            lines.Add("First person: " + firstPerson);
            // With nothing changed, the four lines come back unaltered with index -1.
            if (string.IsNullOrEmpty(changed)) return new StatusView(lines.ToArray(), -1);
            int ci = changed.IndexOf(':');
            if (ci > 0)
            {
                string sec = changed.Substring(0, ci + 1);
                for (int i = 0; i < lines.Count; i++)
                {
                    if (lines[i].StartsWith(sec, StringComparison.Ordinal))
                    {
                        lines[i] = changed;
                        return new StatusView(lines.ToArray(), i);
                    }
                }
            }
            // Text with no colon, a leading colon or an unknown section goes above the four lines,
            // giving five lines with index 0.
            lines.Insert(0, changed);
            return new StatusView(lines.ToArray(), 0);
        }

        static readonly string[] WaterSpecWords = { "spec", "glint", "sun", "fresnel" };

        // On-open highlight boost: bright-value spec/glint/sun/fresnel colors.
        // Empty when the course has none.
        public static string WaterColorLine(IEnumerable<string> colorProps)
        {
            List<string> parts = new List<string>();
            foreach (string n in colorProps)
            {
                if (!Pure.WaterPropAllowed(n, new[] { n })) continue;
                // A property listed twice is added once, because its earlier part already starts
                // with its name and '='.
                if (parts.Exists(x => x.StartsWith(n + "=", StringComparison.Ordinal))) continue;
                bool hit = false;
                // Names match by case-insensitive substring, so "_SunGlintColor" is a hit; each
                // hit gets the fixed factor 1.3 on all three channels.
                foreach (string w in WaterSpecWords)
                    if (n.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0) { hit = true; break; }
                if (hit) parts.Add(n + "=1.3,1.3,1.3");
            }
            // "_SpecColor" and "_BaseColor" give WaterColorFactors=_SpecColor=1.3,1.3,1.3, and
            // several hits are joined by ';'.
            return parts.Count == 0 ? "" : "WaterColorFactors=" + string.Join(";", parts);
        }

        // Renderers read the field bottom-up; PNGs are written top-down.
        public static byte[] FlipRows(byte[] src, int rowBytes, int rows)
        {
            byte[] dst = new byte[src.Length];
            for (int y = 0; y < rows; y++)
                Buffer.BlockCopy(src, y * rowBytes, dst, (rows - 1 - y) * rowBytes, rowBytes);
            return dst;
        }
    }

    // The one question a mode answers: what does it do to the URP camera?
    public readonly struct UpscalerPlan
    {
        public readonly bool Touch;            // drive scale and filter at all
        public readonly bool StpRefused;       // STP chosen but declined
        public readonly bool OverrideSharp;    // drive FSR1's sharpness
        /// <summary>
        /// Plan fills this even when Touch is false: STP for a refused STP and Linear for the other
        /// untouched plans.
        /// </summary>
        public readonly UrpFilter Filter;
        /// <summary>
        /// Only the FSR1 plan sets this, already clamped by Sharpness; every other plan leaves 0.
        /// </summary>
        public readonly float Sharp;
        public readonly int? Msaa;             // null = leave MSAA alone

        public UpscalerPlan(bool touch, UrpFilter filter, bool overrideSharp, float sharp, int? msaa, bool stpRefused)
        {
            Touch = touch; Filter = filter; OverrideSharp = overrideSharp; Sharp = sharp; Msaa = msaa; StpRefused = stpRefused;
        }
    }

    public static class UpscalerMath
    {
        // 0..1, default 0.5.
        public static float Sharpness(float v) { return Pure.Clamp(v, 0f, 1f, 0.5f); }

        // fsr3Ok: whether FSR3 is usable at all.
        public static UpscalerPlan Plan(UpscalerChoice c, bool stpResourcesOk, int stockMsaa, float sharpness, bool fsr3Ok = true)
        {
            switch (c)
            {
                case UpscalerChoice.FSR3:
                    // An unusable FSR3 returns the same untouched plan as the default case and
                    // sets no refusal flag.
                    if (!fsr3Ok) return new UpscalerPlan(false, UrpFilter.Linear, false, 0f, null, false);
                    // FSR3 follows STP's MSAA rule, so stock MSAA above 1 is lowered to 1.
                    return new UpscalerPlan(true, UrpFilter.Linear, false, 0f, MsaaForStp(stockMsaa), false);
                case UpscalerChoice.Linear:
                    return new UpscalerPlan(true, UrpFilter.Linear, false, 0f, null, false);
                case UpscalerChoice.FSR1:
                    return new UpscalerPlan(true, UrpFilter.FSR, true, Sharpness(sharpness), null, false);
                case UpscalerChoice.STP:
                    // A refused STP leaves the camera untouched but keeps the STP filter and
                    // raises StpRefused, the only plan here that does.
                    if (!stpResourcesOk) return new UpscalerPlan(false, UrpFilter.STP, false, 0, null, true);
                    return new UpscalerPlan(true, UrpFilter.STP, false, 0f, MsaaForStp(stockMsaa), false);
                default:
                    return new UpscalerPlan(false, UrpFilter.Linear, false, 0f, null, false);
            }
        }

        // STP renders without MSAA: MSAA goes to 1, never raised. null: don't
        // touch (the asset had MSAA off already).
        public static int? MsaaForStp(int stockMsaa)
        {
            // Stock MSAA of 4 or 8 gives 1; stock 1 or 0 gives null.
            return stockMsaa > 1 ? 1 : null;
        }

        // The reasons STP yields to the driver's own scaling, in report order.
        // Empty = STP is installed.
        public static List<string> StpFallbacks(bool allowDynamicResolution,
            bool hasCameraStack, bool postProcessingOn)
        {
            // Each condition adds its own reason, so all three can appear together.
            List<string> r = new List<string>();
            if (allowDynamicResolution) r.Add("the camera allows dynamic resolution");
            if (hasCameraStack) r.Add("the camera has a camera stack");
            if (!postProcessingOn) r.Add("post-processing is off on the camera");
            return r;
        }

        /// <summary>
        /// The 0.05 margin counts 1.0 and anything below 1.05 as upscaling; 1.05 and above do not.
        /// </summary>
        public static bool UpscalesAtScale(float renderScale) { return renderScale < 1.05f; }
    }
}
