/*
 * Switches the game's orbit camera on and off from a key flag. Each Tick consumes the flag, checks
 * the location rules in Allowed and the player state in Busy, then asks the camera controller to
 * transition. The entered field records that this feature put the camera into orbit, so Leave only
 * undoes its own entry.
 */
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGVisuals
{
    // The game's own Camera Orbit, entered on a key. At the driving range always; after
    // your hole too when photo-after-hole is on.
    sealed class PhotoFeature : Feature
    {
        /// <summary>
        /// Set by the key handling elsewhere; read and cleared in Tick.
        /// </summary>
        public static volatile bool KeyPressed;
        bool entered;
        public override string Name => "D3 photo mode"; protected override bool Enabled => Cfg.PhotoModeOn.Value;
        /// <summary>
        /// Apply does nothing; all the work is done in Tick.
        /// </summary>
        protected override void Apply() { }
        protected override void Restore() { Leave(); }

        static bool Allowed()
        {
            if (SingletonBehaviour<DrivingRangeManager>.HasInstance) return PureCam.PhotoAllowed(true, false, false, false, Cfg.PhotoAfterHole.Value);
            if (!Cfg.PhotoAfterHole.Value) return false;
            PlayerGolfer g = GameManager.LocalPlayerAsGolfer;
            PlayerSpectator s = GameManager.LocalPlayerAsSpectator;
            // With no local golfer or spectator, photo mode is not allowed away from the driving
            // range.
            if (g == null || s == null) return false;
            return PureCam.PhotoAllowed(false, s.IsSpectating, g.MatchResolution == PlayerMatchResolution.Won, MatchSetupMenu.CurrentGameMode == GameMode.Match, true);
        }

        static bool Busy()
        {
            PlayerGolfer g = GameManager.LocalPlayerAsGolfer;
            PlayerInfo info = GameManager.LocalPlayerInfo;
            // A missing golfer or player info counts as busy, so entry is refused.
            if (g == null || info == null) return true;
            return g.IsAimingSwing || g.IsChargingSwing || g.IsSwinging || info.ActiveGolfCartSeat.IsValid();
        }

        protected override void Tick()
        {
            CameraModuleType t = CameraModuleController.CurrentModuleType;
            if (entered && t != CameraModuleType.CameraOrbit) entered = false; // the game pulled us out (mode switch, hole exit)
            bool allowed = Allowed();
            if (KeyPressed)
            {
                KeyPressed = false;
                // A key press while entered always leaves, even if photo mode is no longer
                // allowed.
                if (entered) { Leave(); Keys.Show("Photo mode: off"); }
                else if (!allowed) Keys.Show("Photo mode: not here (driving range" + (Cfg.PhotoAfterHole.Value ? " or after your hole" : "") + " only)");
                else if (t != CameraModuleType.Player || CameraModuleController.IsTransitioning || Busy()) Keys.Show("Photo mode: not right now");
                else { CameraModuleController.TransitionTo(CameraModuleType.CameraOrbit); entered = true; Keys.Show("Photo mode: on"); }
            }
            // Leave as soon as photo mode is no longer allowed here.
            if (entered && !allowed) { Leave(); Keys.Show("Photo mode: off"); }
        }

        void Leave()
        {
            if (!entered) return;
            entered = false;
            // The camera is sent back to Player only if it is still in orbit, so a mode the game
            // has already switched to is left alone.
            if (CameraModuleController.CurrentModuleType == CameraModuleType.CameraOrbit) CameraModuleController.TransitionTo(CameraModuleType.Player);
        }
    }
}
