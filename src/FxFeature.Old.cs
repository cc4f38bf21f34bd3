/*
 * Full-screen effects that draw onto the game camera's colour through URP's render graph. Each
 * FxFeature registers itself with FxHost when constructed. Apply builds the material and pass once
 * FxHost reports its shaders Ready, then sets Active, which FxHost checks before enqueueing the
 * pass for each camera render. The pass calls Record, where OutlineFeature and GodRaysFeature read
 * config, call SetCommon to upload fog and texel-size constants, and add raster passes through
 * Blit. Restore only clears Active, while Dispose drops the pass and destroys the material.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

// An earlier copy of FxFeature, OutlineFeature and GodRaysFeature; the build uses the ones in FxHost.cs.
namespace SBGVisuals
{
    // The shared mechanics of a full-screen effect. Its shader comes from
    // sbgvisuals.bundle; a missing or unsupported shader throws with a message.
    internal abstract class FxFeature : Feature
    {
        protected abstract string ShaderName { get; }
        protected abstract ScriptableRenderPassInput Inputs { get; }
        public abstract void Record(RenderGraph g, ContextContainer fd);
        /// <summary>
        /// Effects run before transparents by default, so transparent objects draw over them;
        /// FxPass copies this value into its renderPassEvent when it is built.
        /// </summary>
        public virtual RenderPassEvent Event => RenderPassEvent.BeforeRenderingTransparents;

        /// <summary>
        /// FxHost reads Active for each camera render and enqueues only features that are Active
        /// and have a Pass.
        /// </summary>
        public bool Active;
        public ScriptableRenderPass Pass;

        protected static readonly int FogId = Shader.PropertyToID("_SBG_Fog");
        protected static readonly int TexelId = Shader.PropertyToID("_SBG_Texel");
        protected Material Mat;
        /// <summary>
        /// Holds the width chosen by the last SetCommon, so Record must call SetCommon before
        /// reading it; OutlineFeature scales its line width by it.
        /// </summary>
        protected int DepthW;
        /// <summary>
        /// Scale (1,1) and offset (0,0), so Blitter covers the whole source.
        /// </summary>
        static readonly Vector4 Whole = new Vector4(1, 1, 0, 0);
        /// <summary>
        /// Set by the first SetCommon, so the size line is logged once per instance.
        /// </summary>
        bool sizeLogged;

        protected FxFeature()
        {
            // Registering here means FxHost checks every constructed feature before enqueueing and
            // disposes it in Shutdown, even one that was never applied.
            FxHost.Register(this);
        }

        protected override void Apply()
        {
            // A failed bundle load surfaces as an exception carrying the host's reason. While the
            // bundle is still loading, the feature just stays inactive.
            if (FxHost.Status == FxHost.State.Failed) throw new InvalidOperationException(FxHost.FailReason);
            if (FxHost.Status != FxHost.State.Ready) { Active = false; return; }
            // The material and pass are built once and then reused. Dispose nulls Mat, so a later
            // Apply builds both again.
            if (Mat == null)
            {
                Shader s = FxHost.Get(ShaderName);
                // Unity's object bool test catches the null that FxHost.Get returns for an unknown
                // name.
                if (!s) throw new InvalidOperationException("shader " + ShaderName + " is not in sbgvisuals.bundle");
                if (!s.isSupported) throw new InvalidOperationException("shader " + ShaderName + " is not supported on this GPU/API");
                Mat = new Material(s) { hideFlags = HideFlags.HideAndDontSave };
                Pass = new FxPass(this, Inputs);
            }
            Active = true;
        }

        protected override void Restore()
        {
            Active = false;
        }

        public void Dispose()
        {
            Active = false;
            Pass = null;
            if (Mat) { UnityEngine.Object.Destroy(Mat); Mat = null; }
        }

        protected void SetCommon(RenderGraph g, TextureHandle depth, UniversalCameraData cd)
        {
            Mat.SetVector(FogId, FogRead.Params());
            // The camera target gives the fallback size, clamped to at least 1 so the reciprocals
            // below never divide by zero.
            int w = Math.Max(1, cd.cameraTargetDescriptor.width);
            int h = Math.Max(1, cd.cameraTargetDescriptor.height);
            try
            {
                // the REAL depth texture size, read straight off the render
                // graph, not whatever our guesses at cameraData happen to be.
                TextureDesc d = g.GetTextureDesc(depth);
                // The depth size is taken only when both sides are positive; a zero size or a
                // throw from GetTextureDesc keeps the camera-target fallback.
                if (d.width > 0 && d.height > 0) { w = d.width; h = d.height; }
            }
            catch (Exception) { }
            DepthW = w;
            // For example, a 1920x1080 depth texture gives (1/1920, 1/1080, 1920, 1080), which is
            // about (0.00052, 0.00093, 1920, 1080).
            Mat.SetVector(TexelId, new Vector4(1f / w, 1f / h, w, h));
            if (!sizeLogged)
            {
                sizeLogged = true;
                Rt.Log.LogInfo(Name + ": depth texture " + w + "x" + h
                    + ", camera target " + cd.cameraTargetDescriptor.width + "x" + cd.cameraTargetDescriptor.height
                    + ", screen " + cd.camera.pixelWidth + "x" + cd.camera.pixelHeight);
            }
        }

        // A half-resolution color target for an effect's intermediates, with
        // no depth, stencil or MSAA.
        protected static RenderTextureDescriptor HalfRes(UniversalCameraData cd, GraphicsFormat fmt)
        {
            RenderTextureDescriptor d = cd.cameraTargetDescriptor;
            // Integer halving, kept at least 1: a width of 1921 becomes 960 and a width of 1 stays
            // 1.
            d.width = Math.Max(1, d.width / 2);
            d.height = Math.Max(1, d.height / 2);
            d.stencilFormat = GraphicsFormat.None;
            d.depthStencilFormat = GraphicsFormat.None;
            d.depthBufferBits = 0;
            d.msaaSamples = 1;
            d.graphicsFormat = fmt;
            return d;
        }

        /// <summary>
        /// Adds one raster pass that draws shader pass shaderPass of Mat full-screen into dst. With
        /// hasSrc, src is declared read and bound by Blitter; without it, only the material's own
        /// inputs feed the shader. blendIntoDst keeps dst's contents (ReadWrite) so the shader can
        /// blend over them, while WriteAll lets the graph discard them. Depth, and extra when
        /// valid, are declared read so the graph keeps them alive for this pass.
        /// </summary>
        protected void Blit(RenderGraph g, string name, TextureHandle src, bool hasSrc, int shaderPass,
            TextureHandle dst, bool blendIntoDst, TextureHandle depth, TextureHandle extra = default)
        {
            using (IRasterRenderGraphBuilder b = g.AddRasterRenderPass<FxPassData>(name, out FxPassData d))
            {
                // The render function runs later, when the graph executes, so it uses only what is
                // copied into the pass data here.
                d.Mat = Mat;
                d.Src = src;
                d.ShaderPass = shaderPass;
                if (hasSrc) b.UseTexture(src, AccessFlags.Read);
                b.UseTexture(depth, AccessFlags.Read);
                if (extra.IsValid()) b.UseTexture(extra, AccessFlags.Read);
                b.SetRenderAttachment(dst, 0, blendIntoDst ? AccessFlags.ReadWrite : AccessFlags.WriteAll);
                // Culling is disabled so the render graph keeps the pass even when it finds no
                // later reader of dst.
                b.AllowPassCulling(false);
                if (hasSrc)
                    b.SetRenderFunc((FxPassData d2, RasterGraphContext c) =>
                        Blitter.BlitTexture(c.cmd, d2.Src, Whole, d2.Mat, d2.ShaderPass));
                else
                    b.SetRenderFunc((FxPassData d2, RasterGraphContext c) =>
                        Blitter.BlitTexture(c.cmd, Whole, d2.Mat, d2.ShaderPass));
            }
        }
    }

    // =====================================================================
    // Outlines: an edge detect over the depth texture, drawn onto the
    // camera colour and faded out with distance.
    // =====================================================================
    internal sealed class OutlineFeature : FxFeature
    {
        public override string Name => "B1 outlines";
        protected override bool Enabled => Cfg.OutlineOn.Value;
        protected override string ShaderName => "Hidden/SBGVisuals/Outline";
        protected override ScriptableRenderPassInput Inputs =>
            ScriptableRenderPassInput.Depth;

        static readonly int LineId = Shader.PropertyToID("_SBG_Line");
        static readonly int FadeId = Shader.PropertyToID("_SBG_LineFade");
        static readonly int ColorId = Shader.PropertyToID("_SBG_LineColor");

        public override void Record(RenderGraph g, ContextContainer fd)
        {
            // The configured strength is clamped to 0..1 and then weighted by EffectWeight,
            // together with whether hazard or stealth state is active.
            float strength = Pure.EffectWeight(Pure.Clamp(Cfg.OutlineStrength.Value, 0f, 1f, 0f),
                HazardState.Active() || StealthState.Active());
            // A near-zero strength or a missing material skips the pass entirely.
            if (strength <= 0.001f || !Mat) return;
            UniversalResourceData res = fd.Get<UniversalResourceData>();
            UniversalCameraData cd = fd.Get<UniversalCameraData>();
            if (!res.cameraDepthTexture.IsValid()) return;
            // SetCommon has to run first because it sets DepthW, which the line-width calculation
            // below uses.
            SetCommon(g, res.cameraDepthTexture, cd);
            float fadeEnd = Pure.Clamp(Cfg.OutlineFadeEnd.Value, 10f, 400f, 90f);
            // Packs the strength, the line width in texels from OutlineTexels, a fixed 0.04, and a
            // crease value of 0.2 (0 turns creases off).
            Mat.SetVector(LineId, new Vector4(strength,
                Pure.OutlineTexels(Pure.Clamp(Cfg.OutlineWidth.Value, 0.5f, 3f, 1f), DepthW, cd.camera.pixelWidth),
                0.04f, Cfg.OutlineCreases.Value ? 0.2f : 0f));
            // The fade runs from a third of the end distance to the end distance; the default of
            // 90 gives 30 to 90.
            Mat.SetVector(FadeId, new Vector4(fadeEnd / 3f, fadeEnd, 0, 0));
            Mat.SetVector(ColorId, new Vector4(0.04f, 0.035f, 0.05f, 1f));
            // No source and shader pass 0, blended into the active colour with the depth texture
            // declared read.
            Blit(g, "SBG Outlines", default, false, 0, res.activeColorTexture, true, res.cameraDepthTexture);
        }
    }

    // =====================================================================
    // Volumetric god rays: a half-res radial blur of the opaque copy
    // toward the sun, tinted with the sun's colour and added onto the
    // camera colour.
    // =====================================================================
    internal sealed class GodRaysFeature : FxFeature
    {
        public override string Name => "B2 god rays";
        protected override bool Enabled => Cfg.RaysOn.Value;
        protected override string ShaderName => "Hidden/SBGVisuals/GodRays";
        protected override ScriptableRenderPassInput Inputs =>
            ScriptableRenderPassInput.Depth | ScriptableRenderPassInput.Color;

        static readonly int SunId = Shader.PropertyToID("_SBG_Sun");
        static readonly int RayId = Shader.PropertyToID("_SBG_Ray");
        static readonly int ColId = Shader.PropertyToID("_SBG_RayColor");

        public override void Record(RenderGraph g, ContextContainer fd)
        {
            Light sun = RenderSettings.sun;
            // With no sun light or no material, no rays are drawn.
            if (!sun || !Mat) return;
            UniversalResourceData res = fd.Get<UniversalResourceData>();
            UniversalCameraData cd = fd.Get<UniversalCameraData>();
            if (!res.cameraDepthTexture.IsValid() || !res.cameraOpaqueTexture.IsValid()) return;
            Camera cam = cd.camera;
            // Projects a point 1000 units out along the sun's disc direction to get the sun's
            // viewport position; SunVisibility turns that position into a weight that scales the
            // intensity.
            Vector3 vp = cam.WorldToViewportPoint(cam.transform.position + Tod.DiscDirection(sun) * 1000f);
            float vis = Pure.SunVisibility(vp.x, vp.y, vp.z);
            float strength = Pure.EffectWeight(Pure.Clamp(Cfg.RaysIntensity.Value, 0f, 1f, 0f) * vis,
                HazardState.Active() || StealthState.Active());
            if (strength <= 0.001f) return;
            SetCommon(g, res.cameraDepthTexture, cd);
            // On APIs whose UV origin is at the top, y is flipped so the shader's UV matches the
            // viewport point.
            float uv = UnityEngine.SystemInfo.graphicsUVStartsAtTop ? 1f - vp.y : vp.y;
            // Low gives 16 blur steps, High gives 32, and any other value gives 24.
            int steps = Cfg.RaysQ.Value == FxQuality.Low ? 16 : Cfg.RaysQ.Value == FxQuality.High ? 32 : 24;
            Mat.SetVector(SunId, new Vector4(vp.x, uv, steps, 0.9f));
            Mat.SetVector(RayId, new Vector4(0.95f, 0.35f, 0, 0));
            Color c = sun.color * sun.intensity;
            // Ray colour is the sun colour times its intensity times 0.6 of the strength; a white
            // sun of intensity 2 at strength 1 gives 1.2 per channel.
            float s = strength * 0.6f;
            Mat.SetVector(ColId, new Vector4(c.r * s, c.g * s, c.b * s, 0));
            // A half-resolution single-channel float mask, bilinear and clamped. It holds the
            // blurred rays until composite and needs no clear, because the blur writes it with
            // WriteAll.
            TextureHandle mask = UniversalRenderer.CreateRenderGraphTexture(g,
                HalfRes(cd, GraphicsFormat.R16_SFloat), "_SBGRays", clear: false,
                filterMode: FilterMode.Bilinear, wrapMode: TextureWrapMode.Clamp);
            // Pass 0 blurs the opaque copy into the mask, then pass 1 reads the mask and blends it
            // onto the active colour, so these two calls must stay in this order.
            Blit(g, "SBG God rays blur", res.cameraOpaqueTexture, true, 0, mask, false, res.cameraDepthTexture);
            Blit(g, "SBG God rays composite", mask, true, 1, res.activeColorTexture, true, res.cameraDepthTexture);
        }
    }

}
