/*
 * Records the constants of each FSR3 dispatch and logs them once per second; Tick, called every
 * frame, also starts one capture per second of four GPU readbacks (accumulation, dilated velocity,
 * current and previous luma). Each readback callback copies its data into its own slot buffer, and
 * once all four of the current capture have arrived, Analyze turns them into statistics and
 * verdicts through Fsr3Diag. The capture id ties callbacks to their capture, so bumping it in
 * Invalidate or ContextCreated makes late callbacks be ignored. Every entry point catches
 * exceptions and calls Off, which turns the diagnostics off for the session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FidelityFX.FSR3;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGVisuals;

/// <summary>
///     FSR3 diagnostics, log only. Once per second it writes a line with the constants of the last dispatch.
///     Once per second it also reads back the accumulation, dilated velocity and luma ping-pong textures, then logs
///     statistics and verdicts on history, motion vector cancellation and jitter. Any exception from the measuring
///     turns the diagnostics off for the rest of the session.
/// </summary>
internal static class Fsr3Debug
{
    private const string Tag = "SBGVisuals fsr3dbg: ";
    /// <summary>
    /// The number of readbacks in one capture; OnRead runs Analyze when got reaches it, so it must
    /// match the four Request calls in Tick.
    /// </summary>
    private const int Slots = 4;
    /// <summary>
    /// The grid size is passed to AnalyzeAccumulation and printed in the grid header.
    /// </summary>
    private const int GridCols = 24;
    private const int GridRows = 12;

    // Set on the first failure: diagnostics stay off for the rest of the session.
    private static bool broken;

    /// <summary>The master switch for the diagnostics.</summary>
    public static bool On => Cfg.Fsr3Debug.Value && !broken;

    // The last dispatch seen.
    private static int generation;   // upscale contexts created
    /// <summary>
    /// ContextCreated resets this to 0, and Tick starts no capture until it is at least 3.
    /// </summary>
    private static int serial;       // dispatches recorded
    /// <summary>
    /// Unity frame counts of the last two dispatches, with -1 meaning none, so Tick's
    /// consecutive-frame check fails until two dispatches are recorded.
    /// </summary>
    private static int lastFrame = -1;
    private static int prevFrame = -1;
    /// <summary>
    /// The ping-pong index of the last dispatch; it picks the current Accumulation and Luma
    /// textures, and idx ^ 1 picks the other Luma texture.
    /// </summary>
    private static int lastIdx;
    private static bool lastReset;
    private static Vector2 lastJitter;
    private static Vector2 lastCancel;
    private static int renderW;
    private static int renderH;

    // The capture in flight. A reset or a new context invalidates it.
    private static int capId;
    /// <summary>
    /// Readbacks of the current capture that have arrived so far.
    /// </summary>
    private static int got;
    /// <summary>
    /// While true, Tick starts no new capture; Fin or Invalidate clears it.
    /// </summary>
    private static bool pending;
    /// <summary>
    /// Times in Time.unscaledTime, so the one-second rates ignore Time.timeScale.
    /// </summary>
    private static float nextLine;
    private static float nextCapture;
    /// <summary>
    /// Copied when the capture starts, so dispatches during the readback wait do not change the
    /// values Analyze compares against.
    /// </summary>
    private static Vector2 capCancel;
    private static Vector2 capExpect;

    /// <summary>
    /// Messages already logged by Say; HashSet.Add returns false for a duplicate.
    /// </summary>
    private static readonly HashSet<string> said = new();

    // Called with the constants of a dispatch while the diagnostics are on.
    internal static void OnDispatched(Fsr3UpscalerContext c, Fsr3PassData d, Fsr3Upscaler.DispatchDescription s)
    {
        try
        {
            Fsr3Upscaler.UpscalerConstants k = c.DebugLastConstants;
            serial++;
            // Shifts the frame history so Tick can check that the last two dispatches ran in
            // consecutive frames.
            prevFrame = lastFrame;
            lastFrame = Time.frameCount;
            lastIdx = c.DebugLastFrameIndex;
            lastReset = c.DebugLastResetAccumulation;
            lastJitter = k.jitterOffset;
            renderW = d.RenderW;
            renderH = d.RenderH;
            // Turns the normalized cancellation into render pixels, for example 0.0005 at RenderW
            // 1920 gives 0.96 px.
            lastCancel = new Vector2(k.motionVectorJitterCancellation.x * d.RenderW,
                k.motionVectorJitterCancellation.y * d.RenderH);
            // The state above is updated on every dispatch, and only the log line below is limited
            // to once per second.
            if (Time.unscaledTime < nextLine)
            {
                return;
            }
            nextLine = Time.unscaledTime + 1f;
            StringBuilder b = new(900);
            b.Append(Tag).Append("dispatch #").Append(serial).Append(" unity frame ").Append(Time.frameCount)
                .Append(" | context generation ").Append(generation)
                .Append(" | reset requested ").Append(d.Reset).Append(" applied ").Append(c.DebugLastResetAccumulation)
                .Append(" | shader frameIndex ").Append(k.frameIndex.ToString("F0"))
                .Append(" jitterPhaseCount ").Append(k.jitterPhaseCount.ToString("F0"))
                .Append(" ping-pong index ").Append(c.DebugLastFrameIndex)
                .Append(" | jitter px (").Append(k.jitterOffset.x.ToString("F3")).Append(", ")
                .Append(k.jitterOffset.y.ToString("F3")).Append(") previous (")
                .Append(k.previousFrameJitterOffset.x.ToString("F3")).Append(", ")
                .Append(k.previousFrameJitterOffset.y.ToString("F3")).Append(") cancel px (")
                .Append(lastCancel.x.ToString("F3")).Append(", ").Append(lastCancel.y.ToString("F3")).Append(")")
                .Append(" | mv scale passed (").Append(d.MvX.ToString("F0")).Append(", ").Append(d.MvY.ToString("F0"))
                .Append(") shader constant (").Append(k.motionVectorScale.x.ToString("F3")).Append(", ")
                .Append(k.motionVectorScale.y.ToString("F3")).Append(") expect +-1")
                .Append(" | frame delta passed ").Append(d.Dt.ToString("F5")).Append(" s (Time.unscaledDeltaTime ")
                .Append(Time.unscaledDeltaTime.ToString("F5")).Append(" s) shader deltaTime ")
                .Append(k.deltaTime.ToString("F5")).Append(" s, FSR wants seconds")
                .Append(" | preExposure passed ").Append(s.PreExposure.ToString("F2"))
                .Append(" delta ").Append(k.deltaPreExposure.ToString("F3"))
                .Append(" | near/far passed ").Append(d.Near.ToString("G6")).Append("/").Append(d.Far.ToString("G6"))
                .Append(" (swapped for inverted depth) fov ").Append(d.Fov.ToString("F4")).Append(" rad = ")
                .Append((d.Fov * Mathf.Rad2Deg).ToString("F1")).Append(" deg, tanHalfHFov ")
                .Append(k.tanHalfFOV.ToString("F4")).Append(" deviceToViewDepth (")
                .Append(k.deviceToViewDepth.x.ToString("G5")).Append(", ").Append(k.deviceToViewDepth.y.ToString("G5"))
                .Append(", ").Append(k.deviceToViewDepth.z.ToString("G5")).Append(", ")
                .Append(k.deviceToViewDepth.w.ToString("G5")).Append(")")
                .Append(" | render ").Append(d.RenderW).Append('x').Append(d.RenderH)
                .Append(" display ").Append(d.DisplayW).Append('x').Append(d.DisplayH)
                .Append(" max render ").Append(k.maxRenderSize.x).Append('x').Append(k.maxRenderSize.y)
                .Append(" | sharpening ").Append(s.EnableSharpening).Append(' ')
                .Append(d.Sharpness.ToString("F2"));
            Rt.Log.LogInfo(b.ToString());
        }
        catch (Exception e)
        {
            Off(e);
        }
    }

    /// <summary>A new upscale context was created. The recorded dispatches no longer apply.</summary>
    public static void ContextCreated()
    {
        // Only logged, to tell dispatches of different contexts apart.
        generation++;
        // The textures of the old context no longer apply, so any pending capture is dropped.
        Invalidate();
        // With serial and the frame marks cleared, Tick waits for three fresh dispatches, the last
        // two in consecutive frames.
        serial = 0;
        lastFrame = prevFrame = -1;
    }

    /// <summary>Drop a pending capture without waiting for it.</summary>
    public static void Invalidate()
    {
        // In-flight callbacks still carry the old id and fail the check in OnRead, so their data
        // is discarded.
        capId++;
        pending = false;
        got = 0;
    }

    private static void Off(Exception e)
    {
        // Only the first exception is logged.
        if (broken)
        {
            return;
        }
        broken = true;
        Rt.Log.LogWarning(Tag + "diagnostics turned off for this session: " + e.GetType().Name + ": " + e.Message);
    }

    public static void Tick()
    {
        if (!On)
        {
            // Dropping the pending capture makes its callbacks return without analyzing, and Tick
            // can start a new capture once the diagnostics are on again.
            if (pending)
            {
                Invalidate();
            }
            return;
        }
        try
        {
            // At most one capture is in flight, and captures start at most once per second.
            if (pending || Time.unscaledTime < nextCapture)
            {
                return;
            }
            Fsr3UpscalerContext c = Fsr3Run.Context;
            if (!Fsr3Run.Armed || c == null)
            {
                return;
            }
            // Needs at least three dispatches recorded, the last in the previous frame and the one before in the
            // frame before that, and the last must not have reset the history.
            if (serial < 3 || lastFrame != Time.frameCount - 1 || prevFrame != lastFrame - 1 || lastReset)
            {
                // Retries after 0.1 s instead of a full second, so a short break in dispatches
                // delays the capture only a little.
                nextCapture = Time.unscaledTime + 0.1f;
                return;
            }
            Fsr3UpscalerResources r = c.DebugResources;
            int idx = lastIdx;
            RenderTexture acc = r.Accumulation[idx];
            RenderTexture vel = r.DilatedVelocity;
            RenderTexture cur = r.Luma[idx];
            // The other ping-pong slot holds the luma of the previous frame, for example idx 1
            // gives slot 0.
            RenderTexture prev = r.Luma[idx ^ 1];
            if (acc == null || vel == null || cur == null || prev == null)
            {
                // nextCapture is left unchanged, so the next Tick tries again.
                return;
            }
            // Each callback captures this id; if capId moves on before the callback runs, OnRead
            // ignores it.
            int id = ++capId;
            got = 0;
            pending = true;
            // Expected content shift = the negated cancellation of this frame.
            capExpect = -lastCancel;
            capCancel = lastCancel;
            // The formats fix the element types OnRead reads: bytes for accumulation, two half
            // floats per pixel for velocity, one half float for luma.
            AsyncGPUReadback.Request(acc, 0, TextureFormat.R8,
                q => OnRead(q, id, 0));
            AsyncGPUReadback.Request(vel, 0, TextureFormat.RGHalf,
                q => OnRead(q, id, 1));
            AsyncGPUReadback.Request(cur, 0, TextureFormat.RHalf,
                q => OnRead(q, id, 2));
            AsyncGPUReadback.Request(prev, 0, TextureFormat.RHalf,
                q => OnRead(q, id, 3));
            // The one-second wait is counted from the request, not from the analysis.
            nextCapture = Time.unscaledTime + 1f;
        }
        catch (Exception e)
        {
            Off(e);
        }
    }

    // Readback results, one buffer per slot.
    private static int accW, accH, velW, velH, curW, curH, prevW, prevH;
    /// <summary>
    /// Buffers start empty, are grown by Copy and are reused by later captures; the matching width
    /// and height fields, not the array length, give the valid size.
    /// </summary>
    private static byte[] accBuf = [];
    private static ushort[] velBuf = [];
    private static ushort[] curBuf = [];
    private static ushort[] prevBuf = [];

    private static void OnRead(AsyncGPUReadbackRequest q, int id, int slot)
    {
        try
        {
            // A callback from an invalidated or superseded capture.
            if (id != capId)
            {
                return;
            }
            if (q.hasError)
            {
                // Say logs this message only once per session.
                Say("a readback reported an error; no statistics this second");
                // Clears pending so Tick can start the next capture; the analysis for this id
                // never runs because got cannot reach Slots.
                Fin(id);
                return;
            }
            int w = q.width;
            int h = q.height;
            switch (slot)
            {
                case 0: Copy(q.GetData<byte>(0), ref accBuf, w * h); accW = w; accH = h; break;
                // Velocity holds two values per pixel, so 1920x1080 needs 4147200 ushorts.
                case 1: Copy(q.GetData<ushort>(0), ref velBuf, w * h * 2); velW = w; velH = h; break;
                case 2: Copy(q.GetData<ushort>(0), ref curBuf, w * h); curW = w; curH = h; break;
                default: Copy(q.GetData<ushort>(0), ref prevBuf, w * h); prevW = w; prevH = h; break;
            }
            // Analyze runs only when all four slots of this capture have arrived.
            if (++got == Slots)
            {
                Analyze();
                Fin(id);
            }
        }
        catch (Exception e)
        {
            Off(e);
        }
    }

    /// <summary>
    /// A short source throws, and the caller's handler then turns the diagnostics off; dst is grown
    /// only when too small, so it may be longer than need.
    /// </summary>
    private static void Copy<T>(NativeArray<T> src, ref T[] dst, int need) where T : struct
    {
        if (src.Length < need)
        {
            throw new InvalidOperationException("readback has " + src.Length + " values, expected " + need);
        }
        if (dst.Length < need)
        {
            dst = new T[need];
        }
        NativeArray<T>.Copy(src, 0, dst, 0, need);
    }

    /// <summary>
    /// An invalidated capture that finishes late must not clear pending for a newer capture.
    /// </summary>
    private static void Fin(int id)
    {
        if (id == capId)
        {
            pending = false;
        }
    }

    // Logs a message once per session.
    private static void Say(string m)
    {
        if (said.Add(m))
        {
            Rt.Log.LogInfo(Tag + m);
        }
    }

    private static void Analyze()
    {
        Fsr3Diag.AccReport acc = Fsr3Diag.AnalyzeAccumulation(accBuf, accW, accH, 2, GridCols, GridRows, true);
        Fsr3Diag.VelReport vel = Fsr3Diag.AnalyzeVelocity(velBuf, velW, velH, 2, renderW, renderH);
        // The luma pair is compared only when both textures have the same size; otherwise luma is
        // null and the jitter verdict stays "n/a".
        Fsr3Diag.LumaReport luma = curW == prevW && curH == prevH
            ? Fsr3Diag.AnalyzeLumaPair(curBuf, prevBuf, curW, curH, 2, 4)
            : null;
        // A null report from either analysis means no statistics are logged for this capture.
        if (acc == null || vel == null)
        {
            Say("the statistics could not be computed (size " + accW + "x" + accH + ")");
            return;
        }

        StringBuilder b = new(1500);
        b.Append(Tag)
            .Append("history accumulation (R8 Accumulation texture, stored = frames/3 + 1/3: 0.33 = none or 1 frame, 0.67 = 2, 1.0 = 3 or more) ")
            .Append(accW).Append('x').Append(accH)
            .Append(" | min ").Append(acc.Min.ToString("F2"))
            .Append(" max ").Append(acc.Max.ToString("F2"))
            .Append(" mean ").Append(acc.Mean.ToString("F3"))
            .Append(" | young(<=1 frame) ").Append((acc.Young * 100f).ToString("F1"))
            .Append("% mid ").Append((acc.Mid * 100f).ToString("F1"))
            .Append("% old(3+) ").Append((acc.Old * 100f).ToString("F1")).Append("%")
            .Append(" => ").Append(Fsr3Diag.AccumulationVerdict(acc))
            .Append("\n  grid ").Append(GridCols).Append('x').Append(GridRows)
            .Append(" top of the picture first (assumes row 0 = bottom), 1 = no history, 2 = two frames, 3 = three or more:");
        foreach (string row in acc.Grid)
        {
            b.Append("\n  ").Append(row);
        }
        Rt.Log.LogInfo(b.ToString());

        // Compares the measured median motion against this frame's cancellation; the log marks it
        // valid only with a still camera.
        string cancelVerdict = Fsr3Diag.CancellationVerdict(vel.MedianX, vel.MedianY, capCancel.x, capCancel.y);
        Rt.Log.LogInfo(Tag + "dilated motion vectors the shaders use (render px, after scale and cancellation): median ("
            + vel.MedianX.ToString("F3") + ", " + vel.MedianY.ToString("F3")
            + ") mean (" + vel.MeanX.ToString("F3") + ", " + vel.MeanY.ToString("F3")
            + ") moving>0.05px " + (vel.Moving005 * 100f).ToString("F1")
            + "% >0.5px " + (vel.Moving05 * 100f).ToString("F1")
            + "% bad " + vel.Bad
            + " | cancellation this frame (" + capCancel.x.ToString("F3") + ", " + capCancel.y.ToString("F3")
            + ") px, implied URP vector (" + (vel.MedianX + capCancel.x).ToString("F3") + ", "
            + (vel.MedianY + capCancel.y).ToString("F3")
            + ") px => cancellation: " + cancelVerdict + " (valid only with a still camera)");

        string jitterVerdict = "n/a (no luma pair)";
        if (luma != null)
        {
            jitterVerdict = Fsr3Diag.JitterVerdict(luma.ShiftOk, luma.ShiftX, luma.ShiftY, capExpect.x, capExpect.y);
            Rt.Log.LogInfo(Tag + "input frames N-1 -> N (Luma ping-pong, render size " + curW + "x" + curH
                + "): mean luma " + luma.MeanLuma.ToString("G4")
                + " mean abs diff " + (luma.MeanAbsDiffRel * 100f).ToString("F2")
                + "% of the mean, pixels changed >2% " + (luma.Changed2 * 100f).ToString("F1")
                + "% >10% " + (luma.Changed10 * 100f).ToString("F1")
                + "% | measured content shift (" + luma.ShiftX.ToString("F3") + ", " + luma.ShiftY.ToString("F3")
                + ") px (fit " + (luma.ShiftOk ? "ok, " + luma.ShiftSamples + " blocks" : "failed")
                + "), expected from the jitter (FSR convention) (" + capExpect.x.ToString("F3") + ", "
                + capExpect.y.ToString("F3") + ") px => jitter: " + jitterVerdict
                + " (valid only with a still camera)");
        }

        // Combines the accumulation report with both verdict strings into one summary line.
        Rt.Log.LogInfo(Tag + "overall: " + Fsr3Diag.Overall(acc, cancelVerdict, jitterVerdict));
    }
}
