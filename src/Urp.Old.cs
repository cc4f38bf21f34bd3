/*
 * Drives the URP asset's render scale from configuration. Urp resolves the active pipeline asset,
 * which is null when the current pipeline is not URP. RenderScaleFeature writes the clamped wanted
 * scale into that asset through its StockStore; Restore writes the stored values back, and Drift
 * checks them against the live value. Tick reapplies only when the stealth state flips.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals;

/// <summary>The active URP asset, and a lock object for the application-wide pipeline state.</summary>
static class Urp
{
    public static UniversalRenderPipelineAsset Asset =>
        UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;

    public static readonly object Global = new object(); // the URP asset is application-wide state
}

internal sealed class RenderScaleFeature : Feature
{
    readonly StockStore st = new StockStore();

    public override string Name => "A1 render scale";
    protected override bool Enabled => Cfg.RenderScaleOn.Value;

    /// <summary>
    /// Clamped to 0.5..2, so a setting of 3, for example, drives a scale of 2.
    /// </summary>
    float Want => Pure.Clamp(Cfg.RenderScale.Value, 0.5f, 2f, 1f);

    bool stealth;

    protected override void Tick()
    {
        bool now = StealthState.Active();
        if (now == stealth) return;
        stealth = now;
        Apply();
    }

    protected override void Apply()
    {
        var a = Urp.Asset;
        if (a == null) return;
        if (stealth || Pure.IsIdentity(Want)) { Restore(); return; }
        Put(st, a, "scale", a.renderScale, _ => Want, v => a.renderScale = (float)v);
    }

    protected override void Restore() =>
        st.RestoreAll((k, n, v) => ((UniversalRenderPipelineAsset)k).renderScale = (float)v, Dead);

    public override bool Drift()
    {
        var a = Urp.Asset;
        // Only the entry keyed by the asset that is current now is read; any other key reads null.
        Func<object, string, double?> read = (k, n) =>
            k == (object)a && a != null ? (double?)a.renderScale : null;
        return st.AnyDrift(read);
    }
}
