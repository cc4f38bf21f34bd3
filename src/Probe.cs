/*
 * Builds a diagnostic report of the rendering setup once per course and writes it out. OnHole arms
 * a timer three unscaled seconds ahead and records the course id. Tick must be called repeatedly;
 * once the time is due it runs every section through Sect into the shared builder, logs the result
 * and hands it to Bg.Write. Section methods append to the static sb field, so they only produce
 * output between Tick's reset of sb and its ToString call. Mat takes its own builder and pad, so
 * it can also be called from outside this class.
 */
namespace SBGVisuals;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// One diagnostic report the first time play lands on each course, up to twelve courses.
/// It covers the course and base profiles and their components, the renderer features, the per-level URP settings and the main camera AA.
/// It then probes what lies behind every effect: grass rings, the water and haze injections, toon shader props, Shader.Find availability and the top materials for tuning the reflection word list.
/// It also reads the sky and grass materials, the canvases and the local player renderers.
/// The first report lands whole in the log, and every report is written to its own file per course.
/// </summary>
static class Probe
{
    /// <summary>
    /// OnHole stops arming once this many course ids are in seen, so at most twelve reports are
    /// made per session.
    /// </summary>
    private const int MaxCourses = 12;
    /// <summary>
    /// Course ids that already have a report; Tick's Add is the single gate, and the count after
    /// adding decides whether the full text goes to the log.
    /// </summary>
    private static readonly HashSet<string> seen = new();
    /// <summary>
    /// Unscaled time at which Tick builds the report; any negative value means nothing is pending.
    /// </summary>
    private static float dueAt = -1f;
    /// <summary>
    /// The course id captured when the timer was armed; Tick uses it only when CourseProfiles.Id
    /// returns null at report time.
    /// </summary>
    private static string course = "";
    /// <summary>
    /// Shared output for every section method; Tick replaces it before and after each report.
    /// </summary>
    private static StringBuilder sb = new();

    /// <summary>A hole callback starts the clock: the visuals need a beat to settle before the report reads them.</summary>
    public static void OnHole()
    {
        // Returns when probing is off, a report is already pending, or the cap is reached, so a
        // second hole during the wait does not push the deadline back.
        if (!Cfg.ProbeOn.Value || dueAt >= 0f || seen.Count >= MaxCourses) return;
        // A null id becomes "driving-range", so an id-less scene still gets a single report of its
        // own.
        string id = CourseProfiles.Id() ?? "driving-range";
        if (seen.Contains(id)) return;
        course = id;
        // Unscaled time keeps the three-second delay running even when timeScale is zero.
        dueAt = UnityEngine.Time.unscaledTime + 3f;
    }

    public static void Tick()
    {
        if (dueAt < 0f || UnityEngine.Time.unscaledTime < dueAt) return;
        // Clearing the deadline before any section runs means each arming yields at most one
        // attempt, even if something later throws.
        dueAt = -1f;
        // The id is read again because the scene may have changed during the wait; if the new id
        // was already reported, Add fails and no report is made.
        course = CourseProfiles.Id() ?? course;
        if (!seen.Add(course)) return;
        // Only the very first report goes to the log in full; later ones log a one-line summary.
        bool onlog = seen.Count == 1;
        sb = new StringBuilder(8 * 1024);
        sb.Append($"PROBE report (SBGVisuals {Rt.Version}) course '{course}'\n");
        Sect("graphics api", () => sb.Append($"{SystemInfo.graphicsDeviceType}, {SystemInfo.graphicsDeviceName}, Unity {Application.unityVersion}\n"));
        Sect("URP assets per quality level", UrpAssets);
        Sect("main camera", MainCamera);
        Sect("renderer features (current asset)", RendererFeatures);
        Sect("course and base volume profiles", Profiles);
        Sect("grass", Grass);
        Sect("LODGroup count", () => sb.Append($"{UnityEngine.Object.FindObjectsByType<LODGroup>(FindObjectsSortMode.None).Length}\n"));
        Sect("toon shader properties", ToonProps);
        Sect("URP post and AA shaders (Shader.Find)", ShaderFinds);
        Sect("top materials by renderer count (for the reflection word list)", TopMaterials);
        Sect("water shaders and their properties", () => WaterFeature.Probe(sb));
        Sect("course fog stock values", () => HazeFeature.Probe(sb));
        Sect("scene fog (RenderSettings, the stock haze where the course has no fog override)", () => sb.Append("  ").Append(FogRead.Describe()).Append('\n'));
        Sect("sky material", SkyMaterial);
        Sect("grass material (wind and sway properties)", GrassMaterial);
        Sect("root canvases", Canvases);
        Sect("local player renderers (first person body)", PlayerRenderers);
        // Swapping in an empty builder stops the static field from holding the finished text until
        // the next report.
        var text = sb.ToString();
        sb = new StringBuilder();
        if (onlog) Rt.Log.LogInfo(text);
        else Rt.Log.LogInfo($"PROBE report for course '{course}': {text.Length} characters, written to probe/{PureTools.SafeName(course)}.txt");
        // The UTF-8 encoding is passed as a callback, so the bytes are made only when Bg.Write
        // calls it.
        Bg.Write($"probe/{PureTools.SafeName(course)}.txt", () => System.Text.Encoding.UTF8.GetBytes(text), null);
    }

    /// <summary>
    /// Writes a "--- title" header, then runs the body; an exception becomes one "failed: Type:
    /// message" line, so the remaining sections still run.
    /// </summary>
    private static void Sect(string title, Action body)
    {
        sb.Append($"--- {title}\n");
        try { body(); } catch (Exception e) { sb.Append($"  failed: {e.GetType().Name}: {e.Message}\n"); }
    }

    private static void UrpAssets()
    {
        int active = QualitySettings.GetQualityLevel();
        for (int i = 0; i < QualitySettings.names.Length; i++)
        {
            var a = QualitySettings.GetRenderPipelineAssetAt(i) as UniversalRenderPipelineAsset;
            // The active quality level is marked with "*", the others with two spaces, e.g. "* 2
            // High: ...".
            sb.Append(i == active ? "* " : "  ").Append($"{i} {QualitySettings.names[i]}: ");
            // The as cast yields null both for levels with no asset and for non-URP assets.
            if (a == null) { sb.Append("no URP asset\n"); continue; }
            sb.Append($"renderScale={a.renderScale} msaa={a.msaaSampleCount} hdr={a.supportsHDR} cascades={a.shadowCascadeCount} shadowDist={a.shadowDistance} shadowRes={a.mainLightShadowmapResolution} upscaling={a.upscalingFilter}\n");
        }
        // lodBias and anisotropic filtering apply globally, so they are printed once after the
        // per-level rows.
        sb.Append($"  lodBias={QualitySettings.lodBias} aniso={QualitySettings.anisotropicFiltering}\n");
    }

    private static void MainCamera()
    {
        var cam = GameManager.Camera;
        if (cam == null) { sb.Append("none\n"); return; }
        var d = cam.GetUniversalAdditionalCameraData();
        sb.Append($"camera '{cam.name}' AA={d.antialiasing} quality={d.antialiasingQuality}\n");
    }

    private static void RendererFeatures()
    {
        var asset = Urp.Asset;
        // The renderer data list is read from a non-public field by reflection; a missing field or
        // a value that is not an array gives the "not readable" line instead of an exception.
        var list = (typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(asset) as ScriptableRendererData[]);
        if (list == null) { sb.Append("renderer data list not readable\n"); return; }
        foreach (var data in list)
        {
            if (data == null) continue;
            sb.Append($"  renderer '{data.name}':");
            foreach (var f in data.rendererFeatures)
                if (f != null) sb.Append($" {f.GetType().Name}{(f.isActive ? "" : "(inactive)")}");
            sb.Append('\n');
        }
    }

    private static void Profiles()
    {
        // Both profiles go through one loop; a null profile prints "none" and is skipped.
        foreach (var (label, p) in new[] { ("course", CourseProfiles.Course()), ("base", CourseProfiles.Base()) })
        {
            if (p == null) { sb.Append($"  {label}: none\n"); continue; }
            sb.Append($"  {label} '{p.name}':");
            foreach (var c in p.components)
                if (c != null) sb.Append($" {c.GetType().Name}{(c.active ? "" : "(inactive)")}");
            sb.Append('\n');
            // Each value is followed by "*" when its overrideState is set, e.g. "contrast=10*
            // saturation=0" means only contrast is overridden.
            if (p.TryGet<ColorAdjustments>(out var ca))
                sb.Append($"    ColorAdjustments contrast={ca.contrast.value}{(ca.contrast.overrideState ? "*" : "")} saturation={ca.saturation.value}{(ca.saturation.overrideState ? "*" : "")} exposure={ca.postExposure.value}{(ca.postExposure.overrideState ? "*" : "")}\n");
            if (p.TryGet<Bloom>(out var b))
                sb.Append($"    Bloom intensity={b.intensity.value}{(b.intensity.overrideState ? "*" : "")} scatter={b.scatter.value}{(b.scatter.overrideState ? "*" : "")}\n");
            if (p.TryGet<Vignette>(out var v))
                sb.Append($"    Vignette intensity={v.intensity.value}{(v.intensity.overrideState ? "*" : "")}\n");
        }
        sb.Append("  (* = parameter overridden by that profile)\n");
    }

    private static void Grass()
    {
        var shared = GameManager.SharedGrassSettings;
        if (shared == null || shared.lodData == null) { sb.Append("no shared grass settings\n"); return; }
        sb.Append($"  tileSize={shared.tileSize}\n");
        // GrassRings writes its own lines here, before the live LOD array is listed.
        GrassRings.Probe(sb);
        sb.Append("  live array:\n");
        for (int i = 0; i < shared.lodData.Length; i++)
        {
            var l = shared.lodData[i];
            // The tile estimate comes from Pure.WorstCaseTiles using near, far and tileSize, and
            // is printed rounded to a whole number.
            sb.Append($"  lod{i}: segments={l.bladeSegments} density={l.bladeDensity} thickness={l.thicknessScale} near={l.nearDist} far={l.farDist} worstCaseTiles={Pure.WorstCaseTiles(l.nearDist, l.farDist, shared.tileSize):0} (cap 1000)\n");
        }
    }

    /// <summary>Every renderer's shared materials by instance count, with the shader name, highest count first: the reflection word list is then chosen from this instead of guessed.</summary>
    private static void TopMaterials()
    {
        var counts = new Dictionary<string, int>();
        var ms = new List<Material>();
        var rs = UnityEngine.Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None);
        foreach (var r in rs)
        {
            if (r == null) continue;
            // The one list is refilled for each renderer instead of allocating a new array.
            r.GetSharedMaterials(ms);
            foreach (var m in ms)
            {
                if (m == null) continue;
                string key = $"{m.name}\n{(m.shader != null ? m.shader.name : "?")}";
                // A new key leaves c at 0, so its first sighting stores 1.
                counts.TryGetValue(key, out int c);
                counts[key] = c + 1;
            }
        }
        var rows = new List<KeyValuePair<string, int>>(counts);
        // Sorts by count, highest first; the order of rows with equal counts is not defined.
        rows.Sort((a, b) => b.Value.CompareTo(a.Value));
        // The configured word list decides which rows get the "reflective" tag.
        var words = Pure.ParseKeywords(Cfg.SsrWords.Value);
        sb.Append($"  {rs.Length} renderers, {counts.Count} distinct material/shader pairs; top 60 (reflective = matches the word list):\n");
        for (int i = 0; i < rows.Count && i < 60; i++)
        {
            var pair = rows[i].Key.Split('\n');
            var shName = pair.Length > 1 ? pair[1] : "?";
            // The count is right-aligned in five characters so the columns line up.
            sb.Append($"  {rows[i].Value,5}  '{pair[0]}'  shader '{shName}'{(Pure.SsrReflective(pair[0], shName, words) ? "  reflective" : "")}\n");
        }
    }

    private static void DumpShader(Shader sh)
    {
        // Prints only names and types, since there is no material to read values from.
        for (int i = 0; i < sh.GetPropertyCount(); i++)
            sb.Append($"  {sh.GetPropertyName(i)} : {sh.GetPropertyType(i)}\n");
    }

    private static void ToonProps()
    {
        var sh = Shader.Find("Custom/ToonShader");
        // Shader.Find returns null when the shader is not loaded, which prints this line instead
        // of a property list.
        if (sh == null) { sb.Append("shader not found\n"); return; }
        DumpShader(sh);
    }

    private static void ShaderFinds()
    {
        foreach (var n in new[] { "Hidden/Universal Render Pipeline/FXAA", "Hidden/Universal Render Pipeline/SubpixelMorphologicalAntialiasing", "Hidden/Universal Render Pipeline/UberPost", "Hidden/Universal Render Pipeline/Bloom", "Hidden/Universal Render Pipeline/FinalPost", "Hidden/Universal Render Pipeline/TemporalAA", "Hidden/Universal Render Pipeline/STP", "Hidden/Universal Render Pipeline/LensFlareScreenSpace" })
            sb.Append($"  {n}: {(Shader.Find(n) != null ? "found" : "missing")}\n");
        sb.Append("  (a found shader can still lack the needed variant: compare F4 screenshots)\n");
    }

    /// <summary>One material's shader, the keyword set, the passes and the property list with current values.</summary>
    internal static void Mat(StringBuilder b, Material m, string pad)
    {
        var sh = m.shader;
        b.Append($"{pad}material '{m.name}' shader '{(sh != null ? sh.name : "?")}' renderQueue={m.renderQueue}");
        // _Surface and _ZWrite are printed only when the shader declares them.
        foreach (var k in new[] { "_Surface", "_ZWrite" })
            if (m.HasProperty(k)) b.Append($" {k}={m.GetFloat(k)}");
        b.Append($"\n{pad}  keywords:");
        foreach (var k in m.enabledKeywords) b.Append($" {k.name}");
        b.Append($"\n{pad}  passes:");
        for (int p = 0; p < m.passCount; p++) b.Append($" '{m.GetPassName(p)}'");
        b.Append('\n');
        // Keywords and passes come from the material itself, but the property list needs a shader.
        if (sh == null) return;
        for (int i = 0; i < sh.GetPropertyCount(); i++)
        {
            string name = sh.GetPropertyName(i);
            var type = sh.GetPropertyType(i);
            b.Append($"{pad}  {name} : {type}");
            // Property types without a case here still get a line with their name and type, but no
            // value.
            switch (type)
            {
                case ShaderPropertyType.Color: b.Append($" = {m.GetColor(name)}"); break;
                case ShaderPropertyType.Vector: b.Append($" = {m.GetVector(name)}"); break;
                case ShaderPropertyType.Float:
                case ShaderPropertyType.Range: b.Append($" = {m.GetFloat(name)}"); break;
                case ShaderPropertyType.Int: b.Append($" = {m.GetInteger(name)}"); break;
                case ShaderPropertyType.Texture:
                    var tex = m.GetTexture(name);
                    // A texture prints its name and size, e.g. "'noise' 256x256", or "none" when
                    // the slot is empty.
                    b.Append(tex != null ? $" = '{tex.name}' {tex.width}x{tex.height}" : " = none");
                    break;
            }
            b.Append('\n');
        }
    }

    private static void SkyMaterial()
    {
        var m = RenderSettings.skybox;
        if (m == null) { sb.Append("  no skybox material\n"); return; }
        Mat(sb, m, "  ");
    }

    /// <summary>The first grass material instance found: wind and sway properties from the shader.</summary>
    private static void GrassMaterial()
    {
        // A missing private field throws here; Sect catches it and records the failure line.
        var mi = typeof(TerrainGrassRenderer).GetField("materialInstance", BindingFlags.Instance | BindingFlags.NonPublic)
            ?? throw new MissingFieldException("TerrainGrassRenderer.materialInstance");
        // Inactive renderers are included, so the count shows grass that is loaded but hidden.
        var all = UnityEngine.Object.FindObjectsByType<TerrainGrassRenderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        sb.Append($"  {all.Length} grass renderer(s)\n");
        foreach (var gr in all)
        {
            var m = mi.GetValue(gr) as Material;
            if (m == null) continue;
            Mat(sb, m, "  ");
            // Stops after the first renderer that has a material, so any later ones are left out.
            return;
        }
        // Reached when there are no grass renderers or none has created its instance yet.
        sb.Append("  no material instance yet\n");
    }

    /// <summary>Root canvases: which UI layers exist for the vignette and any other screen effect to stack over.</summary>
    private static void Canvases()
    {
        int n = 0;
        foreach (var c in UnityEngine.Object.FindObjectsByType<Canvas>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // Nested canvases are skipped; only root canvases are listed.
            if (c == null || !c.isRootCanvas) continue;
            sb.Append($"  '{c.name}' renderMode={c.renderMode} sortingOrder={c.sortingOrder} active={c.gameObject.activeInHierarchy} camera={(c.worldCamera != null ? c.worldCamera.name : "none")}\n");
            // The listing stops after 40 root canvases.
            if (++n >= 40) { sb.Append("  (more not listed)\n"); break; }
        }
    }

    /// <summary>The local player's renderer tree: enabled flags, layer, forceRenderingOff, parent and shader.</summary>
    private static void PlayerRenderers()
    {
        var pi = GameManager.LocalPlayerInfo as Component;
        // "is null" catches a missing reference or a failed cast, and Unity's "== null" also
        // catches a destroyed object.
        if (pi is null || pi == null) { sb.Append("  no local player yet\n"); return; }
        // Passing true includes renderers on inactive children, such as a hidden first-person
        // body.
        var rs = pi.GetComponentsInChildren<Renderer>(true);
        sb.Append($"  {rs.Length} renderers under the local player\n");
        // The count line gives the full total, but at most 60 renderers are listed.
        for (int i = 0; i < rs.Length && i < 60; i++)
        {
            var r = rs[i];
            // The shader is taken from the renderer's first shared material, or "?" when there is
            // none.
            sb.Append($"  '{r.name}' {r.GetType().Name} enabled={r.enabled} forceRenderingOff={r.forceRenderingOff} layer={LayerMask.LayerToName(r.gameObject.layer)} parent='{(r.transform.parent != null ? r.transform.parent.name : "")}' shader='{(r.sharedMaterial != null && r.sharedMaterial.shader != null ? r.sharedMaterial.shader.name : "?")}'\n");
        }
    }
}

/// <summary>The course haze's stock fog values: start and end distance and the fog colour.</summary>
public readonly struct HazeValues
{
    public readonly float Start, End, R, G, B, A;
    public HazeValues(float start, float end, float r, float g, float b, float a)
    { Start = start; End = end; R = r; G = g; B = b; A = a; }
}
