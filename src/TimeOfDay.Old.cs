using System;
using UnityEngine;
using UnityEngine.Rendering;
using un = UnityEngine.Rendering.Universal;

namespace SBGVisuals;

// Owns the time-of-day state. The presets live in PureLight so they can be tested
// outside Unity.
internal static class Tod
{
    /// <summary>
    /// The state last pushed to the owners; during a blend it lies between from and the target.
    /// </summary>
    public static TodState Cur = TodState.Neutral;
    private static TodState from = TodState.Neutral;
    private static int target;
    /// <summary>
    /// Blend position from 0 to 1; 1 means settled, which Blending and Step both read.
    /// </summary>
    private static float t = 1f;
    private static bool started;
    public static float StockLum, OurLum, StockPitch;
    public static bool SunApplied;
    // Written by the overcast dimming and read by the other groups.
    public static float CityBloom, Overcast;
    // What the other groups see: the current state while the group is on, neutral
    // otherwise, with the overcast applied.
    public static TodState State => PureCam.ApplyOvercast(Cfg.TodOn.Value ? Cur : TodState.Neutral, Overcast);
    public static bool Blending => t < 1f;
    private static bool dynamicOn;
    private static float dynP, nextDyn;
    /// <summary>
    /// -1 lies at least 1 away from any progress, so the next dynamic check always pushes once the
    /// quarter-second wait allows.
    /// </summary>
    private static float lastSyncP = -1f;
    private static double holeEvent = double.MinValue;
    public static bool Dynamic => dynamicOn;

    // The index of the manual preset.
    public static int Index => target;
    public static string Name => dynamicOn ? "Dynamic: " + PureLight.DynamicStage(dynP) : PureLight.PresetNames[target];
    public static string Choice => dynamicOn ? "Dynamic" : PureLight.PresetNames[target];

    // Selects a preset, or Dynamic, by name. An unknown name changes nothing and returns false.
    public static bool Set(string choice)
    {
        bool live = choice == "Dynamic";
        int i = Array.IndexOf(PureLight.PresetNames, choice);
        if (!live && i < 0) return false;
        // Start must run first: on the first call it applies the configured mode and index, which
        // the lines below then override.
        Start();
        from = Cur;
        t = 0f;
        dynamicOn = live;
        // Choosing Dynamic keeps the old index, so leaving Dynamic by name or key returns to a
        // known preset.
        if (!live) target = i;
        lastSyncP = -1f;
        return true;
    }

    // How dark the other groups will make the picture, and the gate derived from it.
    public static float Darkening()
        => PureLight.Darkening(StockLum, OurLum);
    public static float Gate()
        => PureLight.LightGate(Darkening(), StockLum);

    // The dynamic day runs over the hole's length, counted from tee-off or from the last
    // finished hole. The dusk ending passes 1.25 instead of 1.
    private static float Progress()
        => Pure.DynamicProgress(
            CourseManager.MatchState >= MatchState.Playing,
            Time.timeAsDouble, CourseManager.TeeoffEndTimestamp, holeEvent,
            Pure.DynamicDuration(Cfg.TodHoleSeconds.Value, HolePar()), Dusk ? 1.25 : 1.0);

    private static bool Dusk => Cfg.TodDynamicEnd.Value == DynEnd.Dusk;
    private static TodState DynTod(float p)
        => PureLight.DynamicTod(p, Dusk, Cfg.NightStars.Value);

    // The par of the current hole, or -1 when it is not known.
    private static int HolePar()
    {
        int i = CourseManager.CurrentHoleGlobalIndex;
        var holes = GameManager.AllCourses?.allHoles;
        return holes != null && i >= 0 && i < holes.Count ? holes[i].Par : -1;
    }

    public static void Start()
    {
        if (started) return;
        started = true;
        Configure(false);
    }

    // Picks the day from what is owned and how, either straight away or blending from where
    // the picture is now.
    private static void Configure(bool blend)
    {
        TodState was = Cur;
        dynamicOn = Cfg.TodModeCfg.Value == TodMode.Dynamic;
        // Clamped so an out-of-range config value cannot index past the preset table.
        target = Mathf.Clamp((int)Cfg.TodStart.Value, 0, PureLight.Presets.Length - 1);
        dynP = dynamicOn ? Progress() : 0f;
        TodState tod = dynamicOn ? DynTod(dynP) : PureLight.Presets[target];
        lastSyncP = dynP;
        // When blending, the picture stays where it is and Step carries it to the new day from t =
        // 0.
        if (blend) { from = was; t = 0f; Cur = was; }
        else { Cur = from = tod; t = 1f; }
    }

    // Called when the group is switched back on: blend from where the picture stands.
    public static void Reconfigure() { started = true; Configure(true); }

    // A hole finished: the dynamic day starts again. The flat presets do not restart.
    public static void OnHole()
    {
        // Recorded even without Dynamic, so switching to Dynamic later counts from this hole.
        holeEvent = Time.timeAsDouble;
        if (!dynamicOn) return;
        from = Cur;
        t = 0f;
        dynP = 0f;
        lastSyncP = -1f;
    }

    // Cycles through the presets for the hotkey.
    public static void Next()
    {
        Start();
        from = Cur;
        t = 0f;
        // Dynamic sits between the first preset and the second, so the key can leave it as well as enter it.
        if (dynamicOn) { dynamicOn = false; target = 1; }
        else if (target == 0) dynamicOn = true;
        else if (target >= PureLight.Presets.Length - 1) target = 0;
        else target++;
        lastSyncP = -1f;
    }

    // Returns true while something needs pushing out. Dynamic waits at least a quarter second,
    // and until the point has moved enough to show, between pushes.
    public static bool Step(float dt)
    {
        // Blend length in seconds, kept within 0.1 to 30.
        float ch = Pure.Clamp(Cfg.TodSeconds.Value, 0.1f, 30f, 3f);
        if (dynamicOn)
        {
            dynP = Progress();
            TodState want = DynTod(dynP);
            // The target moves while blending, so it is recomputed each frame; the easing is
            // smoothstep, as below.
            if (t < 1f) { t = Mathf.Min(1f, t + dt / ch); Cur = PureLight.BlendTod(from, want, t * t * (3f - 2f * t)); return true; }
            if (Time.unscaledTime < nextDyn || Mathf.Abs(dynP - lastSyncP) < 0.002f) return false;
            nextDyn = Time.unscaledTime + 0.25f;
            lastSyncP = dynP;
            Cur = want;
            return true;
        }

        // Presets settle: once t reaches 1 nothing more is pushed until a new choice.
        if (t >= 1f) return false;
        t = Mathf.Min(1f, t + dt / ch);
        // Smoothstep easing, e.g. t = 0.25 gives 0.15625 and t = 0.5 gives 0.5.
        float e = t * t * (3f - 2f * t);
        Cur = PureLight.BlendTod(from, PureLight.Presets[target], e);
        return true;
    }

    // The sun's contribution to the discs only. Everything else has always read
    // sun.transform.forward, and pitching the whole light moves the terrain and the box too.
    public static Vector3 DiscDirection(Light sun)
    {
        var t1 = State;
        // Falls back to the light's own direction when the sun was not applied or its elevation
        // weight is negligible.
        if (!SunApplied || !t1.Active || t1.ElevW <= 0.001f) return -sun.transform.forward;
        // Pitch blends from the stock pitch toward the disc elevation by ElevW; yaw stays the
        // light's own; Vector3.back gives the same sense as -forward.
        return Quaternion.Euler(Mathf.Lerp(StockPitch, t1.DiscElev, t1.ElevW),
                                sun.transform.eulerAngles.y, 0f) * Vector3.back;
    }

    // Pushes the new state to the sun and sky first, then to the groups that read it.
    public static void SyncOwners()
    {
        // Two passes over the list keep this order whatever order Rt.Features holds.
        foreach (var f in Rt.Features) if (f is SunSkyFeature) f.Sync();
        foreach (var f in Rt.Features) if (f is GradingFeature or HazeFeature or WaterFeature) f.Sync();
    }
}

// Drives the time of day.
internal sealed class TodFeature : Feature
{
    public override string Name => "C1 time of day";
    protected override bool Enabled => Cfg.TodOn.Value;
    protected override void Apply() => Tod.Start();
    // Nothing to restore: State reads neutral while the group is off.
    protected override void Restore() { }
    protected override void Tick()
    {
        // Owners are pushed only on frames where the state changed.
        if (!Tod.Step(Time.unscaledDeltaTime)) return;
        // The groups that read the day are pushed again.
        Tod.SyncOwners();
    }
}
