using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SBGVisuals
{
    /// <summary>
    /// City twilight. Windows and streetlamps keep their light while the
    /// rest of the world is graded down. Named materials glow through their
    /// Toon emissive variants (EmissiveEdits), and pooled lights are
    /// requested over the lampposts.
    /// </summary>
    internal sealed class CityNightFeature : Feature
    {
        /// <summary>
        /// Time allowed per frame for the renderer scan, in milliseconds.
        /// </summary>
        private const double BudgetMs = 0.5;

        /// <summary>Emission multiplier for a glowing material at full
        /// strength.</summary>
        private const float WindowGlow = 1.2f;

        /// <summary>
        /// Material name prefixes that may glow. A named material also needs
        /// an emissive texture, an emissive colour and a Toon emissive
        /// variant.
        /// </summary>
        private static readonly string[] GlowPrefixes =
        {
            "M_Buildings_", "Bus ", "SmallCar", "Van", "Police Car"
        };

        private static readonly Color LampColor = new Color(1f, 0.92f, 0.78f);

        /// <summary>A light placed over a lamppost.</summary>
        private struct Lamp { public Vector3 Pos; public float Intensity, Range; }

        private readonly EmissiveEdits edits = new EmissiveEdits();
        private readonly List<Material> glowing = new List<Material>();
        private readonly HashSet<Material> checkedMats = new HashSet<Material>();
        private readonly HashSet<Transform> lampRoots = new HashSet<Transform>();
        private readonly List<Lamp> lamps = new List<Lamp>();
        private readonly List<Material> tmp = new List<Material>();
        private readonly Stopwatch sw = new Stopwatch();
        private Renderer[] pending;
        private int idx;
        private float nextScan;
        private int skipped;
        private bool city;
        private bool scanned;
        /// <summary>
        /// -1 sits far from any level that reaches the reapply check (those are above 0.01), so it
        /// forces the next Tick to write colours.
        /// </summary>
        private float applied = -1f;
        private int epoch = -1;

        public override string Name { get { return "C3 city night"; } }
        protected override bool Enabled { get { return Cfg.CityOn.Value; } }

        private static bool IsCityScene()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                string path = SceneManager.GetSceneAt(i).path;
                if (!string.IsNullOrEmpty(path) && path.IndexOf("/Holes/City/", System.StringComparison.Ordinal) >= 0)
                    return true;
            }
            return false;
        }

        protected override void Apply()
        {
            bool was = city;
            city = IsCityScene();
            if (!city)
            {
                Restore();
                return;
            }
            if (!was || epoch != Rt.SceneEpoch)
            {
                // New level load: rescan rather than trust anything held.
                scanned = false;
                nextScan = 0f;
                epoch = Rt.SceneEpoch;
            }
            // City share of the grade, scaled by strength.
            Tod.CityBloom = 0.25f * Pure.Clamp(Cfg.CityStrength.Value, 0f, 2f, 1f);
            if (!was) Tod.SyncOwners(); // sync the frame we enter
        }

        protected override void Restore()
        {
            // Apply calls Restore on every frame outside the city; syncing only when bloom was on
            // keeps that to the one frame we leave.
            bool wasOn = Tod.CityBloom != 0f;
            Tod.CityBloom = 0f;
            pending = null;
            scanned = false;
            applied = -1f;
            city = false;
            edits.RestoreAll();
            glowing.Clear();
            checkedMats.Clear();
            lampRoots.Clear();
            lamps.Clear();
            if (wasOn) Tod.SyncOwners(); // sync the frame we leave
        }

        protected override void Tick()
        {
            if (!city) return;
            float level = PureLight.Darkening(Tod.StockLum, Tod.OurLum) * Pure.Clamp(Cfg.CityStrength.Value, 0f, 2f, 1f);
            if (level <= 0.01f)
            {
                // No darkening: give back what we have.
                if (glowing.Count > 0)
                {
                    // Restoring turns the keyword back off, so cleared materials pass CanGlow
                    // again and the forced rescan picks them up.
                    edits.RestoreAll();
                    glowing.Clear();
                    checkedMats.Clear();
                    applied = -1f;
                    scanned = false;
                }
                return; // lamps request nothing at zero level
            }
            // Only one scan runs at a time; a new one starts after a reset or once the minute is
            // up.
            if (pending == null && (!scanned || Time.unscaledTime >= nextScan)) StartScan();
            if (pending != null) ScanStep();
            // Colours are rewritten only when the level has moved by 0.01 or more since the last
            // write.
            if (Mathf.Abs(level - applied) >= 0.01f)
            {
                applied = level;
                foreach (Material m in glowing)
                {
                    if (m == null) continue;
                    // Enable returns the stock colour, so the multiplier never compounds. Level
                    // 0.5 gives a multiplier of 0.6 on the stock colour.
                    Color basec = edits.Enable(m);
                    float mult = WindowGlow * level;
                    edits.SetColor(m, new Color(basec.r * mult, basec.g * mult, basec.b * mult, basec.a));
                }
            }
            RequestLamps(level);
        }

        private void StartScan()
        {
            scanned = true;
            nextScan = Time.unscaledTime + 60f; // rescan once a minute
            // The array is a snapshot; renderers destroyed before their turn read as null.
            pending = Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None);
            idx = 0;
            skipped = 0;
            lampRoots.Clear();
        }

        /// <summary>Bounded slice of the scan. Each renderer's materials are
        /// checked once for glow. The top Lamppost transform above each
        /// renderer is kept as a lamp root. Lamp positions are gathered when
        /// the scan finishes.</summary>
        private void ScanStep()
        {
            sw.Restart();
            while (idx < pending.Length)
            {
                Renderer r = pending[idx++];
                if (r != null)
                {
                    r.GetSharedMaterials(tmp);
                    foreach (Material m in tmp)
                    {
                        // checkedMats is not cleared between scans, so each material is judged,
                        // and added to glowing, at most once until a restore.
                        if (m == null || !checkedMats.Add(m)) continue;
                        if (ShouldGlow(m))
                        {
                            glowing.Add(m);
                            applied = -1f; // new material: reapply at the held level
                        }
                    }
                    for (Transform t = r.transform; t != null; t = t.parent)
                    {
                        if (!IsLamppost(t)) continue;
                        // Nested lamppost names under one pole: take only the top of any run.
                        if (t.parent == null || !IsLamppost(t.parent))
                        {
                            lampRoots.Add(t);
                            break;
                        }
                    }
                }
                // The stopwatch is read every 16 renderers. Returning leaves pending set, so the
                // next Tick resumes at idx.
                if ((idx & 0xf) == 0 && sw.Elapsed.TotalMilliseconds > BudgetMs) return;
            }
            pending = null;
            // Drop destroyed materials.
            glowing.RemoveAll(m => m == null);
            // Lamp roots were cleared when this scan started, so the lamp list reflects this scan
            // only.
            FindLamps();
            Rt.Log.LogInfo("C3 city night: " + glowing.Count + " materials glow, " + lamps.Count + " lampposts" + (skipped > 0 ? ", " + skipped + " skipped (no emissive variant)" : ""));
        }

        private bool ShouldGlow(Material m)
        {
            // Instanced copies carry " (Instance)"; stripping it lets them match the prefixes.
            string n = m.name.Replace(" (Instance)", "");
            bool named = false;
            foreach (string p in GlowPrefixes) if (n.StartsWith(p, System.StringComparison.Ordinal)) named = true;
            // "Bus Station" is excluded from the "Bus " prefix.
            if (!named || n.StartsWith("Bus Station", System.StringComparison.Ordinal)) return false;
            // The named set still needs an emissive texture and colour the edits can carry.
            if (!m.HasProperty("_EmissiveTex") || m.GetTexture("_EmissiveTex") == null || !m.HasProperty(EmissiveEdits.ColorProp)) return false;
            // Counted for the log line; this also covers a material whose keyword is already on.
            if (!EmissiveEdits.CanGlow(m)) { skipped++; return false; }
            return true;
        }

        private static bool IsLamppost(Transform t)
        {
            return t.name.StartsWith("Lamppost", System.StringComparison.Ordinal)
                || t.name.StartsWith("Lampost", System.StringComparison.Ordinal);
        }

        private void FindLamps()
        {
            lamps.Clear();
            foreach (Transform root in lampRoots)
            {
                // Lampposts that already have a Light, active or not, get no pooled light.
                if (root == null || root.GetComponentInChildren<Light>(true) != null) continue;
                Renderer[] rs = root.GetComponentsInChildren<Renderer>();
                if (rs.Length == 0) continue;
                Bounds b = rs[0].bounds;
                for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
                float h = b.size.y;
                // Only bounds 2 to 30 units tall count. A 10-unit post gives intensity 1.2, range
                // 18, and a light 0.8 below its top.
                if (h < 2.0f || h > 30f) continue;
                float scale = Mathf.Max(2f, h);
                lamps.Add(new Lamp
                {
                    Pos = new Vector3(b.center.x, b.max.y - 0.8f, b.center.z), // ~ the bulb
                    Intensity = Mathf.Clamp(0.12f * scale, 0.8f, 3f),
                    Range = Mathf.Clamp(scale * 1.8f, 8f, 30f)
                });
            }
        }

        /// <summary>
        /// Squared distances keep the same order without square roots.
        /// </summary>
        private readonly List<float> near = new List<float>();
        // Same scratch list is reused: squared distance to camera per lamp.

        private void RequestLamps(float level)
        {
            Camera cam = GameManager.Camera;
            if (cam == null || lamps.Count == 0) return;
            Vector3 cp = cam.transform.position;
            near.Clear();
            for (int i = 0; i < lamps.Count; i++) near.Add((lamps[i].Pos - cp).sqrMagnitude);
            // The six lamps nearest the camera.
            int take = Mathf.Min(6, lamps.Count);
            for (int n = 0; n < take; n++)
            {
                int best = -1;
                float bd = float.MaxValue;
                // Repeated minimum search: at most six passes over the list. Ties go to the lower
                // index.
                for (int i = 0; i < near.Count; i++) if (near[i] < bd) { bd = near[i]; best = i; }
                if (best < 0) break;
                // Marks the chosen lamp so later passes skip it.
                near[best] = float.MaxValue;
                Lamp l = lamps[best];
                // Requested every tick; intensity follows the level, so lamps fade with the
                // darkening.
                LightPool.Request(new LightReq
                {
                    Pos = l.Pos,
                    Col = LampColor,
                    Intensity = l.Intensity * level,
                    Range = l.Range,
                    Priority = WindowGlow,
                    Lamp = true
                });
            }
        }
    }
}
