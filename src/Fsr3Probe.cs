/*
 * Measures, at run time, whether the game camera's frames could feed a temporal upscaler. Arm
 * subscribes OnBegin and OnEnd to URP camera rendering. For the gameplay camera, OnBegin checks
 * what blocks the probe and computes the render size. Outside MotionView it adds a Halton jitter
 * to the projection, which OnEnd resets and verifies. It then enqueues render-graph passes for the
 * mode: head passes copy cameraColor into a display-size target, and they and RecordTail log
 * descriptors at most once per second through the shared logging flag. In MotionView, Tick
 * requests a copy, RecordMid blits the motion vectors at half size, Tick reads them back on a
 * later frame, and OnRead logs a motion grid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals;

// Measurement only. Jitters the game camera, swaps cameraColor into a display-size copy around
// post-processing, summarizes the motion vectors and logs what the pipeline reports.
// Developer test: leave Fsr3Probe off.
internal static class Fsr3Probe
{
    /// <summary>
    /// Every entry point returns early while Rt.Guard.IsOff reports this key, and Stop and Fail
    /// report their failures under it.
    /// </summary>
    public const string Guard = "A17 fsr3 probe";
    public const string Tag = "SBGVisuals fsr3probe: ";
    /// <summary>
    /// Grid size passed to AnalyzeMotion and printed in the header of the motion log.
    /// </summary>
    private const int GridCols = 24;
    private const int GridRows = 12;

    /// <summary>
    /// Set by Arm and cleared by Disarm. The callbacks and pass bodies check it before doing work,
    /// except OnEnd, which relies on the latch so that a jittered projection is still restored.
    /// </summary>
    public static bool Armed;
    // Which test body runs; set together with Arm.
    public static Fsr3Mode Mode = Fsr3Mode.AfterPost;
    /// <summary>
    /// Delegates to Fsr3Math with the current arm state and mode.
    /// </summary>
    public static bool WantsLinear => Fsr3Math.WantsLinear(Armed, Mode);

    /// <summary>
    /// Keeps Arm from subscribing the render callbacks twice and Disarm from unsubscribing when
    /// nothing is hooked.
    /// </summary>
    private static bool hooked;
    /// <summary>
    /// Holds the camera whose projection OnBegin jittered, until OnEnd or ResetCamera hands it back
    /// for restoring.
    /// </summary>
    private static readonly JitterLatch<Camera> latch = new();
    /// <summary>
    /// Keys already logged by Say. Keys starting with "armed" are removed on a mode switch and on
    /// Disarm, so the next arm logs its banner again.
    /// </summary>
    private static readonly HashSet<string> said = [];
    private static Fsr3ProbePass? headAfter, headBefore, mid, tail;
    /// <summary>
    /// Pixel jitter, its clip-space form and the measured m02 change. OnBegin writes them, and
    /// AppendJitter only reads them for logging.
    /// </summary>
    private static float jx, jy, nx, ny, shiftSeen;
    /// <summary>
    /// Render size comes from the camera's pixel size and the URP render scale in OnBegin. Tick and
    /// OnRead use it, and Tick waits until it is positive.
    /// </summary>
    private static int renderW, renderH, displayW, displayH, phases, frame;
    /// <summary>
    /// Unscaled time at which BeginLog next turns logging on.
    /// </summary>
    private static float nextLog;
    /// <summary>
    /// Set by BeginLog in the head pass and cleared by RecordTail, so the passes of one frame
    /// either all log or all stay silent.
    /// </summary>
    private static bool logging;
    private static string swapState = "not run";
    private static readonly int ScreenSizeId = Shader.PropertyToID("_ScreenSize");

    // motion readback state
    private static RenderTexture? mvRt;
    private static RTHandle? mvHandle;
    /// <summary>
    /// Set by Tick at most once per second and consumed by RecordMotionCopy when it records the
    /// copy.
    /// </summary>
    private static bool mvWantCopy;
    /// <summary>
    /// True while an async readback is in flight. It blocks both new copies and new requests until
    /// OnRead runs.
    /// </summary>
    private static bool mvPending;
    private static float mvNext;
    /// <summary>
    /// Frame in which the motion copy was recorded, or -1 when no copy is waiting to be read back.
    /// </summary>
    private static int mvCopyFrame = -1;
    /// <summary>
    /// Reused between readbacks and only ever grown.
    /// </summary>
    private static ushort[] mvBuf = new ushort[0];

    /// <summary>Logs each key only once.</summary>
    private static void Say(string key, string msg)
    {
        // HashSet.Add returns false for a key already present, so repeats are dropped.
        if (said.Add(key))
            Rt.Log.LogInfo(Tag + msg);
    }

    public static void Refuse(string why)
    {
        // The reason is part of the key, so each distinct reason is logged once.
        Say("refuse" + why, "not started: " + why);
        Disarm();
    }

    public static void Arm(Fsr3Mode mode)
    {
        if (Rt.Guard.IsOff(Guard)) return;
        // Re-arming the mode already running does nothing.
        if (Armed && Mode == mode) return;
        if (Armed)
        {
            // switching legs: restore the camera, release the readback texture, and clear the
            // per-leg latches so the new leg logs its own first frame
            ResetCamera();
            FreeMotionCopy();
            said.RemoveWhere(k => k.StartsWith("armed", StringComparison.Ordinal));
        }
        Mode = mode;
        // Callbacks are added once and stay until Disarm, even across mode switches.
        if (!hooked)
        {
            RenderPipelineManager.beginCameraRendering += OnBegin;
            RenderPipelineManager.endCameraRendering += OnEnd;
            hooked = true;
        }
        Armed = true;
        // Zero makes the first head pass after arming log at once.
        nextLog = 0f;
        swapState = "not run";
        Say("armed" + mode.ToString(), "armed, mode " + mode.ToString()
            + ": camera AA forced off" + (
                mode == Fsr3Mode.MotionView ? ", no jitter, motion vector summary once per second"
                : ", own Halton(2,3) jitter on the game camera, depth + motion probe, cameraColor swap test")
            + (Fsr3Math.IsBeforePost(mode) ? ", swap at BeforeRenderingPostProcessing with the camera target descriptor set to display size, URP asset filter forced to Linear" : "")
            + (mode == Fsr3Mode.AfterPost ? ", swap at AfterRenderingPostProcessing" : "")
            + ". Developer test; leave Fsr3Probe off.");
    }

    public static void Disarm()
    {
        Armed = false;
        // The projection is reset before the callbacks are removed, so no jittered matrix is left
        // behind once OnEnd stops running.
        ResetCamera();
        if (hooked)
        {
            RenderPipelineManager.beginCameraRendering -= OnBegin;
            RenderPipelineManager.endCameraRendering -= OnEnd;
            hooked = false;
        }
        swapState = "not run";
        // Only the pending copy request is cleared here; the readback texture stays until
        // FreeMotionCopy.
        mvWantCopy = false;
        said.RemoveWhere(k => k.StartsWith("armed", StringComparison.Ordinal));
    }

    /// <summary>Releases whatever the motion probe last read back; the view restarts cleanly.</summary>
    public static void FreeMotionCopy()
    {
        mvWantCopy = false;
        // Each release has its own try, so a failure is logged and the fields are still nulled,
        // letting Tick allocate afresh.
        try { mvHandle?.Release(); }
        catch (Exception e) { Rt.Log.LogWarning("SBGVisuals fsr3probe: could not release the motion copy handle: " + e.GetType().Name); }
        mvHandle = null;
        if (mvRt != null)
        {
            try
            {
                mvRt.Release();
                // Release frees the GPU memory; Destroy removes the Unity object.
                UnityEngine.Object.Destroy(mvRt);
            }
            catch (Exception e)
            {
                Rt.Log.LogWarning("SBGVisuals fsr3probe: could not free the motion copy: " + e.GetType().Name);
            }
        }
        mvRt = null;
    }

    private static void ResetCamera()
    {
        var c = latch.Release();
        // A null camera means no projection is currently jittered.
        if (c == null) return;
        try { c.ResetProjectionMatrix(); } catch (Exception e)
        {
            Rt.Log.LogWarning("SBGVisuals fsr3probe: could not reset the camera projection: "
                + e.GetType().Name + ": " + e.Message);
        }
    }

    private static void Stop(string why)
    {
        Rt.Log.LogWarning("SBGVisuals fsr3probe: stopped, camera restored: " + why);
        // Throw through the guard's own plumbing so the failure is logged by the same
        // mechanism as every other failure.
        Rt.Guard.Run(Guard, () => { throw new InvalidOperationException(why); });
        Disarm();
        Rt.Mark("fsr3 probe stopped");
    }

    /// <summary>A probe-internal failure: report it through the guard and stop the probe.</summary>
    internal static void Fail(Exception e)
    {
        // The exception is rethrown inside the guard only to be reported there; Disarm then stops
        // the probe.
        Rt.Guard.Run(Guard, () => { throw e; });
        Disarm();
        Rt.Mark("fsr3 probe failed");
    }

    public static void Tick()
    {
        // Only MotionView uses the readback path.
        if (!Armed || Mode != Fsr3Mode.MotionView || Rt.Guard.IsOff(Guard)) return;
        if (renderW <= 0 || renderH <= 0) return;
        // Half of the render size, e.g. 1280x720 gives 640x360. Max keeps a one-pixel render size
        // from giving zero.
        int w = Math.Max(1, renderW / 2), h = Math.Max(1, renderH / 2);
        // reallocate the copy and its RTHandle whenever the render size changes
        if (mvRt == null || mvRt.width != w || mvRt.height != h)
        {
            FreeMotionCopy();
            // ARGBHalf holds four 16-bit values per pixel, matching the RGBAHalf readback that
            // OnRead reads as ushort.
            mvRt = new RenderTexture(w, h, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear)
            {
                name = "_SBGFsr3ProbeMotionCopy",
                filterMode = FilterMode.Bilinear,
            };
            mvRt.Create();
            mvHandle = RTHandles.Alloc(mvRt);
            // Forgets any copy made into the old texture, so it is never read back.
            mvCopyFrame = -1;
            Say("mvcopy", "motion copy texture " + w + "x" + h + " (half of the render target) created");
        }
        // Only one readback at a time.
        if (mvPending) return;
        // The readback is requested on a frame after the one whose render graph recorded the copy.
        if (mvCopyFrame >= 0 && Time.frameCount > mvCopyFrame)
        {
            mvCopyFrame = -1;
            mvPending = true;
            AsyncGPUReadback.Request(mvRt, 0, TextureFormat.RGBAHalf, OnRead);
        }
        else if (!mvWantCopy && mvCopyFrame < 0 && Time.unscaledTime >= mvNext)
        {
            mvWantCopy = true;
            mvNext = Time.unscaledTime + 1f;
        }
    }

    private static void OnRead(AsyncGPUReadbackRequest req)
    {
        // Cleared first, so even an early return lets the next request go out.
        mvPending = false;
        try
        {
            // A result that arrives after disarming or a mode switch is dropped.
            if (!Armed || Mode != Fsr3Mode.MotionView || Rt.Guard.IsOff(Guard)) return;
            if (req.hasError)
            {
                Say("readerr", "the motion readback reported an error; no summary this second");
                return;
            }
            int w = req.width, h = req.height;
            NativeArray<ushort> data = req.GetData<ushort>(0);
            // Four half values per pixel, e.g. 640x360 needs 921600.
            int need = w * h * 4;
            if (w <= 0 || h <= 0 || data.Length < need)
            {
                Say("readsize", "the motion readback has an unexpected size " + w + "x" + h + " (" + data.Length + " values)");
                return;
            }
            if (mvBuf.Length < need) mvBuf = new ushort[need];
            NativeArray<ushort>.Copy(data, mvBuf, need);
            // The 0.05 threshold is the one the grid legend prints as '.'. A null result means no
            // summary could be computed.
            var r = Fsr3Math.AnalyzeMotion(mvBuf, w, h, 2, renderW, renderH, GridCols, GridRows, 0.05f, true);
            if (r == null)
            {
                Say("analyze", "the motion summary could not be computed");
                return;
            }
            var sb = new StringBuilder(1024);
            sb.Append(Tag).Append("motion frame ").Append(Time.frameCount).Append(" | copy ").Append(w).Append('x').Append(h)
                .Append(" of render ").Append(renderW).Append('x').Append(renderH)
                .Append(" | whole frame (px of the render target, URP sign: current minus previous) ").Append(r.Frame.Describe())
                .Append(" | centre third ").Append(r.Centre.Describe())
                .Append("\n  grid ").Append(GridCols).Append('x').Append(GridRows)
                .Append(", top of the picture first (assumes copy row 0 = bottom), '.' under 0.05 px, 1..9 = under 0.25 0.5 1 2 4 8 16 32 px, 9 = more:");
            foreach (string row in r.Grid) sb.Append("\n  ").Append(row);
            Rt.Log.LogInfo(sb.ToString());
        }
        catch (Exception ex) { Fail(ex); }
    }

    // ------------------------------------------------------------ per camera

    private static void OnBegin(ScriptableRenderContext ctx, Camera cam)
    {
        if (!Armed || !Rt.On || Rt.Guard.IsOff(Guard)) return;
        try
        {
            var c = GameManager.Camera;
            // Only the gameplay camera is touched; other cameras render unchanged.
            if (c == null || cam != c) return;
            var ur = Urp.Asset;
            var sr = cam.GetUniversalAdditionalCameraData()?.scriptableRenderer;
            if (ur == null || sr == null) return;
            string why = Fsr3Math.ProbeBlockedBy(Cfg.Upscaler.Value, Mode, ur.renderScale);
            // A blocked frame skips the jitter and the passes, so the latch stays empty and OnEnd
            // does nothing.
            if (why != null) { Say("blocked" + why, "paused: " + why); return; }

            // The jitter and the stock-projection check below assume perspective.
            if (cam.orthographic) { Stop("the game camera is orthographic"); return; }
            displayW = cam.pixelWidth; displayH = cam.pixelHeight;
            // Render size derived from the display size and the asset's render scale.
            renderW = Fsr3Math.RenderSize(displayW, ur.renderScale);
            renderH = Fsr3Math.RenderSize(displayH, ur.renderScale);

            if (Mode != Fsr3Mode.MotionView)
            {
                // Only a stock perspective projection is jittered; anything else stops the probe.
                Matrix4x4 gameProj = cam.projectionMatrix;
                if (!Fsr3Math.IsStockPerspective(gameProj.m00, gameProj.m11, gameProj.m02, gameProj.m12,
                        cam.fieldOfView, cam.aspect))
                {
                    Stop("the game camera has a custom or shifted projection ("
                        + "m00=" + gameProj.m00 + " m11=" + gameProj.m11 + " m02=" + gameProj.m02
                        + " m12=" + gameProj.m12 + " fov=" + cam.fieldOfView + " aspect=" + cam.aspect + ")");
                    return;
                }
                // Halton(2,3) jitter with a phase count from the render/display ratio, latched so
                // OnEnd restores the projection.
                phases = Fsr3Math.PhaseCount(renderW, displayW);
                frame = Time.frameCount;
                // Jitter gives a pixel offset for this frame's phase. ClipOffset turns it into
                // normalized device units using the render size.
                Fsr3Math.Jitter(frame, phases, out jx, out jy);
                Fsr3Math.ClipOffset(jx, jy, renderW, renderH, out nx, out ny);
                // Pre-multiplying adds nx and ny times the last row to the first two rows. With a
                // perspective last row (0,0,-1,0), this lowers m02 by nx and m12 by ny, so
                // shiftSeen reads -nx.
                cam.projectionMatrix = Matrix4x4.Translate(new Vector3(nx, ny, 0f)) * gameProj;
                // Latched only after the projection is set, so OnEnd resets exactly the frames
                // that were jittered.
                latch.Begin(cam);
                shiftSeen = cam.projectionMatrix.m02 - gameProj.m02;
            }

            // Pass objects are created once and reused. BeforePost and BeforePostAfterPass share
            // headBefore, and BeforePostAfterPass and MotionView share mid.
            switch (Mode)
            {
                case Fsr3Mode.AfterPost:
                    sr.EnqueuePass(headAfter ??= new Fsr3ProbePass(
                        RenderPassEvent.AfterRenderingPostProcessing, RecordAfterSwap));
                    break;
                case Fsr3Mode.BeforePost:
                    sr.EnqueuePass(headBefore ??= new Fsr3ProbePass(
                        RenderPassEvent.BeforeRenderingPostProcessing, RecordBefore));
                    break;
                case Fsr3Mode.BeforePostAfterPass:
                    sr.EnqueuePass(headBefore ??= new Fsr3ProbePass(
                        RenderPassEvent.BeforeRenderingPostProcessing, RecordBefore));
                    sr.EnqueuePass(mid ??= new Fsr3ProbePass(
                        RenderPassEvent.AfterRenderingPostProcessing, RecordMid));
                    break;
                case Fsr3Mode.MotionView:
                    sr.EnqueuePass(mid ??= new Fsr3ProbePass(
                        RenderPassEvent.AfterRenderingPostProcessing, RecordMid));
                    break;
            }
            // Enqueued in every mode, so logging is closed at the end of the frame.
            sr.EnqueuePass(tail ??= new Fsr3ProbePass(RenderPassEvent.AfterRendering, RecordTail));
        }
        catch (Exception e)
        {
            // Stop disarms the probe, which also resets a projection that was already latched.
            Stop(e.GetType().Name + ": " + e.Message);
        }
    }

    private static void OnEnd(ScriptableRenderContext ctx, Camera cam)
    {
        if (latch.End(cam) == null) return;  // skipped/blocked frame: nothing was claimed
        try
        {
            // After the reset, a stock perspective carries no x or y shift, so anything above 1e-5
            // in m02 or m12 means the jitter was not undone.
            cam.ResetProjectionMatrix();
            Matrix4x4 p = cam.projectionMatrix;
            if (Math.Abs(p.m02) > 1e-5f || Math.Abs(p.m12) > 1e-5f)
                Stop("the projection still carries a shift after the reset (m02=" + p.m02 + " m12=" + p.m12 + ")");
        }
        catch (Exception e)
        {
            Stop(e.GetType().Name + ": " + e.Message);
        }
    }

    // ------------------------------------------------------------ pass bodies

    private static string Describe(RenderGraph g, TextureHandle h)
    {
        try
        {
            // Describe never throws, so logging cannot break a pass.
            if (!h.IsValid()) return "INVALID";
            var d = g.GetTextureDesc(ref h);
            // CalculateFinalDimensions resolves scaled sizes into actual pixels.
            Vector2Int f = d.CalculateFinalDimensions();
            return f.x + "x" + f.y + " " + d.colorFormat
                + (d.colorFormat == GraphicsFormat.None ? " (depth " + d.format + ")" : "");
        }
        catch (Exception e) { return "unreadable (" + e.GetType().Name + ")"; }
    }

    private static void BeginLog()
    {
        // Logs at most once per unscaled second, e.g. with nextLog at 10.0, a frame at 10.02 logs
        // and moves nextLog to 11.02.
        logging = Time.unscaledTime >= nextLog;
        if (logging) nextLog = Time.unscaledTime + 1f;
    }

    private static string Sizes(UniversalCameraData cd)
        => cd.cameraTargetDescriptor.width + "x" + cd.cameraTargetDescriptor.height;

    private static void Common(System.Text.StringBuilder sb, UniversalCameraData cd)
    {
        sb.Append(Tag).Append("frame ").Append(Time.frameCount)
          .Append(" mode ").Append(Mode)
          .Append(" | camera '").Append(cd.camera.name).Append("'")
          .Append(" aa=").Append(cd.antialiasing).Append(" msaa=").Append(cd.cameraTargetDescriptor.msaaSamples)
          .Append(" renderScale=").Append(cd.renderScale)
          .Append(" postProcess=").Append(cd.postProcessEnabled)
          .Append(" | screen ").Append(cd.camera.pixelWidth).Append('x').Append(cd.camera.pixelHeight);
    }

    internal static void RecordAfterSwap(RenderGraph g, ContextContainer fd)
    {
        if (!Armed || Rt.Guard.IsOff(Guard)) return;
        var res = fd.Get<UniversalResourceData>();
        var cd = fd.Get<UniversalCameraData>();
        if (cd.camera != GameManager.Camera) return;       // gameplay camera only
        BeginLog();

        TextureHandle src = res.cameraColor;
        TextureHandle depth = res.cameraDepthTexture;
        TextureHandle mv = res.motionVectorColor;
        string before = Describe(g, src), depthD = Describe(g, depth), mvD = Describe(g, mv);
        // The back buffer cannot be replaced by a render-graph copy, so the swap needs an
        // intermediate cameraColor.
        bool realColor = src.IsValid() && !res.isActiveTargetBackBuffer;
        if (!realColor)
            swapState = res.isActiveTargetBackBuffer ? "skipped, the active target is the back buffer" : "skipped, cameraColor invalid";
        else
        {
            // Swaps every frame, not only on logging frames. After post-processing, _ScreenSize is
            // left as it is.
            var copy = AddSwap(g, cd, src, depth, mv, false);
            // Later passes, including the final blit, read the display-size copy from here on.
            res.cameraColor = copy;
            swapState = "done " + Describe(g, res.cameraColor);
        }
        if (!logging) return;
        var sb = new System.Text.StringBuilder(512);
        Common(sb, cd);
        sb.Append(" cameraTarget ").Append(Sizes(cd))
          .Append(" | cameraColor ").Append(before)
          .Append(" | depth(cameraDepthTexture) ").Append(depthD)
          .Append(" | motion(motionVectorColor) ").Append(mvD);
        AppendJitter(sb, cd);
        sb.Append(" | swap ").Append(swapState);
        Rt.Log.LogInfo(sb.ToString());
    }

    private static void AppendJitter(System.Text.StringBuilder sb, UniversalCameraData cd)
    {
        sb.Append(" | jitter px (").Append(jx.ToString("F3")).Append(", ").Append(jy.ToString("F3"))
          .Append(") ndc (").Append(nx.ToString("E3")).Append(", ").Append(ny.ToString("E3"))
          .Append(") phases ").Append(phases)
          .Append(" render ").Append(renderW).Append('x').Append(renderH)
          .Append(" | projection m02 shift ").Append(shiftSeen.ToString("E3"))
          .Append(" nonJittered.m02 ").Append(NonJitteredM02(cd.camera).ToString("E3"));
    }

    /// <summary>
    ///  Copies cameraColor into a new display-size target and returns it; optionally
    ///  publishes _ScreenSize for the new size.
    /// </summary>
    private static TextureHandle AddSwap(RenderGraph g, UniversalCameraData cd,
        TextureHandle src, TextureHandle depth, TextureHandle mv, bool setScreenSize)
    {
        var srcDesc = g.GetTextureDesc(ref src);
        // Display size, at least one pixel each way.
        int w = Math.Max(1, cd.camera.pixelWidth), h = Math.Max(1, cd.camera.pixelHeight);
        var desc = cd.cameraTargetDescriptor;
        // Single-sample with no depth, because the copy is only a colour blit target.
        desc.width = w; desc.height = h; desc.msaaSamples = 1;
        desc.depthBufferBits = 0; desc.depthStencilFormat = GraphicsFormat.None; desc.stencilFormat = GraphicsFormat.None;
        // Keeps the source colour format when it has one.
        if (srcDesc.colorFormat != GraphicsFormat.None) desc.graphicsFormat = srcDesc.colorFormat;
        TextureHandle output = UniversalRenderer.CreateRenderGraphTexture(
            g, desc, "_SBGFsr3ProbeDisplayColor", false, FilterMode.Bilinear, TextureWrapMode.Clamp);
        // Disposing the builder at the end of the method finishes recording; the render function
        // runs later, when the graph executes.
        using var pass = g.AddRasterRenderPass<ProbeBlitData>("SBG fsr3 probe swap", out var d);
        d.Src = src;
        d.SetScreenSize = setScreenSize;
        d.W = w; d.H = h;
        pass.UseTexture(src);
        // Depth and motion are declared as reads although the blit samples only the source.
        if (depth.IsValid()) pass.UseTexture(depth);
        if (mv.IsValid()) pass.UseTexture(mv);
        pass.SetRenderAttachment(output, 0, AccessFlags.WriteAll);
        // Kept in the graph even if nothing declares a read of the output.
        pass.AllowPassCulling(false);
        // Needed before the render function may set the global _ScreenSize.
        if (setScreenSize) pass.AllowGlobalStateModification(true);
        pass.SetRenderFunc((ProbeBlitData data, RasterGraphContext ctx) =>
        {
            // Scale-bias (1,1,0,0) samples the whole source at mip 0 with bilinear filtering,
            // stretching, e.g., 1280x720 into 1920x1080.
            Blitter.BlitTexture(ctx.cmd, data.Src, new Vector4(1f, 1f, 0f, 0f), 0f, true);
            if (data.SetScreenSize)
                ctx.cmd.SetGlobalVector(ScreenSizeId,
                    new Vector4(data.W, data.H, 1f / data.W, 1f / data.H));
        });
        return output;
    }

    /// <summary>
    ///  Before post-processing: when the camera qualifies, replaces cameraColor with a
    ///  display-size copy and sets the camera target descriptor to display size, then logs
    ///  both before and after.
    /// </summary>
    internal static void RecordBefore(RenderGraph g, ContextContainer fd)
    {
        if (!Armed || Rt.Guard.IsOff(Guard)) return;
        var res = fd.Get<UniversalResourceData>();
        var cd = fd.Get<UniversalCameraData>();
        if (cd.camera != GameManager.Camera) return;
        BeginLog();

        TextureHandle src = res.cameraColor;
        string before = Describe(g, src);
        string desc = Sizes(cd);
        // Rechecked at record time with the camera data's render scale. The first matching
        // condition below decides the swap state.
        string blocked = Fsr3Math.ProbeBlockedBy(Cfg.Upscaler.Value, Mode, cd.renderScale);
        if (blocked != null)
            swapState = "paused: " + blocked;
        else if (!src.IsValid())
            swapState = "skipped, cameraColor invalid";
        else if (res.isActiveTargetBackBuffer)
            swapState = "skipped, the active target is the back buffer";
        else if (!cd.resolveFinalTarget)
            swapState = "skipped, this camera does not resolve the final target";
        else if (cd.cameraTargetDescriptor.msaaSamples > 1)
            swapState = "skipped, the camera target is multisampled (" + cd.cameraTargetDescriptor.msaaSamples + ")";
        else if (!cd.postProcessEnabled)
            swapState = "skipped, post-processing is off on this camera";
        else
        {
            int fullW = Math.Max(1, cd.camera.pixelWidth), fullH = Math.Max(1, cd.camera.pixelHeight);
            TextureHandle copy = AddSwap(g, cd, src, res.cameraDepthTexture, res.motionVectorColor, true);
            res.cameraColor = copy;
            // Passes after this one see a display-size camera target, which is why this swap also
            // publishes _ScreenSize.
            cd.cameraTargetDescriptor.width = fullW;
            cd.cameraTargetDescriptor.height = fullH;
            swapState = "done";
        }
        if (!logging) return;
        var up = Urp.Asset;
        var sb = new System.Text.StringBuilder(640);
        Common(sb, cd);
        sb.Append(" | cameraColor before ").Append(before)
          .Append(" after ").Append(Describe(g, res.cameraColor))
          .Append(" | cameraTargetDescriptor before ").Append(desc)
          .Append(" after ").Append(Sizes(cd))
          .Append(" | asset upscalingFilter ").Append(up != null ? up.upscalingFilter.ToString() : "?")
          .Append(" renderScale ").Append(up != null ? up.renderScale.ToString("F2") : "?");
        AppendJitter(sb, cd);
        sb.Append(" | swap ").Append(swapState);
        Rt.Log.LogInfo(sb.ToString());
    }

    internal static void RecordMid(RenderGraph g, ContextContainer fd)
    {
        if (!Armed || Rt.Guard.IsOff(Guard)) return;
        var res = fd.Get<UniversalResourceData>();
        var cd = fd.Get<UniversalCameraData>();
        if (cd.camera != GameManager.Camera) return;

        // In MotionView, this pass records the motion copy instead of logging.
        if (Mode == Fsr3Mode.MotionView)
        {
            RecordMotionCopy(g, res);
            return;
        }
        // logging here comes from RecordBefore earlier in the same frame.
        if (!logging) return;
        // cameraTargetDescriptor is what the game's CRTFeature sizes _CRTTmp from
        Rt.Log.LogInfo(Tag + "at AfterRenderingPostProcessing: cameraTargetDescriptor " + Sizes(cd)
            + " (the game's CRTFeature sizes _CRTTmp from this) | cameraColor " + Describe(g, res.cameraColor)
            + " | activeTargetIsBackBuffer=" + res.isActiveTargetBackBuffer);
    }

    // Copies the motion vectors into the half-size readback texture once a copy was requested.
    private static void RecordMotionCopy(RenderGraph g, UniversalResourceData res)
    {
        // Nothing is recorded unless Tick asked for a copy, the texture exists and no readback is
        // pending.
        if (!mvWantCopy || mvHandle == null || mvPending) return;
        TextureHandle src = res.motionVectorColor;
        if (!src.IsValid()) { Say("mvinvalid", "the motion vector texture is not valid at AfterRenderingPostProcessing"); return; }
        // Importing the persistent RTHandle keeps the copied pixels after the graph frame, so Tick
        // can read them back.
        TextureHandle dst = g.ImportTexture(mvHandle);
        using (var pass = g.AddRasterRenderPass<ProbeBlitData>("SBG fsr3 probe motion copy", out var d))
        {
            d.Src = src;
            pass.UseTexture(src);
            pass.SetRenderAttachment(dst, 0, AccessFlags.WriteAll);
            pass.AllowPassCulling(false);
            pass.SetRenderFunc((ProbeBlitData x, RasterGraphContext ctx) =>
            {
                // Bilinear blit down to the half-size texture.
                Blitter.BlitTexture(ctx.cmd, x.Src, new Vector4(1f, 1f, 0f, 0f), 0f, true);
            });
        }
        mvWantCopy = false;
        // Tick issues the readback once Time.frameCount has moved past this frame.
        mvCopyFrame = Time.frameCount;
        // mvRt is set and cleared together with mvHandle, so it is present whenever the handle is.
        Say("mvdesc", "motion texture " + Describe(g, src) + " copied to " + mvRt!.width + "x" + mvRt.height + " ARGBHalf once per second");
    }

    /// <summary>The non-jittered projection's m02, or NaN when it cannot be read.</summary>
    private static float NonJitteredM02(Camera c)
    {
        try { return c.nonJitteredProjectionMatrix.m02; }
        catch (Exception) { return float.NaN; }
    }

    internal static void RecordTail(RenderGraph g, ContextContainer fd)
    {
        // Runs last in the frame and closes the log window that BeginLog opened.
        if (!Armed || !logging || Rt.Guard.IsOff(Guard)) return;
        logging = false;
        var res = fd.Get<UniversalResourceData>();
        var cd = fd.Get<UniversalCameraData>();
        if (cd.camera != GameManager.Camera) return;
        Rt.Log.LogInfo(Tag + "after FinalBlit: activeTargetIsBackBuffer=" + res.isActiveTargetBackBuffer
            + " cameraColor now " + Describe(g, res.cameraColor)
            + " cameraTargetDescriptor " + Sizes(cd)
            + " (a display-size cameraColor here means the swap stuck; the picture and the UI on screen are the check)");
    }
}
