/*
 * BepInEx entry point. Awake sets up logging, the guard, the config and a fixed list of features,
 * subscribes to game events and starts the background loaders. Event handlers only call Rt.Mark or
 * reset state. Update applies all features on the first frame, on a toggle or when the runtime
 * reports dirty, checks for drift once per second, and then ticks each subsystem. OnDestroy aborts
 * running jobs, unsubscribes and restores in a fixed order.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace SBGVisuals
{
    [BepInPlugin("com.galverel.sbgvisuals", "SBG Visuals", "0.9.1")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// booted becomes true only when Awake finishes. first makes the first Update apply
        /// everything once.
        /// </summary>
        bool booted, wantToggle, subscribed, first = true;
        /// <summary>
        /// Unscaled-time deadline for the next drift check.
        /// </summary>
        float nextDrift;
        /// <summary>
        /// Kept in its own field so OnHole can call Forget on it.
        /// </summary>
        WaterFeature water;

        void Awake()
        {
            try
            {
                Rt.Log = Logger;
                Rt.Guard = new FeatureGuard(m => Logger.LogWarning(m));
                Cfg.Bind(Config);
                water = new WaterFeature();
                // Update ticks the features in this list order.
                Rt.Features.AddRange(new Feature[]
                {
                    new TodFeature(), new WeatherFeature(), new RenderScaleFeature(), new PostAaFeature(), new AnisoFeature(),
                    new LodBiasFeature(), new LatencyFeature(), new ShadowFeature(), new GradingFeature(), new AoFeature(),
                    new HazeFeature(), new SunSkyFeature(), new ToonFeature(), new GrassDensityFeature(), new GrassDistanceFeature(),
                    new GrassHeightFeature(), new TerrainDetailFeature(), water, new OutlineFeature(), new GodRaysFeature(),
                    new SsrFeature(), new CloudShadowFeature(), new WaterFxFeature(), new CityNightFeature(), new BallGlowFeature(),
                    new BallTrailFeature(), new EffectLightsFeature(), new AoGrassFeature(), new FlareFeature(), new TiltShiftFeature(),
                    new PhotoDofFeature(), new FiltersFeature(), new HudFeature(), new FirstPersonFeature(), new PhotoFeature()
                });
                Subscribe();
                FxHost.Start(Path.GetDirectoryName(Info.Location) ?? ".");
                Bg.Start(Paths.ConfigPath);
                LutStore.Start(Paths.ConfigPath);
                CourseLooks.Start();
                // If any earlier step throws, booted stays false and Update returns at once,
                // leaving the plugin idle.
                booted = true;
                Logger.LogInfo("SBG Visuals 0.9.1 ready, " + Rt.Features.Count + " features, toggle key " + Cfg.ToggleKey.Value);
            }
            catch (Exception e)
            {
                Logger.LogError("SBG Visuals startup failed, plugin idle: " + e.GetType().Name + ": " + e.Message);
            }
        }

        void Start()
        {
            // Another mod writing the same settings makes "off" unreliable; warn about it.
            try
            {
                // Also re-armed on every scene load in OnScene.
                SbgMenu.Arm();
                if (Chainloader.PluginInfos.ContainsKey("com.lightgreen")) Logger.LogWarning("LightGreen (com.lightgreen) is also installed. Both mods write the same settings (shadows, grading, sun, sky, materials), so \"off\" in either may not return the game's look. Disable one of them.");
            }
            catch (Exception e) { Logger.LogWarning("plugin list check failed: " + e.Message); }
        }

        void Subscribe()
        {
            GameSettings.GraphicsSettings.OnGraphicsQualityApply += OnGraphics;
            CourseManager.CurrentHoleGlobalIndexChanged += OnHole;
            GameManager.SetCamera += OnCamera;
            CameraModuleController.ModuleTypeChanged += OnCameraMode;
            CourseManager.MatchStateChanged += OnMatchState;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnScene;
            Config.SettingChanged += OnSetting;
            // Lets Unsubscribe do nothing when Awake failed before subscribing.
            subscribed = true;
        }

        void Unsubscribe()
        {
            if (!subscribed) return;
            GameSettings.GraphicsSettings.OnGraphicsQualityApply -= OnGraphics;
            CourseManager.CurrentHoleGlobalIndexChanged -= OnHole;
            GameManager.SetCamera -= OnCamera;
            CameraModuleController.ModuleTypeChanged -= OnCameraMode;
            CourseManager.MatchStateChanged -= OnMatchState;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnScene;
            Config.SettingChanged -= OnSetting;
            subscribed = false;
        }

        void OnGraphics() { Rt.Mark("graphics settings applied"); }
        void OnCamera() { Rt.Mark("camera set"); }
        void OnCameraMode() { Rt.Mark("camera mode"); }
        /// <summary>
        /// Only transitions into or out of Active trigger a mark.
        /// </summary>
        void OnMatchState(MatchState was, MatchState now) { if (was == MatchState.Active || now == MatchState.Active) Rt.Mark("hole flyover"); }
        void OnScene(UnityEngine.SceneManagement.Scene s, UnityEngine.SceneManagement.LoadSceneMode m) { Rt.SceneEpoch++; SsrMask.Invalidate(); SbgMenu.Arm(); Bench.Abort("scene loaded"); Compare.Abort("scene loaded"); Rt.Mark("scene loaded"); }
        void OnHole()
        {
            try { water?.Forget(); Tod.OnHole(); SsrMask.Invalidate(); Probe.OnHole(); CourseLooks.OnHole(); Bench.Abort("hole changed"); Compare.Abort("hole changed"); }
            catch (Exception e) { Rt.Guard.Run("events", () => throw e); } // a state reset must not take down the course-change hook
            // Runs after the catch, so a hole change is marked even when one of the resets throws.
            Rt.Mark("hole changed");
        }

        void OnSetting(object sender, SettingChangedEventArgs e)
        {
            try
            {
                ConfigEntryBase c = e.ChangedSetting;
                // Only these entries need extra reconfiguration; every change is marked.
                if (c == Cfg.TodModeCfg || c == Cfg.TodStart) Tod.Reconfigure();
                else if (c == Cfg.WeatherStart) WeatherFeature.Reconfigure();
                else if (c == Cfg.FilterStart) FiltersFeature.Reconfigure();
                else if (c == Cfg.SsrWords) SsrMask.Invalidate();
                Rt.Mark("config changed");
            }
            catch (Exception ex) { Rt.Guard.Run("events", () => throw ex); }
        }

        void OnGUI()
        {
            try
            {
                KeyAct a = Keys.Read(Event.current);
                // The toggle is deferred to Update through wantToggle; other key actions are
                // queued for Keys.Run.
                if (a == KeyAct.Toggle) wantToggle = true;
                else Keys.Queue(a);
                Keys.Draw();
            }
            catch (Exception e) { Rt.Guard.Run("toggle key", () => throw e); }
        }

        void Update()
        {
            if (!booted) return;
            try
            {
                if (first) { first = false; Rt.ApplyAll("startup"); }
                if (wantToggle)
                {
                    // Benchmarks and comparisons are aborted before the on/off state flips.
                    wantToggle = false; Bench.Abort("F4 pressed"); Compare.Abort("F4 pressed"); Rt.On = !Rt.On;
                    Logger.LogInfo("toggle: " + (Rt.On ? "ON" : "OFF (stock values restored)"));
                    Rt.ApplyAll("toggle");
                }
                else if (Rt.TakeDirty(out string why)) Rt.ApplyAll(why);
                if (Time.unscaledTime >= nextDrift)
                {
                    // Using unscaled time keeps the drift check at about once per second even when
                    // the game's time scale is changed.
                    nextDrift = Time.unscaledTime + 1f;
                    // Stops at the first drifting feature, since a single ApplyAll reapplies every
                    // feature.
                    if (Rt.On) foreach (Feature f in Rt.Features) if (f.CheckDrift()) { Rt.ApplyAll("drift in " + f.Name); break; }
                }
                Rt.Guard.Run("A11 grass distance", GrassRings.Tick);
                Rt.Guard.Run("background writer", Bg.Pump);
                Rt.Guard.Run("keys", Keys.Run);
                Rt.Guard.Run("fx bundle", FxHost.Tick);
                Rt.Guard.Run("settings menu", SbgMenu.Tick);
                // Feature ticks run after the menu and effect host ticks and before the light pool
                // is flushed.
                foreach (Feature f in Rt.Features) f.RunTick();
                Rt.Guard.Run("light pool", LightPool.Flush);
                Rt.Guard.Run("probe", Probe.Tick);
                Rt.Guard.Run("D1 course looks", CourseLooks.Tick);
                Rt.Guard.Run("D1 screenshot", Shot.Tick);
                Rt.Guard.Run("D1 comparison", Compare.Tick);
                Rt.Guard.Run("D1 bench", Bench.Tick);
            }
            // Update's own exception is handed to the guard instead of escaping.
            catch (Exception e) { Rt.Guard.Run("update", () => throw e); }
        }

        void OnDestroy()
        {
            try
            {
                Bench.Abort("shutdown");
                Compare.Abort("shutdown");
                CourseLooks.Flush();
                Unsubscribe();
                GrassRings.Shutdown();
                // Features are restored after events are unsubscribed and before the mod's own
                // volume and the background writer are torn down.
                Rt.RestoreAll();
                SsrMask.Clear();
                LightPool.Destroy();
                FxHost.Shutdown();
                DofVolume.Off();
                OwnVolume.Destroy();
                Bg.Shutdown();
            }
            catch (Exception e) { Logger.LogWarning("shutdown restore failed: " + e.Message); }
        }
    }
}
