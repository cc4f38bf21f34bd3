// Stand-in for the HTrace AO asset (HTraceAO.Rendering.*): its volume component with the
// parameters the plug-in overrides, and its renderer feature holding a private gbuffer pass.
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace HTraceAO.Rendering.Shared.Globals
{
    public enum AmbientOcclusionMode { Ssao, Gtao, Rtao }
    public enum URPInjectionPoint { BeforeOpaque, AfterAmbientOcclusion, AfterOpaque }
    public enum GTAOResolutionMode { Full, Half, Quarter }
    public enum GTAODenoisingMode { No, Spatial, Temporal }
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

    sealed class GBufferPass : ScriptableRenderPass
    {
        public GBufferPass() { renderPassEvent = RenderPassEvent.AfterRenderingOpaques; }
    }

    public class HTraceAORendererFeature : ScriptableRendererFeature
    {
        ScriptableRenderPass _gBufferPass;
        public override void Create() { _gBufferPass = new GBufferPass(); }
    }
}
