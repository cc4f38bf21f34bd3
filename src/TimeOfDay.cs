/*
 * Eases a time-of-day state towards a fixed preset, or in Dynamic mode makes it follow the round's
 * progress, and pushes each change to the sun, sky and other features. Tod keeps the live state
 * Cur, the blend start `from` and an ease parameter t that runs from 0 to 1. Set, Next, OnHole and
 * Reconfigure start a transition by making `from` the live state and setting t back to 0.
 * TodFeature calls Start when applied and Step on every tick, and calls SyncOwners only when Step
 * reports a change. Start must come first: it reads the configuration once and sets Cur from it.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGVisuals;

// One time-of-day control that moves the sun and the sky together, so the light, the
// disc and the sky gradient always agree with each other.
//
// Owns the single evolving state (Cur) and the eased blend between two of its endpoints;
// every other part reads Tod.State instead of rebuilding it, which is what keeps the time of
// day and the sky in step.
internal static class Tod
{
    // Preset index to blend to
    private static int target;
    /// <summary>
    /// Makes Start configure only once; Reconfigure also sets it so that a later Start cannot snap
    /// over its blend.
    /// </summary>
    private static bool started;

    // The stock scene's directional light: its luminance and its pitch; OurLum is ours
    public static float StockLum;
    public static float OurLum;
    public static float StockPitch;

    // Whether we have actually lit the sun.
    public static bool SunApplied;

    public static float CityBloom;

    // A.1: the live daytime overcast, 0 = off. The actual state is composed in the getter
    // below, AFTER Cfg.TodOn.Value.
    public static float Overcast;

    public static TodState State =>
        PureCam.ApplyOvercast(Cfg.TodOn.Value ? Cur : TodState.Neutral, Overcast);

    public static bool Blending => t < 1f;

    // Dynamic: the day driven by the round instead of a fixed preset.
    private static bool dynamicOn;

    public static bool Dynamic => dynamicOn;

    // The last Dynamic progress actually fed to the state, so Step only re-syncs when the
    // progress has MOVED (plus the nextDyn clock), and a frame with no movement does nothing.
    private static float lastSyncP = -1f;

    // held state only: quarter-seconds (4 Hz), not per-frame
    private static float nextDyn;

    // Dynamic progress, recomputed each frame in Step while Dynamic is on.
    private static float dynP;

    public static TodState Cur = TodState.Neutral;

    private static TodState from = TodState.Neutral;
    /// <summary>
    /// Starting at 1 means nothing blends until a transition sets it back to 0.
    /// </summary>
    private static float t = 1f;

    // timeAsDouble of the last hole boundary (OnHole); the lowest double until one is seen
    private static double holeEvent = double.MinValue;

    public static int Index => target;

    public static string Name => dynamicOn
        ? "Dynamic: " + PureLight.DynamicStage(dynP)
        : PureLight.PresetNames[target];

    // "Dynamic" or the name of the current preset.
    public static string Choice => dynamicOn ? "Dynamic" : PureLight.PresetNames[target];

    // Start, then begin an eased blend to the named state; "Dynamic" selects the
    // round-driven day. False on an unknown name, untouched state. Same buffered
    // transition as Next, with lastSyncP reset.
    public static bool Set(string choice)
    {
        bool dyn = choice == "Dynamic";
        // "Dynamic" returns true even though it is not a preset name, so only other names missing
        // from PresetNames are rejected.
        int i = Array.IndexOf(PureLight.PresetNames, choice);
        if (!dyn && i < 0) return false;
        // Start comes before `from = Cur`, so the very first call snaps Cur to the configured
        // state and blends from there.
        Start();
        from = Cur;
        t = 0f;
        dynamicOn = dyn;
        // Choosing Dynamic leaves target unchanged, so Next later cycles from the preset that was
        // last chosen.
        if (!dyn) target = i;
        // For any non-negative progress, -1 differs by more than 0.002, so the first held step
        // after the blend is not skipped.
        lastSyncP = -1f;
        return true;
    }

    // Darkening: how much our light darkens the stock one; Gate: the light gate derived
    // from it and the stock luminance.
    public static float Darkening() => PureLight.Darkening(StockLum, OurLum);

    public static float Gate() => PureLight.LightGate(Darkening(), StockLum);

    // Dynamic progress through the round, from the match state, the tee-off time and the
    // last hole boundary, over a duration from Cfg.TodHoleSeconds and the hole's par.
    private static float Progress()
    {
        // The first argument is true once the match reaches Summary or later, and a dusk ending
        // passes 1.25 where the default passes 1.0.
        return Pure.DynamicProgress(
            CourseManager.MatchState >= MatchState.Summary,
            Time.timeAsDouble,
            CourseManager.TeeoffEndTimestamp,
            holeEvent,
            Pure.DynamicDuration(Cfg.TodHoleSeconds.Value, HolePar()),
            Dusk ? 1.25 : 1.0);
    }

    private static bool Dusk => Cfg.TodDynamicEnd.Value == DynEnd.Dusk;

    // The state dynamic time of day resolves to at progress p.
    private static TodState DynTod(float p) => PureLight.DynamicTod(p, Dusk, Cfg.NightStars.Value);

    private static int HolePar()
    {
        var holes = GameManager.AllCourses?.allHoles;
        int i = CourseManager.CurrentHoleGlobalIndex;
        // Gives -1 when there is no course list or the index is out of range, and DynamicDuration
        // then receives that -1.
        return holes != null && i >= 0 && i < holes.Count ? holes[i].Par : -1;
    }

    public static void Start()
    {
        if (started) return;
        started = true;
        Configure(blend: false);
    }

    private static void Configure(bool blend)
    {
        TodState prev = Cur;
        dynamicOn = Cfg.TodModeCfg.Value == TodMode.Dynamic;
        // Casts the enum and clamps it to the preset range; with four presets, a configured 7
        // becomes 3.
        target = Mathf.Clamp((int)Cfg.TodStart.Value, 0, PureLight.Presets.Length - 1);
        dynP = dynamicOn ? Progress() : 0f;
        TodState next = dynamicOn ? DynTod(dynP) : PureLight.Presets[target];

        // Matching lastSyncP to dynP means the held step re-syncs only after the progress moves.
        lastSyncP = dynP;
        if (blend)
        {
            // When blending, Cur stays on the previous state and Step eases from it towards the
            // newly selected target.
            from = prev;
            t = 0f;
            Cur = prev;
        }
        else
        {
            // Without a blend, Cur and `from` jump to the new state and t = 1 leaves Step nothing
            // to ease.
            Cur = from = next;
            t = 1f;
        }
    }

    // Re-read the configured mode and start hour, blending from the current state.
    public static void Reconfigure()
    {
        started = true;
        Configure(blend: true);
    }

    // A hole just ended: remember when, and in Dynamic mode start the blend over.
    public static void OnHole()
    {
        // Recorded in every mode, so that Progress measures from this boundary if Dynamic is
        // turned on later.
        holeEvent = Time.timeAsDouble;
        if (!dynamicOn) return;
        from = Cur;
        t = 0f;
        // Progress starts again from 0 until the next Step computes it.
        dynP = 0f;
        lastSyncP = -1f;
    }

    // The Change-Time action: Start, then a buffered transition. The state being cycled AWAY
    // from becomes `from`, so re-pressing during a blend lands on the next state with no snap
    // or backtrack.
    public static void Next()
    {
        Start();
        from = Cur;
        t = 0f;
        // Cycle order with four presets: 0, Dynamic, 1, 2, 3, 0, and so on.
        if (dynamicOn)
        {
            // out of Dynamic onto preset 1; past the last preset wraps to 0, and from 0
            // the cycle goes to Dynamic
            dynamicOn = false;
            target = 1;
        }
        else if (target == 0) dynamicOn = true;
        else if (target >= PureLight.Presets.Length - 1) target = 0;
        else target++;
        lastSyncP = -1f;
    }

    // Call once per frame. False once nothing changes.
    public static bool Step(float dt)
    {
        // The duration comes from Cfg.TodSeconds through Pure.Clamp with bounds of 0.1 and 30. At
        // 3 s and dt 0.016, t rises by about 0.0053 a frame, so the blend takes about 188 frames.
        float duration = Pure.Clamp(Cfg.TodSeconds.Value, 0.1f, 30f, 3f);

        if (dynamicOn)
        {
            dynP = Progress();
            // The target is worked out again on each frame, so a Dynamic blend eases towards a
            // point that keeps moving.
            TodState dynTarget = DynTod(dynP);
            if (t < 1f)
            {
                t = Mathf.Min(1f, t + dt / duration);
                // Smoothstep easing: t 0.25 gives 0.156 and t 0.5 gives 0.5, so the blend starts
                // and ends slowly.
                Cur = PureLight.BlendTod(from, dynTarget, t * t * (3f - 2f * t));
                return true;
            }
            // held: re-sync at most 4 times a second, and only when the progress has moved
            if (Time.unscaledTime < nextDyn || Mathf.Abs(dynP - lastSyncP) < 0.002f)
                return false;
            nextDyn = Time.unscaledTime + 0.25f;
            lastSyncP = dynP;
            // A held re-sync sets the state directly with no easing, because the progress has
            // moved only a little.
            Cur = dynTarget;
            return true;
        }

        // A preset at rest returns false, so TodFeature skips SyncOwners.
        if (t >= 1f) return false;
        t = Mathf.Min(1f, t + dt / duration);
        float e = t * t * (3f - 2f * t);
        Cur = PureLight.BlendTod(from, PureLight.Presets[target], e);
        return true;
    }

    // Where the time of day's own sun disc should sit: the stock light's direction before we have lit
    // the sun or while the state carries no elevation weight.
    public static Vector3 DiscDirection(Light sun)
    {
        var s = State;
        // -forward points back towards the light, which is the same direction the weighted case
        // gives when its pitch equals the stock pitch.
        if (!SunApplied || !s.Active || s.ElevW <= 0.001f) return -sun.transform.forward;

        var horiz = sun.transform.eulerAngles.y;
        // ElevW moves the pitch from the stock value towards DiscElev; StockPitch 50, DiscElev 10
        // and ElevW 0.5 give 30.
        var pitch = Mathf.Lerp(StockPitch, s.DiscElev, s.ElevW);
        // Rotating Vector3.back gives the opposite of the forward vector of a light with this
        // pitch and yaw, so the result points towards the sun.
        return Quaternion.Euler(pitch, horiz, 0f) * Vector3.back;
    }

    // Redo the sun and the sky after Cur changes: the sun first, then the owners that
    // recompute their own params from it
    public static void SyncOwners()
    {
        foreach (var f in Rt.Features) if (f is SunSkyFeature) f.Sync();
        foreach (var f in Rt.Features)
            if (f is GradingFeature || f is HazeFeature || f is WaterFeature) f.Sync();
    }
}

// Drives the eased transition and keeps it going
internal sealed class TodFeature : Feature
{
    public override string Name => "C1 time of day";
    protected override bool Enabled => Cfg.TodOn.Value;

    protected override void Apply() => Tod.Start();
    protected override void Restore() { }

    protected override void Tick()
    {
        // Uses unscaled delta time, so blends run at the same pace whatever the time scale.
        if (Tod.Step(Time.unscaledDeltaTime)) Tod.SyncOwners();
    }
}
