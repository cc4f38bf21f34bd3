namespace SBGVisuals;

/// <summary>Time-of-day lighting states, their presets and blending, and the light-related
/// math the features share.</summary>
public static class PureLight
{
    /// <summary>How far past 1 Dynamic's progression runs while fading from Sunset into the
    /// blue hour; also the share of a span the Envelope holds at full strength.</summary>
    public const float DuskLength = 0.25f;

    static float C(float v, float lo, float hi, float fallback) => Pure.Clamp(v, lo, hi, fallback);

    /// <summary>Clamp every field to its valid range.</summary>
    public static TodState ClampTod(TodState s)
    {
        s.SunMul = C(s.SunMul, 0f, 1f, 1f);
        s.SunR = C(s.SunR, 0f, 1f, 1f);
        s.SunG = C(s.SunG, 0f, 1f, 1f);
        s.SunB = C(s.SunB, 0f, 1f, 1f);
        s.AmbMul = C(s.AmbMul, 0f, 1f, 1f);
        s.ExpDelta = C(s.ExpDelta, -5f, 0f, 0f);  // only ever darker than stock (DarkenAmbient)
        s.SkyR = C(s.SkyR, 0f, 1f, 1f);
        s.SkyG = C(s.SkyG, 0f, 1f, 1f);
        s.SkyB = C(s.SkyB, 0f, 1f, 1f);
        s.HorR = C(s.HorR, 0f, 1f, 1f);
        s.HorG = C(s.HorG, 0f, 1f, 1f);
        s.HorB = C(s.HorB, 0f, 1f, 1f);
        // SunGlow alone may exceed 1. Golden hour asks for 1.3 and Sunset for 1.5, and both
        // survive clamping.
        s.SunGlow = C(s.SunGlow, 0f, 1.5f, 1f);
        s.Stars = C(s.Stars, 0f, 1f, 0f);
        s.DiscElev = C(s.DiscElev, -90f, 90f, 0f);
        s.ElevW = C(s.ElevW, 0f, 1f, 0f);
        s.HazeR = C(s.HazeR, 0f, 1f, 1f);
        s.HazeG = C(s.HazeG, 0f, 1f, 1f);
        s.HazeB = C(s.HazeB, 0f, 1f, 1f);
        s.HazeW = C(s.HazeW, 0f, 1f, 0f);
        // Haze scale is floored at 0.3, so no preset or blend can shrink it further.
        s.HazeScale = C(s.HazeScale, 0.3f, 1f, 1f);
        s.WaterR = C(s.WaterR, 0f, 1f, 1f);
        s.WaterG = C(s.WaterG, 0f, 1f, 1f);
        s.WaterB = C(s.WaterB, 0f, 1f, 1f);
        return s;
    }

    /// <summary>
    /// Unclamped lerp. BlendTod only reaches it with t strictly between 0 and 1, and ClampTod
    /// bounds the result.
    /// </summary>
    static float L(float a, float b, float t) => a + (b - a) * t;

    /// <summary>Blend two states channel by channel; t at or outside 0..1 returns the
    /// nearer end, clamped.</summary>
    public static TodState BlendTod(TodState a, TodState b, float t)
    {
        // NaN fails every comparison, so without this test it would fall through and turn every
        // channel into NaN. It is treated as 0 and returns a.
        if (float.IsNaN(t) || t <= 0f) return ClampTod(a);
        if (t >= 1f) return ClampTod(b);
        return ClampTod(new TodState
        {
            Active = a.Active || b.Active,
            SunMul = L(a.SunMul, b.SunMul, t),
            SunR = L(a.SunR, b.SunR, t),
            SunG = L(a.SunG, b.SunG, t),
            SunB = L(a.SunB, b.SunB, t),
            AmbMul = L(a.AmbMul, b.AmbMul, t),
            ExpDelta = L(a.ExpDelta, b.ExpDelta, t),
            SkyR = L(a.SkyR, b.SkyR, t), SkyG = L(a.SkyG, b.SkyG, t), SkyB = L(a.SkyB, b.SkyB, t),
            Stars = L(a.Stars, b.Stars, t),
            // horizon colour fades with the sky it feeds
            HorR = L(a.HorR, b.HorR, t), HorG = L(a.HorG, b.HorG, t), HorB = L(a.HorB, b.HorB, t),
            SunGlow = L(a.SunGlow, b.SunGlow, t),
            ElevW = L(a.ElevW, b.ElevW, t),
            // a state without elevation weight (ElevW 0) contributes no disc altitude
            DiscElev = a.ElevW <= 0f ? b.DiscElev : (b.ElevW <= 0f ? a.DiscElev
                       : L(a.DiscElev, b.DiscElev, t)),
            HazeR = L(a.HazeR, b.HazeR, t), HazeG = L(a.HazeG, b.HazeG, t), HazeB = L(a.HazeB, b.HazeB, t),
            HazeW = L(a.HazeW, b.HazeW, t), HazeScale = L(a.HazeScale, b.HazeScale, t),
            WaterR = L(a.WaterR, b.WaterR, t), WaterG = L(a.WaterG, b.WaterG, t), WaterB = L(a.WaterB, b.WaterB, t),
        });
    }

    /// <summary>
    /// Every preset gets ElevW 1, so each one drives the disc elevation. The parameters run in a
    /// different order from the fields: haze and water come before horizon colour and glow, which
    /// default to 1.
    /// </summary>
    static TodState P(float disc, float sun, float sr, float sg, float sb, float amb, float exp,
        float skr, float skg, float skb, float stars, float hr, float hg, float hb, float hw, float hs,
        float wr, float wg, float wb, float horR = 1f, float horG = 1f, float horB = 1f, float glow = 1f)
        => ClampTod(new TodState
        {
            Active = true, DiscElev = disc, ElevW = 1f, SunMul = sun,
            SunR = sr, SunG = sg, SunB = sb, AmbMul = amb, ExpDelta = exp,
            SkyR = skr, SkyG = skg, SkyB = skb, Stars = stars,
            HazeR = hr, HazeG = hg, HazeB = hb, HazeW = hw, HazeScale = hs,
            WaterR = wr, WaterG = wg, WaterB = wb,
            HorR = horR, HorG = horG, HorB = horB, SunGlow = glow,
        });

    /// <summary>The named presets, in PresetNames order; index 0 leaves the course's own
    /// look untouched.</summary>
    public static readonly TodState[] Presets = {
        TodState.Neutral,
        P(8f,  .60f, 1.00f, .72f, .55f, .70f, -.20f, 1.00f, .80f,  .75f, 0f, 1f, .75f, .65f, .30f, .95f, 1.00f, .88f, .80f, 1f, 1f, 1f, 1f),
        P(30f, .85f, 1.00f, .94f, .84f, .90f, -.05f,  .95f, .97f, 1.00f, 0f, .9f,  .92f, 1f, .15f, 1f, .95f, .97f, 1f, 1f, 1f, 1f, 1f),
        P(70f, 1.00f, 1f, 1f, 1f, 1f, 0f, 1f, 1f, 1f, 0f, 1f, 1f, 1f, 0f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f),
        // golden hour: low warm sun, low hazy horizon wash, still-warm sky
        P(15f, .75f, 1.00f, .78f, .50f, .80f, -.10f, 1.00f, .82f, .62f, 0f, 1f, .78f, .55f, .35f, .92f, 1.00f, .85f, .70f, 1f, .86f, .72f, 1.3f),
        // the sun near the horizon: dim, heavy warm/red wash, darkest sky before it is dusk
        P(3f,  .50f, 1.00f, .50f, .30f, .60f, -.30f,  .95f, .55f,  .45f, 0f, .95f, .50f, .38f, .45f, .88f, .95f, .65f, .55f, 1f, .8f, .7f, 1.5f),
        P(-4f,  .25f, .50f, .60f, 1.00f, .50f, -.50f,  .45f, .55f,  .85f, .4f, .4f,  .50f, .80f, .55f, .85f, .55f, .65f, .90f, 1f, 1f, 1f, 1f),
        P(-25f, .08f, .35f, .45f, .90f,  .25f, -1.00f, .15f, .20f,  .45f, 1f,  .15f, .20f, .40f, .65f, .80f, .30f, .40f, .75f, 1f, 1f, 1f, 1f),
    };

    /// <summary>
    /// Must stay index-aligned with Presets, because DynamicKeys and DynamicTod read Presets[2] to
    /// Presets[6] by position.
    /// </summary>
    public static readonly string[] PresetNames = {
        "Course's own", "Dawn", "Morning", "Noon", "Golden hour", "Sunset", "Blue hour", "Night"
    };

    /// <summary>
    /// One label per DynamicKeys anchor, in the same order, so DynamicStage can index it by anchor.
    /// </summary>
    public static readonly string[] DynamicStages = { "Morning", "Noon", "Afternoon", "Golden hour", "Sunset" };

    /// <summary>The Dynamic progression's anchors: Morning, Noon, an afternoon blend of Noon
    /// toward Golden hour, Golden hour, Sunset.</summary>
    static TodState[] DynamicKeys()
        => new[] { Presets[2], Presets[3], BlendTod(Presets[3], Presets[4], 0.4f), Presets[4], Presets[5] };

    public static TodState DynamicTod(float p, bool dusk = false, float stars = 1f)
    {
        if (float.IsNaN(p)) p = 0f;
        // Past 1 with dusk on, the progression fades Sunset (index 5) into Blue hour (index 6)
        // over DuskLength. For example, p 1.125 gives t 0.5, and anything from 1.25 up stays at
        // Blue hour.
        if (dusk && p > 1f)
        {
            var sunset = Presets[6];
            // The caller's star amount replaces the preset's own 0.4.
            sunset.Stars = Pure.Clamp(stars, 0f, 1f, 1f);
            return BlendTod(Presets[5], sunset, System.Math.Min(1f, (p - 1f) / DuskLength));
        }
        // Without dusk, values past either end pin to Morning or Sunset.
        p = System.Math.Min(1f, System.Math.Max(0f, p));
        var k = DynamicKeys();
        float x = p * (k.Length - 1);
        // i is capped at 3, so p = 1 blends anchor 3 into anchor 4 at t = 1 instead of reading
        // past the array. For example, p 0.6 gives x 2.4, which blends Afternoon toward Golden
        // hour at 0.4.
        int i = System.Math.Min(k.Length - 2, (int)x);
        return BlendTod(k[i], k[i + 1], x - i);
    }

    public static string DynamicStage(float p)
    {
        if (float.IsNaN(p)) p = 0f;
        // The small tolerance keeps p of exactly 1, or a float hair above it, labelled Sunset.
        if (p > 1.0001f) return "Dusk";
        // Rounds to the nearest anchor, with ties going to even. p 0.6 gives 2.4, which is
        // "Afternoon". p 0.125 gives 0.5, which rounds to 0, "Morning".
        int i = (int)System.Math.Round(System.Math.Min(1f, System.Math.Max(0f, p)) * (DynamicStages.Length - 1));
        return DynamicStages[i];
    }

    /// <summary>The elevation to drive the stock sun to: the wanted one, capped at 90°, but
    /// never below the stock elevation capped at 30°.</summary>
    public static float LightElevation(float stock, float wanted)
    {
        // An unknown stock elevation counts as 90, so the floor becomes 30°.
        if (float.IsNaN(stock)) stock = 90f;
        if (float.IsNaN(wanted)) return stock;
        // Examples: stock 60 with wanted 10 gives 30, stock 20 with wanted 10 gives 20, and wanted
        // 120 gives 90.
        return System.Math.Max(System.Math.Min(wanted, 90f), System.Math.Min(stock, 30f));
    }

    /// <summary>Perceptual luminance of a colour at an intensity.</summary>
    public static float Luminance(float intensity, float r, float g, float b)
        => System.Math.Max(0f, intensity) * (0.2126f * r + 0.7152f * g + 0.0722f * b);

    /// <summary>By what fraction our luminance falls short of the stock one, 0..1; 0 when
    /// the stock one is (near) zero or either input is NaN.</summary>
    public static float Darkening(float stockLum, float ourLum)
    {
        // Guards the division. The negated test also rejects NaN and any stock value at or below
        // 1e-4.
        if (float.IsNaN(stockLum) || float.IsNaN(ourLum) || !(stockLum > 1e-4f)) return 0f;
        // Stock 0.5 with ours 0.4 gives 0.2. Ours brighter than stock gives 0, not a negative
        // value.
        return System.Math.Min(1f, System.Math.Max(0f, 1f - ourLum / stockLum));
    }

    /// <summary>How bright the stock lighting stands right now, 0..1, ramping over the
    /// 0.2..0.55 luminance band.</summary>
    public static float StockBrightness(float stockLum)
        => float.IsNaN(stockLum) ? 0f : System.Math.Min(1f, System.Math.Max(0f, (stockLum - 0.2f) / 0.35f));

    /// <summary>How much the corrections apply this frame, 0..1: the dusk factor, raised
    /// where the stock lighting is itself bright. The maximum of the two, not their
    /// product, so neither alone suppresses the other.</summary>
    public static float LightGate(float dusk, float stockLum)
    {
        float d = float.IsNaN(dusk) ? 0f : Pure.Clamp(dusk, 0f, 1f, 0f);
        // For example, dusk 0.3 with stock luminance 0.375 (brightness 0.5) gives 0.5.
        return System.Math.Max(d, StockBrightness(stockLum));
    }

    /// <summary>The ball's own glow: the slider's strength faded by the corrections, so the
    /// glow appears with dusk. Clamped both ways: a negative colour would read as a darker
    /// ball against a dark sky.</summary>
    public static float BallGlow(float strength, float gate)
    {
        float g = float.IsNaN(gate) ? 0f : Pure.Clamp(gate, 0f, 1f, 0f);
        return Pure.Clamp(strength, 0f, 1f, 0f) * g;
    }

    /// <summary>The Toon shader's feature keywords, and the enabled subsets of them that
    /// have an emissive variant.</summary>
    static readonly string[] ToonFeatureKeywords =
    {
        "_UVMODE_WORLDSPACE", "_UVMODE_TRIPLANAR", "_USE_1STAS2ND_ON", "_USENORMALMAP_ON",
        "_ALPHACUTOFFENABLE_ON", "_TINTMASKENABLE_ON", "_BLOATENABLE_ON", "_SNOWENABLE_ON",
        "_FRESNELENABLE_ON",
    };

    static readonly string[][] ToonEmissiveBases =
    {
        new string[0],
        new[] { "_USE_1STAS2ND_ON" },
        new[] { "_TINTMASKENABLE_ON", "_USE_1STAS2ND_ON" },
        new[] { "_BLOATENABLE_ON", "_USE_1STAS2ND_ON" },
        new[] { "_ALPHACUTOFFENABLE_ON", "_BLOATENABLE_ON", "_USE_1STAS2ND_ON" },
    };

    public static bool ToonHasEmissiveVariant(System.Collections.Generic.IEnumerable<string> enabledKeywords)
    {
        // Keywords outside the feature list are ignored and duplicates collapse, so only the set
        // of enabled features counts.
        var enabled = new System.Collections.Generic.HashSet<string>();
        foreach (var k in enabledKeywords)
            if (System.Array.IndexOf(ToonFeatureKeywords, k) >= 0) enabled.Add(k);
        // The match must be exact, so a superset of a base does not qualify. A material with no
        // feature keyword at all matches the empty base.
        foreach (var b in ToonEmissiveBases)
            if (enabled.SetEquals(b)) return true;
        return false;
    }

    /// <summary>Fade in over the first `rise` seconds, hold until max(rise, dur*DuskLength),
    /// then fade out to zero at `dur`. A non-positive `dur` only fades in.</summary>
    public static float Envelope(float age, float rise, float dur)
    {
        if (float.IsNaN(age) || age < 0f) return 0f;
        // A non-positive rise means full strength from age 0.
        float inAmt = rise > 0f ? System.Math.Min(1f, age / rise) : 1f;
        if (dur <= 0f) return inAmt;
        if (age >= dur) return 0f;
        // For example, rise 1 and dur 8 give hold 2. Age 0.5 reads 0.5, age 5 reads 1 - 3/6 = 0.5,
        // and age 8 reads 0.
        float hold = System.Math.Max(rise, dur * DuskLength);
        float outAmt = age <= hold ? 1f
                     : 1f - ((age - hold) / System.Math.Max(0.0001f, dur - hold));
        return System.Math.Max(0f, System.Math.Min(inAmt, outAmt));
    }

    /// <summary>Two incommensurate sines multiplied around 0.725, ranging 0.45..1.</summary>
    public static float Flicker(float age)
    {
        double s = System.Math.Sin(age * 83.0) * System.Math.Sin(age * 47.0 + 1.3);
        // The sine product spans -1..1, so the result spans 0.45..1.
        return 0.725f + 0.275f * (float)s;
    }

    /// <summary>Priority x intensity x range over (1 + 0.01 x distance²), so a near light
    /// beats a far one of the same strength. -1 for a light that does not light
    /// (intensity 0).</summary>
    public static float PoolScore(float intensity, float range, float distance, float priority)
        => intensity <= 0f ? -1f
           : priority * intensity * range / (1f + 0.01f * distance * distance);

    /// <summary>Keep the `cap` best of a candidate stream, ties to the earlier one: scores
    /// are strictly greater to enter, and non-positive scores never do. outIdx holds the
    /// kept candidates best first, and the return is how many were kept.</summary>
    public static int PickBest(float[] scores, int count, int cap, int[] outIdx)
    {
        int kept = 0;
        for (int i = 0; i < count; i++)
        {
            // Non-positive scores never enter.
            if (scores[i] <= 0f) continue;
            // When full, the newcomer takes the last slot and evicts the current worst, then moves
            // up. cap must be at least 1, and outIdx must be at least cap long.
            int at = kept < cap ? kept : cap - 1;
            if (kept >= cap && scores[i] <= scores[outIdx[cap - 1]]) continue;
            if (kept < cap) kept++;
            // The strict < stops at an equal score, so an earlier candidate stays ahead of a later
            // tie. For example, scores {3, 5, 5} with cap 2 give outIdx {1, 2}.
            while (at > 0 && scores[outIdx[at - 1]] < scores[i])
            {
                outIdx[at] = outIdx[at - 1];
                at--;
            }
            outIdx[at] = i;
        }
        return kept;
    }

    /// <summary>The panel's hotkeys, as a decision over the keystroke's own modifiers.
    /// Alt is always left alone. A key of 0 disables its action.</summary>
    public static KeyAct KeyAction(int key, bool shift, bool ctrl, bool alt, int toggleKey,
        int cycleKey, int fpKey = 0, int photoKey = 0)
    {
        if (alt || key == 0) return KeyAct.None;
        // Toggle is tested first, so a key bound to both toggle and cycle toggles when pressed
        // bare.
        if (toggleKey != 0 && key == toggleKey && !shift && !ctrl) return KeyAct.Toggle;
        // Shift and Ctrl together match no branch on any key and fall through to None.
        if (cycleKey != 0 && key == cycleKey)
        {
            if (!shift && !ctrl) return KeyAct.NextTime;
            if (shift && !ctrl) return KeyAct.NextWeather;
            if (ctrl && !shift) return KeyAct.NextFilter;
        }
        if (fpKey != 0 && key == fpKey)
        {
            if (!shift && !ctrl) return KeyAct.FirstPerson;
            if (shift && !ctrl) return KeyAct.Screenshot;
            if (ctrl && !shift) return KeyAct.Bench;
        }
        if (photoKey != 0 && key == photoKey && !shift && !ctrl) return KeyAct.Photo;
        return KeyAct.None;
    }
}
