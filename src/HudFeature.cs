using System;
using BepInEx.Configuration;
using UnityEngine;
namespace SBGVisuals;

// scales single HUD panels just before the canvases render; the stock scale is remembered per
// panel and put back when the feature turns off or a panel returns to 100%.
internal sealed class HudFeature : Feature
{
    public override string Name => "C11 HUD sizes";

    sealed class Slot
    {
        public Transform T;
        /// <summary>
        /// Wrote is the last scale written, so a differing read reveals another writer.
        /// </summary>
        public Vector3 Stock, Wrote;
        /// <summary>
        /// Stock holds a remembered value only while Has is set.
        /// </summary>
        public bool Has;
        public string Name = "";
        public Func<Transform> Get = () => null;
        public Func<ConfigEntry<float>> Entry = () => null;
    }

    readonly Slot[] slots = new Slot[] {
        new Slot { Name = "HoleProgressBarUi",        Get = Tr<HoleProgressBarUi>,      Entry = () => Cfg.HudSizes[0] },
        new Slot { Name = "SwingPowerBarUi",         Get = Tr<SwingPowerBarUi>,        Entry = () => Cfg.HudSizes[1] },
        new Slot { Name = "TextChatUi",           Get = Tr<TextChatUi>,   Entry = () => Cfg.HudSizes[2] },
        new Slot { Name = "Scoreboard",    Get = Tr<Scoreboard>,   Entry = () => Cfg.HudSizes[3] },
        new Slot { Name = "VoiceChatIndicatorsHud",      Get = Tr<VoiceChatIndicatorsHud>,      Entry = () => Cfg.HudSizes[4] },
        new Slot { Name = "HoleInfoUi",      Get = Tr<HoleInfoUi>,      Entry = () => Cfg.HudSizes[5] },
        new Slot { Name = "RestartPrompt",   Get = Tr<RestartPrompt>,   Entry = () => Cfg.HudSizes[6] }
    };
    static Transform Tr<TPanel>() where TPanel : MonoBehaviour =>
        SingletonBehaviour<TPanel>.HasInstance ? SingletonBehaviour<TPanel>.Instance.transform : null;

    bool hooked;

    protected override bool Enabled => Cfg.HudOn.Value;

    protected override void Apply()
    {
        // hooked prevents a second subscription when Apply runs again.
        if (hooked) return;
        Canvas.willRenderCanvases += OnWillRender;
        hooked = true;
    }

    protected override void Restore()
    {
        if (hooked)
        {
            Canvas.willRenderCanvases -= OnWillRender;
            hooked = false;
        }
        // put every panel back to its stock scale
        foreach (var s in slots) Put(s, false, 1f);
    }

    void OnWillRender()
    {
        try
        {
            if (!Rt.On || Rt.Guard.IsOff(Name)) return;
            foreach (var s in slots) Put(s, true, PureCam.HudScale(s.Entry().Value));
        }
        catch (Exception e) { Rt.Guard.Run(Name, () => { throw e; }); }
    }

    // live: scale the panel found now; otherwise put the remembered one back to stock
    static void Put(Slot s, bool live, float scale)
    {
        var t = live ? s.Get() : s.T;
        // Panel gone: forget it, so a later instance starts from its own scale.
        if (t == null) { s.Has = false; s.T = null; return; }
        // A new panel instance invalidates the stock scale remembered from the old one.
        if (!ReferenceEquals(s.T, t)) { s.T = t; s.Has = false; }
        var read = t.localScale;
        if (!s.Has)
        {
            if (!live || scale >= 0.999f) return; // inert at 100%
            s.Stock = read; s.Has = true;
        }
        else if (read != s.Wrote) s.Stock = read; // something else wrote it: that is the new stock
        // Example: stock 1.2 at 50% gives 0.6. The floor of 0.0001 keeps the scale from reaching
        // zero.
        var wanted = live && scale < 0.999f ? s.Stock * Mathf.Max(scale, 0.0001f) : s.Stock;
        if (read != wanted) t.localScale = wanted;
        s.Wrote = wanted;
        if (!live || scale >= 0.999f) s.Has = false; // 100% carries no scale: stock is the state
    }
}
