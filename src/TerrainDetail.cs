using System;

namespace SBGVisuals
{
    /// <summary>Which detail family a terrain layer maps to.</summary>
    public enum DetailKind { None, Sand, Snow }

    /// <summary>
    /// Pure tables for the terrain detail textures, engine-free so they stay testable.
    /// </summary>
    public static class TerrainDetail
    {
        /// <summary>
        /// Layers whose name contains "sand" are Sand; "snow fairway" exactly is Snow.
        /// Case-insensitive; every other name is None.
        /// </summary>
        public static DetailKind Kind(string? layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return DetailKind.None;
            // Trimmed and lower-cased, so "Desert Sand" and "sandtrap" are both Sand, while Snow
            // needs exactly "snow fairway".
            var n = layerName!.Trim().ToLowerInvariant();
            if (n.Contains("sand")) return DetailKind.Sand;
            if (n == "snow fairway") return DetailKind.Snow;
            return DetailKind.None;
        }

        /// <summary>
        /// Mips to skip so the source matches the destination size. -1 when no source mip has
        /// that size, or when the remaining mip chain is shorter than the destination's.
        /// </summary>
        public static int MipSkip(int srcW, int srcH, int srcMips, int dstW, int dstH, int dstMips)
        {
            // For example, a 1024 source with 11 mips into a 256 destination with 9 mips skips 2.
            for (int s = 0; s < srcMips; s++)
                if (srcW >> s == dstW && srcH >> s == dstH)
                    return srcMips - s >= dstMips ? s : -1;
            return -1;
        }

        /// <summary>
        /// The detail texture's name for a kind and format.
        /// </summary>
        public static string TextureName(DetailKind k, string format)
        {
            // Every kind other than Sand, None included, gets the snow name.
            return (k == DetailKind.Sand ? "SBGSandDetail_" : "SBGSnowDetail_") + format;
        }
    }
}
