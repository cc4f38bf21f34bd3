/*
 * Drives one depth-of-field override for two camera situations: a photo lens when the camera
 * module is Photo, and a tilt-shift look when it is Overview. Update runs at most once per frame.
 * It eases a shared focus distance and a blend weight, and builds the global volume through Ensure
 * only once the weight rises or the volume already exists. Off destroys the volume and zeroes the
 * weight. The two features in PhotoDofFeature.cs call Update every tick and Off on restore.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals
{
    internal static class DofVolume
    {
        /// <summary>
        /// Includes Static, so PlayerPos can find a static property and read it with a null target.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        private static GameObject go;
        private static VolumeProfile profile;
        private static Volume vol;
        private static DepthOfField dof;
        private static PropertyInfo localInfo;
        /// <summary>
        /// Focus distance carried across frames; it starts at 50 and is held when no target can be
        /// measured.
        /// </summary>
        private static float focus = 50f;
        /// <summary>
        /// Blend weight from 0 to 1, shared by both looks.
        /// </summary>
        private static float weight;
        /// <summary>
        /// Both features call Update each tick, so this guard stops the easing from advancing twice
        /// in one frame.
        /// </summary>
        private static int lastFrame = -1;

        private static bool TiltWanted { get { return Rt.On && Cfg.TiltOn.Value && Cfg.TiltStrength.Value > 0f; } }
        private static bool PhotoWanted { get { return Rt.On && Cfg.PhotoDofOn.Value && Cfg.PhotoDofStrength.Value > 0f; } }
        public static bool Used { get { return TiltWanted || PhotoWanted; } }

        private static bool PlayerPos(out Vector3 pos)
        {
            pos = default(Vector3);
            // The reflection lookup is cached after the first success; if the property is absent
            // the exception leaves Update.
            if (localInfo == null)
                localInfo = typeof(GameManager).GetProperty("LocalPlayerInfo", Any)
                    ?? throw new MissingMemberException("GameManager.LocalPlayerInfo not found (game update?)");
            Component info = localInfo.GetValue(null) as Component;
            if (info == null) return false;
            pos = info.transform.position;
            return true;
        }

        public static void Update()
        {
            if (Time.frameCount == lastFrame) return;
            lastFrame = Time.frameCount;
            Camera cam = GameManager.Camera;
            bool blocked = HazardState.Active();
            // A missing camera or an active hazard yields _None_, so want stays 0 and the weight
            // fades out, or drops to 0 at once when blocked.
            CameraModuleType module = cam != null && !blocked ? CameraModuleController.CurrentModuleType : CameraModuleType._None_;
            float want = 0f, tgtLen = 50f, tgtAp = 5.6f, tgtFoc = focus;
            if (module == CameraModuleType.Photo && PhotoWanted)
            {
                want = 1f;
                tgtLen = 100f;
                // Aperture falls as strength rises: strength 1 gives f/4 and strength 2 gives f/2;
                // the clamp keeps it between 1 (strength 4) and 80 (strength 0.05).
                tgtAp = 4f / Mathf.Clamp(Cfg.PhotoDofStrength.Value, 0.05f, 4f);
                if (Cfg.PhotoFocusDistance.Value > 0f) tgtFoc = Cfg.PhotoFocusDistance.Value;
                else { Vector3 p; tgtFoc = PlayerPos(out p) ? Vector3.Distance(cam.transform.position, p) : focus; } // no player: hold
            }
            else if (module == CameraModuleType.Overview && TiltWanted)
            {
                want = 1f;
                tgtLen = 300f;
                // Strength 1 gives aperture 2, so blur is stronger than the photo lens at the same
                // strength; the range is 0.5 to 40.
                tgtAp = 2f / Mathf.Clamp(Cfg.TiltStrength.Value, 0.05f, 4f);
                Transform t = cam.transform;
                // Focus is taken where the view ray meets the player's height, with 200 and 1500
                // passed as bounds; without a player it is 200.
                Vector3 p; tgtFoc = PlayerPos(out p)
                    ? PureCam.RayPlaneDistance(t.position.y, t.forward.y, p.y, 200f, 1500f) : 200f; // player level
            }
            if (want > 0f)
            {
                // Frame-rate independent smoothing: at 60 fps (dt ≈ 0.0167) the factor is about
                // 0.095 of the gap per frame. Focus is left frozen while no look is wanted.
                focus = Mathf.Lerp(focus, tgtFoc, 1f - Mathf.Exp(-6f * Time.unscaledDeltaTime));
            }
            // Moves at 1/0.6 per second, so a full fade in or out takes 0.6 s of unscaled time; a
            // hazard cuts it to 0 immediately.
            weight = blocked ? 0f : Mathf.MoveTowards(weight, want, Time.unscaledDeltaTime / 0.6f);
            // Nothing to show and nothing built yet, so no volume is created.
            if (weight <= 0f && go == null) return;
            Ensure();
            // During a fade-out the last lens values are kept, so the blur dims without its shape
            // jumping.
            if (want > 0f)
            {
                float f = focus, l = tgtLen, a = tgtAp;
                // Only copies are clamped; the stored focus keeps its eased value.
                PureCam.DofClamp(ref f, ref l, ref a);
                dof.focusDistance.Override(f);
                dof.focalLength.Override(l);
                dof.aperture.Override(a);
            }
            // The component, the weight and the enabled flag all follow weight, so the volume
            // costs nothing once fully faded.
            dof.active = weight > 0f;
            vol.weight = weight;
            vol.enabled = weight > 0f;
        }

        private static void Ensure()
        {
            if (go != null) return;
            go = new GameObject("SBGVisuals lens volume") { hideFlags = HideFlags.DontSave };
            UnityEngine.Object.DontDestroyOnLoad(go);
            profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.hideFlags = HideFlags.DontSave;
            vol = go.AddComponent<Volume>();
            vol.isGlobal = true;
            // One above the shared OwnVolume's 1500, so this volume is blended after it.
            vol.priority = 1501f;
            vol.weight = 0f;
            vol.sharedProfile = profile;
            vol.enabled = false;
            // Added with no parameters overridden; Update overrides focus, focal length and
            // aperture itself.
            dof = profile.Add<DepthOfField>(false);
            dof.mode.Override(DepthOfFieldMode.Bokeh);
            dof.active = false;
        }

        /// <summary>
        /// Destroy is deferred by Unity, but the references are cleared at once so the next Ensure
        /// builds a fresh volume.
        /// </summary>
        public static void Off()
        {
            weight = 0f;
            if (go != null) UnityEngine.Object.Destroy(go);
            if (profile != null) UnityEngine.Object.Destroy(profile);
            go = null;
            profile = null;
            vol = null;
            dof = null;
        }
    }
}
