/*
 * Turns readback arrays into statistics and text verdicts: accumulation ages from an 8-bit buffer,
 * velocity from half-float pairs, and luma change plus a global translation between two frames.
 * Half floats are decoded through a lazily built table filled by Fsr3Math.HalfToFloat.
 * CancellationVerdict and JitterVerdict test measured motion against candidate jitter-step cases
 * and return labelled sentences. Overall reads those sentences by prefix and substring, so their
 * wording is coupled to it.
 */
using System;
using System.Globalization;
using System.Text;

namespace SBGVisuals
{
    /// Pure analysis behind the FSR 3 diagnostic: readback data in, labelled verdicts out.
    public static class Fsr3Diag
    {
        /// <summary>
        /// Cached decode table shared by every analysis; it is null until the first HalfLut call.
        /// </summary>
        private static float[] halfLut;

        /// Decode LUT for half floats, built once from Fsr3Math.HalfToFloat.
        public static float[] HalfLut()
        {
            // Built lazily on first use.
            var lut = halfLut;
            // No lock is taken: concurrent first calls may each build a table, the last assignment
            // is kept, and all the tables have the same contents.
            if (lut != null)
                return lut;
            // 65536 entries cover every ushort, so any raw half, including NaN and infinity
            // patterns, indexes the table directly.
            lut = new float[65536];
            for (int i = 0; i < 65536; i++)
                lut[i] = Fsr3Math.HalfToFloat((ushort)i);
            halfLut = lut;
            return lut;
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the locale.
        /// </summary>
        private static string F(float v, int d = 2) { return v.ToString("F" + d, CultureInfo.InvariantCulture); }

        public sealed class AccReport
        {
            public int Count;
            public float Min;
            public float Max;
            public float Mean;
            public float Young;   // fraction below 0.5
            public float Mid;     // fraction in [0.5, 0.83)
            public float Old;     // fraction in [0.83, 1]
            public string[] Grid = new string[0];
        }

        /// Accumulation grid plus the three buckets that describe whether FSR 3.1's
        /// history behaved. Row 0 of the report is the top of the picture.
        public static AccReport AnalyzeAccumulation(byte[] r8, int w, int h, int stride, int cols, int rows, bool rowZeroIsBottom)
        {
            // One byte per pixel; the length check uses long against overflow.
            if (r8 == null || w <= 0 || h <= 0 || stride <= 0 || cols <= 0 || rows <= 0 || r8.Length < (long)w * h)
                return null;
            // Min starts at 1 and Max at 0, so the first sample replaces both.
            var a = new AccReport { Min = 1f, Max = 0f };
            var sum = new float[cols * rows];
            var cnt = new int[cols * rows];
            int young = 0, mid = 0, old = 0;
            double total = 0;
            for (int y = 0; y < h; y += stride)
            {
                int row = Math.Min(rows - 1, y * rows / h);
                for (int x = 0; x < w; x += stride)
                {
                    // The byte maps to 0..1: 212 gives 0.831 and counts as old, while 211 gives
                    // 0.827 and counts as mid.
                    float v = r8[y * w + x] / 255f;
                    a.Count++; total += v;
                    if (v < a.Min) a.Min = v;
                    if (v > a.Max) a.Max = v;
                    if (v < 0.5f) young++;
                    else if (v < 0.83f) mid++;
                    else old++;
                    // The column is proportional to x and capped at the last column, as the row
                    // is.
                    int cell = row * cols + Math.Min(cols - 1, x * cols / w);
                    sum[cell] += v; cnt[cell]++;
                }
            }
            if (a.Count == 0)
                return null;
            a.Mean = (float)(total / a.Count);
            a.Young = (float)young / a.Count;
            a.Mid = (float)mid / a.Count;
            a.Old = (float)old / a.Count;
            a.Grid = new string[rows];
            for (int r = 0; r < rows; r++)
            {
                int src = rowZeroIsBottom ? rows - 1 - r : r;
                var line = new StringBuilder(cols);
                for (int c = 0; c < cols; c++)
                {
                    int cell = src * cols + c;
                    // 1..3 = the interval of the cell's mean value
                    // (<0.5, [0.5, 0.83), >=0.83). Blank = no pixel sampled there.
                    line.Append(cnt[cell] == 0 ? ' ' : AgeChar(sum[cell] / cnt[cell]));
                }
                a.Grid[r] = line.ToString();
            }
            return a;
        }

        public static char AgeChar(float stored)
        {
            // The same thresholds as the Young/Mid/Old buckets, applied here to a cell mean.
            return stored < 0.5f ? '1' : (stored < 0.83f ? '2' : '3');
        }

        /// Velocity box statistics over the finite samples.
        public sealed class VelReport
        {
            public int Count;
            public int Bad;
            public float MedianX;
            public float MedianY;
            public float MeanX;
            public float MeanY;
            public float Moving005;   // fraction above 0.05 px
            public float Moving05;    // fraction above 0.5 px
        }

        /// <summary>
        /// Whether the history is accumulating, from the accumulation buckets.
        /// </summary>
        public static string AccumulationVerdict(AccReport a)
        {
            // Old is tested first. Both fractions cannot reach 0.6 together, since the three
            // buckets sum to 1. Young 0.3 with Old 0.4 yields "MIXED (30% young, 40% old)".
            return a.Old >= 0.6f ? "history ACCUMULATING (most pixels carry 3+ frames)"
                : (a.Young >= 0.6f ? "history REJECTED or reset (most pixels carry at most 1 frame)"
                : "history MIXED (" + F(a.Young * 100, 0) + "% young, " + F(a.Old * 100, 0) + "% old): look at the grid for where it is rejected");
        }

        public static VelReport AnalyzeVelocity(ushort[] rg, int w, int h, int stride, float renderW, float renderH)
        {
            // Two halves per pixel (red and green), unlike the four-component layout read by
            // AnalyzeMotion.
            if (rg == null || w <= 0 || h <= 0 || stride <= 0 || rg.Length < (long)w * h * 2)
                return null;
            var lut = HalfLut();
            // Sized to the number of sampled positions, ceil(h/stride) × ceil(w/stride): 1080 rows
            // at stride 4 give 270 rows of samples.
            var samples = new float[((h + stride - 1) / stride) * ((w + stride - 1) / stride)];
            var samplesY = new float[samples.Length];
            var v = new VelReport();
            int n = 0, moving005 = 0, moving05 = 0;
            double sumX = 0, sumY = 0;
            for (int y = 0; y < h; y += stride)
            {
                for (int x = 0; x < w; x += stride)
                {
                    int o = (y * w + x) * 2;
                    float mx = lut[rg[o]] * renderW;
                    float my = lut[rg[o + 1]] * renderH;
                    // Non-finite samples are only counted as Bad and take no part in the sums,
                    // medians or fractions.
                    if (float.IsNaN(mx) || float.IsNaN(my) || float.IsInfinity(mx) || float.IsInfinity(my))
                    {
                        v.Bad++;
                        continue;
                    }
                    samples[n] = mx; samplesY[n] = my; n++;
                    sumX += mx; sumY += my;
                    float mag = (float)Math.Sqrt(mx * mx + my * my);
                    if (mag > 0.05f) moving005++;
                    if (mag > 0.5f) moving05++;
                }
            }
            v.Count = n;
            // With no finite sample the report is still returned, carrying Bad and zero
            // statistics, rather than null.
            if (n == 0) return v;
            v.MeanX = (float)(sumX / n);
            v.MeanY = (float)(sumY / n);
            // Median works on a copy of the first n entries, so the order of samples does not
            // matter.
            v.MedianX = Median(samples, n);
            v.MedianY = Median(samplesY, n);
            v.Moving005 = (float)moving005 / n;
            v.Moving05 = (float)moving05 / n;
            return v;
        }

        public static float Median(float[] v, int n)
        {
            if (n <= 0) return 0f;
            var copy = new float[n];
            Array.Copy(v, copy, n);
            Array.Sort(copy);
            // An even count averages the two middle values: [1, 3, 5, 7] gives 4.
            return n % 2 == 1 ? copy[n / 2] : 0.5f * (copy[n / 2 - 1] + copy[n / 2]);
        }

        /// <summary>
        /// Compares the measured median motion plus the cancellation step with three
        /// cases for a static image: the motion vectors carry the jitter step, carry
        /// none, or carry it with the opposite sign. The closest case within tolerance wins.
        /// </summary>
        public static string CancellationVerdict(float medianX, float medianY, float cancelX, float cancelY)
        {
            // Below a 0.3 px step the three cases lie too close together to separate.
            float mag = (float)Math.Sqrt(cancelX * cancelX + cancelY * cancelY);
            if (mag < 0.3f)
                return "n/a this second (jitter step " + F(mag, 2) + " px is too small to tell the cases apart)";
            // Adding the step gives the motion before cancellation, which is tested against the
            // step, against zero and against the negated step. With cancel (0.8, 0), a median of
            // (0, 0) matches the step and gives OK, while a median of (-0.8, 0) matches zero and
            // gives the "NO jitter step" case.
            float errPos = Dist(medianX + cancelX, medianY + cancelY, cancelX, cancelY);
            float errNeg = Dist(medianX + cancelX, medianY + cancelY, 0f, 0f);
            float errRev = Dist(medianX + cancelX, medianY + cancelY, -cancelX, -cancelY);
            // A step of 0.8 px gives a tolerance of 0.33 px.
            float tol = 0.35f * mag + 0.05f;
            // On equal distances OK wins over "none", and "none" wins over "opposite".
            if (errPos <= errNeg && errPos <= errRev && errPos <= tol)
                return "OK: URP motion vectors carry our jitter step and the cancellation removes it (residual " + F(Dist(medianX, medianY, 0f, 0f), 2) + " px)";
            if (errNeg <= errRev && errNeg <= tol)
                return "WRONG: URP motion vectors carry NO jitter step, so the cancellation injects an error of about " + F(mag, 2) + " px per frame (turn the jittered-motion-vector permutation off)";
            if (errRev <= tol)
                return "WRONG: URP motion vectors carry the jitter step with the opposite sign";
            return "UNCLEAR (camera or scene moving, or an unexpected value): median mv (" + F(medianX, 2) + ", " + F(medianY, 2) + ") px, cancel (" + F(cancelX, 2) + ", " + F(cancelY, 2) + ") px";
        }

        private static float Dist(float ax, float ay, float bx, float by)
        {
            return (float)Math.Sqrt((ax - bx) * (ax - bx) + (ay - by) * (ay - by));
        }

        /// <summary>
        /// MeanAbsDiffRel is the mean absolute frame difference divided by the mean luma. Changed2
        /// and Changed10 are fractions of samples changing by more than 2 % and 10 % of the mean
        /// luma. ShiftX and ShiftY are in pixels.
        /// </summary>
        public sealed class LumaReport
        {
            public int Count;
            public float MeanLuma;
            public float MeanAbsDiffRel;
            public float Changed2;
            public float Changed10;
            public bool ShiftOk;
            public float ShiftX;
            public float ShiftY;
            public int ShiftSamples;
        }

        /// <summary>
        /// Analyses two consecutive low-resolution colour frames already converted to
        /// luma. The residuals show whether the render changes between frames at all; the
        /// translation fit shows how far it moved.
        /// </summary>
        public static LumaReport AnalyzeLumaPair(ushort[] cur, ushort[] prev, int w, int h, int stride, int block)
        {
            if (cur == null || prev == null || w <= 0 || h <= 0 || stride <= 0 || block < 2 || cur.Length < (long)w * h || prev.Length < (long)w * h)
                return null;
            var lut = HalfLut();
            var res = new LumaReport();
            double sum = 0, sumDiff = 0;
            int n = 0;
            for (int y = 0; y < h; y += stride)
                for (int x = 0; x < w; x += stride)
                {
                    float c = lut[cur[y * w + x]], p = lut[prev[y * w + x]];
                    // n counts only pairs where both values are finite.
                    if (float.IsNaN(c) || float.IsNaN(p) || float.IsInfinity(c) || float.IsInfinity(p))
                        continue;
                    sum += c; sumDiff += Math.Abs(c - p); n++;
                }
            if (n == 0)
                return null;
            res.Count = n;
            res.MeanLuma = (float)(sum / n);
            // The floor keeps an all-black frame from dividing by zero.
            float meanLuma = Math.Max(res.MeanLuma, 1e-6f);
            res.MeanAbsDiffRel = (float)(sumDiff / n) / meanLuma;
            int ch2 = 0, ch10 = 0;
            for (int y = 0; y < h; y += stride)
                for (int x = 0; x < w; x += stride)
                {
                    float d = Math.Abs(lut[cur[y * w + x]] - lut[prev[y * w + x]]);
                    if (float.IsNaN(d))
                        continue;
                    if (d > 0.02f * meanLuma) ch2++;
                    if (d > 0.10f * meanLuma) ch10++;
                }
            // The fractions are divided by the first pass's n.
            res.Changed2 = (float)ch2 / n;
            res.Changed10 = (float)ch10 / n;
            // The shift fit needs at least an 8 × 8 grid of blocks; otherwise ShiftOk stays false
            // and the shift stays zero. For example, w = 320 with block 16 gives 20 blocks across.
            int blocks = block > 0 ? w / block : 0;
            int bh = block > 0 ? h / block : 0;
            if (blocks >= 8 && bh >= 8)
            {
                var prevBlk = new float[blocks * bh];
                var curBlk = new float[blocks * bh];
                // Blocks are subsampled at half-block steps: block 16 gives taps 8, which reads 2
                // × 2 = 4 pixels per block.
                int taps = Math.Max(1, block / 2);
                for (int by = 0; by < bh; by++)
                    for (int bxx = 0; bxx < blocks; bxx++)
                    {
                        double ps = 0, cs = 0; int cnt = 0;
                        for (int yy = by * block; yy < (by + 1) * block; yy += taps)
                            for (int xx = bxx * block; xx < (bxx + 1) * block; xx += taps)
                            {
                                ps += lut[prev[yy * w + xx]]; cs += lut[cur[yy * w + xx]]; cnt++;
                            }
                        prevBlk[by * blocks + bxx] = (float)(ps / cnt);
                        curBlk[by * blocks + bxx] = (float)(cs / cnt);
                    }
                // prev is passed as a and cur as b. The shift comes back in block units and is
                // scaled by block to pixels; pixels past the last whole block are ignored.
                res.ShiftOk = EstimateShift(prevBlk, curBlk, blocks, bh, meanLuma, out float shiftX, out float shiftY, out int used);
                res.ShiftX = shiftX * block;
                res.ShiftY = shiftY * block;
                res.ShiftSamples = used;
            }
            return res;
        }

        /// <summary>
        /// Least-squares estimate for B + dx*Ix + dy*Iy = A. A second pass drops samples
        /// whose residual exceeds three times the first pass's RMS, suppressing outliers
        /// such as UI or depth discontinuities.
        /// </summary>
        public static bool EstimateShift(float[] a, float[] b, int w, int h, float meanLuma, out float dx, out float dy, out int used)
        {
            // The outputs are zeroed first, so any early false return leaves zero shift and zero
            // samples.
            dx = dy = 0f; used = 0;
            if (w < 3 || h < 3 || a.Length < w * h || b.Length < w * h) return false;
            // This is the squared gradient floor below which a sample counts as flat and is
            // skipped: mean luma 0.2 gives 1e-4, squared 1e-8.
            float eps = 0.0005f * Math.Max(meanLuma, 1e-6f);
            eps *= eps;
            float dx0 = 0f, dy0 = 0f, threshold = float.MaxValue;
            for (int pass = 0; pass < 2; pass++)
            {
                double sxx = 0, sxy = 0, syy = 0, bx = 0, by = 0;
                int n = 0;
                for (int y = 1; y < h - 1; y++)
                    for (int x = 1; x < w - 1; x++)
                    {
                        int i = y * w + x;
                        // A central difference averaged over both images: (a diff + b diff) / 4
                        // equals the mean of the two half-differences.
                        float ix = (a[i + 1] - a[i - 1] + (b[i + 1] - b[i - 1])) * 0.25f;
                        float iy = (a[i + w] - a[i - w] + (b[i + w] - b[i - w])) * 0.25f;
                        if (ix * ix + iy * iy < eps) continue;
                        float temporal = b[i] - a[i];
                        // Only the second pass drops samples whose pass-0 residual exceeds three
                        // times the pass-0 RMS.
                        if (pass == 1 && Math.Abs(temporal + ix * dx0 + iy * dy0) > 3f * threshold) continue;
                        sxx += ix * ix; sxy += ix * iy; syy += iy * iy;
                        bx += ix * temporal; by += iy * temporal;
                        n++;
                    }
                // The 2×2 normal equations minimise the sum of (temporal + ix·dx + iy·dy)², solved
                // by Cramer's rule.
                double den = sxx * syy - sxy * sxy;
                // Fewer than 200 gradient samples or a near-singular system (for example, all
                // gradients in one direction) returns false. This check also applies after outlier
                // removal in the second pass.
                if (n < 200 || den < 1e-12 * Math.Max(1.0, sxx * syy)) return false;
                dx0 = (float)(( -bx * syy + by * sxy) / den);
                dy0 = (float)(( -by * sxx + bx * sxy) / den);
                // used keeps the sample count of the last pass solved.
                used = n;
                if (pass == 0)
                {
                    double sse = 0;
                    int nn = 0;
                    for (int y = 1; y < h - 1; y++)
                        for (int x = 1; x < w - 1; x++)
                        {
                            int i = y * w + x;
                            float ix = (a[i + 1] - a[i - 1] + (b[i + 1] - b[i - 1])) * 0.25f;
                            float iy = (a[i + w] - a[i - w] + (b[i + w] - b[i - w])) * 0.25f;
                            if (ix * ix + iy * iy < eps) continue;
                            float residual = b[i] - a[i] + ix * dx0 + iy * dy0;
                            sse += residual * residual; nn++;
                        }
                    // The RMS residual of the first fit, floored so the pass-1 cutoff is never
                    // zero.
                    threshold = nn > 0 ? (float)Math.Sqrt(sse / nn) : float.MaxValue;
                    if (threshold < 1e-9f) threshold = 1e-9f;
                }
            }
            dx = dx0; dy = dy0;
            // false also when the solve produced NaN.
            return !float.IsNaN(dx) && !float.IsNaN(dy);
        }

        public static string JitterVerdict(bool ok, float measX, float measY, float expX, float expY)
        {
            float mag = (float)Math.Sqrt(expX * expX + expY * expY);
            if (mag < 0.3f)
                return "n/a this second (the jitter step " + F(mag, 2) + " px is too small to judge)";
            if (!ok)
                return "n/a (the image has too little structure for the shift fit)";
            // Five candidates: the expected step, its negation, each single-axis flip, and no
            // motion at all.
            float dPlus = Dist(measX, measY, expX, expY), dMinus = Dist(measX, measY, -expX, -expY);
            float dFlipY = Dist(measX, measY, expX, -expY), dFlipX = Dist(measX, measY, -expX, expY);
            float dZero = Dist(measX, measY, 0f, 0f);
            float best = Math.Min(Math.Min(dPlus, dMinus), Math.Min(Math.Min(dFlipX, dFlipY), dZero));
            // Expected (0.5, 0.25) has magnitude 0.559 and a tolerance of 0.324; a best distance
            // above that is UNCLEAR.
            float tol = 0.4f * mag + 0.1f;
            if (best > tol) return "UNCLEAR: measured (" + F(measX, 2) + ", " + F(measY, 2) + ") px does not match any of the cases (expected (" + F(expX, 2) + ", " + F(expY, 2) + ")); the scene or camera probably moved";
            // Zero wins only when strictly closer than the expected step. The remaining ties
            // resolve in order (step, Y flip, X flip), and whatever is left is the negated step.
            if (best == dZero && dZero < dPlus) return "NO JITTER in the input: the low-resolution frames did not move between frames (the projection jitter does not reach the rendered colour)";
            if (best == dPlus) return "OK: the jitter reaches the colour with the orientation FSR expects";
            if (best == dFlipY) return "Y FLIPPED: the colour moved with the opposite vertical sign to what FSR is told (flip the sign of the jitter Y)";
            if (best == dFlipX) return "X FLIPPED: the colour moved with the opposite horizontal sign to what FSR is told";
            return "BOTH AXES FLIPPED: the colour moved opposite to what FSR is told";
        }

        /// The single sentence that names the probable cause in terms of the measured
        /// cases, in order of what must be true before the rest can matter.
        public static string Overall(AccReport acc, string cancel, string jitter)
        {
            // Priority runs from the jitter result, then the cancellation, then the history
            // buckets. The checks match on the exact leading words and on "FLIPPED" as produced by
            // JitterVerdict and CancellationVerdict, and a null acc skips the bucket checks.
            if (jitter.StartsWith("NO JITTER", StringComparison.Ordinal))
                return "no jitter reaches the rendered colour: fix the jitter injection first";
            if (jitter.Contains("FLIPPED"))
                return "the jitter orientation is wrong: history is placed a sub-pixel off every frame";
            if (cancel.StartsWith("WRONG", StringComparison.Ordinal))
                return "the jitter cancellation does not match URP's motion vectors: history is displaced by the jitter step every frame";
            if (acc != null && acc.Young >= 0.6f)
                return "jitter and cancellation look right but the history is still rejected: look at depth (disocclusion), exposure and shading-change inputs";
            if (acc != null && acc.Old >= 0.6f)
                return "history accumulates; a soft or shimmering picture then comes from the inputs (no AA, sharpening, mip bias) rather than from a broken temporal path";
            return "no single cause shown yet; read the three lines together";
        }
    }
}
