using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace SBGVisuals {
  // The reflective material slots collected once (matched by material or shader name,
  // players excluded), the nearest visible ones picked every 0.1 s.
  internal static class SsrMask {
    const double BudgetMs = 0.5;       // per-tick cap while the scan is still running

    static readonly List<Renderer> rend = new List<Renderer>();
    static readonly List<int> sub = new List<int>();
    static Renderer[] pending;
    static int idx;
    static bool done, startedOnce;
    static string[] words = Array.Empty<string>();
    /// <summary>
    /// This grows to twice the needed size, so later picks rarely reallocate.
    /// </summary>
    static float[] scores = new float[256];
    static int[] best = new int[96];
    static readonly Stopwatch sw = new Stopwatch();
    static readonly List<Material> tmp = new List<Material>();
    static float nextPick;
    /// <summary>
    /// This is null when the type is absent, and then players are not excluded.
    /// </summary>
    static readonly Type playerType = typeof(GameManager).Assembly.GetType("PlayerInfo");
    static readonly Dictionary<string, int> matched = new Dictionary<string, int>();
    public const int MaxDraw = 96;
    public const float MaxDistance = 120f;
    public static readonly Renderer[] DrawRenderers = new Renderer[MaxDraw];
    public static readonly int[] DrawSub = new int[MaxDraw];
    public static int DrawCount;

    /// <summary>
    /// Clears all collected slots and lets the next Tick rescan from scratch.
    /// </summary>
    public static void Invalidate() {
      pending = null; done = false; startedOnce = false; DrawCount = 0;
      rend.Clear(); sub.Clear(); matched.Clear(); nextPick = 0f;
    }
    public static void Clear() { Invalidate(); }

    public static bool Ready => done && DrawCount > 0;
    public static int Cached => rend.Count;

    // Reflective = Pure.SsrReflective matches the material or shader name against the
    // configured word list.
    public static void Tick() {
      if (!startedOnce) {
        startedOnce = true;
        words = Pure.ParseKeywords(Cfg.SsrWords.Value);
        // With no words nothing is scanned, done is set with no slots, and Ready stays false.
        pending = words.Length == 0 ? null : UnityEngine.Object.FindObjectsByType<MeshRenderer>(
          FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        idx = 0;
        if (pending == null) { done = true; return; }
      }
      if (pending != null) { Scan(); return; }
      if (!done || Time.unscaledTime < nextPick) return;
      nextPick = Time.unscaledTime + 0.1f;
      Pick();
    }

    // Counts the matched materials (material [shader], slots) for the log, at most 60 keys.
    static void Tally(Material m) {
      string key = m.name + " [" + (m.shader != null ? m.shader.name : "") + "]";
      matched.TryGetValue(key, out int n);
      // Keys already present keep counting past the 60 cap, while new keys beyond it are dropped.
      if (n > 0 || matched.Count < 60) matched[key] = n + 1;
    }

    // Spread across ticks so a renderer-heavy scene does not stall a single frame.
    static void Scan() {
      sw.Restart();
      while (idx < pending.Length) {
        Renderer r = pending[idx++];
        if (r == null || r.name == "Stealth renderer" || r.name == "Outline renderer") continue;
        if (playerType != null && r.GetComponentInParent(playerType, true)) continue;
        r.GetSharedMaterials(tmp);
        // m is the material slot index. rend and sub are parallel lists of one entry per matched
        // slot.
        for (int m = 0; m < tmp.Count; m++) {
          Material mat = tmp[m];
          if (mat != null && Pure.SsrReflective(mat.name, mat.shader != null ? mat.shader.name : "", words)) {
            rend.Add(r);
            sub.Add(m);
            Tally(mat);
          }
        }
        // The clock is read every 16 renderers, so a tick can overrun the budget by up to 15
        // renderers.
        if ((idx & 15) == 0 && sw.Elapsed.TotalMilliseconds > BudgetMs) return;
      }
      Rt.Log.LogInfo($"B3 reflection mask scan: {pending.Length} mesh renderers, "
        + $"{rend.Count} reflective material slot(s)");
      if (matched.Count > 0)
        Rt.Log.LogInfo("B3 reflective materials (material [shader] x slots), tune ReflectionsMaterialWords from this: "
          + string.Join("; ", matched.Select(kv => kv.Key + " x" + kv.Value)));
      matched.Clear();
      pending = null;
      done = true;
    }

    // The nearest visible slots within MaxDistance win the MaxDraw draw slots.
    static void Pick() {
      // DrawCount is reset first, so with no camera nothing is drawn.
      DrawCount = 0;
      Camera cam = GameManager.Camera;
      if (cam == null || rend.Count == 0) return;
      Vector3 cp = cam.transform.position;
      const float maxSq = MaxDistance * MaxDistance;
      if (scores.Length < rend.Count) scores = new float[rend.Count * 2];
      for (int i = 0; i < rend.Count; i++) {
        Renderer r = rend[i];
        float s = -1f;
        if (r != null && r.enabled && r.isVisible) {
          float d = r.bounds.SqrDistance(cp); // 0 while the camera is inside the bounds
          // At distance 0 the score is 1, and at 9 units it is 0.1. Hidden, disabled or
          // out-of-range slots stay at -1.
          if (d <= maxSq) s = 1f / (1f + Mathf.Sqrt(d));
        }
        scores[i] = s;
      }
      int n = PureLight.PickBest(scores, rend.Count, MaxDraw, best);
      for (int i = 0; i < n; i++) { DrawRenderers[i] = rend[best[i]]; DrawSub[i] = sub[best[i]]; }
      DrawCount = n;
    }
  }
}
