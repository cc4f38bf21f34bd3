/*
 * Computes the sub-pixel camera jitter, the clip-space shift, the render size and the Lanczos2
 * filter weights. It also checks whether a projection matrix is a plain centred perspective,
 * decides whether the BeforePost probe may run and which upscaler takes effect, and decodes half
 * floats. Jitter wraps a frame number into a cycle of the given phase count and reads Halton bases
 * 2 and 3 at that index. ClipOffset turns the pixel result into clip units. AnalyzeMotion decodes
 * half-float velocity with HalfToFloat, feeds each finite sample to MotionBox.Add for the whole
 * frame and the centre third, and renders per-cell peak magnitudes through MotionChar.
 */
using System;

namespace SBGVisuals
{
    /// Pure, side-effect-free FSR 3 math.
    public static class Fsr3Math
    {
        /// <summary>
        /// Radical inverse: the base-b digits of index are mirrored behind the point, so the result
        /// lies in [0, 1). Index 3 in base 2 gives 0.5 on the first step and 0.75 on the second; an
        /// index of 0 or below skips the loop and returns 0.
        /// </summary>
        public static float Halton(int index, int b)
        {
            float f = 1f;
            float r = 0f;
            for (int i = index; i > 0; i /= b)
            {
                f /= b;
                r += f * (i % b);
            }
            return r;
        }

        /// <summary>AMD ffxFsr2GetJitterPhaseCount.</summary>
        public static int PhaseCount(int renderW, int displayW)
        {
            // A non-positive size yields a single phase rather than a division by zero.
            if (renderW <= 0 || displayW <= 0)
                return 1;
            float ratio = (float)displayW / renderW;
            // The count grows with the square of the upscale ratio and is truncated. Rendering
            // 1280 for a 1920 display gives ratio 1.5 and 8 × 2.25 = 18 phases; equal sizes give
            // 8.
            return Math.Max(1, (int)(8f * ratio * ratio));
        }

        /// Halton pixel offset for a frame: jitter_index = (frameIndex mod phases) + 1,
        /// bases 2 and 3, minus 0.5.
        public static void Jitter(int frame, int phases, out float x, out float y)
        {
            if (phases < 1)
                phases = 1;
            // The modulo is taken in long, then phases is added and the modulo taken again, so
            // negative frames still land in 0..phases-1: frame -1 with 8 phases becomes 7, then
            // index 8. The +1 skips Halton index 0, which would always give -0.5.
            int index = (int)(((long)frame % phases + phases) % phases) + 1;
            // Both offsets fall in [-0.5, 0.5). Index 1 gives x = 0.5 - 0.5 = 0 and y = 1/3 - 0.5
            // ≈ -0.167.
            x = Halton(index, 2) - 0.5f;
            y = Halton(index, 3) - 0.5f;
        }

        /// Clip-space shift equal to a pixel offset on a target of that size.
        public static void ClipOffset(float jx, float jy, int w, int h, out float cx, out float cy)
        {
            // One pixel spans 2/w of the [-1, 1] clip range, so a 0.25 px offset on a 1920-wide
            // target becomes about 0.00026. A zero size gives 0.
            cx = w > 0 ? 2f * jx / w : 0f;
            cy = h > 0 ? 2f * jy / h : 0f;
        }

        public static int RenderSize(int pixels, float renderScale)
        {
            // A non-positive scale counts as 1. The product is truncated and floored at 1, so 1920
            // × 0.67 = 1286.4 gives 1286.
            return Math.Max(1, (int)(pixels * (renderScale > 0 ? renderScale : 1f)));
        }

        /// True when the m00/m11/m02/m12 of a column-vector perspective projection
        /// match (width/height, vertical fov, aspect).
        public static bool IsStockPerspective(float m00, float m11, float m02, float m12, float fovDeg, float aspect)
        {
            // The negated comparisons also reject NaN inputs.
            if (!(fovDeg > 0f) || !(fovDeg < 179f) || !(aspect > 0f))
                return false;
            // fovDeg × π / 360 is the half angle in radians. With a 60° fov, tan 30° ≈ 0.577 gives
            // m11 ≈ 1.732, and aspect 16/9 gives m00 ≈ 0.974; m02 and m12 must be near zero,
            // meaning no off-centre shift.
            float t = (float)Math.Tan(fovDeg * Math.PI / 360.0);
            if (t <= 0f)
                return false;
            return Close(m11, 1f / t) && Close(m00, 1f / (aspect * t)) && Math.Abs(m02) < 1e-5f && Math.Abs(m12) < 1e-5f;
        }

        private static bool Close(float a, float b)
        {
            // Relative tolerance of 0.2 % of b, which becomes an absolute 0.002 when |b| is below
            // 1.
            return Math.Abs(a - b) <= 0.002f * Math.Max(1f, Math.Abs(b));
        }

        /// What would make the Fsr3.BeforePost diagnostic unable to represent the
        /// combination, or null when it can run.
        public static string ProbeBlockedBy(UpscalerChoice u, Fsr3Mode mode = Fsr3Mode.AfterPost, float renderScale = 1f)
        {
            // The first matching rule wins. STP and FSR3 block in every mode, and only BeforePost
            // modes check the render scale; the 1.0001 limit lets float noise around 1.0 pass.
            if (u == UpscalerChoice.STP)
                return "Upscaler is STP (URP's own temporal jitter and ours would fight); set Upscaler to Game";
            if (u == UpscalerChoice.FSR3)
                return "Upscaler is FSR3 (the real FSR 3 feature owns the jitter and the picture; the probe and it are mutually exclusive); set Upscaler to Game for the probe";
            // FSR can upscale but never downscale.
            if (IsBeforePost(mode) && renderScale > 1.0001f)
                return "RenderScale " + renderScale.ToString("F2") + " is above 1.0 and FSR cannot downscale; set RenderScale to 1.0 or lower for the " + mode + " test";
            return null;
        }

        /// Lanczos2 kernel, x in [0, 2].
        public static float Lanczos2(float value)
        {
            // At zero both sinc terms are 0/0, so the limit value 1 is returned; the threshold is
            // the float epsilon.
            if (Math.Abs(value) < 1.1920929E-07f)
                return 1f;
            double pi = Math.PI * value;
            // sinc(x) × sinc(x/2), which is zero at x = 1 and x = 2. For x = 0.5 this is 0.637 ×
            // 0.900 ≈ 0.573.
            return (float)(Math.Sin(pi) / pi * (Math.Sin(0.5 * pi) / (0.5 * pi)));
        }

        /// Lanczos2 weights sampled evenly over x in [0, 2].
        public static float[] LanczosLut(int width)
        {
            // At least two entries, so width - 1 is never zero below.
            if (width < 2)
                width = 2;
            var lut = new float[width];
            for (int i = 0; i < width; i++)
                lut[i] = Lanczos2(2f * i / (width - 1));
            return lut;
        }

        /// True where the upscaler takes URP's post-process color as input.
        public static bool IsBeforePost(Fsr3Mode m)
        {
            return m == Fsr3Mode.BeforePost || m == Fsr3Mode.BeforePostAfterPass;
        }

        /// True when the BeforePost probe means to stand in for AfterPost right now.
        public static bool WantsLinear(bool armed, Fsr3Mode m)
        {
            return armed && IsBeforePost(m);
        }

        /// While the probe runs the FSR feature must be off.
        public static UpscalerChoice EffectiveUpscaler(UpscalerChoice configured, bool probeWantsLinear)
        {
            // When the probe is armed in a BeforePost mode (see WantsLinear), Linear replaces
            // whatever upscaler is configured.
            return probeWantsLinear ? UpscalerChoice.Linear : configured;
        }

        /// The value a live AA setting carries: the quality for "aaq", the mode otherwise.
        public static int AaLiveValue(string name, int mode, int quality)
        {
            return name == "aaq" ? quality : mode;
        }

        /// Exact IEEE 754 binary16 decode.
        public static float HalfToFloat(ushort h)
        {
            // binary16 layout: 1 sign bit, 5 exponent bits with bias 15, and 10 mantissa bits.
            int sign = (h >> 15) & 1;
            int exponent = (h >> 10) & 0x1f;
            int mantissa = h & 0x3ff;
            float value;
            // Exponent 0 means zero or subnormal, 31 means infinity or NaN, and the rest are
            // normal. For example, 0x3C00 has exponent 15 and mantissa 0, which gives 1.0.
            if (exponent == 0)
                value = mantissa * 5.9604645E-08f; // subnormal: mantissa * 2^-24
            else if (exponent == 0x1f)
                value = mantissa == 0 ? float.PositiveInfinity : float.NaN;
            else
                value = (1f + mantissa / 1024f) * (float)Math.Pow(2, exponent - 15);
            // The sign is applied last, so 0x8000 decodes to negative zero.
            return sign == 1 ? -value : value;
        }

        /// One character of the motion-magnitude map: '.' below 0.05 pixel (no move),
        /// then one digit per band. '9' means 32 pixels and beyond.
        public static char MotionChar(float px)
        {
            // The negated test also maps NaN to '.'. A value of 0.3 px fails the 0.25 edge and
            // passes the 0.5 edge, so it yields '2'; '1' covers 0.05 to 0.25 and '8' covers 16 to
            // 32.
            if (!(px >= 0.05f))
                return '.';
            float[] edges = { 0.25f, 0.5f, 1f, 2f, 4f, 8f, 16f, 32f };
            for (int i = 0; i < edges.Length; i++)
                if (px < edges[i])
                    return (char)('1' + i);
            return '9';
        }

        /// Box statistics of decoded velocity (pixels, already un-normalised).
        public struct MotionBox
        {
            /// <summary>
            /// Count and the sums include only samples passed to Add. Bad is raised by the caller
            /// outside Add, so it affects neither the means nor MovingFraction.
            /// </summary>
            public int Count;
            public int Moving;
            public int Bad;
            public float MinX, MaxX, MinY, MaxY;
            public float SumX, SumY;
            public float MeanX { get { return Count > 0 ? SumX / Count : 0f; } }
            public float MeanY { get { return Count > 0 ? SumY / Count : 0f; } }
            public float MovingFraction { get { return Count > 0 ? (float)Moving / Count : 0f; } }

            internal void Add(float x, float y, float threshold)
            {
                // The first sample seeds min and max, so the default zeros never enter the range.
                if (Count == 0) { MinX = MaxX = x; MinY = MaxY = y; }
                else
                {
                    if (x < MinX) MinX = x; if (x > MaxX) MaxX = x;
                    if (y < MinY) MinY = y; if (y > MaxY) MaxY = y;
                }
                Count++; SumX += x; SumY += y;
                // A sample is moving when its vector length is strictly above the threshold.
                if (Math.Sqrt(x * x + y * y) > threshold) Moving++;
            }

            public string Describe()
            {
                return Count == 0 ? "no samples"
                    : "x[" + MinX.ToString("F2") + ".." + MaxX.ToString("F2") + " mean " + MeanX.ToString("F3") + "] "
                    + "y[" + MinY.ToString("F2") + ".." + MaxY.ToString("F2") + " mean " + MeanY.ToString("F3") + "] "
                    + "moving " + (MovingFraction * 100f).ToString("F1") + "% of " + Count + (Bad > 0 ? " bad " + Bad : "");
            }
        }

        public sealed class MotionReport
        {
            public MotionBox Frame;
            public MotionBox Centre;
            /// <summary>
            /// Starts as an empty array rather than null.
            /// </summary>
            public string[] Grid = new string[0];
        }

        /// <summary>
        /// Reads the first two half-float components of each four-component pixel as
        /// velocity, scaled by the render size into pixels. Non-finite samples count as
        /// bad. Statistics cover the whole frame and its centre third; the grid holds the
        /// largest magnitude per cell. <paramref name="rowZeroIsBottom"/> says whether
        /// the first byte row is the bottom of the picture, so that grid row 0 is the top.
        /// </summary>
        public static MotionReport AnalyzeMotion(ushort[] rgba, int w, int h, int stride,
            float renderW, float renderH, int cols, int rows, float movingPx, bool rowZeroIsBottom)
        {
            // The size check uses long so that w × h × 4 cannot overflow int.
            if (rgba == null || w <= 0 || h <= 0 || stride <= 0 || cols <= 0 || rows <= 0
                || rgba.Length < (long)w * h * 4)
                return null;
            var report = new MotionReport();
            var maxMag = new float[cols * rows];
            for (int y = 0; y < h; y += stride)
            {
                // Row and column are proportional to position and capped at the last index.
                int row = Math.Min(rows - 1, y * rows / h);
                for (int x = 0; x < w; x += stride)
                {
                    // Four ushorts per pixel; only the first two are read as velocity.
                    int i = (y * w + x) * 4;
                    float vx = HalfToFloat(rgba[i + 0]) * renderW;
                    float vy = HalfToFloat(rgba[i + 1]) * renderH;
                    if (float.IsNaN(vx) || float.IsNaN(vy) || float.IsInfinity(vx) || float.IsInfinity(vy))
                    {
                        report.Frame.Bad++;
                        continue;
                    }
                    report.Frame.Add(vx, vy, movingPx);
                    // The centre third uses integer bounds: with w = 100, x runs from 33 to 65.
                    if (x >= w / 3 && x < 2 * w / 3 && y >= h / 3 && y < 2 * h / 3)
                        report.Centre.Add(vx, vy, movingPx);
                    int col = Math.Min(cols - 1, x * cols / w);
                    int cell = row * cols + col;
                    float mag = (float)Math.Sqrt(vx * vx + vy * vy);
                    // Cells start at 0, so unsampled or still cells show '.'.
                    if (mag > maxMag[cell])
                        maxMag[cell] = mag;
                }
            }
            report.Grid = new string[rows];
            for (int r = 0; r < rows; r++)
            {
                // With a bottom-first buffer, the rows are read in reverse so that Grid[0] is the
                // top.
                int src = rowZeroIsBottom ? rows - 1 - r : r;
                var line = new System.Text.StringBuilder(cols);
                for (int c = 0; c < cols; c++)
                    line.Append(MotionChar(maxMag[src * cols + c]));
                report.Grid[r] = line.ToString();
            }
            return report;
        }
    }
}
