/*
 * Replaces the game's image scaling with an FSR 3 upscale by hooking URP's begin and end camera
 * callbacks and enqueuing a render-graph pass on the game camera. Apply checks the shader bundle,
 * compute support, random-write formats and the camera setup before Arm subscribes the callbacks.
 * Each frame, OnBegin sizes the frame, rebuilds the context when sizes change and jitters the
 * projection, Record checks the inputs and records an unsafe pass that swaps in a display-size
 * output, Execute fills the dispatch on the command buffer, and OnEnd puts the projection back.
 * Any failure goes through Fail, which only flags cleanup so that a later PollCleanup disarms and
 * frees the context. A separate feature arms and restores the Fsr3Probe mode from config.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;
using FidelityFX;
using FidelityFX.FSR3;

namespace SBGVisuals
{
    // Runs FSR 3 as a URP render-graph pass at BeforeRenderingPostProcessing. The game
    // camera's projection is jittered for the frame, the camera colour, depth and motion
    // vectors are upscaled into a display-size random-write texture, and that texture
    // becomes the camera colour for the rest of the frame. No reactive mask is bound.
    internal static class Fsr3Run
    {
        /// <summary>
        /// Key for Rt.Guard. Apply, OnBegin, Record, Fail and Fsr3Pass all check or report under
        /// it.
        /// </summary>
        public const string Guard = "A18 fsr3";

        public const string Tag = "SBGVisuals fsr3: ";
        /// <summary>
        /// Tracks the camera whose projection this class changed. OnBegin calls Begin, OnEnd asks
        /// End whether to reset it, and Disarm releases whatever is still held.
        /// </summary>
        static readonly JitterLatch<Camera> latch = new JitterLatch<Camera>();

        /// <summary>
        /// True from Arm until Disarm or Fail. OnBegin, Record and RequestReset do nothing while it
        /// is false.
        /// </summary>
        public static bool Armed;

        /// <summary>
        /// frameActive is set only after OnBegin has jittered the game camera and is cleared by
        /// Record, so at most one pass records per jittered frame. ctxFresh makes the first
        /// dispatch after CreateContext reset the history.
        /// </summary>
        static bool hooked, pendingCleanup, paused, frameActive, ctxFresh;
        static Fsr3UpscalerContext ctx;
        static int cRenderW, cRenderH, cDisplayW, cDisplayH;   // what the live context was built for
        static int renderW, renderH, displayW, displayH;       // this frame
        /// <summary>
        /// Phase count from FrameJitter, used only in the frame log.
        /// </summary>
        static int phases;
        static float jx, jy;                                   // this frame's applied offset, in pixels
        /// <summary>
        /// Pending reset reason. The first request wins until Record consumes it.
        /// </summary>
        static string resetRequest;
        /// <summary>
        /// Keys already logged by Say. Arm and Disarm clear only the "armed" and "pt" keys, so
        /// refusal messages keep their once-only behaviour across arming.
        /// </summary>
        static readonly HashSet<string> said = new HashSet<string>();
        /// <summary>
        /// Frames in a row that Record let through without upscaling. The 60th in a row stops the
        /// feature.
        /// </summary>
        static int passThroughRun;
        /// <summary>
        /// Starting at -1000 makes the first frame gap passed to ResetReason large.
        /// </summary>
        static int logged, lastDispatchFrame = -1000;
        static float nextLog;
        /// <summary>
        /// camCut is computed in OnBegin from the last seen pose and cleared once Record uses it.
        /// </summary>
        static bool havePrevCam; static bool camCut;
        static Vector3 prevPos; static Quaternion prevRot;
        /// <summary>
        /// Caches the config text so it is reparsed only when it changes. Both factors start at -1
        /// before any parse.
        /// </summary>
        static string motionText = ""; static float motionFx = -1f, motionFy = -1f;   // cached config parse
        /// <summary>
        /// A single description object that Execute fills in on every dispatch.
        /// </summary>
        static readonly Fsr3Upscaler.DispatchDescription desc = new Fsr3Upscaler.DispatchDescription();
        static readonly int ScreenSizeId = Shader.PropertyToID("_ScreenSize");
        /// <summary>
        /// Every format here must support load/store, or FormatProblem refuses to start.
        /// </summary>
        static readonly GraphicsFormat[] UavFormats = new[] {
            GraphicsFormat.R8_UNorm, GraphicsFormat.R16_SFloat,
            GraphicsFormat.R16G16_SFloat, GraphicsFormat.R32_UInt, GraphicsFormat.R32_SFloat,
            GraphicsFormat.R32G32B32A32_SFloat, GraphicsFormat.R16G16B16A16_SFloat, GraphicsFormat.R8G8B8A8_UNorm };
        /// <summary>
        /// The gate results are computed once, on the first Apply that finds the bundle ready, and
        /// are then reused.
        /// </summary>
        static bool gateDone;
        static string gateShader, gateFormat;
        /// <summary>
        /// Created on first use and enqueued again every frame.
        /// </summary>
        static Fsr3Pass pass;

        internal static Fsr3UpscalerContext Context { get { return ctx; } }

        /// <summary>
        /// Logs msg only the first time key is seen.
        /// </summary>
        static void Say(string key, string msg)
        {
            if (said.Add(key)) Rt.Log.LogInfo(Tag + msg);
        }

        // Asks for a history reset on the next dispatched frame.
        public static void RequestReset(string why)
        {
            // Ignored while disarmed. A reason already pending is kept.
            if (Armed && resetRequest == null) resetRequest = why;
        }

        // ----- lifecycle ---------------------------------------------------------------

        public static void Apply()
        {
            if (Rt.Guard.IsOff(Guard)) return;
            // In probe mode the bundle is not checked here. RefusalReason gets the probe flag
            // together with whatever gate results already exist.
            bool wantsProbe = Cfg.Fsr3Probe.Value;
            if (!wantsProbe)
            {
                // the shader bundle must be up before the shader and format checks are
                // read; a failed load reports itself
                if (FxHost.Status == FxHost.State.Failed)
                {
                    Refuse("the shader bundle did not load: " + FxHost.FailReason);
                    return;
                }
                // The bundle is still loading, so Apply disarms quietly and a later call can arm.
                if (FxHost.Status != FxHost.State.Ready) { Disarm(); return; }
                if (!gateDone)
                {
                    gateShader = ShaderProblem();
                    // Formats are checked only when the shaders passed, so at most one of the two
                    // gate strings is set.
                    gateFormat = gateShader == null ? FormatProblem() : null;
                    gateDone = true;
                }
            }
            string why = Fsr3Rules.RefusalReason(
                wantsProbe,
                SystemInfo.supportsComputeShaders,
                SystemInfo.usesReversedZBuffer,
                gateShader, gateFormat);
            if (why != null) { Refuse(why); return; }

            Camera cam = GameManager.Camera;
            if (cam == null) { Disarm(); return; }
            UniversalAdditionalCameraData data = cam.GetUniversalAdditionalCameraData();
            // A base camera with overlay cameras on its stack counts as stacked.
            bool stacked = data.renderType == CameraRenderType.Base
                && data.cameraStack != null && data.cameraStack.Count > 0;
            string camWhy = Fsr3Rules.CameraRefusal(cam.orthographic, data.renderPostProcessing, stacked);
            if (camWhy != null) { Refuse(camWhy); return; }

            Arm();
        }

        static void Refuse(string why)
        {
            // The key carries the reason, so each distinct refusal is logged once per session.
            Say("refuse" + why, "not started, the game's filter stays: " + why);
            Disarm();
        }

        static void Arm()
        {
            // Arming twice does nothing. The hooked flag also prevents subscribing the callbacks
            // twice.
            if (Armed) return;
            if (!hooked)
            {
                RenderPipelineManager.beginCameraRendering += OnBegin;
                RenderPipelineManager.endCameraRendering += OnEnd;
                hooked = true;
            }
            Armed = true;
            pendingCleanup = false;
            passThroughRun = 0;
            logged = 0;
            nextLog = 0f;
            lastDispatchFrame = -1000;
            havePrevCam = false;
            resetRequest = null;
            // Lets the armed message and pass-through reasons be logged again for this arming.
            said.RemoveWhere(k => k.StartsWith("armed", StringComparison.Ordinal) || k.StartsWith("pt", StringComparison.Ordinal));
            Say("armed", "armed (experimental): Halton jitter on the game camera, unsafe pass at "
                + "BeforeRenderingPostProcessing into a display-size RGBA16F texture, URP "
                + "filter forced to Linear, camera AA forced off, auto exposure, no reactive "
                + "mask in v1 (grass, water and particles may smear), history reset on hole "
                + "change / scene load / respawn / camera cut / resume");
        }

        /// <summary>
        /// Can be called repeatedly. The projection is restored before the callbacks are removed so
        /// the camera is not left jittered, and the context is freed last.
        /// </summary>
        public static void Disarm()
        {
            Armed = false;
            paused = false;
            frameActive = false;
            ctxFresh = false;
            // Release hands back a camera still carrying jitter when OnEnd did not run for it.
            Camera was = latch.Release();
            if (was != null)
            {
                try { was.ResetProjectionMatrix(); }
                catch (Exception e) { Rt.Log.LogWarning(Tag + "could not reset the camera projection: " + e.GetType().Name + ": " + e.Message); }
            }
            if (hooked)
            {
                RenderPipelineManager.beginCameraRendering -= OnBegin;
                RenderPipelineManager.endCameraRendering -= OnEnd;
                hooked = false;
            }
            DisposeContext();
            said.RemoveWhere(k => k.StartsWith("armed", StringComparison.Ordinal) || k.StartsWith("pt", StringComparison.Ordinal));
        }

        // A failure only marks the cleanup; the context is destroyed here on a later tick.
        public static void PollCleanup()
        {
            // Runs the deferred Disarm once after Fail has flagged it.
            if (!pendingCleanup) return;
            pendingCleanup = false;
            Disarm();
        }

        // ----- teardown ----------------------------------------------------------------

        static void DisposeContext()
        {
            Fsr3Debug.Invalidate();
            // ctx is cleared before Destroy, so a throwing Destroy still leaves no context
            // referenced.
            Fsr3UpscalerContext dying = ctx;
            ctx = null;
            if (dying == null) return;
            try { dying.Destroy(); }
            catch (Exception e) { Rt.Log.LogWarning(Tag + "could not free the FSR context: " + e.GetType().Name + ": " + e.Message); }
        }

        internal static void Fail(Exception e)
        {
            // Hands the exception to Rt.Guard under this key by throwing it inside a guarded call.
            Rt.Guard.Run(Guard, delegate { throw e; });
            // Clearing Armed at once stops OnBegin and Record on the next frames while the
            // teardown waits for PollCleanup.
            Armed = false;
            // the next tick disarms and frees the context (PollCleanup)
            pendingCleanup = true;
            Rt.Mark("fsr3 failed");
        }

        static void Stop(string why)
        {
            Rt.Log.LogWarning(Tag + "stopped, everything restored: " + why);
            Fail(new InvalidOperationException(why));
        }

        // ----- gates -------------------------------------------------------------------

        static string ShaderProblem()
        {
            // A shader counts as missing when the bundle lacks it, and as unsupported when kernel
            // CS is unsupported or cannot be found.
            List<string> missing = new List<string>(), unsupported = new List<string>();
            foreach (string name in Fsr3Rules.ShaderNames)
            {
                ComputeShader cs = FxHost.Compute(name);
                if (cs == null) { missing.Add(name); continue; }
                try { if (!cs.IsSupported(cs.FindKernel("CS"))) unsupported.Add(name); }
                catch (Exception) { unsupported.Add(name + " (kernel CS not found)"); }
            }
            return Fsr3Rules.ShaderProblem(missing, unsupported);
        }

        static string FormatProblem()
        {
            List<string> bad = new List<string>();
            foreach (GraphicsFormat f in UavFormats)
                if (!SystemInfo.IsFormatSupported(f, GraphicsFormatUsage.LoadStore)) bad.Add(f.ToString());
            return bad.Count == 0 ? null : "random-write (UAV) textures are not supported for " + string.Join(", ", bad.ToArray());
        }

        // ----- per-frame entry ---------------------------------------------------------

        static void OnBegin(ScriptableRenderContext rc, Camera cam)
        {
            // Runs for every camera. Only the game camera with a URP asset and renderer goes
            // further.
            if (!Armed || !Rt.On || Rt.Guard.IsOff(Guard)) return;
            try
            {
                // Cleared first, so an early return leaves Record inactive for this frame.
                frameActive = false;
                Camera mine = GameManager.Camera;
                if (mine == null || cam != mine) return;
                UniversalRenderPipelineAsset asset = Urp.Asset;
                UniversalAdditionalCameraData data = cam.GetUniversalAdditionalCameraData();
                ScriptableRenderer renderer = data == null ? null : data.scriptableRenderer;
                if (asset == null || renderer == null) return;

                Transform t = cam.transform;
                // A cut is judged from the distance moved and the angle turned since the last
                // begin. The first frame after arming has no previous pose and never counts as a
                // cut. The pose is stored even on paused frames.
                camCut = havePrevCam && Fsr3Rules.IsCameraCut(Vector3.Distance(t.position, prevPos), Quaternion.Angle(t.rotation, prevRot));
                prevPos = t.position; prevRot = t.rotation; havePrevCam = true;

                // While the render scale gives a pause reason, no jitter or pass is applied and
                // the game renders as usual. After a pause, the frame gap since lastDispatchFrame
                // has grown, and ResetReason receives it.
                string pause = Fsr3Rules.PauseReason(asset.renderScale);
                if (pause != null)
                {
                    if (!paused) { paused = true; Rt.Log.LogInfo(Tag + "paused: " + pause); }
                    return;
                }
                if (paused) { paused = false; Rt.Log.LogInfo(Tag + "resumed (the history is reset)"); }

                // An orthographic camera that appears after arming stops the feature instead of
                // skipping the frame.
                if (cam.orthographic) { Stop("the game camera is orthographic"); return; }

                // Max(1) keeps the sizes non-zero for a camera with an empty viewport.
                displayW = Math.Max(1, cam.pixelWidth);
                displayH = Math.Max(1, cam.pixelHeight);
                float renderScale = Fsr3Rules.EffectiveRenderScale(asset.renderScale);
                renderW = Fsr3Math.RenderSize(displayW, renderScale);
                renderH = Fsr3Math.RenderSize(displayH, renderScale);

                // The unjittered projection must match a plain perspective built from fov and
                // aspect. Otherwise another projection would be overwritten and then reset in
                // OnEnd.
                Matrix4x4 stock = cam.projectionMatrix;
                if (!Fsr3Math.IsStockPerspective(stock.m00, stock.m11, stock.m02, stock.m12,
                                                 cam.fieldOfView, cam.aspect))
                { Stop("the game camera has a custom or shifted projection (m00=" + stock.m00
                    + " m11=" + stock.m11 + " m02=" + stock.m02 + " m12=" + stock.m12
                    + " fov=" + cam.fieldOfView + " aspect=" + cam.aspect + ")"); return; }

                // The context is rebuilt when none exists or when any of the four sizes differs
                // from the ones it was built for. CreateContext sets ctxFresh, so the next
                // dispatch resets.
                if (ctx == null || !Fsr3Rules.SizesMatch(cRenderW, cRenderH, cDisplayW, cDisplayH,
                                                         renderW, renderH, displayW, displayH))
                    CreateContext();

                // the same pixel offset goes into the camera matrix and into FSR's JitterOffset
                Fsr3Rules.FrameJitter(Time.frameCount, renderW, renderH, displayW,
                    out jx, out jy, out float jxClip, out float jyClip, out phases);
                // Multiplying by this translation on the left adds jxClip·w to clip x and jyClip·w
                // to clip y. After the divide, every vertex moves by exactly jxClip and jyClip in
                // NDC, and the depth terms are untouched.
                cam.projectionMatrix = Matrix4x4.Translate(new Vector3(jxClip, jyClip, 0f)) * stock;

                latch.Begin(cam);   // arms the projection restore for this frame
                frameActive = true;

                // The pass is enqueued only on game-camera frames that received jitter.
                renderer.EnqueuePass(pass ?? (pass = new Fsr3Pass()));
            }
            catch (Exception e) { Stop(e.GetType().Name + ": " + e.Message); }
        }

        static void OnEnd(ScriptableRenderContext rc, Camera cam)
        {
            // End returns a camera only when this class jittered it this frame, so other cameras
            // are left alone.
            Camera owned = latch.End(cam);
            if (owned == null) return;
            try
            {
                // the projection goes back the instant the camera's own rendering is over
                cam.ResetProjectionMatrix();
                Matrix4x4 m = cam.projectionMatrix;
                // After a reset, a plain perspective has zero off-centre terms. A remaining m02 or
                // m12 stops the feature.
                if (Math.Abs(m.m02) > 1e-5f || Math.Abs(m.m12) > 1e-5f)
                    Stop("the projection still carries a shift after the reset (m02=" + m.m02 + " m12=" + m.m12 + ")");
            }
            catch (Exception e) { Stop(e.GetType().Name + ": " + e.Message); }
        }

        // ----- context -----------------------------------------------------------------

        static void CreateContext()
        {
            // Need throws for a missing shader, and OnBegin's catch turns that into Stop.
            DisposeContext();
            Fsr3UpscalerShaders shaders = new Fsr3UpscalerShaders
            {
                prepareInputsPass        = Need("ffx_fsr3upscaler_prepare_inputs_pass"),
                lumaPyramidPass          = Need("ffx_fsr3upscaler_luma_pyramid_pass"),
                shadingChangePyramidPass = Need("ffx_fsr3upscaler_shading_change_pyramid_pass"),
                shadingChangePass        = Need("ffx_fsr3upscaler_shading_change_pass"),
                prepareReactivityPass    = Need("ffx_fsr3upscaler_prepare_reactivity_pass"),
                lumaInstabilityPass      = Need("ffx_fsr3upscaler_luma_instability_pass"),
                accumulatePass           = Need("ffx_fsr3upscaler_accumulate_pass"),
                sharpenPass              = Need("ffx_fsr3upscaler_rcas_pass"),
            };
            // These flags follow the inputs given elsewhere. Record lets only HDR frames through,
            // Apply passes the reversed-Z state, and Execute leaves the exposure texture
            // unassigned.
            Fsr3Upscaler.InitializationFlags flags =
                Fsr3Upscaler.InitializationFlags.EnableHighDynamicRange
              | Fsr3Upscaler.InitializationFlags.EnableMotionVectorsJitterCancellation
              | Fsr3Upscaler.InitializationFlags.EnableDepthInverted
              | Fsr3Upscaler.InitializationFlags.EnableAutoExposure;
            ctx = Fsr3Upscaler.CreateContext(new Vector2Int(displayW, displayH),
                                             new Vector2Int(renderW, renderH), shaders, flags);
            // These are the sizes that SizesMatch later compares against each frame's sizes.
            cRenderW = renderW; cRenderH = renderH; cDisplayW = displayW; cDisplayH = displayH;
            ctxFresh = true;
            Fsr3Debug.ContextCreated();
            // The estimate is divided by 1048576 with integer division, so it is truncated to
            // whole MiB.
            Rt.Log.LogInfo(Tag + "context created: render " + renderW + "x" + renderH + " display "
                + displayW + "x" + displayH + " phases " + Fsr3Math.PhaseCount(renderW, displayW)
                + " about " + (Fsr3Rules.EstimateBytes(renderW, renderH, displayW, displayH) / 1048576L)
                + " MB GPU, flags HDR | jitter cancellation | inverted depth | auto exposure");
        }

        static ComputeShader Need(string name)
        {
            ComputeShader cs = FxHost.Compute(name);
            return cs != null ? cs : throw new MissingReferenceException("compute shader " + name + " is not in the bundle");
        }

        // ----- RECORDING (render thread; the command buffer exists only here) -----------

        static string Describe(RenderGraph g, TextureHandle h)
        {
            // Never throws. An invalid or unreadable handle becomes a text for the log.
            try
            {
                if (!h.IsValid()) return "INVALID";
                TextureDesc d = g.GetTextureDesc(ref h);
                Vector2Int dim = d.CalculateFinalDimensions();
                // A depth texture has no colour format, so its depth format is shown instead.
                return dim.x + "x" + dim.y + " " + d.colorFormat + (d.colorFormat == GraphicsFormat.None ? " (depth " + d.format + ")" : "");
            }
            catch (Exception e) { return "unreadable (" + e.GetType().Name + ")"; }
        }

        internal static void Record(RenderGraph g, ContextContainer fd)
        {
            // Clearing frameActive below makes a second recording in the same frame return here.
            if (!Armed || !frameActive || Rt.Guard.IsOff(Guard)) return;
            UniversalResourceData res = fd.Get<UniversalResourceData>();
            UniversalCameraData cd = fd.Get<UniversalCameraData>();
            // Returns before frameActive is cleared, so a recording for another camera does not
            // use up the game camera's frame.
            if (cd.camera != GameManager.Camera) return;
            frameActive = false;

            TextureHandle color = res.cameraColor, depthTex = res.cameraDepthTexture, mv = res.motionVectorColor;
            RenderTextureDescriptor camDesc = cd.cameraTargetDescriptor;
            // The context is usable only when the camera target is at render size, the context was
            // built for this frame's sizes, and the camera's pixel size has not changed since
            // OnBegin.
            bool ctxMatches = ctx != null
                && Fsr3Rules.DescriptorMatches(camDesc.width, camDesc.height, renderW, renderH)
                && Fsr3Rules.SizesMatch(cRenderW, cRenderH, cDisplayW, cDisplayH, renderW, renderH, displayW, displayH)
                && Math.Max(1, cd.camera.pixelWidth) == displayW && Math.Max(1, cd.camera.pixelHeight) == displayH;

            // On pass-through, cameraColor is left as it is and nothing is dispatched.
            string pt = Fsr3Rules.PassThroughReason(
                color.IsValid(),
                res.isActiveTargetBackBuffer, cd.resolveFinalTarget, camDesc.msaaSamples,
                cd.postProcessEnabled, cd.isHdrEnabled, ctxMatches,
                depthTex.IsValid(), mv.IsValid());
            if (pt != null)
            {
                Say("pt" + pt, "this frame is not upscaled: " + pt);
                if (++passThroughRun >= 60)
                    Stop("not upscaling for " + passThroughRun + " frames in a row: " + pt);
                return;
            }
            passThroughRun = 0;

            // reset reason for THIS frame, taken before anything else this frame is decided
            string reset = Fsr3Rules.ResetReason(resetRequest, ctxFresh, Time.frameCount - lastDispatchFrame, camCut);
            // Every source of a reset is consumed on the dispatch that uses it, so each reason
            // applies to one frame only.
            resetRequest = null;
            ctxFresh = false;
            camCut = false;
            // Updated only after the gap has been computed, so the gap measures frames since the
            // previous dispatch.
            lastDispatchFrame = Time.frameCount;
            string cfgText = Cfg.Fsr3MotionScale.Value;
            if (cfgText != motionText)
            {
                motionText = cfgText;
                // A bad value logs a warning once per text change. The factors are whatever
                // ParseMotionScale leaves.
                if (!Fsr3Rules.ParseMotionScale(cfgText, out motionFx, out motionFy, out string mvWhy))
                    Rt.Log.LogWarning(Tag + mvWhy);
            }
            Fsr3Rules.MotionVectorScale(motionFx, motionFy, renderW, renderH, out float mvx, out float mvy);
            bool depthIsDepthFormat = false;
            string colorDesc = "", depthDesc = "", mvDesc = "";
            bool wantLog = Time.unscaledTime >= nextLog;   // captured once: decides whether the strings get BUILT at all
            try
            {
                // The depth texture is bound as a depth sub-element only when it has no colour
                // format. If the description cannot be read, it falls back to colour.
                TextureDesc dd = g.GetTextureDesc(ref depthTex);
                // a depth-format texture has no colour format
                depthIsDepthFormat = dd.colorFormat == GraphicsFormat.None;
                if (wantLog)
                {
                    colorDesc = Describe(g, color); depthDesc = Describe(g, depthTex); mvDesc = Describe(g, mv);
                }
            }
            catch (Exception) { depthIsDepthFormat = false; }

            // The output is a display-size RGBA16F texture with random write, so FSR's compute
            // passes can write it.
            TextureDesc outDesc = new TextureDesc(displayW, displayH, false, false)
            {
                format = GraphicsFormat.R16G16B16A16_SFloat,
                enableRandomWrite = true,
                filterMode = FilterMode.Bilinear,
                name = "_SBGFsr3Output",
                // the pass writes every pixel, so no clear is needed
                clearBuffer = false,
            };
            TextureHandle output = g.CreateTexture(outDesc);

            Camera cam = cd.camera;
            // The values are copied into pass data because the render function runs after
            // recording, by which time these statics may hold another frame's values.
            using (IUnsafeRenderGraphBuilder b = g.AddUnsafePass<Fsr3PassData>("SBG fsr3 upscale", out Fsr3PassData d))
            {
                d.Color = color; d.Depth = depthTex; d.Motion = mv; d.Output = output;
                d.DepthIsDepthFormat = depthIsDepthFormat;
                d.RenderW = renderW; d.RenderH = renderH; d.DisplayW = displayW; d.DisplayH = displayH;
                d.Jx = jx; d.Jy = jy;
                d.MvX = mvx; d.MvY = mvy;
                d.Dt = Fsr3Rules.FrameDelta(Time.unscaledDeltaTime);
                Fsr3Rules.NearFar(cam.nearClipPlane, cam.farClipPlane, SystemInfo.usesReversedZBuffer, out d.Near, out d.Far);
                d.Fov = Fsr3Rules.FovRadians(cam.fieldOfView);
                d.Sharpness = UpscalerMath.Sharpness(Cfg.FsrSharpness.Value);
                // Only the flag reaches the pass. The reason text is used for logging.
                d.Reset = reset != null;
                b.UseTexture(color, AccessFlags.Read);
                b.UseTexture(depthTex, AccessFlags.Read);
                b.UseTexture(mv, AccessFlags.Read);
                b.UseTexture(output, AccessFlags.Write);
                // Culling is disabled so the dispatch always runs. Global state changes are
                // allowed because Execute sets _ScreenSize.
                b.AllowPassCulling(false);
                b.AllowGlobalStateModification(true);
                b.SetRenderFunc(delegate(Fsr3PassData pd, UnsafeGraphContext ctxg)
                {
                    Execute(pd, ctxg);
                });
            }

            // Later passes read the display-size output as the camera colour, and the target
            // descriptor is enlarged to match.
            res.cameraColor = output;
            cd.cameraTargetDescriptor.width = displayW;
            cd.cameraTargetDescriptor.height = displayH;

            if (wantLog)
            {
                // The first six detailed logs come one second apart, and later ones ten seconds
                // apart.
                ++logged; nextLog = Time.unscaledTime + (logged < 6 ? 1f : 10f);
                StringBuilder sb = new StringBuilder(480);
                sb.Append(Tag).Append("frame ").Append(Time.frameCount)
                  .Append(" | render ").Append(renderW).Append('x').Append(renderH)
                  .Append(" -> display ").Append(displayW).Append('x').Append(displayH)
                  .Append(" | cameraColor ").Append(colorDesc)
                  .Append(" | depth ").Append(depthDesc).Append(depthIsDepthFormat ? " (bound as depth)" : " (bound as colour)")
                  .Append(" | motion ").Append(mvDesc)
                  .Append(" | jitter px (").Append(jx.ToString("F3")).Append(", ").Append(jy.ToString("F3"))
                  .Append(") phases ").Append(phases)
                  .Append(" | mv scale (").Append(mvx.ToString("F0")).Append(", ").Append(mvy.ToString("F0"))
                  .Append(") config '").Append(motionText).Append('\'')
                  .Append(" | sharpness ").Append(UpscalerMath.Sharpness(Cfg.FsrSharpness.Value).ToString("F2"))
                  .Append(" | reset ").Append(reset ?? "no");
                Rt.Log.LogInfo(sb.ToString());
            }
            else if (reset != null && reset != "first frame")
                Rt.Log.LogInfo(Tag + "history reset: " + reset);
        }

        internal static void Execute(Fsr3PassData d, UnsafeGraphContext ctxg)
        {
            CommandBuffer cb = null;
            try
            {
                // Read once into a local. It is null when the context was freed between recording
                // and execution.
                Fsr3UpscalerContext c = ctx;
                if (c == null) throw new InvalidOperationException("the FSR context is gone");
                cb = CommandBufferHelpers.GetNativeCommandBuffer(ctxg.cmd);
                RenderTargetIdentifier rti;
                rti = d.Color;
                desc.Color = new ResourceView(rti, RenderTextureSubElement.Default);
                rti = d.Depth; desc.Depth = new ResourceView(rti, d.DepthIsDepthFormat ? RenderTextureSubElement.Depth : RenderTextureSubElement.Default);
                rti = d.Motion; desc.MotionVectors = new ResourceView(rti, RenderTextureSubElement.Default);
                rti = d.Output; desc.Output = new ResourceView(rti, RenderTextureSubElement.Default);
                // No exposure texture is given, because auto exposure is on, and no reactive or
                // transparency mask is given.
                desc.Exposure = ResourceView.Unassigned;
                desc.Reactive = ResourceView.Unassigned;
                desc.TransparencyAndComposition = ResourceView.Unassigned;
                desc.JitterOffset = new Vector2(d.Jx, d.Jy);
                desc.MotionVectorScale = new Vector2(d.MvX, d.MvY);
                desc.RenderSize = new Vector2Int(d.RenderW, d.RenderH);
                desc.UpscaleSize = new Vector2Int(d.DisplayW, d.DisplayH);
                desc.Sharpness = d.Sharpness;
                desc.EnableSharpening = Fsr3Rules.Sharpening(d.Sharpness);
                desc.FrameTimeDelta = d.Dt;
                // Pre-exposure, metres per unit and velocity factor are all fixed at 1.
                desc.PreExposure = 1f;
                desc.Reset = d.Reset;
                desc.CameraNear = d.Near;
                desc.CameraFar = d.Far;
                desc.CameraFovAngleVertical = d.Fov;
                desc.ViewSpaceToMetersFactor = 1f;
                desc.VelocityFactor = 1f;
                c.Dispatch(desc, cb);
                // later passes read _ScreenSize for the display-size target
                ctxg.cmd.SetGlobalVector(ScreenSizeId, new Vector4(d.DisplayW, d.DisplayH, 1f / d.DisplayW, 1f / d.DisplayH));
                if (Fsr3Debug.On) Fsr3Debug.OnDispatched(c, d, desc);
            }
            catch (Exception e)
            {
                // free this frame's aliasable resources; a failure here must not block recovery
                if (cb != null) { try { Fsr3UpscalerResources.DestroyAliasableResources(cb); } catch (Exception) { } }
                // Only flags cleanup. The context is freed by PollCleanup, not inside the render
                // callback.
                Fail(e);
            }
        }
    }

    // URP pass object; the recording work is Fsr3Run's.
    internal sealed class Fsr3Pass : ScriptableRenderPass
    {
        /// <summary>
        /// Asks URP for the depth and motion vector textures that Record reads, and places the pass
        /// before post-processing.
        /// </summary>
        public Fsr3Pass()
        {
            renderPassEvent = RenderPassEvent.BeforeRenderingPostProcessing;
            ConfigureInput(ScriptableRenderPassInput.Depth | ScriptableRenderPassInput.Motion);
        }

        public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
        {
            if (Rt.Guard.IsOff(Fsr3Run.Guard)) return;
            // Any exception while recording goes to Fail.
            try { Fsr3Run.Record(renderGraph, frameData); }
            catch (Exception e) { Fsr3Run.Fail(e); }
        }
    }

    /// <summary>
    /// Controls the probe mode from config. It refuses when ProbeBlockedBy names a reason for the
    /// chosen upscaler, mode and render scale, using a scale of 1 when there is no URP asset.
    /// </summary>
    internal sealed class Fsr3ProbeFeature : Feature
    {
        public override string Name { get { return "A17 fsr3 probe"; } }
        protected override bool Enabled { get { return Cfg.Fsr3Probe.Value; } }

        protected override void Apply()
        {
            Fsr3Mode mode = Cfg.Fsr3ProbeMode.Value;
            string why = Fsr3Math.ProbeBlockedBy(Cfg.Upscaler.Value, mode,
                Urp.Asset != null ? Urp.Asset.renderScale : 1f);
            if (why != null) { Fsr3Probe.Refuse(why); return; }
            Fsr3Probe.Arm(mode);
        }

        /// <summary>
        /// Disarms the probe and frees its motion copy.
        /// </summary>
        protected override void Restore()
        {
            Fsr3Probe.Disarm();
            Fsr3Probe.FreeMotionCopy();
        }

        /// <summary>
        /// Forwards each tick to the probe.
        /// </summary>
        protected override void Tick() { Fsr3Probe.Tick(); }
    }
}
