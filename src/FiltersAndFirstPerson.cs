/*
 * Drives three visual pieces: a colour-lookup filter pushed into a volume the mod owns, a
 * first-person camera with head bob and a visible body, and plain reads of the scene's fog
 * settings. The filter picks an entry from LutStore and asks for a table at the current size. It
 * waits for a matching built result, uploads it into one reused texture, and only then turns
 * ColorLookup on. First person turns a shared preference into camera transitions by copying pitch
 * and yaw between the orbit and first-person modules, then adds a head bob to a recorded stock
 * position. Body renderers are shown from a hook on Canvas.willRenderCanvases, which is added in
 * Apply and removed in Restore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SBGVisuals
{
    internal sealed class FiltersFeature : Feature
    {
        /// <summary>
        /// Every read clamps it to the entry range, so an index saved before the list changed still
        /// selects a valid entry.
        /// </summary>
        static int index; // persists across scenes
        /// <summary>
        /// Once true, the configured start name is not applied again until Reconfigure; Set and
        /// Next also set it, so a manual choice is never overridden by the config.
        /// </summary>
        static bool startTaken;
        /// <summary>
        /// LutStore errors are logged only once, on the first tick that finds the entries loaded.
        /// </summary>
        static bool errorsLogged;

        /// <summary>
        /// The entry and size last sent to LutStore.Request; shown is the entry whose pixels are in
        /// tex, and the two differ while a build is pending.
        /// </summary>
        LutEntry requested;
        LutEntry shown;
        int requestedSize;
        Texture2D tex;

        public override string Name => "C10 filters";
        protected override bool Enabled => Cfg.FiltersOn.Value;

        /// <summary>
        /// Uses the pipeline's grading LUT size when it is at least 16, else 32; a missing asset or
        /// a size of 8 both give 32.
        /// </summary>
        static int LutSize()
        {
            var asset = UniversalRenderPipeline.asset;
            return asset != null && asset.colorGradingLutSize >= 16 ? asset.colorGradingLutSize : 32;
        }

        // The current filter name, or "None".
        public static string Current
        {
            get
            {
                var all = LutStore.Entries;
                return all == null ? "None" : all[Mathf.Clamp(index, 0, all.Length - 1)].Name;
            }
        }

        // Settings changed: let the config start name apply again.
        public static void Reconfigure() { startTaken = false; }

        // Jump to a named filter (index 0 when the name is unknown).
        public static bool Set(string name)
        {
            var all = LutStore.Entries;
            if (all == null) return false;
            // FindIndex gives -1 on no match and Math.Max turns that into 0, so an unknown name
            // still succeeds; false comes only while entries are not loaded.
            int found = System.Array.FindIndex(all, x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            index = Math.Max(0, found);
            startTaken = true;
            return true;
        }

        // Hotkey: step to the next filter, wrapping around.
        public static void Next()
        {
            var all = LutStore.Entries;
            // The hotkey only shows a message when the feature is disabled, the runtime is off or
            // the guard has switched this feature off.
            if (!Cfg.FiltersOn.Value || !Rt.On || Rt.Guard.IsOff("C10 filters"))
            {
                Keys.Show("Filter: off");
                return;
            }

            if (all == null)
            {
                Keys.Show("Filter: still loading");
                return;
            }

            // With three entries and index 2, (2 + 1) % 3 gives 0, so the step wraps to the first
            // entry.
            index = (Mathf.Clamp(index, 0, all.Length - 1) + 1) % all.Length;
            startTaken = true;
            Keys.Show("Filter: " + all[index].Name);
        }

        /// <summary>
        /// Nothing is set up here; Tick builds and applies the lookup.
        /// </summary>
        protected override void Apply() { }

        /// <summary>
        /// Clearing requested and shown makes the next Tick request the table again, and the
        /// texture is destroyed so it is not kept across a restore.
        /// </summary>
        protected override void Restore()
        {
            OwnVolume.Deactivate<ColorLookup>();
            requested = shown = null;
            if (tex != null)
            {
                UnityEngine.Object.Destroy(tex);
                tex = null;
            }
        }

        protected override void Tick()
        {
            var all = LutStore.Entries;
            if (all == null) return;
            if (!errorsLogged)
            {
                errorsLogged = true;
                foreach (var e in LutStore.Errors) Rt.Log.LogWarning("filter: " + e);
            }

            if (!startTaken)
            {
                startTaken = true;
                // The loop does not break, so when several names match, the last one wins; with no
                // match the index stays as it was.
                for (int i = 0; i < all.Length; i++)
                    if (string.Equals(all[i].Name, Cfg.FilterStart.Value, StringComparison.OrdinalIgnoreCase)) index = i;
            }

            var main = all[Mathf.Clamp(index, 0, all.Length - 1)];
            // An entry without a table shows no lookup at all.
            if (main.Table == null)
            {
                Hide();
                return;
            }

            int size = LutSize();
            // A request goes out only when the entry or the pipeline's LUT size changes, so frames
            // with the same selection queue no duplicate builds.
            if (!ReferenceEquals(requested, main) || requestedSize != size)
            {
                requested = main;
                requestedSize = size;
                LutStore.Request(main, size);
            }

            var built = LutStore.TakeBuilt();
            // A result for an older entry or size fails this check and is dropped, so a late build
            // from an earlier selection cannot replace the current one.
            if (built != null && ReferenceEquals(built.Entry, requested) && built.Size == requestedSize)
            {
                if (built.Px == null)
                {
                    // Unresolved pixels are never uploaded: the last good texture stays, and we do not claim to show it.
                    Rt.Log.LogWarning("filter " + built.Entry.Name + " failed: " + built.Error);
                    Hide();
                    // Hide runs before the throw, so the lookup is already off when the failure
                    // leaves Tick.
                    throw new InvalidOperationException("filter build failed");
                }

                // The texture is rebuilt only when missing or when the size changed. Its layout is
                // size slices laid side by side, so 32 gives 1024 by 32. It is RGBA32, linear and
                // without mips, and clamping keeps edge samples from wrapping to the far side.
                if (tex == null || tex.height != size)
                {
                    if (tex != null) UnityEngine.Object.Destroy(tex);
                    tex = new Texture2D(size * size, size, TextureFormat.RGBA32, false, true);
                    tex.name = "SBGVisuals filter";
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.filterMode = FilterMode.Bilinear;
                    tex.hideFlags = HideFlags.DontSave;
                }

                // Px must hold width times height times four bytes; at size 32 that is 1024 × 32 ×
                // 4 = 131072.
                tex.LoadRawTextureData(built.Px);
                // Uploads without generating mips and keeps the CPU copy.
                tex.Apply(false, false);
                shown = built.Entry;
            }

            // Stays hidden while there is no texture, while the texture still holds another entry
            // than the selected one, or while HazardState is active.
            if (tex == null || !ReferenceEquals(shown, main) || HazardState.Active())
            {
                Hide();
                return;
            }

            var cl = OwnVolume.Comp<ColorLookup>();
            // The configured strength, kept within 0 to 1, is capped by this entry's safe
            // contribution; a setting of 0.8 with a safe value of 0.5 gives 0.5.
            float strength = Math.Min(Pure.Clamp(Cfg.FilterStrength.Value, 0f, 1f, 1f),
                PureCam.LutSafeContribution(main.Lift, main.Slope));
            cl.texture.Override(tex);
            cl.contribution.Override(strength);
            // Below 0.001 the component is switched off rather than blended at a near-zero weight.
            cl.active = strength > 0.001f;
            OwnVolume.Refresh();
        }

        static void Hide() { OwnVolume.Deactivate<ColorLookup>(); }
    }
    internal sealed class FirstPersonFeature : Feature
    {
        // Hotkey press, cleared when handled.
        public static volatile bool KeyPressed;

        // The player's preference, shared with the debug menu.
        static bool wanted;
        /// <summary>
        /// Static, so every instance and the debug menu read the same preference.
        /// </summary>
        public static bool Wanted => wanted;

        public override string Name => "C9 first person";
        protected override bool Enabled => Cfg.FirstPersonOn.Value;

        // True from our Enter until we release the camera.
        bool entered;

        // The player's renderers shown while entered.
        readonly List<Renderer> body = new List<Renderer>();

        // Scratch list for Scan.
        readonly List<Renderer> tmp = new List<Renderer>();
        /// <summary>
        /// The single false argument passed to GetEffectivelyEquippedItem, allocated once; equipped
        /// caches the method after the first lookup.
        /// </summary>
        static readonly object[] noIgnore = { false };
        static MethodInfo equipped;

        bool hooked;
        bool bodyShown;
        /// <summary>
        /// True while our field-of-view override is on the module and must be cancelled when
        /// released.
        /// </summary>
        bool fovSet;

        // Re-entering waits two seconds after first person was not allowed.
        float holdUntil;

        // The first-person module whose stock position is known.
        FirstPersonCameraModule module;
        /// <summary>
        /// Built from the item settings' railgun zoom height, with x and z at zero; the bob is
        /// added on top of it.
        /// </summary>
        Vector3 stockLocal;

        // The bob offset last written to the module.
        float wroteY;

        // The head-bob motion.
        float phase;
        /// <summary>
        /// Smoothed horizontal speed of the viewer, in units per second, capped at 12.
        /// </summary>
        float speed;

        // When the body renderers are scanned again.
        float nextScan;

        protected override void Apply()
        {
            // Guards against adding the handler twice when Apply runs again.
            if (hooked) return;
            Canvas.willRenderCanvases += OnWillRender;
            hooked = true;
        }

        // Camera first, then the body.
        protected override void Restore()
        {
            if (hooked)
            {
                Canvas.willRenderCanvases -= OnWillRender;
                hooked = false;
            }

            // Leave hands the camera back, then EndBody returns body visibility to the switcher.
            Leave();
            EndBody();
        }

        protected override void Tick()
        {
            // Runs first, so Enter and Extras in this tick see the current module's stock
            // position.
            CaptureStock();

            if (KeyPressed)
            {
                KeyPressed = false;
                wanted = !wanted;
                Keys.Show("First person: " + (wanted ? "on" : "off"));
            }

            // Something else took the camera away: let go of it.
            var mode = CameraModuleController.CurrentModuleType;
            // The mode changed without us: only local changes are undone and no transition starts.
            if (entered && mode != CameraModuleType.FirstPerson)
            {
                entered = false;
                Release();
            }

            float now = Time.unscaledTime;
            bool want = wanted && Allowed();
            // While preferred but not allowed, the hold is pushed two seconds ahead on every tick;
            // a swing ending at 10 s allows re-entry from 12 s.
            if (!want && wanted) holdUntil = now + 2f;

            if (entered && !want)
            {
                Leave();
                return;
            }

            // Entry happens only from third person and never during a camera transition.
            if (!entered && want && now >= holdUntil && mode == CameraModuleType.ThirdPerson
                && !CameraModuleController.IsTransitioning)
                Enter();

            if (entered) Extras();
        }

        // A local golfer, not spectating, not swinging, not in a cart.
        static bool Allowed()
        {
            var info = GameManager.LocalPlayerInfo;
            var golfer = GameManager.LocalPlayerAsGolfer;
            var spectator = GameManager.LocalPlayerAsSpectator;
            // The object casts compare plain references with null, bypassing any overloaded == on
            // these types.
            if ((object)info == null || (object)golfer == null) return false;
            if ((object)spectator != null && spectator.IsSpectating) return false;
            if (golfer.IsAimingSwing || golfer.IsChargingSwing || golfer.IsSwinging) return false;
            if (info.ActiveGolfCartSeat.IsValid()) return false;
            return true;
        }

        // Record the first-person module's stock position when the module changes.
        void CaptureStock()
        {
            FirstPersonCameraModule current;
            if (!CameraModuleController.TryGetFirstPersonModule(out current)) return;
            // The same module is never recaptured, so a bob offset already written to it is never
            // taken as its stock position.
            if (current == module) return;

            var itemSettings = GameManager.ItemSettings;
            if (itemSettings == null) return;

            stockLocal = new Vector3(0f, itemSettings.RailgunZoomCameraLocalHeight, 0f);
            module = current;
            // A newly seen module has no bob written to it yet.
            wroteY = 0f;
        }

        // Copy the orbit view into first person and switch to it.
        void Enter()
        {
            FirstPersonCameraModule first;
            OrbitCameraModule orbit;
            if (!CameraModuleController.TryGetFirstPersonModule(out first)) return;
            if (!CameraModuleController.TryGetOrbitModule(out orbit)) return;

            first.SetPitch(orbit.Pitch);
            first.SetYaw(orbit.Yaw);
            if (first == module) first.SetLocalPosition(stockLocal);
            wroteY = 0f;

            // Clearing haveViewer makes the first Extras frame measure a step of 0 instead of a
            // jump from an old position.
            haveViewer = false;
            speed = 0f;
            if (Cfg.FpFovOn.Value)
            {
                first.OverrideFovInstantly(PureCam.FirstPersonFov(Cfg.FpFov.Value));
                fovSet = true;
            }
            else
            {
                // Overriding with the module's own field of view and then cancelling drops any
                // earlier override at once.
                first.OverrideFovInstantly(((CameraModule)first).FieldOfView);
                first.CancelFovOverrideInstantly();
                fovSet = false;
            }

            GameplayCameraManager.TransitionTo(CameraModuleType.FirstPerson);
            entered = true;
        }

        void Leave()
        {
            if (!entered) return;
            entered = false;
            Release();

            // Hand the view back to the orbit camera unless first-person aim holds it.
            var inventory = GameManager.LocalPlayerInventory;
            // There is nothing to hand back if the camera already left first person, and
            // first-person aim keeps it.
            if (CameraModuleController.CurrentModuleType != CameraModuleType.FirstPerson) return;
            if ((object)inventory != null && inventory.IsInFirstPersonAim) return;

            FirstPersonCameraModule first;
            OrbitCameraModule orbit;
            if (CameraModuleController.TryGetFirstPersonModule(out first)
                && CameraModuleController.TryGetOrbitModule(out orbit))
            {
                // Copying the angles back keeps the orbit camera facing where the player looked.
                orbit.SetPitch(first.Pitch);
                orbit.SetYaw(first.Yaw);
            }

            GameplayCameraManager.TransitionTo(CameraModuleType.ThirdPerson);
        }

        // Undo what Extras changed, without starting a transition.
        void Release()
        {
            var inventory = GameManager.LocalPlayerInventory;
            // During first-person aim the field of view and position are left alone, but the flags
            // are still reset.
            if ((object)inventory == null || !inventory.IsInFirstPersonAim)
            {
                FirstPersonCameraModule first;
                if (CameraModuleController.TryGetFirstPersonModule(out first))
                {
                    if (fovSet) first.CancelFovOverrideInstantly();
                    if (first == module) first.SetLocalPosition(stockLocal);
                }
            }

            fovSet = false;
            wroteY = 0f;
            haveViewer = false;
        }

        Vector3 lastViewer;
        bool haveViewer;

        void Extras()
        {
            // First-person aim owns the camera: leave it alone.
            var inventory = GameManager.LocalPlayerInventory;
            if ((object)inventory != null && inventory.IsInFirstPersonAim)
            {
                // Resetting the flags leaves the camera untouched; after aim ends, the next frame
                // applies the field of view and bob afresh.
                fovSet = false;
                wroteY = 0f;
                haveViewer = false;
                return;
            }

            FirstPersonCameraModule first;
            // Only the module whose stock position was recorded is moved.
            if (!CameraModuleController.TryGetFirstPersonModule(out first) || first != module) return;

            if (Cfg.FpFovOn.Value)
            {
                first.OverrideFovInstantly(PureCam.FirstPersonFov(Cfg.FpFov.Value));
                fovSet = true;
            }
            else if (fovSet)
            {
                first.CancelFovOverrideInstantly();
                fovSet = false;
            }

            var viewer = first.Viewer;
            if (viewer == null) return;

            float dt = Time.deltaTime;
            var here = viewer.position;
            // Horizontal distance per second from the viewer's x and z movement; moving 0.1 units
            // in 0.02 s gives 5, and the first frame or a zero delta gives 0.
            float step = haveViewer && dt > 0.0001f
                ? Mathf.Min(12f, new Vector2(here.x - lastViewer.x, here.z - lastViewer.z).magnitude / dt)
                : 0f;
            lastViewer = here;
            haveViewer = true;

            speed = Pure.Smooth(speed, step, dt, 0.15f);
            // Phase advances 2.2 radians per second for each unit of speed, kept within 0 to 2π;
            // at speed 5 that is 11 radians per second.
            phase = Mathf.Repeat(phase + speed * dt * 2.2f, Mathf.PI * 2f);

            bool holding = (object)inventory != null && AnyItem(inventory);
            float bob = PureCam.HeadBob(phase, speed,
                Cfg.FpHeadBob.Value ? Cfg.HeadBobAmount.Value : 0f, holding);
            // Changes under 0.0004 are skipped, except that a zero bob after a non-zero write is
            // always written, so the camera settles exactly at stock.
            if (Mathf.Abs(bob - wroteY) < 0.0004f && (bob != 0f || wroteY == 0f)) return;

            // Stock position plus the bob.
            first.SetLocalPosition(stockLocal + new Vector3(0f, bob, 0f));
            wroteY = bob;
        }

        // Looked up by name and called with false.
        static bool AnyItem(object inv)
        {
            if (equipped == null)
                equipped = inv.GetType().GetMethod("GetEffectivelyEquippedItem",
                    BindingFlags.Instance | BindingFlags.Public)
                    ?? throw new MissingMethodException("PlayerInventory.GetEffectivelyEquippedItem not found (game update?)");
            // The result is unboxed as an int; any non-zero value counts as holding an item.
            return (int)equipped.Invoke(inv, noIgnore) != 0;
        }

        void OnWillRender()
        {
            try
            {
                if (!Rt.On || Rt.Guard.IsOff(Name)) return;
                ShowBody();
            }
            catch (Exception e) { Rt.Guard.Run(Name, () => { throw e; }); }
        }

        static PlayerCosmeticsSwitcher LocalSwitcher()
        {
            var info = GameManager.LocalPlayerInfo;
            if ((object)info == null) return null;
            var cos = info.Cosmetics;
            return (object)cos != null ? cos.Switcher : null;
        }

        void ShowBody()
        {
            var inventory = GameManager.LocalPlayerInventory;
            // The body shows only when we entered, the option is on, the camera is in first
            // person, aim is not active and stealth does not hide the local player.
            var sw = entered && Cfg.FpBodyOn.Value
                && CameraModuleController.CurrentModuleType == CameraModuleType.FirstPerson
                && ((object)inventory == null || !inventory.IsInFirstPersonAim)
                && !StealthState.LocalHidden()
                ? LocalSwitcher() : null;
            if (sw == null || !GameManager.LocalPlayerInfo.Movement.IsVisible)
            {
                if (bodyShown) EndBody();
                return;
            }

            // Rescans when the switcher changes, or every half second, to pick up renderers added
            // since the last scan.
            if (sw != scanned || Time.unscaledTime >= nextScan)
            {
                scanned = sw;
                nextScan = Time.unscaledTime + 0.5f;
                Scan(sw);
            }

            foreach (var r in body)
                if (r != null && r.forceRenderingOff) r.forceRenderingOff = false;
            bodyShown = true;
        }

        /// <summary>
        /// The switcher the body list was built from.
        /// </summary>
        PlayerCosmeticsSwitcher scanned;

        void Scan(PlayerCosmeticsSwitcher sw)
        {
            body.Clear();
            if (sw.bodyRenderer != null) body.Add(sw.bodyRenderer);
            if (sw.shoesRenderer != null) body.Add(sw.shoesRenderer);

            int items = GameManager.LayerSettings.ItemsLayer;
            // The true argument includes inactive children, so every renderer under the player's
            // root is collected.
            sw.transform.root.GetComponentsInChildren(true, tmp);
            foreach (var r in tmp)
            {
                if (r == null) continue;
                if (r.gameObject.layer != items) continue;
                if (r.name == "Stealth renderer" || r.name == "Outline renderer") continue;
                // Contains skips body and shoes renderers already added when they also sit on the
                // items layer.
                if (!body.Contains(r)) body.Add(r);
            }
            tmp.Clear();
        }

        // Let the switcher restore the body's visibility.
        void EndBody()
        {
            if (!bodyShown) return;
            bodyShown = false;
            body.Clear();
            // Clearing scanned forces a fresh scan the next time the body is shown.
            scanned = null;
            LocalSwitcher()?.UpdateVisibilityAndActiveRenderFeatures();
        }
    }
    /// <summary>
    /// Reads the scene's fog from RenderSettings without changing it.
    /// </summary>
    internal static class FogRead
    {
        // Non-linear fog reads as 0..1e6; otherwise the band comes from the fog distances.
        public static Vector4 Params()
        {
            bool on = RenderSettings.fog;
            if (on && RenderSettings.fogMode != FogMode.Linear) return new Vector4(0f, 1e6f, 0f, 0f);
            // Fog that is switched off still goes through Pure.FogParams, with on set to false.
            var (a, b) = Pure.FogParams(on, RenderSettings.fogStartDistance, RenderSettings.fogEndDistance);
            return new Vector4(a, b, 0f, 0f);
        }

        // The scene's fog start, end, colour and switch.
        public static (float Start, float End, Color Color, bool HasColor) Scene()
        {
            // HasColor carries the scene's fog switch, not a separate colour flag.
            return (RenderSettings.fogStartDistance, RenderSettings.fogEndDistance,
                RenderSettings.fogColor, RenderSettings.fog);
        }

        public static string Describe()
        {
            // One line with every fog setting, including density and mode, which the other reads
            // leave out.
            return "fog=" + RenderSettings.fog
                + " mode=" + RenderSettings.fogMode
                + " start=" + RenderSettings.fogStartDistance
                + " end=" + RenderSettings.fogEndDistance
                + " density=" + RenderSettings.fogDensity
                + " color=" + RenderSettings.fogColor;
        }
    }
}
