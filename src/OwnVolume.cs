/*
 * Lazily creates one global volume with one profile, shared by post effects such as the lens
 * flare. Comp builds the volume on first call and adds any requested component as inactive.
 * Effects toggle their component's active flag and call Refresh, which enables the volume only
 * while some component is active. Destroy drops everything so the next Comp rebuilds it.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGVisuals
{
    /// <summary>One global DontSave volume + one composite profile, shared by the post effects.</summary>
    internal static class OwnVolume
    {
        private static GameObject go;
        private static VolumeProfile profile;
        private static Volume vol;

        public static T Comp<T>() where T : VolumeComponent
        {
            if (go == null)
            {
                go = new GameObject("SBGVisuals volume") { hideFlags = HideFlags.DontSave };
                UnityEngine.Object.DontDestroyOnLoad(go);
                profile = ScriptableObject.CreateInstance<VolumeProfile>();
                profile.hideFlags = HideFlags.DontSave;
                vol = go.AddComponent<Volume>();
                vol.isGlobal = true;
                // Priority 1500 with full weight; each effect controls strength through its own
                // parameters.
                vol.priority = 1500f;
                vol.weight = 1f;
                vol.sharedProfile = profile;
                // Stays off until Refresh finds an active component.
                vol.enabled = false;
            }
            T c;
            if (!profile.TryGet<T>(out c))
            {
                // Added with no parameters overridden and inactive, so merely fetching a component
                // changes nothing on screen.
                c = profile.Add<T>(false);
                c.active = false;
            }
            return c;
        }

        public static void Refresh()
        {
            if (vol == null || profile == null) return;
            bool any = false;
            // Stops at the first active component.
            foreach (VolumeComponent c in profile.components)
                if (c != null && c.active) { any = true; break; }
            vol.enabled = any;
        }

        /// <summary>Switch one effect off without clearing the shared components' other settings too.</summary>
        public static void Deactivate<T>() where T : VolumeComponent
        {
            T c;
            // Never creates the volume; with none built it only runs Refresh, which then returns.
            if (profile != null && profile.TryGet<T>(out c)) c.active = false;
            Refresh();
        }

        /// <summary>
        /// References are cleared at once, so Comp rebuilds even before Unity's deferred destroy
        /// completes.
        /// </summary>
        public static void Destroy()
        {
            if (go != null) UnityEngine.Object.Destroy(go);
            if (profile != null) UnityEngine.Object.Destroy(profile);
            go = null;
            profile = null;
            vol = null;
        }
    }
}
