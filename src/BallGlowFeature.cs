/*
 * Makes the local player's ball emissive as the scene gets darker than stock lighting. Each Tick
 * turns the strength setting and the darkening between stock and current luminance into a glow
 * level, and every half second Lookup finds the ball and collects its mesh renderers. Glow
 * switches emission on in the material through EmissiveEdits and writes colour and texture into
 * each renderer's property block. Unglow reverses both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SBGVisuals;

/// <summary>Ball glows in the dark using the stock emissive layer</summary>
internal sealed class BallGlowFeature : Feature
{
    private readonly EmissiveEdits edits = new();
    private readonly MaterialPropertyBlock block = new();
    private readonly List<Renderer> rends = new();
    /// <summary>
    /// False means the renderer had no property block before its first Glow, so Unglow removes the
    /// block entirely.
    /// </summary>
    private readonly Dictionary<Renderer, bool> glowing = new(); // renderer -> had preexisting PB
    private readonly HashSet<Material> cantGlow = new();         // cannot glow or already emissive
    private Component? ball;
    /// <summary>
    /// -1 is never a real level, so the next Tick always writes the blocks.
    /// </summary>
    private float applied = -1f;
    private float nextLookup;

    private static readonly int EmissiveColorId = Shader.PropertyToID("_EmissiveColor");
    private static readonly int EmissiveTexId = Shader.PropertyToID("_EmissiveTex");
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

    public override string Name => "C4 ball glow";
    protected override bool Enabled => Cfg.BallGlowOn.Value;

    protected override void Apply() { /* per-frame */ }

    protected override void Restore()
    {
        Unglow();
        ball = null;
        rends.Clear();
        nextLookup = 0f;
    }

    protected override void Tick()
    {
        var level = PureLight.BallGlow(Cfg.BallGlowStrength.Value, PureLight.Darkening(Tod.StockLum, Tod.OurLum));
        // A level of 0.01 or less switches everything off and forces a full rewrite once glow
        // returns.
        if (level <= 0.01f) { Unglow(); applied = -1f; return; }
        if (Time.unscaledTime >= nextLookup) { nextLookup = Time.unscaledTime + 0.5f; Lookup(); }
        // Blocks are rewritten only when the level moves by at least 0.01. For example, 0.50 to
        // 0.505 is skipped, and 0.50 to 0.52 is written.
        if (rends.Count == 0 || Mathf.Abs(level - applied) < 0.01f) return;
        applied = level;
        foreach (var r in rends) if (r != null) Glow(r, level);
    }

    private void Lookup()
    {
        var b = OwnBall.Find();
        if (b == null) { Unglow(); ball = null; rends.Clear(); return; }
        // A hidden ball loses its glow but keeps ball and rends, so showing it again does not
        // rebuild the list.
        if (OwnBall.Hidden(b)) { Unglow(); applied = -1f; return; }
        if (b != ball)
        {
            Unglow();
            applied = -1f;
            ball = b;
            rends.Clear();
            var all = new List<Renderer>();
            b.GetComponentsInChildren<Renderer>(false, all);
            foreach (var r in all)
                if (r is MeshRenderer) rends.Add(r);   // ball meshes only
        }
    }

    private void Glow(Renderer r, float level)
    {
        var m = r.sharedMaterial;
        if (m == null || cantGlow.Contains(m)) return;
        // Materials that cannot glow, or are already emissive, are left alone. They are cached
        // until the next Unglow. One this feature switched on is its own to drive.
        if (!edits.Holds(m) && (!EmissiveEdits.CanGlow(m) || m.GetColor(EmissiveColorId).maxColorComponent > 0.001f))
        {
            cantGlow.Add(m);
            return;
        }
        edits.Enable(m);
        // glow in the ball color: Lit _BaseColor → Unlit _Color → white
        var c = m.HasProperty(BaseColorId) ? m.GetColor(BaseColorId)
              : m.HasProperty(ColorId) ? m.GetColor(ColorId)
              : Color.white;
        var tex = m.HasProperty(MainTexId) ? m.GetTexture(MainTexId) : null;
        if (!glowing.ContainsKey(r)) glowing[r] = r.HasPropertyBlock();
        r.GetPropertyBlock(block);
        // Emission is the ball colour scaled by level. For example, (1, 0.5, 0) at level 0.4 gives
        // (0.4, 0.2, 0).
        block.SetColor(EmissiveColorId, new Color(c.r * level, c.g * level, c.b * level, 1f));
        block.SetTexture(EmissiveTexId, tex != null ? tex : Texture2D.whiteTexture);
        r.SetPropertyBlock(block);
    }

    private void Unglow()
    {
        if (glowing.Count == 0) { edits.RestoreAll(); return; }
        foreach (var kv in glowing)
        {
            var r = kv.Key;
            if (r == null) continue;
            // Renderers that already had a block keep it. Only the emissive colour is reset to the
            // material's own value, or to black.
            if (!kv.Value) r.SetPropertyBlock(null);
            else
            {
                var m = r.sharedMaterial;
                r.GetPropertyBlock(block);
                block.SetColor(EmissiveColorId, m != null && m.HasProperty(EmissiveColorId)
                    ? m.GetColor(EmissiveColorId) : Color.black);
                r.SetPropertyBlock(block);
            }
        }
        glowing.Clear();
        edits.RestoreAll();
        cantGlow.Clear();
        applied = -1f;
    }
}
