/*
 * Raises the grass splat height on terrain grass renderers by writing `_SplatHeight` into the
 * material property block that each renderer keeps in its reflected `renderParams`. `Apply` sweeps
 * at once, and `Tick` sweeps again at most every half second of unscaled time to pick up renderers
 * that appear later. `Restore` sweeps with `on` false, which writes each renderer's stock heights
 * back, then forgets the renderers. A renderer stays in `seen` until it is destroyed or loses its
 * settings. Its layer names are logged once per instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SBGVisuals;

// only terrain layers whose names match the rough keywords get a raised _SplatHeight; the
// others keep the stock heights from the renderer's settings. The layer stack is per terrain.
internal sealed class GrassHeightFeature : Feature
{
    public override string Name { get { return "A14 grass height"; } }
    protected override bool Enabled { get { return Cfg.GrassHeightOn.Value; } }

    /// <summary>
    /// Public and non-public instance members both match, so the lookup works whatever access the
    /// field has.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    /// <summary>
    /// Static, so the field is resolved once and then shared by all instances.
    /// </summary>
    static FieldInfo paramsField;
    static readonly int SplatHeight = Shader.PropertyToID("_SplatHeight");
    /// <summary>
    /// `Restore` can put back only renderers listed here, which is why each sweep adds new
    /// renderers before it writes anything.
    /// </summary>
    readonly List<TerrainGrassRenderer> seen = new List<TerrainGrassRenderer>();
    /// <summary>
    /// Cleared by `Restore`, so turning the feature on again logs each terrain's layers again.
    /// </summary>
    readonly HashSet<int> logged = new HashSet<int>();
    /// <summary>
    /// Unscaled time keeps the rescans going while the game is paused or slowed.
    /// </summary>
    float nextScan;

    protected override void Apply() { nextScan = 0f; Sweep(true); }

    protected override void Restore()
    {
        Sweep(false);
        seen.Clear();
        logged.Clear();
    }

    protected override void Tick()
    {
        if (Time.unscaledTime < nextScan) return;
        nextScan = Time.unscaledTime + 0.5f;
        Sweep(true);
    }

    // the reflected field name can change with a game build, and that fails loudly
    static MaterialPropertyBlock Block(TerrainGrassRenderer r)
    {
        if (paramsField == null)
            paramsField = typeof(TerrainGrassRenderer).GetField("renderParams", Any)
                ?? throw new MissingFieldException("TerrainGrassRenderer.renderParams not found (game update?)");
        // `MaterialPropertyBlock` is a class, so the returned block is the one the renderer holds,
        // and writes to it reach that renderer.
        var p = (RenderParams)paramsField.GetValue(r);
        return p.matProps;
    }

    void Sweep(bool on)
    {
        if (on)
        {
            foreach (var r in UnityEngine.Object.FindObjectsByType<TerrainGrassRenderer>(FindObjectsSortMode.None))
            {
                // Destroyed Unity objects compare equal to null, and the `Contains` check keeps
                // each renderer in the list once.
                if (r == null || seen.Contains(r)) continue;
                seen.Add(r);
            }
        }
        // Walking backwards lets `RemoveAt` drop entries without skipping the next one.
        for (int i = seen.Count - 1; i >= 0; i--)
        {
            var r = seen[i];
            if (r == null || r.Settings == null) { seen.RemoveAt(i); continue; }
            var b = Block(r);
            // With no block there is nothing to write, but the renderer stays listed for a later
            // sweep.
            if (b == null) continue;
            var stock = r.Settings.grassHeights;
            // When turning off, `h` stays at the stock heights, so the write below restores them.
            var h = stock;
            if (on)
            {
                var layers = Layers(r);
                var sh = new[] { stock.x, stock.y, stock.z, stock.w };
                // `sh` keeps the x, y, z, w order of `grassHeights`, so index j lines up with
                // terrain layer j.
                var rough = Pure.RoughLayers(layers.Item1, sh, Pure.ParseKeywords(Cfg.GrassRoughWords.Value));
                var hs = Pure.LayerHeights(sh, rough, Cfg.GrassRoughHeight.Value);
                h = new Vector4(hs[0], hs[1], hs[2], hs[3]);
                // `HashSet.Add` returns false for an ID already seen, so the log runs once per
                // renderer until `Restore` clears the set.
                if (logged.Add(r.GetInstanceID()))
                {
                    var note = new System.Text.StringBuilder();
                    for (int j = 0; j < layers.Item1.Length; j++)
                        note.Append(" [" + j + "] " + layers.Item1[j] + " (tex " + layers.Item2[j] + ") stock "
                            + sh[j].ToString("0.##")
                            + (j < rough.Length && rough[j] ? " ROUGH -> " + hs[j].ToString("0.##") : "") + ";");
                    Rt.Log.LogInfo("A14 grass layers on terrain '" + r.name + "':" + note);
                }
            }
            // Writes only when some component differs beyond Pure.Same, so unchanged blocks are
            // left untouched.
            if (!Pure.Same(b.GetVector(SplatHeight).x, h.x) || !Pure.Same(b.GetVector(SplatHeight).y, h.y) || !Pure.Same(b.GetVector(SplatHeight).z, h.z) || !Pure.Same(b.GetVector(SplatHeight).w, h.w)) b.SetVector(SplatHeight, h);
        }
    }

    // names of the terrain's first four layers and of their diffuse textures
    static System.ValueTuple<string[], string[]> Layers(TerrainGrassRenderer r)
    {
        // There are always four slots, one per component of `_SplatHeight`. Missing layers get
        // empty names, and layers past the fourth are ignored.
        var names = new string[4];
        var tex = new string[4];
        var t = r.GetComponent<Terrain>();
        var ps = t != null && t.terrainData != null ? t.terrainData.terrainLayers : null;
        for (int i = 0; i < 4; i++)
        {
            var L = ps != null && i < ps.Length ? ps[i] : null;
            names[i] = L != null ? L.name : "";
            tex[i] = L != null && L.diffuseTexture != null ? L.diffuseTexture.name : "";
        }
        return new System.ValueTuple<string[], string[]>(names, tex);
    }
}
