/*
 * Lets the local player switch the camera into the Photo camera module with a hotkey, but only
 * where Allowed agrees: on the driving range, or in a match when the after-hole setting is on and
 * PureCam.PhotoAllowed accepts the player's spectating, submitted-result and stroke-mode state.
 * Tick consumes the static KeyPressed flag, which is set outside this class, and either enters,
 * refuses with a message through Keys.Show, or leaves. It also leaves on its own once Allowed
 * turns false. Apply does nothing, and Restore only leaves.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace SBGVisuals
{
    internal sealed class PhotoFeature : Feature
    {
        public override string Name { get { return "D3 photo mode"; } }
        protected override bool Enabled { get { return Cfg.PhotoModeOn.Value; } }
        /// <summary>
        /// Tick reads and clears it, so each press is acted on at most once.
        /// </summary>
        public static volatile bool KeyPressed;

        /// <summary>
        /// True only while the camera is in Photo because this feature put it there; Tick clears it
        /// if the module changed by other means, so Leave never moves a camera it did not set.
        /// </summary>
        private bool entered;

        /// <summary>
        /// Outside the driving range, a missing golfer or spectator, or the after-hole setting
        /// being off, gives false before PureCam is asked.
        /// </summary>
        static bool Allowed()
        {
            if (SingletonBehaviour<DrivingRangeManager>.HasInstance)
                return PureCam.PhotoAllowed(true, false, false, false, Cfg.PhotoAfterHole.Value);
            if (!Cfg.PhotoAfterHole.Value) return false;
            var g = GameManager.LocalPlayerAsGolfer;
            var s = GameManager.LocalPlayerAsSpectator;
            if (g is null || s is null) return false;
            return PureCam.PhotoAllowed(false, s.IsSpectating, g.MatchResolution == PlayerMatchResolution.Submitted,
                MatchSetupMenu.CurrentGameMode == GameMode.Stroke, true);
        }

        static bool Busy()
        {
            var g = GameManager.LocalPlayerAsGolfer;
            var pi = GameManager.LocalPlayerInfo;
            // A missing player counts as busy, so entry is refused rather than attempted.
            if (g is null || pi is null) return true;
            return g.IsAimingSwing || g.IsChargingSwing || g.IsSwinging || pi.ActiveGolfCartSeat.IsValid();
        }

        protected override void Apply() { }

        protected override void Restore() { Leave(); }

        protected override void Tick()
        {
            var mt = CameraModuleController.CurrentModuleType;
            if (entered && mt != CameraModuleType.Photo) entered = false;

            // Computed once, so the key branch and the automatic exit below judge the same state
            // this frame.
            bool allowed = Allowed();

            if (KeyPressed)
            {
                KeyPressed = false;
                if (entered) { Leave(); Keys.Show("Photo mode: off"); }
                else if (!allowed)
                    Keys.Show("Photo mode: not here (driving range" + (Cfg.PhotoAfterHole.Value ? " or after your hole" : "") + " only)");
                else if (mt != CameraModuleType.Pure || CameraModuleController.IsTransitioning || Busy())
                    Keys.Show("Photo mode: not right now");
                else
                {
                    CameraModuleController.TransitionTo(CameraModuleType.Photo);
                    entered = true;
                    Keys.Show("Photo mode: on");
                }
            }

            // Leaves on its own when conditions change, even without a key press.
            if (entered && !allowed) { Leave(); Keys.Show("Photo mode: off"); }
        }

        private void Leave()
        {
            // Makes Leave harmless to call twice, as Restore does when photo mode was never
            // entered.
            if (!entered) return;
            entered = false;
            if (CameraModuleController.CurrentModuleType == CameraModuleType.Photo)
                CameraModuleController.TransitionTo(CameraModuleType.Pure);
        }
    }
}
