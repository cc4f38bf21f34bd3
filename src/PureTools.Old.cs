namespace SBGVisuals;

public readonly struct CompareStep
{
    public readonly StepKind Kind;
    public readonly string Value; // tod or weather name; empty otherwise
    public readonly string Label; // file-name-safe

    public CompareStep(StepKind kind, string value, string label)
    {
        Kind = kind; Value = value; Label = label;
    }
}

/// <summary>One course's saved look: time of day, weather and filter.</summary>
public readonly struct CourseLook
{
    public readonly string Tod;
    public readonly string Weather;
    public readonly string Filter;

    public CourseLook(string tod, string weather, string filter)
    {
        Tod = tod; Weather = weather; Filter = filter;
    }
}

/// <summary>The status lines the panel renders, top to bottom, and which one to accent;
/// Highlight is -1 for none.</summary>
public readonly struct StatusView
{
    public readonly string[] Lines;
    public readonly int Highlight;

    public StatusView(string[] lines, int highlight)
    {
        Lines = lines; Highlight = highlight;
    }
}

/// <summary>File naming, compare steps, bench plans, frame statistics, per-course defaults
/// parsing and the panel's status lines.</summary>
public static class PureTools
{
    /// <summary>The TOD choices: "Dynamic" first, then the manual presets, in order.</summary>
    static string[] BuildTod()
    {
        // Yields nine choices: "Dynamic", then the eight preset names, so each preset's index here
        // is one more than in PresetNames.
        var l = new System.Collections.Generic.List<string> { "Dynamic" };
        l.AddRange(PureLight.PresetNames);
        return l.ToArray();
    }

    public static readonly string[] WeatherNames = { "Clear", "Rain", "Cartoon rain", "Snow", "Overcast" };
    /// <summary>The TOD choices: "Dynamic" first, then the manual presets, in order.</summary>
    public static readonly string[] TodChoices = BuildTod();
    public static readonly string[] KeyNames =
    {
        "None", "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8", "F9", "F10", "F11", "F12",
        "Insert", "Home", "End", "PageUp", "PageDown", "Pause"
    };

    /// <summary>Whether setting slot `index` to `wanted` collides with another binding's
    /// current key. None never collides.</summary>
    public static bool KeyConflict(int[] keys, int index, int wanted)
    {
        // Skipping its own slot lets a binding keep its current key without a conflict.
        if (wanted == 0) return false;
        for (int i = 0; i < keys.Length; i++)
            if (i != index && keys[i] == wanted) return true;
        return false;
    }

    /// <summary>A course name reduced to a bounded ASCII file-name component, so a key
    /// with odd characters can never escape the capture directory.</summary>
    public static string SafeName(string s)
    {
        var sb = new System.Text.StringBuilder();
        var src = s ?? "";
        for (int i = 0; i < src.Length; i++)
        {
            var c = src[i];
            // The cap applies before trimming, so the result is never longer than 40 characters.
            if (sb.Length >= 40) break;
            // Anything outside ASCII letters, digits and '_' becomes '-', including '.', '/' and
            // '\'. For example, "St. Andrews Old!" becomes "st--andrews-old".
            sb.Append(c < 128 && (System.Char.IsLetterOrDigit(c) || c == '_') ? System.Char.ToLowerInvariant(c) : '-');
        }
        var core = sb.ToString().Trim('-');
        // Null, empty or all-symbol input maps to "unknown".
        return core.Length == 0 ? "unknown" : core;
    }

    /// <summary>
    /// Invariant culture keeps digits and separators fixed under any locale, and the fixed-width
    /// fields sort chronologically as text.
    /// </summary>
    public static string Stamp(System.DateTime t) => t.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// For example, course "Pine Hills" at hole 3 gives "SBG_&lt;stamp&gt;_pine-hills_h3.png".
    /// </summary>
    public static string ShotName(string stamp, string course, int hole)
        => string.Format(System.Globalization.CultureInfo.InvariantCulture, "SBG_{0}_{1}_h{2}.png", stamp, SafeName(course), hole);

    /// <summary>
    /// Labels from CompareSteps pass through unchanged, since SafeName maps '-' to itself.
    /// </summary>
    public static string CompareName(string course, int hole, string label)
        => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_h{1}_{2}.png", SafeName(course), hole, SafeName(label));

    /// <summary>The compare sequence: off, on, each TOD, each weather, each filter, then
    /// restore.</summary>
    public static CompareStep[] CompareSteps(System.Collections.Generic.IReadOnlyList<string> times,
                                             System.Collections.Generic.IReadOnlyList<string> weathers,
                                             System.Collections.Generic.IReadOnlyList<string> filters)
    {
        var steps = new System.Collections.Generic.List<CompareStep>();
        // Off, On and Restore carry an empty Value. Only Time, Weather and Filter steps carry a
        // name.
        steps.Add(new CompareStep(StepKind.Off, "", "f4off"));
        steps.Add(new CompareStep(StepKind.On, "", "f4on"));
        // For example, "Course's own" gets the label "time-course-s-own".
        foreach (var t in times) steps.Add(new CompareStep(StepKind.Time, t, "time-" + SafeName(t)));
        foreach (var w in weathers) steps.Add(new CompareStep(StepKind.Weather, w, "weather-" + SafeName(w)));
        foreach (var f in filters) steps.Add(new CompareStep(StepKind.Filter, f, "filter-" + SafeName(f)));
        steps.Add(new CompareStep(StepKind.Restore, "", "restore"));
        return steps.ToArray();
    }

    /// <summary>Bench plan: the null rung, each feature alone, all on.</summary>
    public static string[] BenchPlan(System.Collections.Generic.IReadOnlyList<string> features)
    {
        // null appears twice: first meaning no feature, last meaning all on, so consumers tell
        // them apart by position. The plan is two longer than features.
        var plan = new System.Collections.Generic.List<string> { null };
        foreach (var f in features) plan.Add(f);
        plan.Add(null); // all on
        return plan.ToArray();
    }

    public static void FrameStats(float[] dt, int n, out double meanMs, out double low1Fps)
    {
        meanMs = 0; low1Fps = 0;
        // An n of zero or less leaves both outputs at 0.
        if (n <= 0) return;
        n = System.Math.Min(n, dt.Length);
        double sum = 0;
        for (int i = 0; i < n; i++) sum += dt[i];
        // dt holds seconds, and the mean is reported in milliseconds.
        meanMs = sum / n * 1000.0;
        // Sorts the caller's first n entries ascending, in place.
        System.Array.Sort(dt, 0, n);
        // The 1% low averages the slowest max(1, n/100) frames. n 250 uses the 2 slowest frames,
        // and n 50 uses just the slowest one.
        int lo = System.Math.Max(1, n / 100);
        double s2 = 0;
        for (int i = n - lo; i < n; i++) s2 += dt[i];
        s2 /= lo;
        low1Fps = s2 > 1e-9 ? 1.0 / s2 : 0;
    }

    /// <summary>Parse the per-course defaults format: `name|tod|weather|filter` lines.
    /// Malformed lines and entries whose tod/weather are impossible drop; a filter the
    /// installed build does not have degrades to plain "None".</summary>
    public static System.Collections.Generic.Dictionary<string, CourseLook> ParseCourseLooks(
        string text, System.Collections.Generic.IReadOnlyCollection<string> filterNames)
    {
        var result = new System.Collections.Generic.Dictionary<string, CourseLook>(System.StringComparer.Ordinal);
        if (string.IsNullOrEmpty(text)) return result;
        // Trim also strips a trailing '\r', so CRLF text parses the same.
        foreach (var raw in text.Split('\n'))
        {
            var parts = raw.Trim().Split('|');
            // Fields past the fourth are ignored.
            if (parts.Length < 4 || parts[0].Trim().Length == 0) continue;
            var tod = parts[1].Trim();
            var weather = parts[2].Trim();
            var filter = parts[3].Trim();
            // Tod and weather must match a known name exactly, case included. The filter is
            // matched ignoring case and stored in the installed spelling.
            if (System.Array.IndexOf(TodChoices, tod) < 0) continue;
            if (System.Array.IndexOf(WeatherNames, weather) < 0) continue;
            string resolvedFilter = null;
            foreach (var name in filterNames)
                if (System.String.Equals(name, filter, System.StringComparison.OrdinalIgnoreCase)) { resolvedFilter = name; break; }
            // A later line for the same name replaces the earlier one.
            result[parts[0].Trim()] = new CourseLook(tod, weather, resolvedFilter ?? "None");
        }
        return result;
    }

    /// <summary>The defaults map serialized back out, one `name|tod|weather|filter` line
    /// per entry in ascending, ordinal name order, each ending with a newline.</summary>
    public static string FormatCourseLooks(
        System.Collections.Generic.IDictionary<string, CourseLook> looks)
    {
        var names = new System.Collections.Generic.List<string>(looks.Keys);
        // Ordinal sort keeps the output independent of culture and stable between saves.
        names.Sort(System.StringComparer.Ordinal);
        var sb = new System.Text.StringBuilder();
        foreach (var name in names)
        {
            var look = looks[name];
            // A '|' in a name would split the field, so it becomes '-'. Such a name reads back
            // under the altered key.
            sb.Append(name.Replace('|', '-')).Append('|')
              .Append(look.Tod).Append('|')
              .Append(look.Weather).Append('|')
              .Append(look.Filter).Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>The panel's status lines, in render order, plus the line a change touched.
    /// `changed` is a full `Label: value` line, or empty for a plain repaint. It replaces
    /// the line whose label matches the text up to its first colon; with no such line it
    /// is put first. Highlight is -1 when nothing changed.</summary>
    public static StatusView StatusLines(string changed, string time, string weather,
        string filter, string firstPerson)
    {
        var lines = new System.Collections.Generic.List<string>
        {
            "Time: " + time, "Weather: " + weather, "Filter: " + filter,
            "First person: " + firstPerson,
        };
        if (string.IsNullOrEmpty(changed)) return new StatusView(lines.ToArray(), -1);
        int colon = changed.IndexOf(':');
        // colon > 0 rejects a leading colon. The label keeps its colon, so "Filter: Sepia" matches
        // only the "Filter:" line and highlights index 2.
        if (colon > 0)
        {
            var label = changed.Substring(0, colon + 1);
            for (int i = 0; i < lines.Count; i++)
            {
                if (!lines[i].StartsWith(label, System.StringComparison.Ordinal)) continue;
                lines[i] = changed;
                return new StatusView(lines.ToArray(), i);
            }
        }
        // A change with no matching label is shown as an extra fifth line at the top.
        lines.Insert(0, changed);
        return new StatusView(lines.ToArray(), 0);
    }

    /// <summary>The colour properties whose name mentions spec, glint, sun or fresnel, each
    /// lifted by 1.3, as a `WaterColorFactors=name=R,G,B;...` line, or empty when nothing
    /// qualifies. A repeated name is listed once.</summary>
    public static string WaterColorLine(System.Collections.Generic.IEnumerable<string> colorProps)
    {
        var specs = new System.Collections.Generic.List<string>();
        foreach (var name in colorProps)
        {
            if (!Pure.WaterPropAllowed(name, new[] { name })) continue;
            // Duplicates are found by their "name=" prefix, so a repeated name keeps its first
            // entry.
            if (specs.Exists(x => x.StartsWith(name + "=", System.StringComparison.Ordinal))) continue;
            bool interesting = false;
            foreach (var w in WaterSpecWords)
                if (name.IndexOf(w, System.StringComparison.OrdinalIgnoreCase) >= 0) interesting = true;
            if (!interesting) continue;
            specs.Add(name + "=1.3,1.3,1.3"); // a mild, hue-preserving lift toward white
        }
        // For example: "WaterColorFactors=_SpecColor=1.3,1.3,1.3;_FresnelColor=1.3,1.3,1.3".
        return specs.Count == 0 ? "" : "WaterColorFactors=" + string.Join(";", specs);
    }

    static readonly string[] WaterSpecWords = { "spec", "glint", "sun", "fresnel" };

    /// <summary>Flip a captured framebuffer (bottom-up rows) into a new buffer.</summary>
    public static byte[] FlipRows(byte[] src, int rowBytes, int rows)
    {
        var dst = new byte[src.Length];
        // Row y lands at rows-1-y, so with 3 rows, row 0 goes to row 2. src must hold at least
        // rows*rowBytes bytes, and any bytes past that stay zero in dst.
        for (int y = 0; y < rows; y++)
            System.Buffer.BlockCopy(src, y * rowBytes, dst, (rows - 1 - y) * rowBytes, rowBytes);
        return dst;
    }
}
