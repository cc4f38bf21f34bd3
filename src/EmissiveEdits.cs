using System.Collections.Generic;
using UnityEngine;

namespace SBGVisuals
{
    /// <summary>
    /// Drives the glow of Toon materials. It switches the emissive keyword
    /// and toggle on, keeps the stock keyword, toggle and colour, and puts
    /// them back on restore.
    /// </summary>
    internal sealed class EmissiveEdits
    {
        /// <summary>
        /// Multi-character names (keyword, toggle, colour) go by the code below; the class name is
        /// kept as written.
        /// </summary>
        public const string Keyword = "_EMISSIVEENABLE_ON";
        public const string Toggle = "_EmissiveEnable";
        public const string ColorProp = "_EmissiveColor";

        public static bool IsToon(Material m)
        {
            return m != null && m.shader != null && m.shader.name == "Custom/ToonShader";
        }

        /// <summary>
        /// True for a Toon material that has a colour to drive, whose keyword
        /// is off now, and whose stock keyword set has an emissive variant.
        /// </summary>
        public static bool CanGlow(Material m)
        {
            if (!IsToon(m) || !m.HasProperty(ColorProp)) return false;
            // Already on: not ours to drive.
            if (m.IsKeywordEnabled(Keyword)) return false;
            return PureLight.ToonHasEmissiveVariant(m.shaderKeywords);
        }

        /// <summary>Switch the glow on, capturing the stock state the first
        /// time. Return value is the stock colour.</summary>
        public Color Enable(Material m)
        {
            // Stock state is captured once per material, so later calls hand back the untouched
            // stock colour rather than one already scaled by SetColor.
            if (!map.TryGetValue(m, out Stock s))
            {
                s = new Stock
                {
                    Keyword = m.IsKeywordEnabled(Keyword),
                    HadToggle = m.HasFloat(Toggle),
                    Color = m.GetColor(ColorProp)
                };
                if (s.HadToggle) s.Toggle = m.GetFloat(Toggle);
                map[m] = s;
                // The keyword carries the glow; the toggle is forced up with it.
                m.EnableKeyword(Keyword);
                if (s.HadToggle) m.SetFloat(Toggle, 1f);
            }
            return s.Color;
        }

        /// <summary>True once Enable has switched this material on (until RestoreAll).</summary>
        public bool Holds(Material m) => map.ContainsKey(m);

        public void SetColor(Material m, Color c)
        {
            m.SetColor(ColorProp, c);
        }

        /// <summary>
        /// Puts every captured material back and empties the map, so the next Enable captures stock
        /// state afresh.
        /// </summary>
        public void RestoreAll()
        {
            foreach (var kv in map)
            {
                Material m = kv.Key;
                Stock s = kv.Value;
                // Destroyed materials compare equal to null and are skipped; their entries go with
                // the Clear.
                if (m == null) continue;
                m.SetColor(ColorProp, s.Color);
                if (s.HadToggle) m.SetFloat(Toggle, s.Toggle);
                // The keyword is switched off only if it was off at capture; a keyword that was on
                // in stock is left on.
                if (!s.Keyword) m.DisableKeyword(Keyword);
            }
            map.Clear();
        }

        private readonly Dictionary<Material, Stock> map = new Dictionary<Material, Stock>();

        private sealed class Stock
        {
            public bool Keyword;
            public bool HadToggle;
            public float Toggle;
            public Color Color;
        }
    }
}
