using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SBGVisuals;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays BepInEx and Unity's loop around one fresh Plugin, as the example start does.</summary>
sealed class Host
{
    public readonly Plugin Plugin;
    public readonly List<string> Log = new List<string>();
    /// <summary>The game's URP asset: one renderer whose data holds the HTrace AO feature.</summary>
    public readonly UniversalRenderPipelineAsset Asset = UniversalRenderPipelineAsset.Create(Renderer());
    /// <summary>The render graph of the last frame's game camera.</summary>
    public RenderGraph Graph;

    static ScriptableRendererData Renderer()
    {
        var data = ScriptableObject.CreateInstance<ScriptableRendererData>();
        data.rendererFeatures.Add(ScriptableObject.CreateInstance<HTraceAO.Rendering.URP.Infrastructure.HTraceAORendererFeature>());
        return data;
    }
    public readonly string Root;

    public Host(Action<string> beforeStart = null)
    {
        Root = Path.Combine(Path.GetTempPath(), "sbg-test-" + Guid.NewGuid().ToString("N"));
        BepInEx.Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(Root, "config")).FullName;
        BepInEx.Paths.PluginPath = Directory.CreateDirectory(Path.Combine(Root, "plugins")).FullName;
        GraphicsSettings.defaultRenderPipeline = Asset;
        foreach (var f in Rt.Features) f.ForceRestore();   // a fresh process holds nothing of an earlier test's plug-in
        Rt.Features.Clear();
        foreach (var (type, field) in new[] { (typeof(GrassRings), "down"), (typeof(Fsr3Run), "gateDone"), (typeof(WeatherFeature), "startTaken") })
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        typeof(WeatherFeature).GetField("kind", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, WeatherKind.Clear);
        foreach (var (type, field) in new[] { (typeof(FxHost), "fx"), (typeof(FxHost), "shaders"), (typeof(FxHost), "computes"), (typeof(Fsr3Run), "said") })
        {
            var held = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            held.GetType().GetMethod("Clear").Invoke(held, null);
        }
        Rt.On = true;
        GameManager.SetGameCamera(new GameObject("Main Camera").AddComponent<Camera>());
        beforeStart?.Invoke(BepInEx.Paths.ConfigPath);
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Plugin.Logger.LogEvent += (l, m) => { lock (Log) Log.Add(m); };
        Call("Awake");
        Call("Start");
    }

    /// <summary>A start step that puts a blank sbgvisuals.bundle beside the plug-in; AssetBundle.Placeholders holds its art.</summary>
    public static void Bundle(string config) => File.WriteAllBytes(Path.Combine(config, "..", "plugins", "sbgvisuals.bundle"), new byte[0]);

    public void Call(string message) => typeof(Plugin).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin, null);

    public void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Time.Step(1f / 60f); Call("Update");
            Canvas.SendWillRenderCanvases();
            Graph = RenderPipelineManager.RenderCamera(GameManager.Camera);
            Event.current = new Event { type = EventType.Repaint }; Call("OnGUI");
        }
    }

    /// <summary>Runs frames until the condition holds, for at most ten seconds.</summary>
    public bool FramesUntil(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; !done() && clock.ElapsedMilliseconds < 10000; i++) { Frames(1); if (i % 8 == 0) System.Threading.Thread.Sleep(1); }
        return done();
    }

    /// <summary>The scene's directional light, pitched and turned as given.</summary>
    public static Light Sun(float intensity = 2f, float pitch = 0f, float yaw = 0f)
    {
        var sun = new GameObject("Sun").AddComponent<Light>();
        sun.type = LightType.Directional;
        sun.intensity = intensity;
        sun.transform.rotation = Quaternion.Euler(pitch, yaw, 0f);
        RenderSettings.sun = sun;
        return sun;
    }

    /// <summary>Goes to a time-of-day preset over half a second and runs frames.</summary>
    public void TimeOfDay(string preset, int frames)
    {
        Cfg.TodSeconds.Value = 0.5f;
        Xunit.Assert.True(Tod.Set(preset));
        Frames(frames);
    }

    /// <summary>A row of the plug-in's section in this settings menu.</summary>
    public static DropdownOption Row(SettingsMenu menu, string label) =>
        menu.GetComponentsInChildren<DropdownOption>(true).FirstOrDefault(d => d.name == "SBGVisuals " + label);

    public void Press(KeyCode k, bool shift = false, bool control = false)
    {
        Event.current = Event.KeyboardEvent(k, shift, control);
        Call("OnGUI");
        Frames(2);
    }
}
