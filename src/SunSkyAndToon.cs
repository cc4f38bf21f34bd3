/*
 * Scales scene lighting and toon materials and undoes it. Each value is changed through Put with a
 * StockStore, which is given the live value, a function of the stock value and a setter; Restore
 * writes the stored stock values back through a callback that decodes each key. The sun-and-sky
 * feature works in one Apply pass. It adjusts the sun light's intensity, color and pitch from
 * config and Tod state, multiplies skybox properties, installs a tinted copy of the sky gradient
 * texture, scales the ambient probe, and publishes sun luminance and pitch back to Tod. The toon
 * feature finds Custom/ToonShader materials on the scene's renderers and scales their shade and
 * specular colors, spreading the scan over frames in Tick.
 */
namespace SBGVisuals;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

/// <summary>
/// Sun and sky: scales the sun light, tints the skybox material and scales the ambient probe.
/// </summary>
internal sealed class SunSkyFeature : Feature
{
    /// <summary>
    /// stockProbe is the probe captured before scaling; wroteProbe is the last probe written,
    /// compared against the live probe to notice that something else replaced it.
    /// </summary>
    SphericalHarmonicsL2 stockProbe, wroteProbe;
    bool haveProbe, wroteProbeSet;
    Material gradMat;
    Texture stockGrad;
    /// <summary>
    /// darkGrad is the tinted copy installed in place of stockGrad on gradMat; gradLin caches
    /// stockGrad's pixels in linear space so rebuilds need no second readback.
    /// </summary>
    Texture2D darkGrad;
    Color[] gradLin;
    readonly StockStore st = new();
    /// <summary>
    /// Multipliers darkGrad was last built with; 1 means no copy is current.
    /// </summary>
    float gradR = 1f, gradG = 1f, gradB = 1f;
    public override string Name => "A8 sun and sky";
    protected override bool Enabled => Cfg.SunSkyOn.Value;

    /// <summary>
    /// Prefers RenderSettings.sun when active, otherwise the first active directional light found,
    /// or null when there is none.
    /// </summary>
    static Light FindSun()
    {
        var sun = RenderSettings.sun;
        if (sun != null && sun.isActiveAndEnabled) return sun;
        foreach (var l in UnityEngine.Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
        {
            if (l.type == LightType.Directional && l.isActiveAndEnabled) return l;
        }
        return null;
    }

    static float Mul => Pure.Clamp(Cfg.SunIntensity.Value, 0f, 1f, 1f);

    bool Tracked(object o, string n) => st.TryGetStock(o, n, out _);

    protected override void Apply()
    {
        var tod = Tod.State;
        var sun = FindSun();
        Tod.SunApplied = sun != null;
        if (sun != null)
        {
            float mul = Mul * tod.SunMul;
            var sc = Cfg.SunColor.Value;   // r,g,b separately: a partially authored BepInEx entry stays partial
            float cr = sc.r * tod.SunR, cg = sc.g * tod.SunG, cb = sc.b * tod.SunB;
            // Stock intensity: once a stock value is recorded, sun.intensity may already hold our
            // scaled value, so the recorded one is used; the color channels below follow the same
            // rule.
            bool hadI = Tracked(sun, "i"); float ch = hadI && st.TryGetStock(sun, "i", out double hv) ? (float)hv : sun.intensity;
            var col = sun.color;
            if (Tracked(sun, "r")) { st.TryGetStock(sun, "r", out double v); col.r = (float)v; }
            if (Tracked(sun, "g")) { st.TryGetStock(sun, "g", out double v); col.g = (float)v; }
            if (Tracked(sun, "b")) { st.TryGetStock(sun, "b", out double v); col.b = (float)v; }

            // Keeps calling Put while a stock value is tracked, so returning to a multiplier of 1
            // writes stock times 1 back instead of leaving the last scaled value.
            if (!Pure.IsIdentity(mul) || hadI) Put(st, sun, "i", sun.intensity, s => s * mul, v => sun.intensity = (float)v);
            // Only the "r" key is checked because all three channels are always put together.
            if (!Pure.IsIdentity(cr) || !Pure.IsIdentity(cg) || !Pure.IsIdentity(cb) || Tracked(sun, "r"))
            {
                Put(st, sun, "r", sun.color.r, s => s * cr, v => SetSun(sun, 0, (float)v));
                Put(st, sun, "g", sun.color.g, s => s * cg, v => SetSun(sun, 1, (float)v));
                Put(st, sun, "b", sun.color.b, s => s * cb, v => SetSun(sun, 2, (float)v));
            }

            Tod.StockLum = PureLight.Luminance(ch, col.r, col.g, col.b);
            // Built from the same stock inputs as StockLum, so the two differ only by this
            // feature's multipliers.
            Tod.OurLum = PureLight.Luminance(ch * mul, col.r * cr, col.g * cg, col.b * cb);

            // DeltaAngle maps eulerAngles.x from 0..360 to -180..180, so 350 becomes -10.
            float pitch = UnityEngine.Mathf.DeltaAngle(0f, sun.transform.eulerAngles.x);
            bool hadP = Tracked(sun, "p");
            if (hadP) { st.TryGetStock(sun, "p", out double pv); pitch = (float)pv; }
            Tod.StockPitch = pitch;
            // && binds tighter than ||, so this reads (Active and ElevW above .001) or a pitch
            // already tracked.
            if (tod.Active && tod.ElevW > .001f || hadP)
            {
                // Blends stock pitch toward the disc elevation by ElevW; pitch 40, DiscElev 10,
                // ElevW 0.5 gives 25.
                float disc = UnityEngine.Mathf.Lerp(pitch, tod.DiscElev, tod.ElevW);
                Put(st, sun, "p", UnityEngine.Mathf.DeltaAngle(0f, sun.transform.eulerAngles.x), s => PureLight.LightElevation((float)s, disc), v => SetPitch(sun, (float)v));
            }
        }
        else Tod.StockLum = Tod.OurLum = 0f;

        Material sky = RenderSettings.skybox;
        var sk = Cfg.SkyTint.Value;
        float k = sk.r * tod.SkyR, th = sk.g * tod.SkyG, xh = sk.b * tod.SkyB;
        float n = Pure.Clamp(Cfg.RichSunset.Value, 0f, 1f, 1f);
        // RichSunset n blends each horizon factor from 1 toward Tod's value: HorR 0.6 with n 0.5
        // gives 1 - 0.4 * 0.5 = 0.8, and n 0 gives 1.
        float hr = 1f - (1f - tod.HorR) * n, hg = 1f - (1f - tod.HorG) * n, hb = 1f - (1f - tod.HorB) * n;
        // Same blend for the sun glow factor, which starts from 1 instead of 0.
        float glow = 1f + (tod.SunGlow - 1f) * n;

        if (sky != null)
        {
            float stars = tod.Stars;

            {
                string[] pn = { "_SkyColor", "_HorizonColor", "_SunGradientColor" };
                for (int x = 0; x < pn.Length; x++)
                {
                    string p = pn[x];
                    if (!sky.HasProperty(p)) continue;
                    bool horizon = p == "_HorizonColor";
                    // Only _HorizonColor stacks the horizon factor on the sky tint: k 0.9 and hr
                    // 0.8 give 0.72 for red.
                    float mr = horizon ? k * hr : k, mg = horizon ? th * hg : th, mb = horizon ? xh * hb : xh;
                    // Channels are recorded together, so tracking of ".r" stands for all three.
                    if (!Pure.IsIdentity(mr) || !Pure.IsIdentity(mg) || !Pure.IsIdentity(mb) || Tracked(sky, p + ".r"))
                    {
                        var c = sky.GetColor(p);
                        Put(st, sky, p + ".r", c.r, s => s * mr, v => SetMat(sky, p, 0, (float)v));
                        Put(st, sky, p + ".g", c.g, s => s * mg, v => SetMat(sky, p, 1, (float)v));
                        Put(st, sky, p + ".b", c.b, s => s * mb, v => SetMat(sky, p, 2, (float)v));
                    }
                }
            }

            Gradient(sky, k, th, xh);

            if (sky.HasProperty("_StarsExposure"))
            {
                // Moves exposure toward 1 by stars: stock 0.2 with stars 0.5 gives 0.6, and stars
                // 0 gives back the stock value.
                if (stars > .001f || Tracked(sky, "_StarsExposure"))
                    Put(st, sky, "_StarsExposure", sky.GetFloat("_StarsExposure"), s => s + (1 - s) * stars, v => sky.SetFloat("_StarsExposure", (float)v));
            }

            if (sky.HasProperty("_SunScatterIntensity"))
            {
                // Stars dim scatter and glow lifts it, capped at 1.5: stars 1 with glow 1 gives
                // 0.2 of stock.
                if (stars > .001f || glow > 1.001f || Tracked(sky, "_SunScatterIntensity"))
                    Put(st, sky, "_SunScatterIntensity", sky.GetFloat("_SunScatterIntensity"), s => s * (1 - .8 * stars) * Mathf.Min(1.5f, glow), v => sky.SetFloat("_SunScatterIntensity", (float)v));
            }

            // When ElevW drops to 0 but the vector is tracked, each lambda returns s, putting the
            // stock direction back.
            if (sun != null && sky.HasProperty("_SunDirection") && ((tod.Active && tod.ElevW > .001f) || Tracked(sky, "_SunDirection.x")))
            {
                Vector3 d = Tod.DiscDirection(sun);
                var c = sky.GetVector("_SunDirection");
                Put(st, sky, "_SunDirection.x", c.x, s => tod.ElevW > .001f ? d.x : s, v => SetVec(sky, "_SunDirection", 0, (float)v));
                Put(st, sky, "_SunDirection.y", c.y, s => tod.ElevW > .001f ? d.y : s, v => SetVec(sky, "_SunDirection", 1, (float)v));
                Put(st, sky, "_SunDirection.z", c.z, s => tod.ElevW > .001f ? d.z : s, v => SetVec(sky, "_SunDirection", 2, (float)v));
            }
        }

        float amb = Pure.Clamp(Cfg.AmbientScale.Value, 0f, 1f, 1f) * tod.AmbMul;
        // Identity returns before any probe write, leaving the probe as found after putting back
        // one written earlier.
        if (Pure.IsIdentity(amb)) { RestoreProbe(); return; }   // identity build: stock probe, no write
        var cur = RenderSettings.ambientProbe;
        // Reads !haveProbe || (wroteProbeSet && cur != wroteProbe): a probe that differs from the
        // last one written is taken as a new stock capture.
        if (!haveProbe || wroteProbeSet && cur != wroteProbe) { stockProbe = cur; haveProbe = true; }   // scene swap = fresh capture
        // Every coefficient is scaled, so amb 0.5 halves the ambient light.
        wroteProbe = stockProbe * amb; wroteProbeSet = true;
        RenderSettings.ambientProbe = wroteProbe;
    }

    /// <summary>
    /// Light.color is a struct, so the channel is edited on a copy and assigned back; any ch other
    /// than 0 or 1 sets blue.
    /// </summary>
    static void SetSun(Light l, int ch, float v)
    {
        var c = l.color;
        if (ch == 0) c.r = v; else if (ch == 1) c.g = v; else c.b = v;
        l.color = c;
    }

    /// <summary>
    /// Replaces only the x Euler angle, keeping yaw and roll.
    /// </summary>
    static void SetPitch(Light l, float v)
    {
        var t = l.transform;
        var e = t.eulerAngles;
        t.eulerAngles = new Vector3(v, e.y, e.z);
    }

    static void SetVec(Material m, string p, int ch, float v)
    {
        var e = m.GetVector(p);
        if (ch == 0) e.x = v; else if (ch == 1) e.y = v; else e.z = v;
        m.SetVector(p, e);
    }

    static void SetMat(Material m, string p, int ch, float v)
    {
        var c = m.GetColor(p);
        if (ch == 0) c.r = v; else if (ch == 1) c.g = v; else c.b = v;
        m.SetColor(p, c);
    }

    /// <summary>Tints a copy of _SkyGradientTex by the sky multipliers, clamped to at most 1. The copy
    /// is made only for gradients of at most 4096 texels.</summary>
    void Gradient(Material sky, float r, float g, float b)
    {
        if (!sky.HasProperty("_SkyGradientTex")) return;
        var tex = sky.GetTexture("_SkyGradientTex");
        // Recaptures when the skybox material changed or its texture is neither our copy nor the
        // recorded stock texture.
        if (!ReferenceEquals(gradMat, sky) || (!ReferenceEquals(tex, darkGrad) && !ReferenceEquals(tex, stockGrad)))
        { RestoreGradient(); gradMat = sky; stockGrad = tex; }   // scene swap or external edit: recapture
        if (Pure.IsIdentity(r) && Pure.IsIdentity(g) && Pure.IsIdentity(b)) { RestoreGradient(); return; }
        // Unity's Object bool conversion makes a null or destroyed texture false here.
        if (!stockGrad) return;
        // Skips the rebuild while our copy is installed and each multiplier is within .01 of the
        // one it was built with.
        if (ReferenceEquals(tex, darkGrad) && darkGrad != null && Mathf.Abs(r - gradR) < .01f && Mathf.Abs(g - gradG) < .01f && Mathf.Abs(b - gradB) < .01f)
            return;   // present and current
        int w = stockGrad.width, h = stockGrad.height;
        // Caps the copy at 4096 texels: 256x16 is built, 128x64 = 8192 is skipped.
        if (w <= 0 || h <= 0 || w * h > 4096) return;
        if (gradLin == null) gradLin = ReadLinear(stockGrad, w, h);
        if (darkGrad == null)
        {
            darkGrad = new Texture2D(w, h, TextureFormat.RGBA32, false, false)
            { name = "SBGVisuals night gradient", wrapMode = stockGrad.wrapMode, filterMode = stockGrad.filterMode, hideFlags = HideFlags.DontSave };
        }
        // The copy is created as an sRGB texture (linear argument false), so in linear color space
        // the tinted values are gamma-encoded below to sample back as the intended linear values.
        bool linear = QualitySettings.activeColorSpace == ColorSpace.Linear;
        var px = new Color[gradLin!.Length];
        for (int i = 0; i < px.Length; i++)
        {
            var c = gradLin[i];
            // Each multiplier is capped at 1, so the gradient can only darken, and alpha is kept.
            var lin = new Color(c.r * Mathf.Min(1f, r), c.g * Mathf.Min(1f, g), c.b * Mathf.Min(1f, b), c.a);
            px[i] = linear ? lin.gamma : lin;
        }
        darkGrad!.SetPixels(px);
        darkGrad.Apply(false);
        sky.SetTexture("_SkyGradientTex", darkGrad);
        gradR = r; gradG = g; gradB = b;
    }

    /// <summary>
    /// Blits into a linear ARGBHalf render texture and reads it back with ReadPixels, so the
    /// returned colors are linear whatever the source's encoding.
    /// </summary>
    static Color[] ReadLinear(Texture src, int w, int h)
    {
        // Blit into a linear RT and read that back.
        var rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
        var prev = RenderTexture.active;
        var tmp = new Texture2D(w, h, TextureFormat.RGBAHalf, false, linear: true);
        try
        {
            Graphics.Blit(src, rt);
            RenderTexture.active = rt;
            tmp.ReadPixels(new Rect(0, 0, w, h), 0, 0, false);
            return tmp.GetPixels();
        }
        finally
        {
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            UnityEngine.Object.Destroy(tmp);
        }
    }

    void RestoreGradient()
    {
        // Puts the stock texture back only if our copy is still installed, so an outside
        // replacement is left alone.
        if (gradMat != null && darkGrad != null && gradMat.HasProperty("_SkyGradientTex") && ReferenceEquals(gradMat.GetTexture("_SkyGradientTex"), darkGrad))
            gradMat.SetTexture("_SkyGradientTex", stockGrad);
        if (darkGrad != null) UnityEngine.Object.Destroy(darkGrad);
        // Clearing all gradient state makes the next Gradient call recapture from scratch.
        darkGrad = null; gradLin = null; gradMat = null; stockGrad = null;
        gradR = gradG = gradB = 1f;
    }

    void RestoreProbe()
    {
        // Writes back only when a scaled probe was actually written.
        if (haveProbe && wroteProbeSet) RenderSettings.ambientProbe = stockProbe;
        haveProbe = wroteProbeSet = false;
    }

    protected override void Restore()
    {
        // Keys decode by shape: Light keys are "i", "p" or a color channel; Material keys ending
        // in ".x/.y/.z" are vector components (so "_SunDirection.y" goes to component 1),
        // ".r/.g/.b" are color channels, and other keys are floats.
        st.RestoreAll((k, n, v) =>
        {
            if (k is Light l)
            {
                if (n == "i") l.intensity = (float)v; else if (n == "p") SetPitch(l, (float)v); else SetSun(l, n == "r" ? 0 : n == "g" ? 1 : 2, (float)v);
            }
            else if (k is Material m)
            {
                if (n.Length > 2 && n[n.Length - 2] == '.')
                { char t = n[n.Length - 1]; string p = n[..^2];
                    if (t is 'x' or 'y' or 'z') SetVec(m, p, t == 'x' ? 0 : t == 'y' ? 1 : 2, (float)v);
                    else SetMat(m, p, t == 'r' ? 0 : t == 'g' ? 1 : 2, (float)v);
                }
                else m.SetFloat(n, (float)v);
            }
        }, Dead);
        RestoreGradient();
        RestoreProbe();
        Tod.SunApplied = false;
        // The live values are stock again here, so StockLum is read straight from the light.
        var stock = FindSun();
        if (stock != null)
        {
            var c = stock.color;
            Tod.StockLum = PureLight.Luminance(stock.intensity, c.r, c.g, c.b);
        }
        else Tod.StockLum = 0f;
        Tod.OurLum = Tod.StockLum;   // primary Apply recomputes on first success
    }

    public override bool Drift()
    {
        var sun = RenderSettings.sun;
        // Supplies a live value only for the intensity of the current RenderSettings.sun and null
        // for every other key.
        return st.AnyDrift((k, n) => k is Light l && l == sun && n == "i" ? l.intensity : null);
    }
}

/// <summary>
/// Toon material: scales the shade and specular colors of Custom/ToonShader materials, scanning the
/// scene's renderers in small per-frame slices.
/// </summary>
internal sealed class ToonFeature : Feature
{
    public override string Name => "A9 toon material";
    protected override bool Enabled => Cfg.ToonOn.Value;
    /// <summary>
    /// Time budget per Tick slice, in milliseconds.
    /// </summary>
    const double BudgetMs = .5;
    /// <summary>
    /// pending is null when no scan is running; cache keeps the last renderer list for reuse and
    /// periodic rescans.
    /// </summary>
    Renderer[] pending;
    Renderer[] cache;
    int idx;
    float nextRescan;
    readonly StockStore st = new();
    /// <summary>
    /// Shared materials appear on many renderers; the set makes each one edited once per scan.
    /// </summary>
    readonly HashSet<Material> done = new();
    readonly List<Material> tmp = new();
    int cacheEpoch = -1;
    readonly Stopwatch sw = new();
    int frames;
    double worstMs;
    static float Shade => Pure.Clamp(Cfg.ToonShade.Value, 0f, 3f, 1f);
    static float Spec => Pure.Clamp(Cfg.ToonSpecular.Value, 0f, 3f, 1f);

    protected override void Apply()
    {
        // Both scales at identity: undo everything and start no scan.
        if (Pure.IsIdentity(Shade) && Pure.IsIdentity(Spec)) { Restore(); return; }
        done.Clear();
        // Queries renderers again only after a scene epoch change; otherwise the cached list is
        // rescanned.
        if (cache == null || cacheEpoch != Rt.SceneEpoch) Rescan();
        pending = cache;
        idx = 0; worstMs = 0; frames = 0;
    }

    void Rescan()
    {
        cache = UnityEngine.Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None);
        cacheEpoch = Rt.SceneEpoch;
        nextRescan = Time.unscaledTime + 60f;
    }

    protected override void Tick()
    {
        // Rescans every 60 seconds, only while idle and after a cache exists, so nothing runs
        // after Restore clears the cache.
        if (pending == null && cache != null && Time.unscaledTime >= nextRescan)
        { Rescan(); pending = cache; idx = 0; worstMs = 0; frames = 0; }
        if (pending == null) return;
        sw.Restart();
        // The budget is checked only when idx is a multiple of 16, so a slice can run up to 15
        // renderers past it.
        while (idx < pending.Length)
        {
            var r = pending[idx++];
            if (r != null && r.name != "Stealth renderer" && r.name != "Outline renderer")
            {
                r.GetSharedMaterials(tmp);
                foreach (var m in tmp)
                {
                    // done.Add is false for a material already handled this scan.
                    if (m != null && m.shader != null && m.shader.name == "Custom/ToonShader" && done.Add(m)) Edit(m);
                }
            }
            // every 16, not every item, to keep Stopwatch reads off the hot path
            if ((idx & 15) == 0 && sw.Elapsed.TotalMilliseconds > BudgetMs) break;
        }
        double ms = sw.Elapsed.TotalMilliseconds;
        frames++; if (ms > worstMs) worstMs = ms;
        // After the last renderer the scan is logged and pending cleared, which idles Tick until a
        // rescan.
        if (idx >= pending.Length)
        {
            Rt.Log.LogInfo("A9 toon scan: " + pending.Length + " renderers, " + done.Count + " materials, " + frames + " frames, worst " + worstMs.ToString("0.00") + " ms");
            pending = null;
        }
    }

    void Edit(Material m)
    {
        {
            float sa = Shade, sc = Spec;

            {
                string[] ps = { "_1st_ShadeColor", "_2nd_ShadeColor" };
                for (int i = 0; i < ps.Length; i++) ScaleRgb(m, ps[i], sa);
            }
            // Shade colors use the Shade scale and specular uses Spec, each clamped into 0..3.
            ScaleRgb(m, "_SpecularColor", sc);
        }
    }

    void ScaleRgb(Material m, string p, float f)
    {
        if (!m.HasProperty(p)) return;
        var c = m.GetColor(p);
        Put(st, m, p + ".r", c.r, s => s * f, v => Set(m, p, 0, (float)v));
        Put(st, m, p + ".g", c.g, s => s * f, v => Set(m, p, 1, (float)v));
        Put(st, m, p + ".b", c.b, s => s * f, v => Set(m, p, 2, (float)v));
    }

    static void Set(Material m, string p, int ch, float v)
    {
        var c = m.GetColor(p);
        if (ch == 0) c.r = v; else if (ch == 1) c.g = v; else c.b = v;
        m.SetColor(p, c);
    }

    protected override void Restore()
    {
        pending = null; cache = null; done.Clear();   // the epoch field stays: a later scene change still shifts it
        // Toon keys are a property plus a channel suffix: "_SpecularColor.g" becomes property
        // "_SpecularColor", channel 1.
        st.RestoreAll((k, n, v) => Set((Material)k, n[..^2], n[^1] == 'r' ? 0 : n[^1] == 'g' ? 1 : 2, (float)v), Dead);
    }
}
