/*
 * Checks the section the plugin adds to the game's settings menu: dropdown rows that write config
 * values, save the config file, apply in play and refuse a key that another row already uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SBGVisuals;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void SettingsMenuGetsASectionWhosePicksWriteAndSaveTheConfig()
    {
        var h = new Host();
        h.Frames(1);
        var menu = SettingsMenu.Make();
        Assert.True(h.FramesUntil(() => h.Log.Any(l => l.StartsWith("settings menu: SBG Visuals section added"))));

        Assert.Equal(new[] { "Off", "On" }, menu.vsync.GetComponentInChildren<TMPro.TMP_Dropdown>().options);   // the game's row keeps its own
        var ao = Host.Row(menu, "Ambient occlusion");
        Assert.Equal(new[] { "On", "Off" }, ao.GetComponentInChildren<TMPro.TMP_Dropdown>().options);
        Assert.Equal(Cfg.AoOn.Value ? 0 : 1, ao.value);   // On is the first name
        ao.value = 1;
        Assert.False(Cfg.AoOn.Value);
        string cfg = Path.Combine(BepInEx.Paths.ConfigPath, "com.galverel.sbgvisuals.cfg");
        // The pick is saved to the config file; the check polls it for up to five seconds.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(cfg) && File.ReadAllText(cfg).Contains("AmbientOcclusionEnabled = False"), 5000));

        var weather = Host.Row(menu, "Weather");
        // The weather row's index follows the order of Enum.GetValues for WeatherKind.
        weather.value = Array.IndexOf(Enum.GetValues(typeof(WeatherKind)), WeatherKind.Snow);
        Assert.Equal(WeatherKind.Snow, Cfg.WeatherStart.Value);
        h.Frames(2);
        Assert.Equal("Snow", WeatherFeature.Current);

        var cycle = Host.Row(menu, "Cycle key");
        cycle.value = Array.IndexOf(PureTools.KeyNames, Cfg.ToggleKey.Value.ToString());
        // Choosing the toggle key's name for the cycle row is refused: the cycle key stays F10 and
        // the panel shows a conflict message.
        Assert.Equal(KeyCode.F10, Cfg.CycleKey.Value);
        h.Frames(1);
        lock (GUI.Drawn) Assert.Contains("Key already used by another key row", GUI.Drawn);
        h.Call("OnDestroy");
    }
}
