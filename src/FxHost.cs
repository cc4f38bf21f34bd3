/*
 * Loads an asset bundle of shaders, helper textures and compute shaders, and adds full-screen
 * effect passes to the game camera once it is in. FxHost.Start subscribes to camera rendering and
 * begins reading the bundle file. Repeated FxHost.Tick calls then load the bundle's assets and
 * index them by name. FxFeature subclasses register themselves with FxHost when constructed. Their
 * Apply builds a material and an FxPass from a bundled shader, and OnBegin enqueues each active
 * pass on the main camera's renderer. Each pass records render-graph blits through the feature's
 * Record, and exceptions are routed to a guard under the effect's name.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals
{
    /// <summary>RG data for the FSR3 probe blit.</summary>
    internal sealed class ProbeBlitData { public TextureHandle Src; public bool SetScreenSize; public int W, H; }

    /// <summary>Records the FSR3 probe; any exception it throws is handed to Fsr3Probe.Fail.</summary>
    internal sealed class Fsr3ProbePass : ScriptableRenderPass
    {
        /// <summary>
        /// Supplied by the caller and invoked on every render-graph recording of this pass; the
        /// pass itself adds no graph work.
        /// </summary>
        private readonly Action<RenderGraph, ContextContainer> record;
        /// <summary>
        /// ConfigureInput asks URP for motion vectors and depth, so those textures exist when the
        /// record delegate runs.
        /// </summary>
        public Fsr3ProbePass(RenderPassEvent evt, Action<RenderGraph, ContextContainer> record)
        {
            renderPassEvent = evt;
            this.record = record;
            ConfigureInput(ScriptableRenderPassInput.Motion | ScriptableRenderPassInput.Depth);
        }
        public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
        {
            // Checked before the delegate runs, so a probe the guard has switched off records
            // nothing at all.
            if (Rt.Guard.IsOff("A17 fsr3 probe")) return;
            // Unlike FxPass, failures go to Fsr3Probe.Fail rather than to Rt.Guard.Run.
            try { record(renderGraph, frameData); }
            catch (Exception e) { Fsr3Probe.Fail(e); }
        }
    }

    /// <summary>Owns the shader bundle and the camera-event hook. The bundle and its assets load asynchronously.</summary>
    internal static class FxHost
    {
        /// <summary>
        /// Combined with the plugin directory in Start; the bundle must sit in that directory
        /// itself, not a subfolder.
        /// </summary>
        public const string BundleFile = "sbgvisuals.bundle";

        /// <summary>
        /// Start moves Idle to LoadingBundle, and Tick moves it to LoadingShaders and then Ready;
        /// Failed is set by a missing file in Start or an unreadable bundle in Tick.
        /// </summary>
        public enum State { Idle, LoadingBundle, LoadingShaders, Ready, Failed }
        /// <summary>
        /// Read by OnBegin, which does nothing until Ready, and by FxFeature.Apply, which throws on
        /// Failed.
        /// </summary>
        public static State Status = State.Idle;
        /// <summary>Why Status is Failed.</summary>
        public static string FailReason = "";

        /// <summary>
        /// Keyed by asset name; if two shaders share a name, the one loaded later replaces the
        /// earlier.
        /// </summary>
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        /// <summary>
        /// Filled by every FxFeature constructor through Register, without a duplicate check, and
        /// walked in registration order by OnBegin and Shutdown.
        /// </summary>
        private static readonly List<FxFeature> fx = new List<FxFeature>();
        /// <summary>Bundled helper textures.</summary>
        private static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, ComputeShader> computes = new Dictionary<string, ComputeShader>();
        /// <summary>
        /// Both requests are set to null once consumed, so a finished request is read only once.
        /// </summary>
        private static AssetBundleCreateRequest bundleReq;
        private static AssetBundleRequest shaderReq;
        private static AssetBundle bundle;
        /// <summary>
        /// Lets Shutdown remove the camera hook only if Start added it.
        /// </summary>
        private static bool hooked;

        public static void Register(FxFeature f) => fx.Add(f);

        /// <summary>
        /// Returns null for an unknown name instead of throwing; FxFeature.Apply turns that null
        /// into an exception naming the shader.
        /// </summary>
        public static Shader Get(string name) => shaders.TryGetValue(name, out var s) ? s : null;
        public static ComputeShader Compute(string name) => computes.TryGetValue(name, out var s) ? s : null;
        /// <summary>Number of loaded compute shaders.</summary>
        public static int ComputeCount => computes.Count;
        public static Texture2D Texture(string name) => textures.TryGetValue(name, out var t) ? t : null;

        /// <summary>
        /// The hook is added before the file check, so it stays subscribed even when the file is
        /// missing; OnBegin then returns early because Status is Failed.
        /// </summary>
        public static void Start(string pluginDir)
        {
            RenderPipelineManager.beginCameraRendering += OnBegin;
            hooked = true;
            var path = System.IO.Path.Combine(pluginDir, BundleFile);
            if (!System.IO.File.Exists(path)) { Fail("sbgvisuals.bundle not found next to the plugin DLL (" + pluginDir + ")"); return; }
            bundleReq = AssetBundle.LoadFromFileAsync(path);
            Status = State.LoadingBundle;
        }

        /// <summary>
        /// The reason is kept in FailReason, which every FxFeature.Apply later throws as its
        /// exception message.
        /// </summary>
        private static void Fail(string why)
        {
            Status = State.Failed;
            FailReason = why;
            Rt.Log.LogWarning("shader bundle unavailable, outlines/god rays/SSR stay off: " + why);
            Rt.Mark("shader bundle failed");
        }

        /// <summary>Main thread. Two async phases: bundle file, then shader objects.</summary>
        public static void Tick()
        {
            // Each call advances at most one phase: after starting the asset load it returns, so
            // the assets are collected on a later Tick.
            if (Status == State.LoadingBundle && bundleReq != null && bundleReq.isDone)
            {
                bundle = bundleReq.assetBundle; bundleReq = null;
                // A null assetBundle means the finished request could not produce a bundle from
                // the file.
                if (bundle == null) { Fail("sbgvisuals.bundle could not be read (wrong Unity version or corrupt file)"); return; }
                shaderReq = bundle.LoadAllAssetsAsync();
                Status = State.LoadingShaders;
                return;
            }
            if (Status == State.LoadingShaders && shaderReq != null && shaderReq.isDone)
            {
                // bundles hold shaders, helper textures and compute shaders
                foreach (var o in shaderReq.allAssets)
                    switch (o)
                    {
                        // Assets of any other type are ignored; textures and compute shaders are
                        // indexed by name like shaders.
                        case Shader s: shaders[s.name] = s; break;
                        case Texture2D t: textures[t.name] = t; break;
                        case ComputeShader cs: computes[cs.name] = cs; break;
                    }
                shaderReq = null;
                Status = State.Ready;
                Rt.Log.LogInfo("shader bundle loaded: " + shaders.Count + " shader(s)");
                Rt.Mark("shader bundle loaded");
                // Compute shader names are sorted with ordinal comparison, so the logged list
                // keeps the same order from run to run.
                Rt.Log.LogInfo("SBGVisuals fsr3: " + computes.Count + " compute shaders loaded" +
                    (computes.Count > 0 ? ": " + string.Join(", ", System.Linq.Enumerable.OrderBy(computes.Keys, k => k, StringComparer.Ordinal)) : ""));
            }
        }

        public static void Shutdown()
        {
            // Unhooking comes first, so OnBegin cannot enqueue a pass while Dispose is clearing it
            // and destroying its material.
            if (hooked) { RenderPipelineManager.beginCameraRendering -= OnBegin; hooked = false; }
            foreach (var f in fx) f.Dispose();
            shaders.Clear();
            computes.Clear();
            // Unload(false) releases the bundle but leaves already loaded assets alive.
            if (bundle != null) { bundle.Unload(false); bundle = null; }
        }

        private static void OnBegin(ScriptableRenderContext ctx, Camera cam)
        {
            if (!Rt.On || Status != State.Ready) return; //scope rule: no plugin work until the bundle is in
            try
            {
                // Any camera other than the game's camera is ignored, for example scene or
                // reflection cameras.
                var gameCam = GameManager.Camera;
                if (gameCam == null || cam != gameCam) return; //main camera only
                var data = cam.GetUniversalAdditionalCameraData();
                var rend = data?.scriptableRenderer;
                if (rend == null) return;
                // A failed enqueue is rethrown inside Rt.Guard.Run under that feature's name, and
                // the loop goes on with the next feature.
                for (int i = 0; i < fx.Count; i++)
                {
                    var f = fx[i];
                    if (!f.Active || f.Pass == null || Rt.Guard.IsOff(f.Name)) continue;
                    try { rend.EnqueuePass(f.Pass); }
                    catch (Exception e) { Rt.Guard.Run(f.Name, () => { throw e; }); }
                }
            }
            catch (Exception e) { Rt.Guard.Run("fx host", () => { throw e; }); }
        }
    }

    /// <summary>RG data for a full-screen material blit.</summary>
    internal sealed class FxPassData { public Material Mat; public TextureHandle Src; public int ShaderPass; }

    /// <summary>RG data for the SSR mask pass: the surfaces to draw and the material.</summary>
    internal sealed class SsrMaskPassData { public Material Mat; public Renderer[] Rend; public int[] Sub; public int Count; }

    /// <summary>A full-screen effect slot in the render graph, scheduled at the owner's event.</summary>
    internal sealed class FxPass : ScriptableRenderPass
    {
        private readonly FxFeature owner;
        /// <summary>
        /// The event is copied from owner.Event once, so changing Event after construction does not
        /// move the pass.
        /// </summary>
        public FxPass(FxFeature owner, ScriptableRenderPassInput inputs)
        {
            this.owner = owner;
            renderPassEvent = owner.Event;
            ConfigureInput(inputs);
        }
        public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
        {
            // The exception is rethrown inside Rt.Guard.Run so it is recorded under this effect's
            // name, not the host's.
            if (Rt.Guard.IsOff(owner.Name)) return;
            try { owner.Record(renderGraph, frameData); }
            catch (Exception e) { Rt.Guard.Run(owner.Name, () => { throw e; }); }
        }
    }

    /// <summary>Base for the full-screen picture effects that need the URP camera targets.</summary>
    internal abstract class FxFeature : Feature
    {
        /// <summary>
        /// Set by Apply, cleared by Restore and Dispose; OnBegin skips the feature while false.
        /// </summary>
        public bool Active;
        /// <summary>
        /// Built together with Mat the first time Apply sees Ready, and cleared by Dispose.
        /// </summary>
        public ScriptableRenderPass Pass;
        protected Material Mat;
        /// <summary>
        /// Only valid after SetCommon in the same Record; OutlineFeature reads it right after
        /// calling SetCommon.
        /// </summary>
        protected int DepthW; //depth texture width this frame
        /// <summary>
        /// Makes the size log appear once per feature instance.
        /// </summary>
        private bool sizeLogged;
        protected static readonly int FogId = Shader.PropertyToID("_SBG_Fog");
        protected static readonly int TexelId = Shader.PropertyToID("_SBG_Texel");

        /// <summary>
        /// Every instance joins FxHost's list, so constructing a feature is enough for OnBegin and
        /// Shutdown to see it.
        /// </summary>
        protected FxFeature() { FxHost.Register(this); }
        protected override void Apply()
        {
            // While the bundle loads, Apply leaves the effect inactive without error, and a later
            // Apply activates it; on Failed it throws with the host's reason.
            if (FxHost.Status == FxHost.State.Failed) throw new InvalidOperationException(FxHost.FailReason);
            if (FxHost.Status != FxHost.State.Ready) { Active = false; return; } // held until the bundle arrives
            if (Mat == null)
            {
                var sh = FxHost.Get(ShaderName) ?? throw new InvalidOperationException("shader " + ShaderName + " is not in sbgvisuals.bundle");
                if (!sh.isSupported) throw new InvalidOperationException("shader " + ShaderName + " is not supported on this GPU/API");
                // HideAndDontSave keeps the material out of scenes and saving, so it is freed only
                // by Destroy in Dispose.
                Mat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave };
                Pass = new FxPass(this, Inputs);
            }
            Active = true;
        }
        protected override void Restore() => Active = false;
        public void Dispose()
        {
            Active = false;
            Pass = null;
            // With Pass null and Active false, OnBegin skips this feature; a later Apply on Ready
            // would build both again.
            if (Mat != null) { UnityEngine.Object.Destroy(Mat); Mat = null; }
        }

        public virtual RenderPassEvent Event => RenderPassEvent.BeforeRenderingTransparents;
        protected abstract string ShaderName { get; }
        protected abstract ScriptableRenderPassInput Inputs { get; }
        public abstract void Record(RenderGraph g, ContextContainer fd);

        /// <summary>
        /// Scale (1,1) with offset (0,0) blits the whole source.
        /// </summary>
        private static readonly Vector4 Whole = new Vector4(1f, 1f, 0f, 0f);

        /// <summary>Material fog/texel constants shared by all effects.</summary>
        protected void SetCommon(RenderGraph g, TextureHandle depth, UniversalCameraData cd)
        {
            // Width and height start from the camera target, at least 1 each, and are replaced by
            // the depth texture size when its description is readable and positive; an exception
            // there keeps the camera size. For 1920x1080 the texel vector is (0.000521, 0.000926,
            // 1920, 1080).
            Mat.SetVector(FogId, FogRead.Params());
            int w = Math.Max(1, cd.cameraTargetDescriptor.width), h = Math.Max(1, cd.cameraTargetDescriptor.height);
            try
            {
                var d = g.GetTextureDesc(ref depth);
                if (d.width > 0 && d.height > 0) { w = d.width; h = d.height; }
            }
            catch (Exception) { }
            DepthW = w;
            Mat.SetVector(TexelId, new Vector4(1f / w, 1f / h, w, h));
            if (!sizeLogged)
            {
                sizeLogged = true;
                Rt.Log.LogInfo(Name + ": depth texture " + w + "x" + h + ", camera target " + cd.cameraTargetDescriptor.width + "x" + cd.cameraTargetDescriptor.height + ", screen " + cd.camera.pixelWidth + "x" + cd.camera.pixelHeight);
            }
        }

        /// <summary>Half-resolution temp descriptor in the given color format.</summary>
        protected static RenderTextureDescriptor HalfRes(UniversalCameraData cd, UnityEngine.Experimental.Rendering.GraphicsFormat fmt)
        {
            // Integer halving, at least 1: a 1921-wide target gives 960, and a 1-wide target gives
            // 1 instead of 0.
            var d = cd.cameraTargetDescriptor;
            d.width = Math.Max(1, d.width / 2);
            d.height = Math.Max(1, d.height / 2);
            // Depth and stencil are removed and MSAA is set to 1, so the temp is a plain
            // single-sample color texture.
            d.stencilFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.None;
            d.depthStencilFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.None;
            d.depthBufferBits = 0;
            d.msaaSamples = 1;
            d.graphicsFormat = fmt;
            return d;
        }

        /// <summary>Raster blit of src (optional) through Mat.ShaderPass into dst.
        /// blendIntoDst keeps the destination's existing contents (load) for additive composites.</summary>
        protected void Blit(RenderGraph g, string name, TextureHandle src, bool hasSrc, int shaderPass, TextureHandle dst, bool blendIntoDst, TextureHandle depth, TextureHandle extra = default)
        {
            // Depth is always declared as read; src only when hasSrc; dst is ReadWrite when
            // blending, so its earlier contents are loaded.
            using (var builder = g.AddRasterRenderPass<FxPassData>(name, out var d))
            {
                d.Mat = Mat;
                d.Src = src;
                d.ShaderPass = shaderPass;
                if (hasSrc) builder.UseTexture(src, AccessFlags.Read);
                builder.UseTexture(depth, AccessFlags.Read);
                if (extra.IsValid()) builder.UseTexture(extra, AccessFlags.Read);
                builder.SetRenderAttachment(dst, 0, blendIntoDst ? AccessFlags.ReadWrite : AccessFlags.Write);
                // Without this the render graph could cull the pass.
                builder.AllowPassCulling(false);
                // Without a source, the blit draws with the material alone; Src then holds the
                // default handle and is not read.
                if (hasSrc)
                    builder.SetRenderFunc<FxPassData>((data, c) => Blitter.BlitTexture(c.cmd, data.Src, Whole, data.Mat, data.ShaderPass));
                else
                    builder.SetRenderFunc<FxPassData>((data, c) => Blitter.BlitTexture(c.cmd, Whole, data.Mat, data.ShaderPass));
            }
        }
    }

    /// <summary>Outlines off the depth texture, drawn into the camera color before transparents.</summary>
    internal sealed class OutlineFeature : FxFeature
    {
        private static readonly int LineId = Shader.PropertyToID("_SBG_Line");
        private static readonly int FadeId = Shader.PropertyToID("_SBG_LineFade");
        private static readonly int ColorId = Shader.PropertyToID("_SBG_LineColor");

        public override string Name => "B1 outlines";
        protected override bool Enabled => Cfg.OutlineOn.Value;
        protected override string ShaderName => "Hidden/SBGVisuals/Outline";
        protected override ScriptableRenderPassInput Inputs => ScriptableRenderPassInput.Depth;

        public override void Record(RenderGraph g, ContextContainer fd)
        {
            // Strength comes from the configured value passed through Pure.Clamp with bounds 0 and
            // 1 and then Pure.EffectWeight, given whether hazard or stealth state is active.
            float strength = Pure.EffectWeight(Pure.Clamp(Cfg.OutlineStrength.Value, 0f, 1f, 0f), HazardState.Active() || StealthState.Active());
            if (strength <= 0.001f || Mat == null) return;
            var res = fd.Get<UniversalResourceData>();
            var cd = fd.Get<UniversalCameraData>();
            // Without a valid depth texture nothing is drawn this frame.
            if (!res.cameraDepthTexture.IsValid()) return;
            SetCommon(g, res.cameraDepthTexture, cd);
            // FadeId receives (fade/3, fade), so a fade of 90 gives (30, 90).
            float fade = Pure.Clamp(Cfg.OutlineFadeEnd.Value, 10f, 400f, 90f);
            // Packs strength, line width in texels, the constant 0.04, and 0.2 or 0 depending on
            // the creases setting.
            Mat.SetVector(LineId, new Vector4(strength,
                Pure.OutlineTexels(Pure.Clamp(Cfg.OutlineWidth.Value, 0.5f, 3f, 1f), DepthW, cd.camera.pixelWidth),
                0.04f, Cfg.OutlineCreases.Value ? 0.2f : 0f));
            Mat.SetVector(FadeId, new Vector4(fade / 3f, fade, 0f, 0f));
            // A fixed, nearly black line color with full alpha.
            Mat.SetVector(ColorId, new Vector4(0.04f, 0.035f, 0.05f, 1f));
            // No source texture: the shader reads depth and draws into the active color, keeping
            // what is already there.
            Blit(g, "SBG Outlines", default, false, 0, res.activeColorTexture, true, res.cameraDepthTexture);
        }
    }

    /// <summary>Screen-space god rays radial from wherever the sun disc sits on screen.</summary>
    internal sealed class GodRaysFeature : FxFeature
    {
        private static readonly int SunId = Shader.PropertyToID("_SBG_Sun");
        private static readonly int RayId = Shader.PropertyToID("_SBG_Ray");
        private static readonly int ColId = Shader.PropertyToID("_SBG_RayColor");

        public override string Name => "B2 god rays";
        protected override bool Enabled => Cfg.RaysOn.Value;
        protected override string ShaderName => "Hidden/SBGVisuals/GodRays";
        protected override ScriptableRenderPassInput Inputs => ScriptableRenderPassInput.Color | ScriptableRenderPassInput.Depth;

        public override void Record(RenderGraph g, ContextContainer fd)
        {
            var sun = RenderSettings.sun;
            if (sun == null || Mat == null) return;
            var res = fd.Get<UniversalResourceData>();
            var cd = fd.Get<UniversalCameraData>();
            if (!res.cameraDepthTexture.IsValid() || !res.cameraOpaqueTexture.IsValid()) return;
            var cam = cd.camera;
            // A point 1000 units from the camera along the sun disc direction is projected to
            // viewport coordinates; vp.z is its depth.
            Vector3 vp = cam.WorldToViewportPoint(cam.transform.position + Tod.DiscDirection(sun) * 1000f);
            float vis = Pure.SunVisibility(vp.x, vp.y, vp.z);
            float a = Pure.EffectWeight(Pure.Clamp(Cfg.RaysIntensity.Value, 0f, 1f, 0f) * vis, HazardState.Active() || StealthState.Active());
            if (a <= 0.001f) return;
            SetCommon(g, res.cameraDepthTexture, cd);
            // On platforms where UV starts at the top, v is flipped, so vp.y 0.2 becomes 0.8.
            float su = vp.x, sv = SystemInfo.graphicsUVStartsAtTop ? 1f - vp.y : vp.y;
            // Low gives 16 steps, High gives 32, and any other quality gives 24.
            int steps = Cfg.RaysQ.Value == FxQuality.Low ? 16 : Cfg.RaysQ.Value == FxQuality.High ? 32 : 24;
            Mat.SetVector(SunId, new Vector4(su, sv, steps, 0.9f));
            Mat.SetVector(RayId, new Vector4(0.95f, 0.35f, 0f, 0f));
            // Sun color is scaled by its intensity and by 0.6 times the weight, so a weight of 0.5
            // scales it by 0.3.
            var col = sun.color * sun.intensity;
            float gain = a * 0.6f;
            Mat.SetVector(ColId, new Vector4(col.r * gain, col.g * gain, col.b * gain, 0f));
            // A half-resolution single-channel 16-bit float temp, sampled bilinearly and clamped
            // at the edges.
            var smallHandle = UniversalRenderer.CreateRenderGraphTexture(g, HalfRes(cd, UnityEngine.Experimental.Rendering.GraphicsFormat.R16_SFloat), "_SBGRays", false, FilterMode.Bilinear, TextureWrapMode.Clamp);
            // First pass: the opaque texture through shader pass 0 into the temp, overwriting it.
            Blit(g, "SBG God rays blur", res.cameraOpaqueTexture, true, 0, smallHandle, false, res.cameraDepthTexture);
            // Second pass: the temp through shader pass 1, blended into the active color with its
            // contents loaded.
            Blit(g, "SBG God rays composite", smallHandle, true, 1, res.activeColorTexture, true, res.cameraDepthTexture);
        }
    }
}
