using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SBGVisuals
{
    /// <summary>
    /// Pure logic, free of Unity and engine types, so every number fed to the game can be checked
    /// without the engine.
    /// </summary>
    public static class Pure
    {
        // Grass slot budget and ring limit for the grass rings below.
        public const int GrassSlotCap = 1000;
        /// <summary>
        /// Stock ring lists longer than this are left as they are, and added fade rings stop once
        /// the list reaches this count.
        /// </summary>
        public const int GrassMaxRings = 12;
        /// <summary>
        /// The ball must go strictly faster than this before a trail is emitted; equal speed does
        /// not count.
        /// </summary>
        public const float TrailMinSpeed = 3f;
        public const float TrailJump = 5f;
        /// <summary>Cloud opacity at full strength.</summary>
        public const float CloudMaxStrength = 0.4f;
        public const float CloudSunFadeDeg = 8f;
        public const float WaterSunFadeDeg = 6f;

        /// <summary>Map the UI enum to a render count. Off means no interposition at all.</summary>
        public static int? QueuedFrames(QueuedFramesMode m)
        {
            // Off, and any value other than One, Two or Three, gives null.
            switch (m)
            {
                case QueuedFramesMode.One: return 1;
                case QueuedFramesMode.Two: return 2;
                case QueuedFramesMode.Three: return 3;
                default: return null;
            }
        }

        /// <summary>Relative tolerance, so the same tuning works whatever the stock value is.</summary>
        public static bool Same(double a, double b)
        {
            // Below magnitude 1 the tolerance is an absolute 1e-4; above it, it is relative. For
            // example, at a = 5000, values within 0.5 count as the same.
            double m = Math.Max(1.0, Math.Abs(a));
            return Math.Abs(a - b) <= 1e-4 * m;
        }

        public static bool IsIdentity(double scale) { return Same(scale, 1.0); }

        /// <summary>
        /// Clamp into [lo,hi], or return the fallback for anything that isn't a number.
        /// </summary>
        public static float Clamp(float v, float lo, float hi, float fallback)
        {
            // Math.Max and Math.Min pass NaN through, so non-numbers are caught first. Infinities
            // get the fallback rather than a bound.
            if (float.IsNaN(v) || float.IsInfinity(v)) return fallback;
            return Math.Min(hi, Math.Max(lo, v));
        }

        /// <summary>Modded values add on top of what the scene had; a zero delta touches nothing.</summary>
        public static float Add(float stock, float delta, float lo, float hi)
        {
            // A delta within 1e-4 of zero returns stock exactly, unclamped, so a neutral setting
            // never pulls an out-of-range stock value into range.
            if (Same(delta, 0.0)) return stock;
            // A NaN delta fails Same, adds nothing, but still clamps the stock. An infinite delta
            // makes the sum infinite, so stock comes back.
            return Clamp(stock + (float.IsNaN(delta) ? 0f : delta), lo, hi, stock);
        }

        /// <summary>
        /// Fog state for the globals, without touching the keyword or mode (other renderers read those).
        /// Returns (start, invRange).
        /// </summary>
        public static (float start, float invRange) FogParams(bool fogOn, float start, float end)
        {
            // Off is the start=far form.
            if (!fogOn || float.IsNaN(start) || float.IsNaN(end)) return (1e9f, 0f);
            // A zero or negative range gives a near-vertical ramp: fog is full within about 1e-6
            // past start.
            if (end <= start) return (start, 1e6f);
            // For example, start 20 and end 120 give invRange 0.01.
            return (start, 1f / (end - start));
        }

        /// <summary>
        /// Linear fog's factor at an object's eye depth: 1 is the colour unchanged.
        /// </summary>
        public static float FogKeep(float eyeDepth, float start, float invRange)
        {
            // A NaN depth reads as fully fogged.
            if (float.IsNaN(eyeDepth)) return 0f;
            // For example, start 20, invRange 0.01 and depth 70 keep 0.5. The off form (1e9, 0)
            // keeps 1 at every depth.
            return 1f - Math.Min(1f, Math.Max(0f, (eyeDepth - start) * invRange));
        }

        /// <summary>
        /// How much a 0..2 control drives its effect: nothing while a hazard is active.
        /// </summary>
        public static float EffectWeight(float strength, bool hazardActive)
        {
            // A hazard wins over any strength.
            if (hazardActive) return 0f;
            // NaN or infinite strength gives 0.
            return Clamp(strength, 0f, 2f, 0f);
        }

        /// <summary>
        /// How much a screen point is looking at the sun: 1 while its viewport point is on screen,
        /// fading to 0 over 0.3 UV past the edge; 0 behind the camera.
        /// </summary>
        public static float SunVisibility(float vx, float vy, float vz)
        {
            // vz at or below zero means the point is behind the camera.
            if (float.IsNaN(vx) || float.IsNaN(vy) || float.IsNaN(vz) || vz <= 0f) return 0f;
            // Chebyshev distance in UV, past the screen edge.
            float d = Math.Max(Math.Abs(vx - 0.5f), Math.Abs(vy - 0.5f)) * 2f - 1f;
            // d is 0 at the screen edge, and 0.6 is the 0.3 UV fade doubled to match the doubled
            // distance. For example, vx = 1.15 (0.15 UV past the right edge) gives d = 0.3 and
            // visibility 0.5.
            return 1f - Math.Min(1f, Math.Max(0f, d / 0.6f));
        }

        /// <summary>
        /// The water surface height: among the scene's water planes, the highest one below the
        /// camera, or -1e9 when there is none. NaNs lose every comparison.
        /// </summary>
        public static float WaterPlaneHeight(IReadOnlyList<float> planes, float cameraY)
        {
            // The -1e9 sentinel also comes back for a null or empty list.
            float best = -1e9f;
            if (planes == null) return best;
            for (int i = 0; i < planes.Count; i++)
            {
                float p = planes[i];
                // A plane exactly at camera height does not count, because the comparison is
                // strict.
                if (!float.IsNaN(p) && p < cameraY && p > best) best = p;
            }
            return best;
        }

        /// <summary>
        /// Shadow atlas resolution: the wanted value clamped to 256..8192 and rounded up to a
        /// power of two. Only ever raises the stock resolution.
        /// </summary>
        public static int ShadowRes(int stock, int wanted)
        {
            // Clamping first bounds the doubling loop, and since 8192 is a power of two, p never
            // exceeds it. For example, wanted 3000 gives 4096.
            int w = Math.Min(8192, Math.Max(256, wanted));
            int p = 256;
            while (p < w) p <<= 1;
            // A stock value above 8192, or one that is not a power of two, is kept as it is.
            return Math.Max(stock, p);
        }

        /// <summary>Shadow distance: raise only, capped sensibly, never NaN/negative.</summary>
        public static float ShadowDistance(float stock, float wanted)
        {
            // A NaN or infinite wanted value falls back to stock. The 1000 cap never lowers a
            // larger stock distance.
            return Math.Max(stock, Clamp(wanted, 1f, 1000f, stock));
        }

        /// <summary>
        /// Rescale a cascade split that was stock-relative, so the fractions keep meaning what they meant.
        /// </summary>
        public static float RescaleSplit(float split, float stockDist, float newDist)
        {
            // Rescales only when the distance grows from a positive stock value. A NaN new
            // distance fails the test and keeps the split.
            if (!(newDist > stockDist) || stockDist <= 0f) return split;
            // For example, split 0.2 at stock 50 becomes 0.1 at 100, which keeps the same world
            // distance of 10.
            return Clamp(split * stockDist / newDist, 0.001f, 0.99f, split);
        }

        /// <summary>
        /// The overview camera's value: at least the given maximum while flying over, the normal value otherwise.
        /// </summary>
        public static float FlyoverValue(bool flyover, float normal, float max)
        {
            return flyover ? Math.Max(normal, max) : normal;
        }

        /// <summary>
        /// Worst-case tile count for a grass ring between near and far.
        /// </summary>
        public static double WorstCaseTiles(double near, double far, double tile)
        {
            // Both radii are padded by 2 + tile so partly covered tiles count. The result is
            // annulus area over tile area.
            double half = far + 2.0 + tile;
            double inner = Math.Max(0.0, near - 2.0 - tile);
            return Math.PI * (half * half - inner * inner) / (tile * tile);
        }

        /// <summary>
        /// A wanted grass radius, capped so the worst case still fits the slot budget.
        /// Capped, never rejected, and never below the stock radius.
        /// </summary>
        public static float ClampGrassFar(float near, float wantedFar, float tile, float stockFar)
        {
            // A non-positive or NaN tile, or a NaN radius, keeps the stock radius.
            if (!(tile > 0f) || float.IsNaN(wantedFar) || float.IsNaN(near)) return stockFar;
            double inner = Math.Max(0f, near - 2f - tile);
            // This is WorstCaseTiles solved for far with the count set to GrassSlotCap. For
            // example, tile 4 and near 0 give sqrt(16000/π) - 6 ≈ 65.4.
            double cap = Math.Sqrt((double)GrassSlotCap * tile * tile / Math.PI + inner * inner) - 2.0 - tile;
            // The stock radius is the floor even when it already exceeds the budget.
            cap = Math.Max(cap, stockFar);
            return (float)Math.Min(wantedFar, cap);
        }

        /// <summary>
        /// Which of the terrain layers count as rough: a layer whose name tokens hold one of the
        /// words, unless it also holds a never-rough word. With no named match, the layers at the
        /// highest stock height are rough when the heights differ enough.
        /// </summary>
        public static bool[] RoughLayers(IReadOnlyList<string> names, IReadOnlyList<float> stock, IReadOnlyList<string> words)
        {
            // At most four layers are judged, and the result has no entry past them.
            int n = Math.Min(4, Math.Min(names.Count, stock.Count));
            var rough = new bool[n];
            bool named = false;
            for (int i = 0; i < n; i++)
            {
                // Flat or infinite layers are never rough.
                if (stock[i] <= 0.0001f || float.IsInfinity(stock[i])) continue;
                var toks = NameTokens(names[i]);
                // Never-rough always wins.
                if (toks.Exists(x => Array.IndexOf(RoughNever, x) >= 0)) continue;
                // Tokens are lower-case, so only lower-case words can match, and they must match a
                // whole token.
                foreach (var w in words)
                    if (toks.Contains(w)) { rough[i] = true; named = true; break; }
            }
            // A single named match turns the height fallback off entirely.
            if (named) return rough;

            // Fallback: the highest layers, only when the heights really differ.
            float max = 0f, min = float.MaxValue;
            for (int i = 0; i < n; i++)
                if (stock[i] > 0.0001f && !float.IsInfinity(stock[i]))
                {
                    max = Math.Max(max, stock[i]);
                    min = Math.Min(min, stock[i]);
                }
            // The fallback needs the lowest height below 95% of the highest. For example, 0.5 and
            // 0.52 give nothing, while 0.3 and 0.5 mark the 0.5 layers.
            if (max <= 0f || !(min < max * 0.95f)) return rough;
            for (int i = 0; i < n; i++)
                rough[i] = stock[i] >= max - 1e-4f && stock[i] > 0.0001f;
            return rough;
        }

        /// <summary>The heights actually written: stock everywhere, times mult on the rough layers. Never lowers.</summary>
        public static float[] LayerHeights(IReadOnlyList<float> stock, IReadOnlyList<bool> rough, float mult)
        {
            // A NaN or out-of-range multiplier becomes 1..2.5, and NaN becomes 1.
            float m = Clamp(mult, 1f, 2.5f, 1f);
            var w = new float[stock.Count];
            for (int i = 0; i < w.Length; i++)
            {
                float v = stock[i];
                // Layers past the end of the rough list count as not rough.
                float k = i < rough.Count && rough[i] && v > 0f && !float.IsInfinity(v) ? v * m : v;
                w[i] = float.IsNaN(k) || k < v ? v : k;
            }
            return w;
        }

        /// <summary>
        /// One grass ring: radii Near to Far, with its segment count, density and blade thickness.
        /// </summary>
        public readonly struct GrassRing
        {
            public readonly int Segments, Density;
            public readonly float Thickness, Near, Far;
            public GrassRing(int segments, int density, float thickness, float near, float far)
            {
                Segments = segments;
                Density = density;
                Thickness = thickness;
                Near = near;
                Far = far;
            }
        }

        private static bool RingOk(GrassRing r)
        {
            // A valid ring has positive counts and thickness, finite radii, and 0 <= Near < Far.
            return r.Density >= 1 && r.Segments >= 1
                && !float.IsNaN(r.Thickness) && !float.IsInfinity(r.Thickness) && r.Thickness > 0f
                && !float.IsNaN(r.Near) && !float.IsNaN(r.Far) && !float.IsInfinity(r.Near) && !float.IsInfinity(r.Far)
                && r.Near >= 0f && r.Far > r.Near;
        }

        /// <summary>
        /// Grass rings after the modded distance and density, each radius capped to the slot budget.
        /// Malformed or overlapping stock, or more rings than the limit, leaves stock untouched.
        /// Past the last ring, extra rings out to the fade end thin out with distance and grow thicker.
        /// </summary>
        public static GrassRing[] BuildGrassRings(IReadOnlyList<GrassRing> stock, float tile, float densityMul, float scale, float fadeEnd)
        {
            // Copied first, so every early return hands back a new array equal to stock, not the
            // caller's list.
            var stockOut = new GrassRing[stock.Count];
            for (int i = 0; i < stockOut.Length; i++) stockOut[i] = stock[i];
            if (stockOut.Length == 0 || stockOut.Length > GrassMaxRings || !(tile > 0f) || float.IsInfinity(tile)) return stockOut;
            for (int i = 0; i < stockOut.Length; i++)
                if (!RingOk(stockOut[i]) || (i > 0 && stockOut[i].Near < stockOut[i - 1].Far - 1e-3f)) return stockOut;

            // NaN and out-of-range settings become 1, so density and radius never shrink.
            float dm = Clamp(densityMul, 1f, 2f, 1f);
            float scl = Clamp(scale, 1f, 3f, 1f);
            var rings = new List<GrassRing>();
            float prevFar = 0f;
            for (int i = 0; i < stockOut.Length; i++)
            {
                var s = stockOut[i];
                // After the first ring, each near is the previous far, so the rings stay
                // contiguous even when capping shortened one.
                float near = i == 0 ? s.Near * scl : prevFar;
                // The ring stays at least 0.5 wide even if the budget cap falls below its near
                // radius.
                float far = Math.Max(near + 0.5f, ClampGrassFar(near, s.Far * scl, tile, s.Far));
                // Rounding is to even, so 10 × 1.25 gives 12. Max keeps the result from ever
                // dropping below stock.
                int den = Math.Max(s.Density, (int)Math.Round(s.Density * (double)dm));
                rings.Add(new GrassRing(s.Segments, den, s.Thickness, near, far));
                prevFar = far;
            }
            // A NaN fade end becomes 0, which adds no rings.
            float fe = Clamp(fadeEnd, 0f, 250f, 0f);
            var last = rings[rings.Count - 1];
            float lastFar = last.Far;
            // Extra rings are added only when the fade end lies more than 4 past the last ring.
            if (fe > lastFar + 4f)
            {
                float span = fe - lastFar;
                // Each step is at least 10, otherwise a sixth of the span. For example, last far
                // 40 and fade end 130 give span 90 and step 15.
                float step = Math.Max(10f, span / 6f);
                int den = last.Density;
                float far;
                for (float near = lastFar; near < fe - 0.5f && rings.Count < GrassMaxRings; near = far)
                {
                    // Passing near as the stock floor makes a budget cap below near return near,
                    // which the next check stops.
                    far = ClampGrassFar(near, Math.Min(fe, near + step), tile, near);
                    // Stops once the budget allows less than 1 unit of width.
                    if (!(far > near + 1f)) break;
                    float t = (0.5f * (near + far) - lastFar) / span;
                    // t is the ring midpoint's fraction of the span. At t = 1 the density is about
                    // 0.032 of the last ring's. It never rises above the previous ring and never
                    // drops below 1.
                    int d = Math.Max(1, Math.Min(den, (int)Math.Round(last.Density * Math.Pow(1.0 - 0.9 * t, 1.5))));
                    // Thickness grows with the square root of the density drop and is capped at
                    // 3×. For example, density 100 falling to 25 doubles it.
                    float th = Math.Min(last.Thickness * 3f, last.Thickness * (float)Math.Sqrt(last.Density / (double)d));
                    rings.Add(new GrassRing(last.Segments, d, th, near, far));
                    den = d;
                }
            }
            return rings.ToArray();
        }

        /// <summary>
        /// Outline width in texels for the depth-edge shader: the knob's pixels, scaled by the
        /// depth buffer's density against the screen.
        /// </summary>
        public static float OutlineTexels(float widthPx, int depthWidth, int screenWidth)
        {
            // A missing or zero size counts as density 1.
            float density = screenWidth > 0 && depthWidth > 0 ? (float)depthWidth / screenWidth : 1f;
            // For example, 2 px with a 960-wide depth buffer on a 1920-wide screen gives 1 texel.
            // The result is never below 1.
            return Math.Max(1f, (float)Math.Round(Clamp(widthPx, 0.5f, 3f, 1f) * Clamp(density, 0.25f, 4f, 1f)));
        }

        /// <summary>
        /// Artist names to lower-case words: runs of non-letters separate, and lower-to-UPPER
        /// boundaries split CamelCase, so identifiers decompose the way people write them.
        /// </summary>
        public static List<string> NameTokens(string name)
        {
            var res = new List<string>();
            if (string.IsNullOrEmpty(name)) return res;
            var cur = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                // Digits and punctuation split, so "Grass2Rough" gives grass and rough.
                if (!char.IsLetter(c)) { FlushToken(res, cur); continue; }
                // Only a lower-to-upper step splits: "roughGrass" gives rough and grass, while
                // "HDRGrass" stays "hdrgrass".
                if (char.IsUpper(c) && cur.Length > 0 && char.IsLower(name[i - 1])) FlushToken(res, cur);
                cur.Append(char.ToLowerInvariant(c));
            }
            FlushToken(res, cur);
            return res;
        }

        private static void FlushToken(List<string> res, StringBuilder cur)
        {
            if (cur.Length == 0) return;
            res.Add(cur.ToString());
            cur.Clear();
        }

        /// <summary>
        /// Parse a comma/space separated reflection keyword string: lower-cased, deduped,
        /// sane lengths, bounded count. Matching is by whole name tokens, not substrings.
        /// </summary>
        public static string[] ParseKeywords(string csv)
        {
            var list = new List<string>();
            if (csv == null) return list.ToArray();
            // Semicolons also split.
            foreach (var part in csv.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string k = part.Trim().ToLowerInvariant();
                    // Keywords must be 2 to 24 characters. Duplicates are dropped after
                    // lower-casing, and only the first 32 distinct ones are kept.
                    if (k.Length >= 2 && k.Length <= 24 && !list.Contains(k) && list.Count < 32) list.Add(k);
            }
            return list.ToArray();
        }

        // Terrain layer words that are never rough.
        private static readonly string[] RoughNever = { "green", "fairway", "tee", "fringe", "sand", "bunker", "path", "cart" };

        // Name words that never get screen-space reflections.
        private static readonly string[] SsrNever = { "water", "ocean", "sea", "lake", "pond", "river", "lava", "fog", "hazard" };

        /// <summary>
        /// Is this renderer worth screen-space reflections, judged by its material
        /// and shader NAMES. Any word on the never-list wins, then any keyword matching
        /// a whole name token (optionally plural) opts the object in.
        /// </summary>
        public static bool SsrReflective(string material, string shader, IReadOnlyList<string> keywords)
        {
            // Camera-fade shaders are matched before tokenizing.
            if ((shader ?? "").IndexOf("CameraFade", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            var m = NameTokens(material);
            var s = NameTokens(shader);
            // The never-list checks whole tokens. The water substring check after them also
            // catches names like "Underwater".
            foreach (var t in m)
                if (Array.IndexOf(SsrNever, t) >= 0) return false;
            foreach (var t in s)
                if (Array.IndexOf(SsrNever, t) >= 0) return false;
            // Anything named water, also inside longer names, is left alone.
            if ((material ?? "").IndexOf("water", StringComparison.OrdinalIgnoreCase) >= 0
                || (shader ?? "").IndexOf("water", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            // A keyword matches a token equal to it or to it plus "s", so "tree" matches "trees",
            // but "trees" does not match "tree".
            foreach (var k in keywords)
                foreach (var toks in new[] { m, s })
                    foreach (var t in toks)
                        if (t == k || t == k + "s") return true;
            return false;
        }

        /// <summary>
        /// Dynamic grading progress: 0 until teed off after the hole event, then the time since the
        /// tee-off stamp over the duration, capped at maxProgress.
        /// </summary>
        public static float DynamicProgress(bool teedOff, double now, double teeoffStamp, double holeEventTime, double durationSeconds, double maxProgress = 1.0)
        {
            // Progress stays 0 when the tee-off stamp is not after the hole event.
            if (!teedOff || double.IsNaN(now) || double.IsNaN(teeoffStamp) || teeoffStamp <= holeEventTime)
                return 0f;
            // Durations of 1 second or less, or infinite ones, give 0.
            if (!(durationSeconds > 1.0) || double.IsInfinity(durationSeconds)) return 0f;
            // For example, 60 s into a 240 s duration gives 0.25. A time before the stamp gives 0.
            return (float)Math.Min(maxProgress, Math.Max(0.0, (now - teeoffStamp) / durationSeconds));
        }

        public static double DynamicDuration(float configSeconds, int par)
        {
            // A missing or non-positive setting gives 30 s per par (par 4 gives 120), or 240 s
            // when par is unknown. Set values are capped at an hour.
            if (!(configSeconds > 0f) || float.IsNaN(configSeconds))
                return par > 0 ? par * 30.0 : 240;
            return Math.Min(configSeconds, 3600f);
        }

        /// <summary>
        /// A haze target stacked on the stock value: NaN leaves stock untouched, the far end never
        /// extends past stock, the start never passes the end, and each colour channel is clamped.
        /// </summary>
        public static HazeValues ClampHaze(HazeValues stock, HazeValues wanted)
        {
            if (float.IsNaN(wanted.Start) || float.IsNaN(wanted.End) || float.IsNaN(wanted.A))
                return stock;
            // The far end and the start can only move in from stock, and alpha can only rise,
            // capped at 1.
            float e = Math.Min(wanted.End, stock.End);
            float s = Math.Min(Math.Min(wanted.Start, stock.Start), e);
            float a = Math.Min(1f, Math.Max(wanted.A, stock.A));
            // Each colour channel falls back to stock on its own.
            return new HazeValues(s, e, Clamp(wanted.R, 0f, 1f, stock.R),
                Clamp(wanted.G, 0f, 1f, stock.G), Clamp(wanted.B, 0f, 1f, stock.B), a);
        }

        /// <summary>
        /// Haze distances under a ceiling (default 900). At or above 5000 the ceiling steps out.
        /// </summary>
        public static void HazeDistances(float stockStart, float stockEnd, float startScale,
            float endScale, float todScale, float maxEnd, out float start, out float end)
        {
            // The scales are applied unclamped. Only the ceiling below bounds them.
            end = stockEnd * endScale * todScale;
            start = stockStart * startScale * todScale;
            float ceil = Clamp(maxEnd, 150f, 5000f, 900f);
            // A NaN ceiling becomes 900. Values of 5000 or more leave the distances uncapped.
            if (ceil >= 5000f) return;
            end = Math.Min(end, ceil);
            // The start stays at or below 35% of the end. For example, end 900 allows a start of
            // at most 315.
            start = Math.Min(start, 0.35f * end);
        }

        /// <summary>
        /// How far geometry leans into the wind, as world XZ offsets: up to maxLateral, reached at
        /// wind speed max. NaN or flat wind gives nothing.
        /// </summary>
        public static void WindSlant(float wx, float wz, float max, float maxLateral, out float vx, out float vz)
        {
            vx = vz = 0f;
            if (float.IsNaN(wx) || float.IsNaN(wz) || !(max > 0f)) return;
            float mag = (float)Math.Sqrt(wx * wx + wz * wz);
            if (!(mag > 0.0001f)) return;
            // For example, wind (3, 4), max 10 and maxLateral 2 give (0.6, 0.8), a slant of length
            // 1.
            float scale = maxLateral * Math.Min(1f, mag / max) / mag;
            vx = wx * scale;
            vz = wz * scale;
        }

        /// <summary>Exponential approach; secs=0 snaps.</summary>
        public static float Smooth(float cur, float target, float dt, float secs)
        {
            // The approach is frame-rate independent. With dt equal to secs, it covers about 63%
            // of the gap.
            if (secs <= 0f) return target;
            if (dt <= 0f) return cur;
            return cur + (target - cur) * (1f - (float)Math.Exp(-dt / secs));
        }

        public static bool TrailEmit(float speed, bool ballHidden, bool hazardActive, float ballY, float surfaceY)
        {
            return speed > TrailMinSpeed && !ballHidden && !hazardActive && !(ballY < surfaceY);
        }

        /// <summary>A per-frame hop this big is a teleport or a respawn, not motion worth a streak.</summary>
        public static bool TrailTeleport(float dist) { return dist > TrailJump || float.IsNaN(dist); }

        /// <summary>
        /// Water ray hit below the camera (ray-plane). On miss (parallel, above the plane,
        /// NaN) <c>t</c> is 0.
        /// </summary>
        public static bool WaterRayHit(float camY, float dirY, float planeY, out float t)
        {
            t = 0f;
            if (float.IsNaN(camY) || float.IsNaN(dirY) || float.IsNaN(planeY)) return false;
            // The camera must be strictly above the plane, and the ray must point down by more
            // than 1e-4.
            if (!(camY > planeY) || !(dirY < -1e-4f)) return false;
            // For example, camY 10, plane 0 and dirY -0.5 give t = 20.
            t = (planeY - camY) / dirY;
            return t > 0f && !float.IsNaN(t);
        }

        /// <summary>
        /// Sun level: a smoothstep of sun elevation over the given fade window, times the sun
        /// intensity clamped to 0..1. 0 at or below the horizon, 1 at or above the fade.
        /// </summary>
        public static float SunLevel(float elevationDeg, float sunIntensity, float fadeDeg)
        {
            if (float.IsNaN(elevationDeg) || float.IsNaN(sunIntensity) || !(fadeDeg > 0f)) return 0f;
            // For example, elevation 4 with fade 8 gives t = 0.5, smoothstep 0.5.
            float t = Math.Min(1f, Math.Max(0f, elevationDeg / fadeDeg));
            return t * t * (3f - 2f * t) * Math.Min(1f, Math.Max(0f, sunIntensity));
        }

        /// <summary>
        /// Cloud shade multiplier: 1 = no cloud, 1 - CloudMaxStrength = fully overcast.
        /// </summary>
        public static float CloudShade(float coverage, float strength, float fade)
        {
            // Strength is capped at 0.4, so the shade never falls below 0.6. For example, coverage
            // 0.5, strength 0.4 and fade 1 give 0.8.
            float s = Clamp(strength, 0f, CloudMaxStrength, 0f);
            float c = Clamp(coverage, 0f, 1f, 0f);
            float f = Clamp(fade, 0f, 1f, 0f);
            return 1f - s * c * f;
        }

        /// <summary>
        /// Fragments that match as case-insensitive substrings anywhere in the name.
        /// </summary>
        private static readonly string[] WaterDenied = { "alpha", "transp", "depth", "clarity", "refract", "foam", "opac", "fade", "cutoff", "blend", "zwrite", "surface", "cull", "dist", "absor", "murk", "turb", "visib", "mask" };

        /// <summary>
        /// Whether a water property name may be touched: a non-denied name in the allowlist.
        /// The deny check runs first and is case-insensitive; the allowlist match is exact.
        /// </summary>
        public static bool WaterPropAllowed(string name, IEnumerable<string> allowlist)
        {
            // Deny fragments match any case, but allowlist entries must match exactly, including
            // case.
            if (string.IsNullOrEmpty(name)) return false;
            foreach (var d in Pure.WaterDenied)
                if (name.IndexOf(d, StringComparison.OrdinalIgnoreCase) >= 0) return false;
            foreach (var a in allowlist)
                if (String.Equals(a, name, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// Cloud drift speed: a base drift from the speed setting, plus the wind scaled by
        /// wind/max when following it. NaN wind or a non-positive max keeps the base drift.
        /// </summary>
        public static void CloudDrift(float wx, float wz, float max, float speed, bool follow,
            out float vx, out float vz)
        {
            // Base drift has a fixed direction. For example, speed 4 gives (1, 0.32).
            const float along = 0.25f, lateral = 0.08f;
            float b = Clamp(speed, 0f, 10f, 0f);
            vx = along * b;
            vz = lateral * b;
            if (!follow || float.IsNaN(wx) || float.IsNaN(wz) || !(max > 0f)) return;
            // The wind term is not capped, so wind above max drifts faster than b.
            vx += wx / max * b;
            vz += wz / max * b;
        }

        /// <summary>
        /// Parse a per-surface factor spec: "surface=f1,f2;surface2=...". Values are clamped
        /// into [0,4]; malformed entries and non-finite values are skipped, and surfaces with no
        /// values left are omitted. Later duplicates of a surface replace earlier ones.
        /// </summary>
        public static Dictionary<string, float[]> ParseFactors(string text)
        {
            var res = new Dictionary<string, float[]>(StringComparer.Ordinal);
            if (text == null || string.IsNullOrWhiteSpace(text)) return res;
            foreach (var entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                // An entry with no '=' or an empty name is skipped. A name with no parseable
                // values is dropped below.
                if (eq <= 0) continue;
                var vals = new List<float>();
                foreach (var raw in entry.Substring(eq + 1).Split(','))
                {
                    float v;
                    // The invariant culture means "0.5" parses everywhere, while "0,5" splits into
                    // 0 and 5.
                    if (!float.TryParse(raw.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                        continue;
                    if (float.IsNaN(v) || float.IsInfinity(v)) continue;
                    // For example, 7 becomes 4 and -1 becomes 0.
                    vals.Add(Math.Max(0f, Math.Min(4f, v)));
                }
                // Names are trimmed and compared case-sensitively.
                if (vals.Count > 0) res[entry.Substring(0, eq).Trim()] = vals.ToArray();
            }
            return res;
        }
    }
}
