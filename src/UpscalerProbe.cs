/*
 * Logs once what URP resolved for the main camera after an upscaler change. Arm sets a four-frame
 * countdown and subscribes OnBegin to beginCameraRendering. For the main camera, OnBegin enqueues
 * one shared UpscalerProbePass, whose render graph recording calls Record; Record counts down and
 * logs on the frame the count reaches zero. Tick and Disarm unsubscribe, and exceptions from the
 * hook or the pass are rethrown inside Rt.Guard.Run under the probe's guard name.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals;

// After a settings change, logs once what URP actually resolved for the main camera
// (whether STP is enabled, the filter, AA, scale, MSAA and target size). Armed on settings
// change, 4 frames, off when the switch goes off: not a permanent log spammer.
internal static class UpscalerProbe
{
    /// <summary>
    /// Both reflection lookups run once and give null if URP lacks the member; Record checks for
    /// that before using them.
    /// </summary>
    static readonly MethodInfo IsStpEnabled = typeof(UniversalCameraData).GetMethod(
        "IsSTPEnabled", BindingFlags.Instance | BindingFlags.NonPublic);

    static readonly FieldInfo ResolvedFilter = typeof(UniversalCameraData).GetField(
        "upscalingFilter", BindingFlags.Instance | BindingFlags.NonPublic);

    const string Guard = "A16 upscaler probe";

    static int frames;

    static bool hooked;
    static UpscalerProbePass pass;

    public static void Arm()
    {
        // Arming again resets the count to 4, even while a countdown is already running.
        frames = 4;
        Hook();
    }

    public static void Disarm()
    {
        frames = 0;
        Unhook();
    }

    // the countdown spans frames in which beginCameraRendering never fires; a finished or
    // stopped probe must retire it or the assembly stays globally subscribed
    public static void Tick()
    {
        if (frames <= 0 || Rt.Guard.IsOff(Guard)) Unhook();
    }

    static void Hook()
    {
        if (!hooked)
        {
            RenderPipelineManager.beginCameraRendering += OnBegin;
            hooked = true;
        }
    }

    static void Unhook()
    {
        if (hooked)
        {
            RenderPipelineManager.beginCameraRendering -= OnBegin;
            hooked = false;
        }
    }

    static void OnBegin(ScriptableRenderContext ctx, Camera cam)
    {
        if (frames <= 0 || !Rt.On || Rt.Guard.IsOff(Guard)) return;
        try
        {
            var a = GameManager.Camera;
            if (a == null || cam != a) return;
            var data = cam.GetUniversalAdditionalCameraData();
            var r = data?.scriptableRenderer;
            if (r == null) return;
            // A single pass instance is created on first use and enqueued again for each
            // main-camera render while the count is positive.
            r.EnqueuePass(pass ??= new UpscalerProbePass());
        }
        catch (Exception e)
        {
            Rt.Guard.Run(Guard, () => throw e);
        }
    }

    // called from the probe pass's render graph recording
    internal static void Record(ContextContainer fd)
    {
        if (frames <= 0) return;
        // Arming at 4 goes 4 to 3, 2, 1, 0, so only the fourth recording logs, and later calls
        // return at the first check.
        if (--frames > 0) return;
        var cd = fd.Get<UniversalCameraData>();
        // missing reflected members throw, and the pass hands that to the guard
        if (IsStpEnabled == null || ResolvedFilter == null)
            throw new MissingMemberException("UniversalCameraData.IsSTPEnabled or .upscalingFilter");
        // Calls the non-public IsSTPEnabled on this frame's camera data to see whether URP
        // actually enabled STP.
        var stp = (bool)IsStpEnabled.Invoke(cd, null);
        Rt.Log.LogInfo("SBGVisuals upscaler: probe camera '" + cd.camera.name
            + "' choice=" + Cfg.Upscaler.Value + " STP enabled=" + stp
            + " resolved filter=" + ResolvedFilter.GetValue(cd)
            + " antialiasing=" + cd.antialiasing + " postProcessEnabled=" + cd.postProcessEnabled
            + " renderScale=" + cd.renderScale + " msaaSamples=" + cd.cameraTargetDescriptor.msaaSamples
            + " target=" + cd.cameraTargetDescriptor.width + "x" + cd.cameraTargetDescriptor.height
            + " screen=" + cd.camera.pixelWidth + "x" + cd.camera.pixelHeight);
    }
}

internal sealed class UpscalerProbePass : ScriptableRenderPass
{
    /// <summary>
    /// The pass only records the log and adds no rendering; the event just decides where URP places
    /// it in the frame.
    /// </summary>
    public UpscalerProbePass() => renderPassEvent = RenderPassEvent.BeforeRenderingTransparents;

    public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
    {
        try
        {
            UpscalerProbe.Record(frameData);
        }
        catch (Exception e)
        {
            Rt.Guard.Run("A16 upscaler probe", () => throw e);
        }
    }
}
