/*
 * Adds screen-space reflections for the water renderers that SsrMask collects. Tick lets SsrMask
 * refresh its renderer list. When strength and inputs allow, Record sets the shader parameters and
 * then records three passes. It draws those renderers into a cleared half-resolution mask with
 * material pass 2. It traces reflections from the opaque copy into a half-resolution float texture
 * with pass 0, then composites that onto the active colour with pass 1. Apply rejects a material
 * that lacks the mask pass, and Restore clears SsrMask's state.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals
{
    // =====================================================================
    // Screen-space reflections (v0.4.0). The water renderers SsrMask
    // collects are drawn into a half-res mask; a raymarch then traces
    // reflections off the opaque copy where the mask is set, and the result
    // is blended onto the camera colour.
    // =====================================================================
    internal sealed class SsrFeature : FxFeature
    {
        public override string Name => "B3 SSR";
        protected override bool Enabled => Cfg.SsrOn.Value;
        protected override string ShaderName => "Hidden/SBGVisuals/SSR";
        protected override ScriptableRenderPassInput Inputs =>
            ScriptableRenderPassInput.Depth | ScriptableRenderPassInput.Color;

        static readonly int SsrId = Shader.PropertyToID("_SBG_Ssr");
        static readonly int Ssr2Id = Shader.PropertyToID("_SBG_Ssr2");
        static readonly int MixId = Shader.PropertyToID("_SBG_SsrMix");
        static readonly int MaskId = Shader.PropertyToID("_SBG_SsrMask");

        /// <summary>
        /// Cached water-plane data. planesFrame starts at -100 so the frame check in Record passes
        /// on the very first call.
        /// </summary>
        float[] planes = new float[0];
        int planesFrame = -100;

        protected override void Tick()
        {
            SsrMask.Tick();
        }

        // A bundle built before 0.4.0 has the raymarch pass but not the mask
        // pass; that throws with the build step to run.
        protected override void Apply()
        {
            base.Apply();
            // Pass index 2 is the mask pass drawn in Record, so a material with fewer than three
            // passes cannot produce the mask.
            if (Mat && Mat.passCount < 3)
                throw new InvalidOperationException("sbgvisuals.bundle has no SSR mask pass (built before 0.4.0): "
                    + "run scripts/build-shaders.ps1. Reflections stay off.");
        }

        protected override void Restore()
        {
            base.Restore();
            SsrMask.Clear();
        }

        public override void Record(RenderGraph g, ContextContainer fd)
        {
            float strength = Pure.EffectWeight(Pure.Clamp(Cfg.SsrStrength.Value, 0f, 1f, 0f),
                HazardState.Active() || StealthState.Active());
            // A strength at or below 0.001 counts as off, so no passes are recorded.
            if (strength <= 0.001f || !Mat || !SsrMask.Ready) return;
            UniversalResourceData res = fd.Get<UniversalResourceData>();
            UniversalCameraData cd = fd.Get<UniversalCameraData>();
            if (!res.cameraDepthTexture.IsValid() || !res.cameraOpaqueTexture.IsValid()) return;
            // the water planes are re-read every 30th frame
            if (Time.frameCount - planesFrame > 30)
            {
                // If the global array is unset, the previously cached planes are kept rather than
                // replaced with null.
                planes = Shader.GetGlobalFloatArray("_SSPR_PLANES") ?? planes;
                planesFrame = Time.frameCount;
            }
            float ch = Pure.WaterPlaneHeight(planes, cd.camera.transform.position.y);
            SetCommon(g, res.cameraDepthTexture, cd);
            // The quality setting maps to raymarch step counts: High gives 24, Medium 16, and any
            // other value 8.
            int steps = Cfg.SsrQ.Value == FxQuality.High ? 24 : Cfg.SsrQ.Value == FxQuality.Medium ? 16 : 8;
            float range = Pure.Clamp(Cfg.SsrDistance.Value, 5f, 100f, 25f);
            Mat.SetVector(SsrId, new Vector4(steps, range, 0.6f, ch));
            Mat.SetVector(Ssr2Id, new Vector4(3f, 40f, 120f, 0));
            Mat.SetVector(MixId, new Vector4(strength, 0, 0, 0));

            TextureHandle mask = UniversalRenderer.CreateRenderGraphTexture(g,
                HalfRes(cd, GraphicsFormat.R8_UNorm), "_SBGSsrMask",
                clear: true, filterMode: FilterMode.Bilinear, wrapMode: TextureWrapMode.Clamp);
            // The mask's clear on creation leaves zero wherever no water renderer is drawn, which
            // limits the trace to water pixels.
            using (IRasterRenderGraphBuilder b = g.AddRasterRenderPass<SsrMaskPassData>("SBG SSR mask", out SsrMaskPassData d))
            {
                d.Mat = Mat;
                d.Rend = SsrMask.DrawRenderers;
                d.Sub = SsrMask.DrawSub;
                d.Count = SsrMask.DrawCount;
                b.UseTexture(res.cameraDepthTexture, AccessFlags.Read);
                b.SetRenderAttachment(mask, 0, AccessFlags.Write);
                b.SetGlobalTextureAfterPass(mask, MaskId); // the trace pass below, same frame
                // Culling is disabled so the mask draw runs even when the graph sees no direct
                // reader of its attachment.
                b.AllowPassCulling(false);
                b.SetRenderFunc((SsrMaskPassData d2, RasterGraphContext c) =>
                {
                    for (int i = 0; i < d2.Count; i++)
                    {
                        Renderer r = d2.Rend[i];
                        // The Unity null check skips renderers destroyed since collection. Count,
                        // not the array length, bounds the loop, and Sub gives each renderer's
                        // submesh index.
                        if (r && r.enabled)
                            c.cmd.DrawRenderer(r, d2.Mat, d2.Sub[i], 2);
                    }
                });
            }

            TextureHandle reflect = UniversalRenderer.CreateRenderGraphTexture(g,
                HalfRes(cd, GraphicsFormat.R16G16B16A16_SFloat), "_SBGSsr",
                clear: false, filterMode: FilterMode.Bilinear, wrapMode: TextureWrapMode.Clamp);
            // The trace pass (shader pass 0) samples the opaque copy with depth and the mask, and
            // writes into the half-resolution reflection texture.
            Blit(g, "SBG SSR trace", res.cameraOpaqueTexture, true, 0, reflect, false, res.cameraDepthTexture, mask);
            // The composite pass (shader pass 1) blends the reflections onto the camera's active
            // colour using the strength in MixId.
            Blit(g, "SBG SSR composite", reflect, true, 1, res.activeColorTexture, true, res.cameraDepthTexture);
        }
    }
}
