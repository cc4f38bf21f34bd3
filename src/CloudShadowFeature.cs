using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals
{
    /// <summary>
    /// Cloud shadows. A noise density on a world plane at 300 m drifts with
    /// the wind. It is projected along the sun direction onto the depth
    /// buffer and darkens what lies beneath, weighted by the sun's elevation.
    /// </summary>
    internal sealed class CloudShadowFeature : FxFeature
    {
        protected override string ShaderName { get { return "Hidden/SBGVisuals/Clouds"; } }
        protected override ScriptableRenderPassInput Inputs { get { return ScriptableRenderPassInput.Depth; } }
        private static readonly int CloudId = Shader.PropertyToID("_SBG_Cloud");
        private static readonly int SunId = Shader.PropertyToID("_SBG_CloudSun");
        private static readonly int DriftId = Shader.PropertyToID("_SBG_CloudDrift");

        private const float PlaneY = 300f;

        public override string Name { get { return "D3 cloud shadows"; } }
        protected override bool Enabled { get { return Cfg.CloudOn.Value; } }

        // Each client drifts from its own wind poll.
        private Vector2 drift;

        protected override void Tick()
        {
            Vector3 w = Wind.Vector;
            Pure.CloudDrift(w.x, w.z, Wind.Max, Cfg.CloudSpeed.Value, Cfg.WindFollowOn.Value, out float vx, out float vz);
            // Accumulates with scaled delta time, so drift halts when the time scale is zero.
            // Nothing here synchronises it across clients.
            drift += new Vector2(vx, vz) * Time.deltaTime;
        }

        public override void Record(RenderGraph g, ContextContainer fd)
        {
            Light sun = RenderSettings.sun;
            if (sun == null || Mat == null) return;
            var res = fd.Get<UniversalResourceData>();
            TextureHandle depth = res.cameraDepthTexture;
            if (!depth.IsValid()) return;
            var cam = fd.Get<UniversalCameraData>();

            // The shadow sits where the ray toward the sun meets the plane.
            // Elevation reads the sun's own angle.
            Vector3 toSun = -sun.transform.forward;
            // The y of the unit sun vector is the sine of elevation; the clamp keeps Asin defined
            // when rounding pushes it past ±1. A y of 0.5 gives 30 degrees.
            float deg = Mathf.Asin(Mathf.Clamp(toSun.y, -1f, 1f)) * Mathf.Rad2Deg;
            float elev = Pure.SunLevel(deg, sun.intensity, 8f);
            float p = Pure.EffectWeight(Pure.Clamp(Cfg.CloudStrength.Value, 0f, 0.4f, 0f), HazardState.Active() || StealthState.Active()) * elev;
            // Below this weight the pass is skipped entirely.
            if (p <= 0.001f) return;

            SetCommon(g, res.cameraDepthTexture, cam);
            // x carries the inverse of the scale so the shader can multiply; a scale of 120 gives
            // about 0.0083. y is the weight.
            Mat.SetVector(CloudId, new Vector4(1f / Pure.Clamp(Cfg.CloudScale.Value, 40f, 400f, 120f), p, 0f, 0f));
            // w carries the plane height alongside the sun vector.
            Mat.SetVector(SunId, new Vector4(toSun.x, toSun.y, toSun.z, PlaneY));
            Mat.SetVector(DriftId, new Vector4(drift.x, drift.y, 0f, 0f));

            Blit(g, "SBG Cloud shadows", default(TextureHandle), false, 0, res.activeColorTexture, true, res.cameraDepthTexture, default(TextureHandle));
        }
    }
}
