/*
 * Reads .cube text into a flat table, samples it trilinearly, builds tables from colour functions
 * and turns a table into RGBA32 bytes. All of them share one layout: a table of size N holds N·N·N
 * RGB triples in Data, with red varying fastest, then green, then blue. TryParse and Build fill
 * Data in that order, and Sample reads it back the same way. Ramp and Resample are loops over
 * Sample, so whatever clamping Sample applies carries into what they produce.
 */
using System;
using System.Globalization;
using System.IO;

namespace SBGVisuals
{
    /// <summary>
    /// Size stays 0 and Data stays empty until a parse or Build sets them. The domain defaults to
    /// 0..1 on each channel unless a DOMAIN line replaces it.
    /// </summary>
    public sealed class CubeTable { public int Size; public float[] Data = Array.Empty<float>(); public float[] DomMin = new float[3]; public float[] DomMax = { 1f, 1f, 1f }; }

    public static class CubeLut
    {
        /// <summary>Accepted table sizes.</summary>
        public const int MinSize = 2, MaxSize = 65;

        /// <remarks>Lenient: unknown keywords are skipped, so TITLE and
        /// other headers don't break a table.</remarks>
        public static bool TryParse(string text, out CubeTable table, out string error)
        {
            table = null; error = "";
            try
            {
                var t = new CubeTable();
                int expect = 0, n = 0; bool sized = false;
                // Null text reads as empty. With no lines at all, the parse ends with "no
                // LUT_3D_SIZE line".
                using (var r = new StringReader(text ?? ""))
                {
                    string line; int lineNo = 0;
                    while ((line = r.ReadLine()) != null)
                    {
                        lineNo++;
                        line = line.Trim();
                        if (line.Length == 0 || line[0] == '#') continue;
                        // The trimmed line is not empty, so f[0] always exists. Spaces and tabs
                        // both separate fields, and runs of them count as one.
                        string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        string kw = f[0].ToUpperInvariant();
                        if (kw == "LUT_1D_SIZE") { error = "line " + lineNo + ": 1D tables are not supported"; return false; }
                        if (kw == "LUT_3D_SIZE")
                        {
                            if (sized) { error = "line " + lineNo + ": second size line"; return false; }
                            // The size must be an invariant-culture integer from 2 to 65. Size 33,
                            // for example, allocates 33·33·33·3 = 107,811 floats.
                            if (f.Length < 2 || !int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int sz) || sz < CubeLut.MinSize || sz > CubeLut.MaxSize)
                            { error = "line " + lineNo + ": size must be " + CubeLut.MinSize + " to " + CubeLut.MaxSize; return false; }
                            t.Size = sz; t.Data = new float[sz * sz * sz * 3]; sized = true;
                        }
                        else if (kw == "DOMAIN_MIN" || kw == "DOMAIN_MAX")
                        {
                            // A DOMAIN line needs three finite numbers after the keyword. A later
                            // line of the same kind replaces the earlier one.
                            if (!Three(f, 1, out float[] v)) { error = "line " + lineNo + ": bad " + kw; return false; }
                            if (kw == "DOMAIN_MIN") t.DomMin = v; else t.DomMax = v;
                        }
                        else if (!char.IsLetter(f[0][0]))
                        {
                            // A data line starts with a non-letter, such as a digit, '-' or '.'.
                            // Lines that start with any other letter, such as TITLE, fall through
                            // every branch and are skipped.
                            if (!sized) { error = "line " + lineNo + ": colour values before LUT_3D_SIZE"; return false; }
                            // This runs before the write, so one triple too many is reported here
                            // rather than overrunning Data.
                            if (n >= t.Data.Length) { error = "line " + lineNo + ": more entries than the size gives"; return false; }
                            if (!Three(f, 0, out float[] v)) { error = "line " + lineNo + ": not three numbers"; return false; }
                            t.Data[n++] = v[0]; t.Data[n++] = v[1]; t.Data[n++] = v[2];
                        }
                    }
                }
                if (!sized) { error = "no LUT_3D_SIZE line"; return false; }
                // n counts floats, so n/3 is the number of entries. A short file fails here, for
                // example 100 entries when size 33 needs 35,937.
                if (n != t.Data.Length) { error = (n / 3) + " entries, size " + t.Size + " needs " + (t.Data.Length / 3); return false; }
                // The negated test also rejects an equal minimum and maximum.
                for (int i = 0; i < 3; i++)
                    if (!(t.DomMax[i] > t.DomMin[i])) { error = "DOMAIN_MAX is not above DOMAIN_MIN"; return false; }
                table = t;
                return true;
            }
            catch (Exception ex) { table = null; error = ex.GetType().Name + ": " + ex.Message; return false; }
        }

        /// <summary>
        /// Fields after the third are ignored. Invariant culture makes "0.5" parse the same in
        /// every locale.
        /// </summary>
        private static bool Three(string[] p, int at, out float[] v)
        {
            v = new float[3];
            if (p.Length < at + 3) return false;
            for (int i = 0; i < 3; i++)
                if (!float.TryParse(p[at + i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]) || float.IsNaN(v[i]) || float.IsInfinity(v[i])) return false;
            return true;
        }

        /// <summary>Trilinear sample at normalised coordinates. Out-of-range
        /// coordinates clamp, matching what a GPU 3D lookup does at an edge.
        /// A NaN coordinate reads as 0.</summary>
        public static void Sample(CubeTable t, float u, float v, float w, out float orr, out float og, out float ob)
        {
            // Each coordinate maps to 0..size-1. For size 33, u = 0.5 gives 16.
            float su = Pos(u, t.Size), sv = Pos(v, t.Size), sw = Pos(w, t.Size);
            int n = t.Size;
            // Capping at n-2 keeps the +1 neighbour inside the table. At u = 1 and size 33, x0 =
            // 31 and fx = 1, so all the weight falls on the last point.
            int x0 = Math.Min((int)su, n - 2), y0 = Math.Min((int)sv, n - 2), z0 = Math.Min((int)sw, n - 2);
            float fx = su - x0, fy = sv - y0, fz = sw - z0;
            orr = og = ob = 0f;
            for (int i = 0; i < 8; i++)
            {
                // Bits 0, 1 and 2 of i pick the low or high neighbour on x, y and z, which covers
                // all eight corners.
                int xo = i & 1, yo = (i >> 1) & 1, zo = (i >> 2) & 1;
                float wgt = (xo == 1 ? fx : 1 - fx) * (yo == 1 ? fy : 1 - fy) * (zo == 1 ? fz : 1 - fz);
                //    Data[x + y*n + z*n*n]: x fastest.
                int idx = ((x0 + xo) + (y0 + yo) * n + (z0 + zo) * n * n) * 3;
                orr += wgt * t.Data[idx]; og += wgt * t.Data[idx + 1]; ob += wgt * t.Data[idx + 2];
            }
            // Table values outside 0..1 still come out clamped to 0..1.
            orr = Math.Min(1f, Math.Max(0f, orr)); og = Math.Min(1f, Math.Max(0f, og)); ob = Math.Min(1f, Math.Max(0f, ob));
        }
        private static float Pos(float u, int size)
        { return float.IsNaN(u) ? 0f : Math.Min(1f, Math.Max(0f, u)) * (size - 1); }

        /// <summary>A size-N table of a colour function, evaluated at each
        /// grid point.</summary>
        public static CubeTable Build(int size, ColorLook f)
        {
            // size must be at least 2, or inv divides by zero.
            var t = new CubeTable { Size = size, Data = new float[size * size * size * 3] };
            float inv = 1f / (size - 1);
            int i = 0;
            for (int z = 0; z < size; z++)
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                    {
                        // Each grid point feeds its own normalised coordinate to f. The loop
                        // order, x innermost, matches Data's layout.
                        float r = x * inv, g = y * inv, b = z * inv;
                        f(ref r, ref g, ref b);
                        t.Data[i++] = r; t.Data[i++] = g; t.Data[i++] = b;
                    }
            return t;
        }

        /// <summary>A neutral greyscale ramp through the table.</summary>
        public static void Ramp(CubeTable t, int steps, out float[] r, out float[] g, out float[] b)
        {
            r = new float[steps + 1]; g = new float[steps + 1]; b = new float[steps + 1];
            for (int i = 0; i <= steps; i++)
            {
                // There are steps + 1 samples, with both ends included. For steps = 4 the samples
                // are 0, 0.25, 0.5, 0.75 and 1.
                float v = i / (float)steps;
                Sample(t, v, v, v, out r[i], out g[i], out b[i]);
            }
        }

        /// <summary>Resample a cube to the given size as RGBA32 bytes, laid
        /// out as a strip: green down the rows, blue slices side by side,
        /// red across each slice.</summary>
        public static byte[] Resample(CubeTable t, int size)
        {
            var px = new byte[size * size * size * 4];
            float inv = 1f / (size - 1); int i = 0;
            for (int z = 0; z < size; z++)
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                    {
                        // z, the outer loop, picks the row and samples green, and y picks the blue
                        // slice. In a strip size·size pixels wide this gives the layout the
                        // summary describes.
                        Sample(t, x * inv, z * inv, y * inv, out float r, out float g, out float b);
                        // Adding 0.5 rounds to the nearest byte. Sample's clamp keeps every value
                        // from 0 to 255.
                        px[i++] = (byte)(r * 255f + 0.5f);
                        px[i++] = (byte)(g * 255f + 0.5f);
                        px[i++] = (byte)(b * 255f + 0.5f);
                        px[i++] = 255;
                    }
            return px;
        }
    }
}
