/*
 * Fades a screen-space lens flare on the shared OwnVolume according to where the sun disc sits in
 * view and how high it stands. Each tick computes a target intensity, eases toward it, and then
 * either deactivates the component or writes intensity and tint. It then refreshes the volume's
 * enabled state.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals
{
    internal sealed class FlareFeature : Feature
    {
        private float cur;
        public override string Name { get { return "C7 lens flare"; } }
        protected override bool Enabled { get { return Cfg.FlareOn.Value; } }

        protected override void Apply() { }
        protected override void Restore()
        {
            cur = 0f;
            OwnVolume.Deactivate<ScreenSpaceLensFlare>();
        }

        protected override void Tick()
        {
            Light sun = RenderSettings.sun;
            Camera cam = GameManager.Camera;
            float target = 0f;
            if (sun != null && cam != null && !HazardState.Active())
            {
                Vector3 dir = Tod.DiscDirection(sun);
                // Projects a point 1000 units along the sun direction, so its viewport position
                // tells whether the sun is on screen.
                Vector3 vp = cam.WorldToViewportPoint(cam.transform.position + dir * 1000f);
                // Elevation in degrees from the vertical component: dir.y 0.5 gives 30°.
                float elevation = Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f)) * Mathf.Rad2Deg;
                target = PureCam.FlareIntensity(Cfg.FlareStrength.Value, elevation, Pure.SunVisibility(vp.x, vp.y, vp.z));
            }
            // Smoothed with a 0.4 time constant on unscaled time, so pausing does not freeze the
            // fade.
            cur = PureCam.Ease(cur, target, Time.unscaledDeltaTime, 0.4f);

            ScreenSpaceLensFlare lf = OwnVolume.Comp<ScreenSpaceLensFlare>();
            // Below this threshold the component is switched off rather than left at a tiny
            // intensity.
            if (cur <= 0.001f)
            {
                lf.active = false;
                OwnVolume.Refresh();
                return;
            }
            lf.intensity.Override(cur);
            // Tint lies 60% of the way from white to the sun's color.
            lf.tintColor.Override(sun != null ? Color.Lerp(Color.white, sun.color, 0.6f) : Color.white);
            lf.active = true;
            OwnVolume.Refresh();
        }
    }
}
