using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals;

// Scales colour and float properties on the water materials by factors from the config.
// Properties a shader does not declare are skipped.
internal sealed class WaterFeature : Feature
{
    public override string Name => "A13 water";
    protected override bool Enabled => Cfg.WaterOn.Value;

    /// <summary>
    /// Shaders named with "water" in any case, except this mod's own hidden shaders, so the glint
    /// shader is never tinted; a material named MaterialName matches whatever its shader.
    /// </summary>
    internal static bool IsWater(Material m) =>
        (m.shader != null &&
         m.shader.name.IndexOf("water", StringComparison.OrdinalIgnoreCase) >= 0 &&
         !m.shader.name.StartsWith("Hidden/SBGVisuals", StringComparison.Ordinal)) ||
        m.name.StartsWith(MaterialName, StringComparison.Ordinal);

    internal static Material[] FindMaterials()
    {
        var found = new List<Material>();
        // FindObjectsOfTypeAll also returns loaded assets outside the scene.
        foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
            if (m != null && IsWater(m)) found.Add(m);
        return found.ToArray();
    }

    private readonly StockStore st = new();
    private Material[] mats = Array.Empty<Material>();
    private const string MaterialName = "Water 2.0";

    protected override void Apply()
    {
        var colors = Pure.ParseFactors(Cfg.WaterColors.Value);
        var floats = Pure.ParseFactors(Cfg.WaterFloats.Value);
        // With no factors configured, the stock values come back and nothing is touched.
        if (colors.Count == 0 && floats.Count == 0) { Restore(); return; }

        // FindObjectsOfTypeAll walks every asset in the game, so the list is kept until it is
        // empty or its first entry has died.
        if (mats.Length == 0 || mats[0] == null) mats = FindMaterials();

        foreach (var m in mats)
        {
            if (m == null) continue;
            foreach (var kv in colors)
            {
                // A colour needs three factors; WaterPropAllowed decides which properties may be touched.
                if (kv.Value.Length < 3 || !Pure.WaterPropAllowed(kv.Key, colors.Keys)) continue;
                // Skipped when the shader has no such property.
                if (!m.HasProperty(kv.Key)) continue;
                var f = kv.Value;
                // Read per property, so a tint reads neutral while the time-of-day group is off.
                var tod = Tod.State;
                // The time of day tints the factors per channel.
                var scale = new[] { f[0] * tod.WaterR, f[1] * tod.WaterG, f[2] * tod.WaterB };
                var o = m.GetColor(kv.Key);
                // Each channel is stored under its own key with a .r/.g/.b suffix, which Restore
                // parses back into the channel.
                Put(st, m, kv.Key + ".r", o.r, s => s * scale[0], v => SetC(m, kv.Key, 0, (float)v));
                Put(st, m, kv.Key + ".g", o.g, s => s * scale[1], v => SetC(m, kv.Key, 1, (float)v));
                Put(st, m, kv.Key + ".b", o.b, s => s * scale[2], v => SetC(m, kv.Key, 2, (float)v));
            }
            foreach (var kv in floats)
            {
                if (!Pure.WaterPropAllowed(kv.Key, floats.Keys) || !m.HasProperty(kv.Key)) continue;
                // Only the first factor of a float entry is used.
                float f = kv.Value[0];
                Put(st, m, kv.Key, m.GetFloat(kv.Key), s => s * f, v => m.SetFloat(kv.Key, (float)v));
            }
        }
    }

    // Sets one channel of a colour property.
    private static void SetC(Material m, string prop, int ch, float v)
    {
        var c = m.GetColor(prop);
        // Any channel other than 0 or 1 is written to blue.
        if (ch == 0) c.r = v; else if (ch == 1) c.g = v; else c.b = v;
        m.SetColor(prop, c);
    }

    protected override void Restore() => st.RestoreAll((k, n, v) =>
    {
        var m = (Material)k;
        // A dot at position 0 leaves no property name, so such a key is treated as a float.
        var dot = n.LastIndexOf('.');
        // Colours were stored one channel at a time under a .r/.g/.b suffix.
        if (dot > 0 && (n.EndsWith(".r") || n.EndsWith(".g") || n.EndsWith(".b")))
            SetC(m, n.Substring(0, dot), n[dot + 1] == 'r' ? 0 : n[dot + 1] == 'g' ? 1 : 2, (float)v);
        else m.SetFloat(n, (float)v);
    }, Feature.Dead);

    // The materials found may die with the level. Clearing the list makes the next Apply look again.
    public void Forget() => mats = Array.Empty<Material>();

    // A read-only report of the water shaders, their materials and renderers, and a colour
    // line ready to paste into the config.
    public static void Probe(StringBuilder sb)
    {
        var shaders = new Dictionary<string, List<Material>>();
        foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
        {
            if (m == null || m.shader == null) continue;
            var n = m.shader.name;
            if (n.IndexOf("water", StringComparison.OrdinalIgnoreCase) < 0 ||
                n.StartsWith("Hidden/SBGVisuals", StringComparison.Ordinal)) continue;
            if (!shaders.TryGetValue(n, out var list)) shaders[n] = list = new List<Material>();
            list.Add(m);
        }
        sb.Append("water shaders found: ").Append(shaders.Count)
          .Append(", materials: ");
        int total = 0;
        foreach (var l in shaders.Values) total += l.Count;
        sb.Append(total).Append('\n');
        sb.Append("main hazard: ").Append(HazardState.Describe()).Append('\n');
        var names = new List<string>();
        foreach (var kv in shaders)
        {
            sb.Append("shader '").Append(kv.Key).Append("', ").Append(kv.Value.Count).Append(" material(s):");
            // At most 12 materials are listed per shader.
            int shown = Math.Min(12, kv.Value.Count);
            for (int i = 0; i < shown; i++)
                sb.Append(" '").Append(kv.Value[i].name).Append("' queue ").Append(kv.Value[i].renderQueue);
            sb.Append('\n');
            for (int i = 0; i < shown; i++) SBGVisuals.Probe.Mat(sb, kv.Value[i], "  ");
            // Colour property names come from the first material's shader, which all materials in
            // the list share.
            var sh = kv.Value[0].shader;
            for (int i = 0; i < sh.GetPropertyCount(); i++)
                if (sh.GetPropertyType(i) == ShaderPropertyType.Color) names.Add(sh.GetPropertyName(i));
        }
        int planes = 0;
        foreach (var r in UnityEngine.Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None))
        {
            if (r == null) continue;
            bool hit = false;
            // A renderer counts when any of its materials uses one of the water shaders found.
            foreach (var m in r.sharedMaterials) if (m != null && m.shader != null && shaders.ContainsKey(m.shader.name)) hit = true;
            if (!hit) continue;
            var b = r.bounds;
            sb.Append("  renderer '").Append(r.name).Append("' centre y=").Append(b.center.y)
              .Append(" size=").Append(b.size)
              .Append(" SsprPlaneObject=").Append(r.GetComponent<SsprPlaneObject>() != null).Append('\n');
            // Listing stops after 40 renderers.
            if (++planes >= 40) { sb.Append("  (more renderers not listed)").Append('\n'); break; }
        }
        // A config line for the colour properties found, ready to paste.
        var ready = PureTools.WaterColorLine(names);
        sb.Append("ready to paste (07 World): ")
          .Append(ready.Length > 0 ? ready : "no colour property matches spec/glint/sun/fresnel").Append('\n');
    }
}

// A world-space XZ glint on the water, driven by the directional Light.
internal sealed class WaterFxFeature : FxFeature
{
    public override string Name => "D3 water fx";
    protected override bool Enabled => Cfg.WaterFxOn.Value;
    protected override string ShaderName => "Hidden/SBGVisuals/Water";
    protected override ScriptableRenderPassInput Inputs => ScriptableRenderPassInput.Depth;
    // After the transparents when the water is drawn as one of them.
    public override RenderPassEvent Event =>
        queue >= 2500 ? RenderPassEvent.AfterRenderingTransparents : RenderPassEvent.BeforeRenderingTransparents;

    private static readonly int WaterId = Shader.PropertyToID("_SBG_Water");
    private static readonly int SunId = Shader.PropertyToID("_SBG_WaterSun");
    private static readonly int ColId = Shader.PropertyToID("_SBG_WaterSunCol");
    private static readonly int DriftId = Shader.PropertyToID("_SBG_WaterDrift");
    private static readonly int RectId = Shader.PropertyToID("_SBG_HeightRect");
    private static readonly int HeightYId = Shader.PropertyToID("_SBG_HeightY");
    private static readonly int UvId = Shader.PropertyToID("_SBG_HeightUv");
    private static readonly int TexId = Shader.PropertyToID("_SBG_Height");
    // Scale from a heightmap texel to the terrain's height range.
    private const float HeightFull = 2.0000916f;

    private int queue = 2000;
    /// <summary>
    /// int.MinValue matches no hole, so the first Tick and the first Tick after Restore choose the
    /// queue again.
    /// </summary>
    private int hole = int.MinValue;
    private float nextTerrain;
    private Vector2 drift;
    private Texture height;
    private Vector4 rect, heightY, uv;

    protected override void Restore()
    {
        // Resetting hole makes the next Tick recheck the queue and pick a terrain straight away.
        base.Restore(); hole = int.MinValue; height = null;
    }

    protected override void Tick()
    {
        int h = CourseManager.CurrentHoleGlobalIndex;
        if (h != hole)
        {
            // Zeroing the timer makes PickTerrain run on this same Tick.
            hole = h; nextTerrain = 0;
            // Checked only when the hole changes, since the answer is the same until one is reached again.
            queue = HazardState.MainIsWater() ? MaxQueue() : 2000;
        }
        // Re-placed after queue is chosen; queue can change when the hole changes.
        if (Pass != null && Pass.renderPassEvent != Event) Pass.renderPassEvent = Event;
        // The pattern drifts with the wind.
        var w = Wind.Vector;
        Pure.CloudDrift(w.x, w.z, Wind.Max, 1.5f, Cfg.WindFollowOn.Value, out var cvx, out var cvz);
        // Scaled delta time, so the drift stops while the game is paused; the timers use unscaled
        // time.
        drift += new Vector2(cvx, cvz) * Time.deltaTime;
        // The heightmap is re-picked every half second of real time, since the camera moves
        // between terrains.
        if (Time.unscaledTime >= nextTerrain) { nextTerrain = Time.unscaledTime + 0.5f; PickTerrain(); }
    }

    // The highest render queue among the water materials.
    private static int MaxQueue()
    {
        // Starts at the geometry queue, so no water materials, or only lower queues, give 2000.
        int q = 2000;
        foreach (var m in WaterFeature.FindMaterials())
            if (m != null && m.renderQueue > q) q = m.renderQueue;
        return q;
    }

    // The terrain nearest the camera, by horizontal distance, supplies the heightmap for the shader.
    private void PickTerrain()
    {
        var cam = GameManager.Camera;
        // Cleared first, so with no camera or no usable terrain the shader gets no heightmap.
        height = null;
        if (cam == null) return;
        var p = cam.transform.position;
        float best = float.MaxValue;
        foreach (var te in Terrain.activeTerrains)
        {
            var d = te != null ? te.terrainData : null;
            if (d == null || d.heightmapTexture == null) continue;
            var o = te.transform.position; var s = d.size;
            // Distance outside the terrain's XZ rectangle, zero inside it; e.g. a terrain spanning
            // x 0 to 100 and the camera at x 130 give dx = 30.
            float dx = Mathf.Max(0, Mathf.Max(o.x - p.x, p.x - (o.x + s.x)));
            float dz = Mathf.Max(0, Mathf.Max(o.z - p.z, p.z - (o.z + s.z)));
            // A strict comparison keeps the first of two equally near terrains.
            if (dx * dx + dz * dz >= best) continue;
            best = dx * dx + dz * dz;
            // At least 2 so the divisions below stay finite and positive.
            int n = Mathf.Max(2, d.heightmapResolution);
            height = d.heightmapTexture;
            rect = new Vector4(o.x, o.z, s.x, s.z);
            heightY = new Vector4(o.y, s.y * HeightFull, 1f, 0f);
            // Half a texel inset at the border.
            uv = new Vector4((n - 1f) / n, 0.5f / n, 0f, 0f);
        }
    }

    public override void Record(RenderGraph g, ContextContainer fd)
    {
        var sun = RenderSettings.sun;
        if (sun == null || Mat == null) return;
        // Outside a water hole there is nothing to draw.
        if (!HazardState.MainIsWater()) return;
        // Without a surface height there is no water to light.
        float surface = HazardState.SurfaceY();
        // A non-finite surface height means no water plane to light.
        if (float.IsInfinity(surface) || float.IsNaN(surface)) return;
        var res = fd.Get<UniversalResourceData>();
        var camData = fd.Get<UniversalCameraData>();
        var depth = res.cameraDepthTexture;
        if (!depth.IsValid()) return;
        // Only a camera above the surface draws the glint.
        if (camData.camera.transform.position.y <= surface) return;
        var dir = Tod.DiscDirection(sun);
        // Clamped because rounding can push dir.y just outside Asin's domain.
        float el = Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f)) * Mathf.Rad2Deg;
        float v = Pure.EffectWeight(1f, HazardState.Active() || StealthState.Active());
        // Dims as well, where the sun has dropped behind the horizon.
        float level = Pure.SunLevel(el, sun.intensity, 6f);
        float scale = v * level;
        float glint = scale * Pure.Clamp(Cfg.WaterGlint.Value, 0f, 1f, 0f);
        float foam = scale * Pure.Clamp(Cfg.WaterFoam.Value, 0f, 1f, 0f);
        // Skips the pass when neither effect would be visible.
        if (glint <= 0.001f && foam <= 0.001f) return;
        SetCommon(g, res.cameraDepthTexture, camData);
        Mat.SetVector(WaterId, new Vector4(surface, Pure.Clamp(Cfg.WaterFoamWidth.Value, 0.1f, 2f, 0.6f), glint, foam));
        Mat.SetVector(SunId, new Vector4(dir.x, dir.y, dir.z, 0f));
        // Intensity capped at 2 so a very bright sun does not blow out the glint colour.
        var sc = sun.color * Mathf.Min(sun.intensity, 2f);
        Mat.SetVector(ColId, new Vector4(sc.r, sc.g, sc.b, 0f));
        Mat.SetVector(DriftId, new Vector4(drift.x, drift.y, Time.time, 0f));
        Mat.SetVector(RectId, rect);
        // Zero when no terrain was found, going with the texture not being set below.
        Mat.SetVector(HeightYId, height != null ? heightY : Vector4.zero);
        Mat.SetVector(UvId, uv);
        if (height != null) Mat.SetTexture(TexId, height);
        Blit(g, "SBG Water fx", default, false, 0, res.activeColorTexture, true, res.cameraDepthTexture, default);
    }
}
