/*
 * Sets the URP asset's upscaling filter, FSR sharpness and MSAA from the plan that
 * UpscalerMath.Plan returns for the chosen upscaler. Every write goes through Put with the
 * StockStore, so Restore can put the stock values back and Drift can compare the live ones. STP is
 * gated by StpGate, which uses reflection and runs again only when the asset changes. When the
 * effective settings key changes, UpscalerProbe is armed so it logs what URP actually resolved,
 * and explanatory notes are logged once for each message key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals;

// Which upscaler URP renders the scene with. Each Apply writes the plan
// (UpscalerMath.Plan) onto the URP asset, keeping the stock values so Restore can put
// them back and Drift can notice the game changing them.
internal sealed class UpscalerFeature : Feature
{
    public override string Name => "A16 upscaler";

    // the FSR 3 probe forcing Linear counts as enabled too
    protected override bool Enabled =>
        Cfg.Upscaler.Value != UpscalerChoice.Game || Fsr3Probe.WantsLinear;

    const string P = "SBGVisuals upscaler: ";

    readonly StockStore st = new();
    /// <summary>
    /// Most message keys include the value involved, so a new render scale or AA choice logs once
    /// more.
    /// </summary>
    readonly HashSet<string> said = [];
    /// <summary>
    /// The empty value makes the first Apply arm the probe, and Restore clears it so the next Apply
    /// arms the probe again.
    /// </summary>
    string lastKey = "";

    // STP readiness (StpGate), checked again only when the URP asset changes; gateWhy
    // holds the reason of the last check.
    string gateWhy = "";

    UniversalRenderPipelineAsset gateAsset;
    bool gateOk = false;

    /// <summary>
    /// Matches by member name, so UrpFilter names must be the same as URP's
    /// UpscalingFilterSelection names; Enum.Parse throws on a name that has no match.
    /// </summary>
    static UnityEngine.Rendering.Universal.UpscalingFilterSelection Sel(UrpFilter f)
        => (UnityEngine.Rendering.Universal.UpscalingFilterSelection)Enum.Parse(
            typeof(UnityEngine.Rendering.Universal.UpscalingFilterSelection), f.ToString());

    // logs each key once
    void Say(string key, string msg)
    {
        if (said.Add(key)) Rt.Log.LogInfo(P + msg);
    }

    protected override void Apply()
    {
        var a = Urp.Asset;
        if (a == null) return;

        var choice = Fsr3Math.EffectiveUpscaler(Cfg.Upscaler.Value, Fsr3Probe.WantsLinear);
        // The key includes the configured value, so each configured upscaler that the probe
        // overrides is reported once.
        if (choice != Cfg.Upscaler.Value)
            Say("probelinear" + Cfg.Upscaler.Value,
                "the FSR 3 probe forces the URP filter to Linear while it runs (Upscaler="
                + Cfg.Upscaler.Value + " is ignored until it is off)");

        // Stays true for every choice except STP, so the gate only affects the plan for STP.
        var stpReady = true;
        if (choice == UpscalerChoice.STP)
        {
            // checked again only when the asset changes
            if (gateAsset != a)
            {
                gateAsset = a;
                gateOk = StpGate.Check(out gateWhy);
            }
            stpReady = gateOk;
        }

        // the stock MSAA, for restore and for the notes
        bool capMsaa = st.TryGetStock(a, "msaa", out _);
        // The capture runs only when an MSAA value is already stored for this asset.
        if (capMsaa) st.Capture(a, "msaa", a.msaaSampleCount);
        int envMsaa = a.msaaSampleCount;
        // The stored count is preferred because, after a plan has set MSAA to 1, the live value
        // reads 1 while the stored one still holds the stock value, for example 4.
        if (capMsaa && st.TryGetStock(a, "msaa", out var savedMsaa)) envMsaa = (int)savedMsaa;

        var plan = UpscalerMath.Plan(choice, stpReady, envMsaa,
            Cfg.FsrSharpness.Value, Fsr3Run.Armed);
        if (plan.StpRefused)
        {
            Say("refused", "STP refused, the game's own filter stays (" + gateWhy + ")");
            // Restore puts back whatever earlier applies wrote, and the early return skips the
            // notes and probe arming.
            Restore();
            return;
        }
        if (!plan.Touch)
        {
            Restore();
            return;
        }

        var want = Sel(plan.Filter);
        Put(st, a, "filter", (int)a.upscalingFilter, _ => (int)want, v => a.upscalingFilter = (UnityEngine.Rendering.Universal.UpscalingFilterSelection)(int)v);
        // Booleans are stored as 1 or 0 and read back as v > 0.5, the same encoding that Restore
        // and Drift use.
        Put(st, a, "fsro", a.fsrOverrideSharpness ? 1 : 0, _ => plan.OverrideSharp ? 1 : 0, v => a.fsrOverrideSharpness = v > 0.5);
        // With no override, the lambda returns the value it is given, so the asset's sharpness
        // keeps the value that was stored.
        Put(st, a, "fsrs", a.fsrSharpness, s => plan.OverrideSharp ? plan.Sharp : s, v => a.fsrSharpness = (float)v);

        // Also runs when a plan no longer sets MSAA but a count was stored earlier, so `plan.Msaa
        // ?? s` writes the stored count back.
        if (plan.Msaa.HasValue || capMsaa)
            Put(st, a, "msaa", a.msaaSampleCount, s => plan.Msaa ?? s, v => a.msaaSampleCount = (int)v);

        Notes(a, choice, plan, envMsaa);

        // Built after the writes, so changes to the resulting MSAA or the render scale also re-arm
        // the probe.
        var key = choice + "|" + plan.Filter + "|" + plan.Sharp + "|" + a.msaaSampleCount
            + "|" + a.renderScale;
        if (key != lastKey)
        {
            lastKey = key;
            UpscalerProbe.Arm();
        }
    }

    void Notes(UniversalRenderPipelineAsset a, UpscalerChoice choice, UpscalerPlan plan, int stockMsaa)
    {
        // The key includes the scale, so every render scale that has no effect is reported once.
        if (choice is UpscalerChoice.FSR1 or UpscalerChoice.STP
            && !UpscalerMath.UpscalesAtScale(a.renderScale))
            Say("scale" + a.renderScale, choice + " has no effect at render scale "
                + a.renderScale + " (URP downscales from 1.05 up); set RenderScale below 1.0");

        if (choice == UpscalerChoice.FSR3 && plan.Touch && plan.Msaa.HasValue && stockMsaa > 1)
            Say("msaa3", "FSR3 on: MSAA " + stockMsaa + " -> 1 on the URP asset (restored when"
                + " FSR3 is off, with F4, or on exit)");

        if (choice != UpscalerChoice.STP) return;

        // STP brings URP's own TAA: any other AA choice is overridden
        if (Cfg.AaOn.Value && Cfg.Aa.Value != AaChoice.Off && Cfg.Aa.Value != AaChoice.TAA)
            Say("aa" + Cfg.Aa.Value, "STP on: the AA choice " + Cfg.Aa.Value
                + " is overridden, URP uses its own TAA");

        if (plan.Msaa.HasValue && stockMsaa > 1)
            Say("msaa", "STP on: MSAA " + stockMsaa + " -> 1 on the URP asset (restored when"
                + " STP is off, with F4, or on exit)");

        var cam = GameManager.Camera;
        if (cam == null) return;
        // the main camera's settings that make STP fall back to plain upscaling
        var data = cam.GetUniversalAdditionalCameraData();
        // True for a base camera that has at least one camera stacked on it.
        var firstCam = data.renderType == CameraRenderType.Base
            && data.cameraStack != null && data.cameraStack.Count > 0;
        var fallbacks = UpscalerMath.StpFallbacks(cam.allowDynamicResolution, firstCam, data.renderPostProcessing);
        // The reason list is part of the key, so a different set of fallbacks is logged again.
        if (fallbacks.Count > 0)
            Say("fallback" + string.Join("|", fallbacks), "STP will fall back to plain upscaling: "
                + string.Join(", ", fallbacks));
    }

    protected override void Restore()
    {
        // The callback turns each stored name back into its setter, with values decoded the same
        // way Put encoded them.
        st.RestoreAll((o, name, v) =>
        {
            var a = (UniversalRenderPipelineAsset)o;
            switch (name)
            {
                case "filter": a.upscalingFilter = (UnityEngine.Rendering.Universal.UpscalingFilterSelection)(int)v; break;
                case "fsro": a.fsrOverrideSharpness = v > 0.5; break;
                case "fsrs": a.fsrSharpness = (float)v; break;
                case "msaa": a.msaaSampleCount = (int)v; break;
            }
        }, Dead);
        lastKey = "";
        // Disarming also unsubscribes the probe, so a restored upscaler leaves nothing attached to
        // the render pipeline.
        UpscalerProbe.Disarm();
    }

    /// <summary>
    /// Lets the probe unsubscribe once its countdown has finished or its guard is off.
    /// </summary>
    protected override void Tick() => UpscalerProbe.Tick();

    // the game changed one of our values on the current URP asset: the Feature watchdog
    // recaptures and reapplies
    public override bool Drift()
    {
        var a = Urp.Asset;
        // Entries captured on a different asset, or with no asset present, give null instead of a
        // live value; the others are read in Put's encodings.
        return st.AnyDrift((u, name) => u != a || a == null ? null : name switch
        {
            "filter" => (int)a.upscalingFilter,
            "fsro" => a.fsrOverrideSharpness ? 1 : 0,
            "fsrs" => a.fsrSharpness,
            "msaa" => a.msaaSampleCount,
            _ => null
        });
    }
}

// Whether STP can run: supported on this device, and its runtime compute shaders present
// in the registered render pipeline settings (probed through reflection).
internal static class StpGate
{
    /// <summary>
    /// Properties of STP.RuntimeResources that must all hold a shader for STP to run.
    /// </summary>
    static readonly string[] Shaders = { "setupCS", "preTaaCS", "taaCS" };

    public static bool Check(out string why)
    {
        try
        {
            if (!UnityEngine.Rendering.STP.IsSupported())
            {
                why = "STP.IsSupported() is false (no compute shaders, or OpenGL ES)";
                return false;
            }
            // The type is looked up by name, public or not, so no compile-time reference to it is
            // needed.
            var rt = typeof(UnityEngine.Rendering.STP)
                .GetNestedType("RuntimeResources",
                    BindingFlags.Public | BindingFlags.NonPublic);
            if (rt == null) { why = "STP.RuntimeResources type not found"; return false; } // portability: unknown type disables STP
            MethodInfo gs = null;
            // Picks the generic overload that takes no parameters from the public static methods.
            foreach (var m in typeof(UnityEngine.Rendering.GraphicsSettings)
                .GetMethods(BindingFlags.Public | BindingFlags.Static))
                if (m.Name == "GetRenderPipelineSettings" && m.IsGenericMethodDefinition
                    && m.GetParameters().Length == 0) { gs = m; break; }
            if (gs == null)
            {
                why = "GraphicsSettings.GetRenderPipelineSettings<T>() not found";
                return false;
            }
            // Closed over RuntimeResources and invoked as a static method with no arguments.
            var settings = gs.MakeGenericMethod(rt)
                .Invoke(null, null);
            if (settings == null) { why = "STP.RuntimeResources settings are missing"; return false; }
            var missing = new List<string>();
            // Collects every missing shader before failing, so `why` lists them all, but a missing
            // property returns at once.
            foreach (var n in Shaders)
            {
                var p = rt.GetProperty(n, BindingFlags.Instance | BindingFlags.Public);
                if (p == null) { why = "STP.RuntimeResources." + n + " not found"; return false; }
                // Unity's overloaded == counts a destroyed object as null, so it is reported as
                // missing too.
                if (p.GetValue(settings) is not UnityEngine.Object o || o == null)
                    missing.Add(n);
            }
            if (missing.Count > 0)
            {
                why = "STP compute shaders missing: " + string.Join(", ", missing);
                return false;
            }
            why = "all STP compute shaders present";
            return true;
        }
        catch (Exception e)
        {
            // Any exception makes the gate report not ready, and its message reaches the "STP
            // refused" note.
            why = "STP check failed: " + e.GetType().Name + ": " + e.Message;
            return false;
        }
    }
}
