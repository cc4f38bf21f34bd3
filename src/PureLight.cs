/*
 * Produces time-of-day lighting keyframes and the smaller lighting rules around them. TodState is
 * a flat set of multipliers, ClampTod keeps each in its range, and BlendTod mixes two keyframes
 * linearly. The preset table is built through P and ClampTod. DynamicTod walks a five-key chain
 * taken from that table by position, with an optional ramp into Blue hour, and DynamicStage names
 * the point reached. Alongside sit luminance and gating helpers for light strength, a Toon keyword
 * matcher, a lamp envelope and flicker, light-pool scoring with best-first selection, and the
 * function-key mapping.
 */
using System;
using System.Collections.Generic;

namespace SBGVisuals
{
    // One time-of-day lighting keyframe.
    public struct TodState
    {
        /// <summary>
        /// BlendTod ORs this flag, so a blend is active when either keyframe is; Neutral leaves it
        /// false and every preset built by P sets it.
        /// </summary>
        public bool Active;
        public float SunMul;
        public float SunR;
        public float SunG;
        public float SunB;
        public float AmbMul;
        /// <summary>
        /// ClampTod limits this to -5..0 with fallback 0, so it is never positive after clamping.
        /// </summary>
        public float ExpDelta;
        public float SkyR;
        public float SkyG;
        public float SkyB;
        public float HorR;
        public float HorG;
        public float HorB;
        public float SunGlow;
        /// <summary>
        /// DynamicTod overrides this on the Blue hour keyframe with its own stars argument during
        /// the dusk ramp.
        /// </summary>
        public float Stars;
        /// <summary>
        /// ElevW of 0 marks a keyframe that sets no elevation; BlendTod then takes DiscElev from
        /// the other keyframe instead of interpolating.
        /// </summary>
        public float DiscElev;
        public float ElevW;
        public float HazeR;
        public float HazeG;
        public float HazeB;
        public float HazeW;
        public float HazeScale;
        public float WaterR;
        public float WaterG;
        public float WaterB;

        // Leaves the scene untouched.
        public static TodState Neutral
        {
            get
            {
                // Fields left out stay 0: Active is false and ExpDelta, Stars, DiscElev, ElevW and
                // HazeW are zero, so this keyframe never contributes a sun elevation.
                return new TodState
                {
                    SunMul = 1f, SunR = 1f, SunG = 1f, SunB = 1f, AmbMul = 1f,
                    SkyR = 1f, SkyG = 1f, SkyB = 1f, HorR = 1f, HorG = 1f, HorB = 1f,
                    SunGlow = 1f, HazeR = 1f, HazeG = 1f, HazeB = 1f, HazeScale = 1f,
                    WaterR = 1f, WaterG = 1f, WaterB = 1f
                };
            }
        }
    }

    public enum KeyAct { None, Toggle, NextTime, NextWeather, FirstPerson, Bench, Screenshot, Photo, NextFilter }
    public static class PureLight
    {
        // Length of the dusk ramp and of the envelope's fade share.
        public const float DuskLength = 0.25f;

        // Component clamp: NaN or out of range falls back.
        static float C(float v, float lo, float hi, float fallback) { return Pure.Clamp(v, lo, hi, fallback); }

        public static TodState ClampTod(TodState s)
        {
            // The struct arrives by value, so clamping edits a copy and the caller's keyframe is
            // untouched; Active is not clamped.
            s.SunMul = C(s.SunMul, 0f, 1f, 1f);
            s.SunR = C(s.SunR, 0f, 1f, 1f); s.SunG = C(s.SunG, 0f, 1f, 1f); s.SunB = C(s.SunB, 0f, 1f, 1f);
            s.AmbMul = C(s.AmbMul, 0f, 1f, 1f); s.ExpDelta = C(s.ExpDelta, -5f, 0f, 0f);
            s.SkyR = C(s.SkyR, 0f, 1f, 1f); s.SkyG = C(s.SkyG, 0f, 1f, 1f); s.SkyB = C(s.SkyB, 0f, 1f, 1f);
            s.HorR = C(s.HorR, 0f, 1f, 1f); s.HorG = C(s.HorG, 0f, 1f, 1f); s.HorB = C(s.HorB, 0f, 1f, 1f);
            // SunGlow may reach 1.5, the only factor allowed above 1, and HazeScale has a floor of
            // 0.3 rather than 0.
            s.SunGlow = C(s.SunGlow, 0f, 1.5f, 1f); s.Stars = C(s.Stars, 0f, 1f, 0f);
            s.DiscElev = C(s.DiscElev, -90f, 90f, 0f); s.ElevW = C(s.ElevW, 0f, 1f, 0f);
            s.HazeR = C(s.HazeR, 0f, 1f, 1f); s.HazeG = C(s.HazeG, 0f, 1f, 1f); s.HazeB = C(s.HazeB, 0f, 1f, 1f);
            s.HazeW = C(s.HazeW, 0f, 1f, 0f); s.HazeScale = C(s.HazeScale, 0.3f, 1f, 1f);
            s.WaterR = C(s.WaterR, 0f, 1f, 1f); s.WaterG = C(s.WaterG, 0f, 1f, 1f); s.WaterB = C(s.WaterB, 0f, 1f, 1f);
            return s;
        }

        /// <summary>
        /// Plain unclamped interpolation; BlendTod only calls it with t strictly between 0 and 1.
        /// </summary>
        static float L(float a, float b, float t) { return a + (b - a) * t; }

        // Linear blend between two keyframes. DiscElev follows the side that
        // sets an elevation when only one does.
        public static TodState BlendTod(TodState a, TodState b, float t)
        {
            // NaN or non-positive t returns the first keyframe and t of 1 or more the second, each
            // still clamped, so L never extrapolates.
            if (float.IsNaN(t) || t <= 0f) return ClampTod(a);
            if (t >= 1f) return ClampTod(b);
            // Example: Neutral (ElevW 0) blended with Noon (disc 70, ElevW 1) at t 0.5 gives
            // DiscElev 70 rather than 35, ElevW 0.5 and Active true, and the whole result is
            // clamped again.
            return ClampTod(new TodState
            {
                Active = a.Active || b.Active,
                SunMul = L(a.SunMul, b.SunMul, t),
                SunR = L(a.SunR, b.SunR, t), SunG = L(a.SunG, b.SunG, t), SunB = L(a.SunB, b.SunB, t),
                AmbMul = L(a.AmbMul, b.AmbMul, t), ExpDelta = L(a.ExpDelta, b.ExpDelta, t),
                SkyR = L(a.SkyR, b.SkyR, t), SkyG = L(a.SkyG, b.SkyG, t), SkyB = L(a.SkyB, b.SkyB, t),
                Stars = L(a.Stars, b.Stars, t),
                HorR = L(a.HorR, b.HorR, t), HorG = L(a.HorG, b.HorG, t), HorB = L(a.HorB, b.HorB, t),
                SunGlow = L(a.SunGlow, b.SunGlow, t),
                ElevW = L(a.ElevW, b.ElevW, t),
                DiscElev = a.ElevW <= 0f ? b.DiscElev : b.ElevW <= 0f ? a.DiscElev : L(a.DiscElev, b.DiscElev, t),
                HazeR = L(a.HazeR, b.HazeR, t), HazeG = L(a.HazeG, b.HazeG, t), HazeB = L(a.HazeB, b.HazeB, t),
                HazeW = L(a.HazeW, b.HazeW, t), HazeScale = L(a.HazeScale, b.HazeScale, t),
                WaterR = L(a.WaterR, b.WaterR, t), WaterG = L(a.WaterG, b.WaterG, t), WaterB = L(a.WaterB, b.WaterB, t)
            });
        }

        // One preset keyframe, clamped like every other keyframe source.
        static TodState P(float disc, float sun, float sr, float sg, float sb, float amb, float exp,
            float skr, float skg, float skb, float stars, float hr, float hg, float hb,
            float hw, float hs, float wr, float wg, float wb,
            float horR = 1f, float horG = 1f, float horB = 1f, float glow = 1f)
        {
            // Every preset gets ElevW 1 and Active true, so it always supplies a sun elevation;
            // the optional horizon and glow arguments default to 1.
            return ClampTod(new TodState {
                Active = true, DiscElev = disc, ElevW = 1f,
                SunMul = sun, SunR = sr, SunG = sg, SunB = sb, AmbMul = amb, ExpDelta = exp,
                SkyR = skr, SkyG = skg, SkyB = skb, Stars = stars,
                HorR = horR, HorG = horG, HorB = horB, SunGlow = glow,
                HazeR = hr, HazeG = hg, HazeB = hb, HazeW = hw, HazeScale = hs,
                WaterR = wr, WaterG = wg, WaterB = wb });
        }

        // The dynamic day cycle's keyframes: Morning, Noon, a step towards
        // Golden hour, Golden hour, Sunset.
        static TodState[] DynamicKeys()
        {
            // A new array is built on each call, including a fresh 40% blend from Noon towards
            // Golden hour. The indices are positions in Presets, so inserting a preset shifts
            // which keyframes are read here.
            return new[] {
                Presets[2], Presets[3],
                BlendTod(Presets[3], Presets[4], 0.4f),
                Presets[4], Presets[5] };
        }

        // p runs 0..1 over the dynamic keys; with dusk, p past 1 ramps from
        // Sunset to Blue hour over DuskLength.
        public static TodState DynamicTod(float p, bool dusk = false, float stars = 1f)
        {
            // NaN reads as the start of the cycle.
            if (float.IsNaN(p)) p = 0f;
            if (dusk && p > 1f)
            {
                // Presets[6] (Blue hour) is copied into a local because TodState is a struct, so
                // overriding Stars leaves the shared table untouched. Example: p 1.125 gives t =
                // 0.125 / 0.25 = 0.5, halfway from Sunset to Blue hour, and p 1.25 or beyond holds
                // at Blue hour.
                TodState wk = Presets[6];
                wk.Stars = C(stars, 0f, 1f, 1f);
                return BlendTod(Presets[5], wk, Math.Min(1f, (p - 1f) / DuskLength));
            }
            // Without dusk, any p above 1 clamps to 1 and yields plain Sunset.
            p = Math.Min(1f, Math.Max(0f, p));
            TodState[] keys = DynamicKeys();
            // Example: p 0.6 gives x 2.4, so i is 2 and t 0.4, between the golden-hour step and
            // Golden hour. p 1 gives x 4, which the cap on i turns into i 3 with t 1, landing on
            // Sunset.
            float x = p * (keys.Length - 1);
            int i = Math.Min(keys.Length - 2, (int)x);
            return BlendTod(keys[i], keys[i + 1], x - i);
        }

        // Past sunset the stage reads Dusk.
        public static string DynamicStage(float p)
        {
            // It takes no dusk flag, so any p above 1.0001 reads Dusk.
            if (float.IsNaN(p)) p = 0f;
            if (p > 1.0001f) return "Dusk";
            // Rounds to the nearest of the five stages, with midpoints going to the even index. p
            // 0.6 gives 2.4 and Afternoon, p 0.625 gives 2.5 and also Afternoon, and p 0.875 gives
            // 3.5 and Sunset.
            int i = (int)Math.Round(Math.Min(1f, Math.Max(0f, p)) * (DynamicStages.Length - 1));
            return DynamicStages[i];
        }

        // NaN wanted passes the stock value through. The floor is the lower
        // of stock and 30deg, so a deeper stock elevation is never raised.
        public static float LightElevation(float stock, float wanted)
        {
            // Example: stock 60 with wanted 10 gives 30, stock 20 with wanted 10 gives 20, and
            // wanted 120 is capped to 90. A NaN stock counts as 90, so its floor is 30.
            if (float.IsNaN(stock)) stock = 90f;
            if (float.IsNaN(wanted)) return stock;
            return Math.Max(Math.Min(wanted, 90f), Math.Min(stock, 30f));
        }

        // Relative luminance of a scaled colour.
        public static float Luminance(float intensity, float r, float g, float b)
        {
            // The three weights sum to 1, so white at intensity 2 gives 2; negative intensity
            // counts as 0.
            return Math.Max(0f, intensity) * (0.2126f * r + 0.7152f * g + 0.0722f * b);
        }

        // Fraction our lighting removes vs. stock: 0 untouched, 1 pitch
        // black.
        public static float Darkening(float stockLum, float ourLum)
        {
            // Near-zero or NaN stock counts as untouched. Example: stock 1 and ours 0.25 give
            // 0.75, and ours brighter than stock clamps to 0.
            if (float.IsNaN(stockLum) || float.IsNaN(ourLum) || stockLum <= 0.0001f) return 0f;
            return Math.Min(1f, Math.Max(0f, 1f - ourLum / stockLum));
        }

        // How bright stock is, 0..1, ramping from 0.2 to 0.55 luminance.
        public static float StockBrightness(float stockLum)
        {
            // Example: 0.2 or less gives 0, 0.375 gives 0.5, and 0.55 or more gives 1.
            return float.IsNaN(stockLum) ? 0f : Math.Min(1f, Math.Max(0f, (stockLum - 0.2f) / 0.35f));
        }

        // The 0..1 gate, raised to at least the stock brightness.
        public static float LightGate(float sunGate, float stockLum)
        {
            // Example: sunGate 0.2 with stockLum 0.375 gives 0.5, so a bright stock scene keeps
            // the gate open even when the sun gate is low.
            return Math.Max(Math.Min(1f, Math.Max(0f, float.IsNaN(sunGate) ? 0f : sunGate)), StockBrightness(stockLum));
        }

        // Ball glow strength scaled by the gate; both clamped to 0..1 and
        // NaN reads as 0.
        public static float BallGlow(float strength, float sunGate)
        {
            // Example: strength 0.8 with sunGate 0.5 gives 0.4; a strength of 3 clamps to 1 first.
            float lift = Math.Min(1f, Math.Max(0f, float.IsNaN(sunGate) ? 0f : sunGate));
            return Math.Min(1f, Math.Max(0f, float.IsNaN(strength) ? 0f : strength)) * lift;
        }

        // The Toon keyword sets that have an emissive variant.
        static readonly string[][] ToonEmissiveBases = {
            new string[0],
            new[] { "_USE_1STAS2ND_ON" },
            new[] { "_TINTMASKENABLE_ON", "_USE_1STAS2ND_ON" },
            new[] { "_BLOATENABLE_ON", "_USE_1STAS2ND_ON" },
            new[] { "_ALPHACUTOFFENABLE_ON", "_BLOATENABLE_ON", "_USE_1STAS2ND_ON" },
        };

        // The Toon feature keywords considered when matching.
        static readonly string[] ToonFeatureKeywords = {
            "_UVMODE_WORLDSPACE", "_UVMODE_TRIPLANAR",
            "_USE_1STAS2ND_ON", "_USENORMALMAP_ON",
            "_ALPHACUTOFFENABLE_ON", "_TINTMASKENABLE_ON",
            "_BLOATENABLE_ON", "_SNOWENABLE_ON", "_FRESNELENABLE_ON",
        };

        // Given a material's enabled shader keywords, true when its Toon
        // feature keywords match one of the emissive sets exactly.
        public static bool ToonHasEmissiveVariant(IEnumerable<string> enabledKeywords)
        {
            // Keywords outside the feature list are dropped and duplicates collapse, so only the
            // feature subset is compared.
            HashSet<string> set = new HashSet<string>();
            foreach (string k in enabledKeywords)
            {
                if (Array.IndexOf(ToonFeatureKeywords, k) >= 0) set.Add(k);
            }
            foreach (string[] combo in ToonEmissiveBases)
            {
                // SetEquals ignores order but needs an exact match. The empty combo lets a
                // material with no feature keywords match, while _USE_1STAS2ND_ON together with
                // _USENORMALMAP_ON matches none.
                if (set.SetEquals(combo)) return true;
            }
            return false;
        }

        // Lamp envelope: rise over 'rise', hold, then fade linearly to zero
        // over the last part of the lifetime; gone at age >= dur. With
        // dur <= 0 only the rise applies.
        public static float Envelope(float age, float rise, float dur)
        {
            // NaN or negative age gives 0.
            if (float.IsNaN(age) || age < 0f) return 0f;
            // A non-positive rise means full strength at once.
            float up = rise > 0f ? Math.Min(1f, age / rise) : 1f;
            if (dur <= 0f) return up;
            if (age >= dur) return 0f;
            // The hold lasts until the larger of the rise and a quarter of dur, reusing
            // DuskLength. Example: rise 1 and dur 8 give a fade point of 2, so age 0.5 returns
            // 0.5, age 5 returns 1 - 3/6 = 0.5, and age 8 returns 0.
            float fade = Math.Max(rise, dur * DuskLength);
            float life = age <= fade ? 1f : 1f - ((age - fade) / Math.Max(0.0001f, dur - fade));
            return Math.Max(0f, Math.Min(up, life));
        }

        // Candle flicker: a product of two sines around 0.725.
        public static float Flicker(float age)
        {
            // Each sine lies in -1..1, so the product does too and the result stays within
            // 0.45..1; age 0 gives exactly 0.725.
            double n = Math.Sin(age * 83d) * Math.Sin(age * 47d + 1.3);
            return 0.725f + 0.275f * (float)n;
        }

        // Light pool scoring: priority × intensity × range, falling off with
        // squared distance; dead lights (intensity <= 0) score -1.
        public static float PoolScore(float intensity, float range, float distance, float priority)
        {
            // Example: priority 1, intensity 2 and range 10 at distance 10 give 20 / 2 = 10, and
            // at distance 0 the full 20. A zero or negative priority gives a score that PickBest
            // skips.
            return intensity > 0f ? priority * intensity * range / (1f + 0.01f * distance * distance) : -1f;
        }

        // Best-first slot assignment over scores[0..count): insertion sort
        // (later equal scores sink below earlier ones), capped at cap;
        // scores that are not positive are skipped. Writes the chosen
        // indices into outIdx[0..cap) and returns how many.
        public static int PickBest(float[] scores, int count, int cap, int[] outIdx)
        {
            // outIdx must hold at least cap entries; n counts filled slots, and outIdx[0..n) stays
            // sorted best first.
            int n = 0;
            for (int i = 0; i < count; i++)
            {
                // The negated test also drops NaN scores.
                if (!(scores[i] > 0f)) continue;
                // Once the slots are full, the candidate starts in the last slot, overwriting the
                // current worst.
                int j = n < cap ? n : cap - 1;
                // When full, a candidate no better than the current worst is rejected, so an equal
                // later score never displaces an earlier one.
                if (n == cap && scores[i] <= scores[outIdx[cap - 1]]) continue;
                if (n < cap) n++;
                // Strict comparison stops at equal scores, keeping earlier indices above later
                // ties. Example: scores 3, 5, 5, 1 with cap 2 end as indices 1, 2 and return 2,
                // index 0 having been pushed out by index 2.
                while (j > 0 && scores[outIdx[j - 1]] < scores[i]) { outIdx[j] = outIdx[j - 1]; j--; }
                outIdx[j] = i;
            }
            return n;
        }

        // Maps a key press and its modifiers to an action; a key set to 0
        // is off and an Alt chord never fires one. Caller filters key-down
        // only.
        public static KeyAct KeyAction(int key, bool shift, bool ctrl, bool alt, int toggleKey, int cycleKey,
            int fpKey = 0, int photoKey = 0)
        {
            // Alt or key 0 stops everything before any binding is checked.
            if (alt || key == 0) return KeyAct.None;
            // Tested first, so if the toggle and cycle keys are the same, a plain press toggles
            // and NextTime never fires for it.
            if (toggleKey != 0 && key == toggleKey && !shift && !ctrl) return KeyAct.Toggle;
            if (cycleKey != 0 && key == cycleKey)
            {
                // Shift with Ctrl on this key matches none of the three cases and falls through to
                // the later checks.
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
            // Photo mode: the photo key alone.
            if (photoKey != 0 && key == photoKey && !shift && !ctrl) return KeyAct.Photo;
            return KeyAct.None;
        }

        // Ordered by time of day; index 0 leaves the course's own lighting.
        public static readonly string[] PresetNames = { "Course's own", "Dawn", "Morning", "Noon", "Golden hour", "Sunset", "Blue hour", "Night" };
        /// <summary>
        /// Parallel to PresetNames, with eight entries each, and read by position in DynamicKeys
        /// and DynamicTod (indices 2 to 6). Each P entry passes through ClampTod when the table is
        /// built.
        /// </summary>
        public static readonly TodState[] Presets = {
            TodState.Neutral,
            //  disc  sun  rgb(sun)  amb  exp  sky  stars  haze  hazeW hazeS  water  horizon  glow
            P(  8, .6f, 1f,.72f,.55f, .7f, -.2f, 1f,.8f,.75f, 0f, 1f,.75f,.65f, .30f,.95f, 1f,.88f,.8f, 1f,1f,1f,1f), // Dawn
            P( 30, .85f,1f,.94f,.84f, .9f, -.05f, .95f,.97f,1f, 0f, .9f,.92f,1f, .15f,1f, .95f,.97f,1f, 1f,1f,1f,1f),   // Morning
            P( 70, 1f,1f,1f,1f, 1f, 0f, 1f,1f,1f, 0f, 1f,1f,1f, 0f,1f, 1f,1f,1f,1f,1f,1f,1f),                        // Noon
            P( 15, .75f,1f,.78f,.5f, .8f, -.1f, 1f,.82f,.62f, 0f, 1f,.78f,.55f, .35f,.92f, 1f,.85f,.7f, 1f,.86f,.72f, 1.3f), // Golden hour
            P( 3, .5f,1f,.5f,.3f, .6f, -.3f, .95f,.55f,.45f, 0f, .95f,.5f,.38f, .45f,.88f, .95f,.65f,.55f, 1f,.8f,.7f, 1.5f), // Sunset
            P(-4, .25f,.5f,.6f,1f, .5f, -.5f, .45f,.55f,.85f, .4f, .4f,.5f,.8f, .55f,.85f, .55f,.65f,.9f, 1f,1f,1f,1f),   // Blue hour
            P(-25,.08f,.35f,.45f,.9f, .25f, -1f, .15f,.2f,.45f, 1f, .15f,.2f,.4f, .65f,.8f, .3f,.4f,.75f, 1f,1f,1f,1f), // Night
        };
        // Stage wording for the dynamic day cycle.
        public static readonly string[] DynamicStages = { "Morning", "Noon", "Afternoon", "Golden hour", "Sunset" };
    }
}
