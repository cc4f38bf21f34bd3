/*
 * Keeps terrain grass out of the depth that HTrace ambient occlusion samples, while the rest of
 * the frame still sees the real camera depth. Apply moves each grass material's queue and
 * subscribes OnBegin to beginCameraRendering. For the game camera, OnBegin enqueues AoSwapPass at
 * event 300 and AoRestorePass at event 301. The swap pass draws every renderer in queues 0–2500
 * except the grass queue into a new depth target, stores the current camera depth in Saved, then
 * installs the new target through the reflected setter. The restore pass reinstalls Saved, but
 * only while the static Swapped flag says a swap was recorded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HTraceAO.Rendering.URP.Infrastructure;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals;

/// <summary>Grass does not receive AO</summary>
/// <remarks>
/// HTrace reads its AO input from the camera depth texture. Terrain grass materials move to
/// a queue of their own, and just before HTrace's gbuffer pass (event 300) the camera depth
/// texture is swapped for a depth target drawn without that queue. It is put back at event 301.
/// </remarks>
internal sealed class AoGrassFeature : Feature
{
    /// <summary>Its own queue slot between world materials and Transparent</summary>
    public const int GrassQueue = 2137;

    /// <summary>
    /// HTrace's gbuffer pass must sit at this event. Resolve refuses other features with passes at
    /// 300 or 301, and OnBegin throws if HTrace's pass moves away from it.
    /// </summary>
    private const int ExpectedEvent = 300;
    /// <summary>
    /// Reflection flags for instance members of any visibility; Static is added where a static
    /// property is read.
    /// </summary>
    private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

    private static FieldInfo? materialField;               // TerrainGrassRenderer.materialInstance
    private static HTraceAORendererFeature? htrace;
    private static FieldInfo? gbufferField;                // _gBufferPass
    /// <summary>
    /// Kept internal so both pass classes can call it; assigned only after Resolve finds it.
    /// </summary>
    internal static MethodInfo? SetDepth;                  // UniversalResourceData.cameraDepthTexture setter
    /// <summary>
    /// hooked stops OnBegin from being subscribed twice. ready becomes true only when Resolve
    /// completes, and because it is static Resolve runs once per process.
    /// </summary>
    private static bool hooked, ready;
    private static AoSwapPass? swap;
    private static AoRestorePass? restore;
    /// <summary>
    /// Camera depth handle from before the swap, reinstalled by AoRestorePass in the same frame.
    /// </summary>
    internal static TextureHandle Saved;
    /// <summary>
    /// Set by the swap pass only after its target is installed. Cleared by the restore pass, by
    /// OnBegin before enqueueing and by Restore.
    /// </summary>
    internal static bool Swapped;

    /// <summary>
    /// Original queue per moved material, also used as the set of materials already moved, so a
    /// second MoveGrass never records 2137 as a material's original value.
    /// </summary>
    private readonly Dictionary<Material, int> stockQueue = new();

    public override string Name => "C5 AO grass";
    protected override bool Enabled => Cfg.AoGrassOn.Value && Cfg.AoOn.Value;

    protected override void Apply()
    {
        // A failed lookup throws here, before any queue is changed or the handler is hooked.
        if (!ready) Resolve();
        MoveGrass();
        retried = false;
        // One later MoveGrass, a second after Apply, catches grass renderers that did not yet
        // exist.
        retryAt = Time.unscaledTime + 1f;
        Hook(true);
    }

    protected override void Restore()
    {
        // Unhooked first so no further swap passes are enqueued while the queues are being put
        // back.
        Hook(false);
        Swapped = false;
        foreach (var kv in stockQueue)
            if (kv.Key != null) kv.Key.renderQueue = kv.Value;
        stockQueue.Clear();
    }

    private float retryAt;
    private bool retried;

    protected override void Tick()
    {
        // Runs once per Apply. retried is reset there and set here before the work.
        if (!retried && Time.unscaledTime >= retryAt)
        {
            retried = true;
            MoveGrass();
            LogPlayerPasses();
        }
    }

    /// <summary>One-line per-pass shader report for the local player.</summary>
    private static void LogPlayerPasses()
    {
        try
        {
            // Static non-public property read by reflection. A missing property or a non-Component
            // value ends the report quietly.
            var prop = typeof(GameManager).GetProperty("LocalPlayerAsGolfer", Any | BindingFlags.Static);
            if (prop?.GetValue(null) is not Component player) return;
            var tag = new ShaderTagId("LightMode");
            var seen = new HashSet<Shader>();
            var report = new List<string>();
            foreach (var r in player.GetComponentsInChildren<Renderer>(true))
                foreach (var m in r.sharedMaterials)
                {
                    if (m == null || m.shader == null) continue;
                    // Each shader is reported once, however many materials share it.
                    if (!seen.Add(m.shader)) continue;
                    var passes = new List<string>();
                    for (int p = 0; p < m.shader.passCount; p++)
                        passes.Add(m.shader.FindPassTagValue(p, tag).name);
                    report.Add(m.shader.name + " passes: " + string.Join(",", passes));
                }
            Rt.Log.LogInfo("C5 local player shaders (LightMode per pass): " + string.Join(" | ", report));
        }
        catch (Exception e) { Rt.Log.LogWarning("C5 player shader check failed: " + e.Message); }
    }

    /// <summary>Every terrain grass material to the dedicated queue, once each.</summary>
    private void MoveGrass()
    {
        // The field lookup is cached after the first success. If it is missing, MoveGrass throws.
        materialField ??= typeof(TerrainGrassRenderer).GetField("materialInstance", Any)
            ?? throw new System.MissingFieldException("TerrainGrassRenderer.materialInstance not found (game update?)");
        foreach (var g in UnityEngine.Object.FindObjectsByType<TerrainGrassRenderer>(FindObjectsSortMode.None))
        {
            if (g == null) continue;
            // Skips renderers without a material instance and materials already in stockQueue.
            if (materialField.GetValue(g) is not Material m || stockQueue.ContainsKey(m)) continue;
            stockQueue[m] = m.renderQueue;
            m.renderQueue = GrassQueue;
        }
    }

    /// <summary>Locate the gbuffer pass, its owner feature, and validate.</summary>
    private static void Resolve()
    {
        var asset = Urp.Asset ?? throw new System.InvalidOperationException("URP asset not found");
        var rdField = typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList", BindingFlags.NonPublic | BindingFlags.Instance);
        var renderers = rdField?.GetValue(asset) as ScriptableRendererData[]
            ?? throw new System.InvalidOperationException("renderer data list not readable");

        // If several renderer data assets hold the feature, the last one found is used.
        htrace = null;
        foreach (var rd in renderers)
            if (rd != null)
                foreach (var f in rd.rendererFeatures)
                    if (f is HTraceAORendererFeature h) htrace = h;
        if (htrace == null) throw new System.InvalidOperationException("HTrace AO feature not found in the renderer data");

        gbufferField = htrace.GetType().GetField("_gBufferPass", Any)
            ?? throw new System.MissingFieldException("HTrace _gBufferPass not found (HTrace update?)");

        // no other feature may have a pass at the swap or restore event
        foreach (var rd in renderers)
        {
            if (rd == null) continue;
            foreach (var f in rd.rendererFeatures)
            {
                if (f == null || f is HTraceAORendererFeature) continue;
                foreach (var fi in f.GetType().GetFields(Any))
                {
                    if (!typeof(ScriptableRenderPass).IsAssignableFrom(fi.FieldType)) continue;
                    if (fi.GetValue(f) is not ScriptableRenderPass p) continue;
                    if ((int)p.renderPassEvent == ExpectedEvent || (int)p.renderPassEvent == 301)
                        throw new System.InvalidOperationException(
                            f.GetType().Name + " has a pass at event " + ((int)p.renderPassEvent) +
                            ", the same as the AO depth swap");
                }
            }
        }

        // The setter is non-public, so it is fetched with nonPublic: true and later called through
        // Invoke.
        var setter = typeof(UniversalResourceData)
            .GetProperty("cameraDepthTexture", Any)?.GetSetMethod(nonPublic: true)
            ?? throw new System.MissingMethodException("UniversalResourceData.cameraDepthTexture setter not found (URP update?)");
        SetDepth = setter;
        // Both passes are created once and enqueued again on every frame.
        swap = new AoSwapPass { renderPassEvent = (RenderPassEvent)ExpectedEvent };
        restore = new AoRestorePass { renderPassEvent = (RenderPassEvent)301 };
        ready = true;
    }

    private static void Hook(bool on)
    {
        // Repeated calls with the same state do nothing, so Apply and Restore can run in any
        // order.
        if (on == hooked) return;
        if (on) RenderPipelineManager.beginCameraRendering += OnBegin;
        else RenderPipelineManager.beginCameraRendering -= OnBegin;
        hooked = on;
    }

    private static void OnBegin(ScriptableRenderContext ctx, Camera cam)
    {
        if (!Rt.On || !ready || Rt.Guard.IsOff("C5 AO grass")) return;
        Rt.Guard.Run("C5 AO grass", () =>
        {
            // Other cameras keep their normal depth because nothing is enqueued for them.
            if (cam != GameManager.Camera) return;
            // With the gbuffer pass absent or HTrace inactive, nothing is enqueued and the depth
            // is left as it is.
            if (gbufferField!.GetValue(htrace) is not ScriptableRenderPass p ||
                !((ScriptableRendererFeature)htrace!).isActive) return;
            if ((int)p.renderPassEvent != ExpectedEvent)
                throw new System.InvalidOperationException(
                    "HTrace pass event is " + ((int)p.renderPassEvent) + ", expected " + ExpectedEvent);
            var data = cam.GetUniversalAdditionalCameraData();
            var r = data?.scriptableRenderer;
            if (r == null) return;
            // Cleared before enqueueing, so the restore pass acts only on a swap recorded in this
            // frame.
            Swapped = false;
            r.EnqueuePass(swap!);
            r.EnqueuePass(restore!);
        });
    }
}

/// <summary>Renderer lists for the grass-free depth: everything below and above the grass queue.</summary>
internal sealed class AoDepthPassData
{
    public RendererListHandle Below;
    public RendererListHandle Above;
}

internal sealed class AoSwapPass : ScriptableRenderPass
{
    /// <summary>
    /// Pass 0 of the drawing settings. Indices 1–3 add the forward and unlit tags below.
    /// </summary>
    private static readonly ShaderTagId DepthOnly = new("DepthOnly");

    public override void RecordRenderGraph(RenderGraph g, ContextContainer fd)
    {
        if (Rt.Guard.IsOff("C5 AO grass")) return;
        try
        {
            var rd = fd.Get<UniversalResourceData>();
            var cd = fd.Get<UniversalCameraData>();
            var rgd = fd.Get<UniversalRenderingData>();
            var ld = fd.Get<UniversalLightData>();
            // With no camera depth this frame, nothing is swapped and Swapped stays false, so the
            // restore pass does nothing.
            if (!rd.cameraDepthTexture.IsValid()) return;

            // Copies the camera size into a depth-only target: no colour format, 32-bit float
            // depth and a single sample.
            var desc = cd.cameraTargetDescriptor;
            desc.graphicsFormat = GraphicsFormat.None;
            desc.depthStencilFormat = GraphicsFormat.D32_SFloat;
            desc.depthBufferBits = 32;
            desc.msaaSamples = 1;
            // The final true asks the render graph to clear the texture before it is drawn.
            var target = UniversalRenderer.CreateRenderGraphTexture(g, desc, "_SBGAoDepth", true);

            using (var raster = g.AddRasterRenderPass<AoDepthPassData>(
                "SBG AO grass-free depth", out var data))
            {
                var draw = RenderingUtils.CreateDrawingSettings(
                    DepthOnly, rgd, cd, ld, SortingCriteria.CommonOpaque);
                draw.SetShaderPassName(1, new ShaderTagId("UniversalForward"));
                draw.SetShaderPassName(2, new ShaderTagId("UniversalForwardOnly"));
                draw.SetShaderPassName(3, new ShaderTagId("SRPDefaultUnlit"));
                // The two ranges cover 0–2500 with only 2137 left out. For example, a material at
                // 2000 falls in Below, one at 2450 falls in Above, and grass at 2137 and
                // transparents at 3000 fall in neither.
                var below = new FilteringSettings(new RenderQueueRange { lowerBound = 0, upperBound = AoGrassFeature.GrassQueue - 1 });
                var above = new FilteringSettings(new RenderQueueRange { lowerBound = AoGrassFeature.GrassQueue + 1, upperBound = 2500 });
                var pb = new RendererListParams(rgd.cullResults, draw, below);
                var pa = new RendererListParams(rgd.cullResults, draw, above);
                data.Below = g.CreateRendererList(ref pb);
                data.Above = g.CreateRendererList(ref pa);
                raster.UseRendererList(ref data.Below);
                raster.UseRendererList(ref data.Above);
                raster.SetRenderAttachmentDepth(target, AccessFlags.Write);
                // Kept from culling, so the depth is drawn even though nothing recorded in this
                // pass reads the target by handle.
                raster.AllowPassCulling(false);
                raster.SetRenderFunc(static (AoDepthPassData data, RasterGraphContext c) =>
                {
                    c.cmd.DrawRendererList(data.Below);
                    c.cmd.DrawRendererList(data.Above);
                });
            }

            // Saves the depth first and sets the flag before the swap, so the restore pass has a
            // handle to reinstall.
            AoGrassFeature.Saved = rd.cameraDepthTexture;
            AoGrassFeature.Swapped = true;
            AoGrassFeature.SetDepth!.Invoke(rd, new object[] { target });
        }
        catch (Exception e) { Rt.Guard.Run("C5 AO grass", () => throw e); }
    }
}

/// <summary>Put cameraDepthTexture back before transparency.</summary>
internal sealed class AoRestorePass : ScriptableRenderPass
{
    public override void RecordRenderGraph(RenderGraph g, ContextContainer fd)
    {
        // Clearing the flag first means a second record in the same frame does nothing.
        if (!AoGrassFeature.Swapped) return;
        AoGrassFeature.Swapped = false;
        try { AoGrassFeature.SetDepth!.Invoke(fd.Get<UniversalResourceData>(), new object[] { AoGrassFeature.Saved }); }
        catch (Exception e) { Rt.Guard.Run("C5 AO grass", () => throw e); }
    }
}
