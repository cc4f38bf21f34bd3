// Stand-in for the HTrace AO asset (HTraceAO.Rendering.*): its volume component with the
// parameters the plug-in overrides, and its renderer feature holding a private gbuffer pass that
// reads the camera depth.
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace HTraceAO.Rendering.Shared.Globals
{
    public enum AmbientOcclusionMode { Gtao = 1 }
    public enum URPInjectionPoint { AfterAmbientOcclusion = 1, AfterOpaque = 2 }
    public enum GTAOResolutionMode { Full, Half, Quarter }
    public enum GTAODenoisingMode { No, Spatial }
}

namespace HTraceAO.Rendering.URP.Infrastructure
{
    using HTraceAO.Rendering.Shared.Globals;

    public class HTraceAOVolume : VolumeComponent
    {
        public BoolParameter Enable { get; } = new BoolParameter(false);
        public EnumParameter<AmbientOcclusionMode> AmbientOcclusionMode { get; } = new EnumParameter<AmbientOcclusionMode>(Shared.Globals.AmbientOcclusionMode.Gtao);
        public EnumParameter<URPInjectionPoint> InjectionPoint { get; } = new EnumParameter<URPInjectionPoint>(URPInjectionPoint.AfterOpaque);
        public BoolParameter ReconstructNormals { get; } = new BoolParameter(false);
        public EnumParameter<GTAOResolutionMode> GTAOResolution { get; } = new EnumParameter<GTAOResolutionMode>(GTAOResolutionMode.Half);
        public ClampedIntParameter GTAOSliceCount { get; } = new ClampedIntParameter(2, 1, 4);
        public ClampedIntParameter GTAOStepCount { get; } = new ClampedIntParameter(16, 4, 32);
        public ClampedFloatParameter GTAOWorldSpaceRadius { get; } = new ClampedFloatParameter(1f, 0.1f, 5f);
        public EnumParameter<GTAODenoisingMode> GTAODenoising { get; } = new EnumParameter<GTAODenoisingMode>(GTAODenoisingMode.Spatial);
        public ClampedFloatParameter Intensity { get; } = new ClampedFloatParameter(1f, 0f, 4f);
        public ClampedFloatParameter DirectLightingOcclusion { get; } = new ClampedFloatParameter(0.5f, 0f, 1f);
    }

    /// <summary>Reads the camera depth texture for the AO input.</summary>
    sealed class GBufferPass : ScriptableRenderPass
    {
        sealed class Data { }
        public GBufferPass() { renderPassEvent = RenderPassEvent.AfterRenderingOpaques; }
        public override void RecordRenderGraph(RenderGraph g, ContextContainer frameData)
        {
            using (var b = g.AddRasterRenderPass<Data>("HTrace GBuffer", out _))
            {
                b.UseTexture(frameData.Get<UniversalResourceData>().cameraDepthTexture);
                b.SetRenderFunc((Data d, RasterGraphContext c) => { });
            }
        }
    }

    public class HTraceAORendererFeature : ScriptableRendererFeature
    {
        ScriptableRenderPass _gBufferPass;
        public override void Create() { _gBufferPass = new GBufferPass(); }
        public override void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData) => renderer.EnqueuePass(_gBufferPass);
    }
}
