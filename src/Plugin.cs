/*
 * BepInEx entry point that binds the config, builds the feature list in a fixed order, subscribes
 * to game, scene and config events and starts helper systems; booted becomes true only if every
 * step of Awake succeeds, otherwise Update does nothing. Event handlers pass a reason to Rt.Mark
 * and reset or abort dependent helpers. Update, on the main thread, does a full apply on the first
 * booted frame, on a toggle or when Rt.TakeDirty yields a reason, checks drift once per unscaled
 * second, then ticks the helpers and each feature in a fixed order. OnGUI only reads keys.
 * OnDestroy aborts runs, unsubscribes and restores before shutting helpers down.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using BepInEx;
using BepInEx.Configuration;

namespace SBGVisuals
{
    [BepInPlugin(Rt.Guid, Rt.Name, "0.10.1")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// first triggers one startup apply; wantToggle carries a toggle from OnGUI into Update;
        /// subscribed lets Unsubscribe act only after Subscribe ran.
        /// </summary>
        private bool booted, first = true, wantToggle, subscribed;
        /// <summary>
        /// Starts at 0, so the first booted Update already runs a drift check.
        /// </summary>
        private float nextDrift;
        /// <summary>
        /// Held apart from the list as well so OnHole can call Forget on it.
        /// </summary>
        private WaterFeature water;

        void Awake()
        {
            try
            {
                Rt.Log = Logger;
                Rt.Guard = new FeatureGuard(m => Logger.LogWarning(m));
                Cfg.Bind(Config);
                water = new WaterFeature();
                // This order is the order used each frame for the drift checks and RunTick calls
                // in Update.
                Rt.Features.AddRange(new Feature[] {
                    new TodFeature(),
                    new WeatherFeature(),
                    new RenderScaleFeature(),
                    new Fsr3ProbeFeature(),
                    new Fsr3Feature(),
                    new UpscalerFeature(),
                    new PostAaFeature(),
                    new AnisoFeature(),
                    new LodBiasFeature(),
                    new LatencyFeature(),
                    new ShadowFeature(),
                    new GradingFeature(),
                    new AoFeature(),
                    new HazeFeature(),
                    new SunSkyFeature(),
                    new ToonFeature(),
                    new GrassDensityFeature(),
                    new GrassDistanceFeature(),
                    new GrassHeightFeature(),
                    new TerrainDetailFeature(),
                    water,
                    new OutlineFeature(),
                    new GodRaysFeature(),
                    new SsrFeature(),
                    new CloudShadowFeature(),
                    new WaterFxFeature(),
                    new CityNightFeature(),
                    new BallGlowFeature(),
                    new BallTrailFeature(),
                    new EffectLightsFeature(),
                    new AoGrassFeature(),
                    new FlareFeature(),
                    new TiltShiftFeature(),
                    new PhotoDofFeature(),
                    new FiltersFeature(),
                    new HudFeature(),
                    new FirstPersonFeature(),
                    new PhotoFeature()
                });
                // Subscribed before the helpers start, so if a later step throws, booted stays
                // false while the handlers remain attached until OnDestroy removes them.
                Subscribe();
                // Uses the plugin DLL's directory, or "." when it has none.
                FxHost.Start(System.IO.Path.GetDirectoryName(Info.Location) ?? ".");
                Bg.Start(BepInEx.Paths.ConfigPath);
                LutStore.Start(BepInEx.Paths.ConfigPath);
                CourseLooks.Start();
                // Set last, so Update only runs after every step above succeeded.
                booted = true;
                Logger.LogInfo("SBG Visuals 0.10.1 ready, " + Rt.Features.Count + " features, toggle key " + Cfg.ToggleKey.Value);
            }
            catch (Exception e)
            {
                // a failed bind or fx host start must never leave the game without visuals
                Logger.LogError("SBG Visuals startup failed, plugin idle: " + e.GetType().Name + ": " + e.Message);
            }
        }

        void Start()
        {
            try
            {
                SbgMenu.Arm();
                // An exception here only logs a warning and never stops the plugin.
                if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.lightgreen"))
                    Logger.LogWarning("LightGreen (com.lightgreen) is also installed. Both mods write the same settings (shadows, grading, sun, sky, materials), so \"off\" in either may not return the game's look. Disable one of them.");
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
            PlayerMovement.LocalPlayerTeleportedToRespawnPosition += OnRespawn;
            SceneManager.sceneLoaded += OnScene;
            Config.SettingChanged += OnSetting;
            subscribed = true;
        }

        void Unsubscribe()
        {
            // Skips removal when Awake failed before Subscribe ran.
            if (!subscribed) return;
            GameSettings.GraphicsSettings.OnGraphicsQualityApply -= OnGraphics;
            CourseManager.CurrentHoleGlobalIndexChanged -= OnHole;
            GameManager.SetCamera -= OnCamera;
            CameraModuleController.ModuleTypeChanged -= OnCameraMode;
            CourseManager.MatchStateChanged -= OnMatchState;
            PlayerMovement.LocalPlayerTeleportedToRespawnPosition -= OnRespawn;
            SceneManager.sceneLoaded -= OnScene;
            Config.SettingChanged -= OnSetting;
            subscribed = false;
        }

        void OnGraphics() { Rt.Mark("graphics settings applied"); }

        void OnCamera() { Fsr3Run.RequestReset("camera set"); Rt.Mark("camera set"); }

        /// <summary>
        /// Unlike the camera handler, a respawn only requests the FSR3 reset and marks nothing.
        /// </summary>
        void OnRespawn() { Fsr3Run.RequestReset("respawn"); }

        void OnCameraMode() { Rt.Mark("camera mode"); }

        void OnMatchState(MatchState was, MatchState now)
        {
            // Only a move into or out of the flyover state counts.
            if (was == MatchState.HoleFlyover || now == MatchState.HoleFlyover) Rt.Mark("hole flyover");
        }

        void OnScene(Scene s, LoadSceneMode m)
        {
            Fsr3Run.RequestReset("scene loaded");
            Rt.SceneEpoch++;
            SsrMask.Invalidate();
            SbgMenu.Arm();
            Bench.Abort("scene loaded");
            Compare.Abort("scene loaded");
            Rt.Mark("scene loaded");
        }

        void OnHole()
        {
            Fsr3Run.RequestReset("hole changed");
            // One try for all steps, so a failure skips the remaining ones but Rt.Mark still runs
            // below; the exception is rethrown inside Rt.Guard.Run so it is reported under
            // "events" like other guarded work.
            try { water?.Forget(); Tod.OnHole(); SsrMask.Invalidate(); Probe.OnHole(); CourseLooks.OnHole(); Bench.Abort("hole changed"); Compare.Abort("hole changed"); }
            catch (Exception e) { Rt.Guard.Run("events", () => { throw e; }); }
            Rt.Mark("hole changed");
        }

        void OnSetting(object sender, SettingChangedEventArgs e)
        {
            try
            {
                var s = e.ChangedSetting;
                // At most one reconfigure runs per change, chosen by which entry changed; every
                // change, including unlisted ones, reaches Rt.Mark.
                if (s == Cfg.TodModeCfg || s == Cfg.TodStart) Tod.Reconfigure();
                else if (s == Cfg.WeatherStart) WeatherFeature.Reconfigure();
                else if (s == Cfg.FilterStart) FiltersFeature.Reconfigure();
                else if (s == Cfg.SsrWords) SsrMask.Invalidate();
                Rt.Mark("config changed");
            }
            catch (Exception ex) { Rt.Guard.Run("events", () => { throw ex; }); }
        }

        // Hotkeys live in OnGUI (it runs without On, gameplay input stays untouched).
        // OnGUI runs several times a frame; Event.current.Use() keeps the key to one toggle.
        void OnGUI()
        {
            try
            {
                // A toggle only sets a flag, so the apply happens in Update; every other action is
                // queued for Keys.Run there.
                var a = Keys.Read(Event.current);
                if (a == KeyAct.Toggle) wantToggle = true;
                else Keys.Queue(a);
                Keys.Draw();
            }
            catch (Exception e) { Rt.Guard.Run("toggle key", () => { throw e; }); }
        }

        // Update is where settings are applied (main thread). This runs while
        // the timers are paused (pause menu, course-info overlay), so F4 stays live there.
        void Update()
        {
            // Keeps the plugin idle after a failed Awake.
            if (!booted) return;
            try
            {
                if (first) { first = false; Rt.ApplyAll("startup"); }

                // A toggle frame takes precedence, and Rt.TakeDirty is not called on that frame.
                if (wantToggle)
                {
                    wantToggle = false;
                    // Bench and comparison runs are stopped before the global state flips under
                    // them.
                    Bench.Abort("F4 pressed");
                    Compare.Abort("F4 pressed");
                    Rt.On = !Rt.On;
                    Logger.LogInfo("toggle: " + (Rt.On ? "ON" : "OFF (stock values restored)"));
                    Rt.ApplyAll("toggle");
                }
                else if (Rt.TakeDirty(out string reason)) Rt.ApplyAll(reason);

                // With unscaled time at 10.3, the next check is at 11.3 or later, and pauses that
                // stop scaled time do not delay it.
                if (Time.unscaledTime >= nextDrift)
                {
                    nextDrift = Time.unscaledTime + 1f;
                    // The first feature reporting drift triggers one full apply and ends the loop;
                    // nothing is checked while Rt.On is false.
                    if (Rt.On) foreach (var f in Rt.Features) if (f.CheckDrift()) { Rt.ApplyAll("drift in " + f.Name); break; }
                }

                // Grass distance reads the camera position, so it runs after drift detection in the same frame.
                Rt.Guard.Run("A11 grass distance", GrassRings.Tick);
                Rt.Guard.Run("background writer", Bg.Pump);
                Rt.Guard.Run("keys", Keys.Run);
                Rt.Guard.Run("fx bundle", FxHost.Tick);
                Rt.Guard.Run("fsr3 cleanup", Fsr3Run.PollCleanup);
                Rt.Guard.Run("settings menu", SbgMenu.Tick);

                // Feature ticks run after the helpers above and before the light pool flush below.
                foreach (var f in Rt.Features) f.RunTick();

                Rt.Guard.Run("light pool", LightPool.Flush);
                Rt.Guard.Run("probe", Probe.Tick);
                Rt.Guard.Run("D1 course looks", CourseLooks.Tick);
                Rt.Guard.Run("D1 screenshot", Shot.Tick);
                Rt.Guard.Run("D1 comparison", Compare.Tick);
                Rt.Guard.Run("D1 bench", Bench.Tick);
            }
            catch (Exception e) { Rt.Guard.Run("update", () => { throw e; }); }
        }

        void OnDestroy()
        {
            try
            {
                // Runs are stopped and handlers removed before Rt.RestoreAll, so no event reaches
                // this plugin while restoring; off first, as F4 does, so no restore re-applies.
                Bench.Abort("shutdown");
                Compare.Abort("shutdown");
                CourseLooks.Flush();
                Unsubscribe();
                GrassRings.Shutdown();
                Rt.On = false;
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
