/*
 * Drives distance fog through the mod's own volume. Stock start, end and colour are gathered from
 * the course and base profiles, falling back to the scene's fog. `Apply` blends the colour toward
 * a configured tint and then toward the time-of-day haze, scales the distances, adds alpha, clamps
 * the result against stock and writes it as an `EnvironmentFogOverride`. `Restore` deactivates
 * that component, and `Probe` prints the course profile's own fog settings.
 */
using System.Text;
using Game.Rendering.Fog;
using UnityEngine;
using UnityEngine.Rendering;
namespace SBGVisuals;
// overrides the environment distance fog through the mod's own volume.
internal sealed class HazeFeature : Feature
{
    public override string Name { get { return "A12 haze"; } }
    protected override bool Enabled { get { return Cfg.HazeOn.Value; } }

    // stock values the course would use without us, so the clamp has something to hold
    static HazeValues Stock()
    {
        bool s1 = false, s2 = false, s3 = false;
        float start = 0f, end = 0f; Color col = default;
        // The course profile comes first, so each value is taken from the first profile that
        // overrides it.
        foreach (var p in new[] { CourseProfiles.Course(), CourseProfiles.Base() })
        {
            if (p == null) continue;
            if (!p.TryGet<EnvironmentFogOverride>(out var fog)) continue;
            if (!s1 && fog.fogStart.overrideState) { start = fog.fogStart.value; s1 = true; }
            if (!s2 && fog.fogEnd.overrideState) { end = fog.fogEnd.value; s2 = true; }
            if (!s3 && fog.fogColor.overrideState) { col = fog.fogColor.value; s3 = true; }
        }
        if (!(s1 && s2 && s3))
        {
            // the profiles left them unset, so read the scene's fog
            var scene = FogRead.Scene();
            if (!s1) start = scene.Start;
            if (!s2) end = scene.End;
            // The scene colour is used when it has one. Otherwise the skybox horizon is used, with
            // the scene colour as the fallback.
            if (!s3) col = scene.HasColor ? scene.Color : Horizon(scene.Color);
        }
        return new HazeValues(start, end, col.r, col.g, col.b, col.a);
    }

    // the skybox's horizon colour, or the fallback when the skybox has none
    static Color Horizon(Color fallback)
    {
        var m = RenderSettings.skybox;
        return m != null && m.HasProperty("_HorizonColor") ? m.GetColor("_HorizonColor") : fallback;
    }

    protected override void Apply()
    {
        var stock = Stock();
        // The tint strength is clamped into 0..1.
        float tintStrength = Pure.Clamp(Cfg.HazeTintStrength.Value, 0f, 1f, 0f);
        var tint = Cfg.HazeTint.Value;
        var tod = Tod.State;
        // The colour passes through two lerps. For example, with stock 0.6, tint 1.0 and strength
        // 0.5 the first gives 0.8, and with `HazeW` 0.25 toward `HazeR` 0.4 the second gives 0.8 +
        // (0.4 − 0.8) × 0.25 = 0.7.
        float r1 = Mathf.Lerp(Mathf.Lerp(stock.R, tint.r, tintStrength), tod.HazeR, tod.HazeW);
        float g1 = Mathf.Lerp(Mathf.Lerp(stock.G, tint.g, tintStrength), tod.HazeG, tod.HazeW);
        float b1 = Mathf.Lerp(Mathf.Lerp(stock.B, tint.b, tintStrength), tod.HazeB, tod.HazeW);
        // The start and end factors are each clamped into 0.3..1 before `HazeDistances` combines
        // them with the time-of-day scale and the maximum end.
        Pure.HazeDistances(stock.Start, stock.End,
            Pure.Clamp(Cfg.HazeStart.Value, 0.3f, 1f, 1f),
            Pure.Clamp(Cfg.HazeEnd.Value, 0.3f, 1f, 1f),
            tod.HazeScale, Cfg.HazeMaxEnd.Value,
            out float s1, out float e1);
        var raw = new HazeValues(s1, e1, r1, g1, b1,
            stock.A + Pure.Clamp(Cfg.HazeAlpha.Value, 0f, 0.5f, 0f));
        // `ClampHaze` holds the result relative to the stock values gathered above.
        var wanted = Pure.ClampHaze(stock, raw);
        var fog = OwnVolume.Comp<EnvironmentFogOverride>();
        fog.fogStart.Override(wanted.Start);
        fog.fogEnd.Override(wanted.End);
        fog.fogColor.Override(new Color(wanted.R, wanted.G, wanted.B, wanted.A));
        // `Deactivate` in `Restore` turns this component off again, so `Apply` must set it active
        // each time.
        fog.active = true;
        OwnVolume.Refresh();
    }

    protected override void Restore()
    {
        OwnVolume.Deactivate<EnvironmentFogOverride>();
    }

    public static void Probe(StringBuilder sb)
    {
        var p = CourseProfiles.Course();
        if (p == null) { sb.Append("course profile: none\n"); return; }
        if (!p.TryGet<EnvironmentFogOverride>(out var fog)) { sb.Append("EnvironmentFogOverride: not in course profile\n"); return; }
        sb.Append("EnvironmentFogOverride: start=").Append(fog.fogStart.value).Append(" (override ").Append(fog.fogStart.overrideState)
          .Append("), end=").Append(fog.fogEnd.value).Append(" (override ").Append(fog.fogEnd.overrideState)
          .Append("), color=").Append(fog.fogColor.value).Append(" (override ").Append(fog.fogColor.overrideState).Append(")\n");
    }
}
