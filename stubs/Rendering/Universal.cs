// Stand-in for URP (UnityEngine.Rendering.Universal): the pipeline asset, per-camera data, the
// renderer and its pass queue, the frame data a render-graph pass reads, and the volume
// components the plug-in overrides. Settings keep what is set; the renderer records the passes it
// is handed, in event order, into a render graph and runs them (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }
    public enum AntialiasingQuality { Low, Medium, High }
    public enum UpscalingFilterSelection { Auto, Linear, Point, FSR, STP }
    public enum CameraRenderType { Base }
    public enum DepthOfFieldMode { Off = 0, Bokeh = 2 }
    [Flags] public enum ScriptableRenderPassInput { None = 0, Depth = 1, Normal = 2, Color = 4, Motion = 8 }
    public enum RenderPassEvent
    { AfterRenderingOpaques = 300, BeforeRenderingTransparents = 450, AfterRenderingTransparents = 500, BeforeRenderingPostProcessing = 550, AfterRenderingPostProcessing = 600, AfterRendering = 1000 }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale { get; set; } = 1f;
        public int msaaSampleCount { get; set; } = 1;
        public UpscalingFilterSelection upscalingFilter { get; set; }
        public float fsrSharpness { get; set; } = 0.92f;
        public bool fsrOverrideSharpness { get; set; }
        public int colorGradingLutSize { get; set; } = 32;
        public float shadowDistance { get; set; } = 50f;
        public int mainLightShadowmapResolution { get; set; } = 2048;
        public int shadowCascadeCount { get; set; } = 4;
        public float cascade2Split { get; set; } = 0.25f;
        public Vector2 cascade3Split { get; set; } = new Vector2(0.1f, 0.3f);
        public Vector3 cascade4Split { get; set; } = new Vector3(0.067f, 0.2f, 0.467f);
        public bool supportsHDR { get; set; } = true;
        /// <summary>The renderers this asset lists; URP keeps them in a private array.</summary>
        internal ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[0];

        /// <summary>An asset with one renderer, as a host builds one; the renderer's features are created.</summary>
        public static UniversalRenderPipelineAsset Create(ScriptableRendererData rendererData = null)
        {
            var a = CreateInstance<UniversalRenderPipelineAsset>();
            if (rendererData == null) return a;
            a.m_RendererDataList = new[] { rendererData };
            foreach (var f in rendererData.rendererFeatures) f.Create();
            return a;
        }
    }

    public struct RenderingData { }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        public bool isActive { get; private set; } = true;
        public void SetActive(bool v) => isActive = v;
        public virtual void Create() { }
        public virtual void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData) { }
    }

    public class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures { get; } = new List<ScriptableRendererFeature>();
    }

    public abstract class ScriptableRenderPass
    {
        /// <summary>
        /// Stays 0 unless set, which sorts ahead of every listed event in Render; URP's constructor
        /// starts it at AfterRenderingOpaques.
        /// </summary>
        public RenderPassEvent renderPassEvent { get; set; }
        public ScriptableRenderPassInput input { get; private set; }
        public void ConfigureInput(ScriptableRenderPassInput i) => input = i;
        public virtual void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) { }
    }

    public class ScriptableRenderer
    {
        public List<ScriptableRenderPass> Queued { get; } = new List<ScriptableRenderPass>();
        public void EnqueuePass(ScriptableRenderPass p) => Queued.Add(p);

        /// <summary>One frame of the camera: the features add their passes, every pass records into
        /// a render graph in event order with the frame's data, then the graph runs.</summary>
        internal RenderGraph Render(Camera cam, UniversalRenderPipelineAsset asset)
        {
            var camData = cam.GetUniversalAdditionalCameraData();
            var fd = new ContextContainer();
            var cd = fd.Get<UniversalCameraData>();
            float scale = asset != null ? asset.renderScale : 1f;
            if (Math.Abs(1f - scale) < 0.05f) scale = 1f;   // URP renders a scale this near 1 at 1
            cd.camera = cam;
            cd.renderScale = scale;
            cd.antialiasing = camData.antialiasing;
            cd.postProcessEnabled = camData.renderPostProcessing;
            cd.upscalingFilter = asset != null ? asset.upscalingFilter : UpscalingFilterSelection.Auto;
            cd.cameraTargetDescriptor = new RenderTextureDescriptor((int)(cam.pixelWidth * scale), (int)(cam.pixelHeight * scale),
                GraphicsFormat.B10G11R11_UFloatPack32, GraphicsFormat.D32_SFloat_S8_UInt) { depthBufferBits = 32, msaaSamples = asset != null ? asset.msaaSampleCount : 1 };
            var g = new RenderGraph();
            var rd = fd.Get<UniversalResourceData>();
            var desc = cd.cameraTargetDescriptor;
            rd.cameraColor = rd.activeColorTexture = g.CreateTexture(new TextureDesc(desc) { name = "_CameraColor" });
            rd.cameraDepthTexture = g.CreateTexture(new TextureDesc(desc.width, desc.height) { colorFormat = GraphicsFormat.R32_SFloat, format = GraphicsFormat.R32_SFloat, name = "_CameraDepthTexture" });
            rd.motionVectorColor = g.CreateTexture(new TextureDesc(desc.width, desc.height) { colorFormat = GraphicsFormat.R16G16_SFloat, format = GraphicsFormat.R16G16_SFloat, name = "_MotionVectorTexture" });
            var rendering = new RenderingData();
            if (asset != null)
                foreach (var data in asset.m_RendererDataList)
                    foreach (var f in data.rendererFeatures)
                        if (f.isActive) f.AddRenderPasses(this, ref rendering);
            if (Queued.Any(p => (p.input & ScriptableRenderPassInput.Color) != 0))   // URP copies the opaque colour when a pass asks for it
                rd.cameraOpaqueTexture = g.CreateTexture(new TextureDesc(desc.width, desc.height) { colorFormat = desc.graphicsFormat, format = desc.graphicsFormat, name = "_CameraOpaqueTexture" });
            foreach (var p in Queued.OrderBy(p => p.renderPassEvent).ToList()) p.RecordRenderGraph(g, fd);
            g.Execute();
            return g;
        }
    }

    public class UniversalRenderer : ScriptableRenderer
    {
        public static TextureHandle CreateRenderGraphTexture(RenderGraph g, RenderTextureDescriptor d, string name, bool clear,
            FilterMode filterMode = FilterMode.Point, TextureWrapMode wrapMode = TextureWrapMode.Clamp)
            => g.CreateTexture(new TextureDesc(d) { name = name, clearBuffer = clear, filterMode = filterMode, wrapMode = wrapMode });
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
        public bool renderPostProcessing { get; set; } = true;
        public CameraRenderType renderType { get; set; }
        public List<Camera> cameraStack { get; } = new List<Camera>();
        /// <summary>
        /// Each camera's data gets its own renderer, which can be replaced, so every camera keeps
        /// its own pass queue; in URP this property is read-only and comes from the pipeline
        /// asset's renderer list.
        /// </summary>
        public ScriptableRenderer scriptableRenderer { get; set; } = new UniversalRenderer();
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera cam)
            => cam.GetComponent<UniversalAdditionalCameraData>() ?? cam.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public class UniversalRenderPipeline : RenderPipeline
    {
        public static UniversalRenderPipelineAsset asset => GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;

        /// <summary>Renders one camera into destination; here the frame is blank.</summary>
        public class SingleCameraRequest : IRenderRequest
        {
            public RenderTexture destination { get; set; }
            public void Render(Camera cam) { if (destination) destination.Create(); }
        }
    }

    public class UniversalCameraData
    {
        public Camera camera { get; set; }
        public RenderTextureDescriptor cameraTargetDescriptor = new RenderTextureDescriptor(1920, 1080);
        public AntialiasingMode antialiasing { get; set; }
        public bool postProcessEnabled { get; set; } = true;
        public bool isHdrEnabled { get; set; } = true;
        public float renderScale { get; set; } = 1f;
        public bool resolveFinalTarget { get; set; } = true;
        /// <summary>The filter URP resolved for this frame; internal in URP.</summary>
        internal UpscalingFilterSelection upscalingFilter;
        internal bool IsSTPEnabled() => upscalingFilter == UpscalingFilterSelection.STP;
    }

    public class UniversalResourceData
    {
        public TextureHandle cameraColor { get; set; }
        public TextureHandle activeColorTexture { get; internal set; }
        public TextureHandle cameraDepthTexture { get; internal set; }
        public TextureHandle cameraOpaqueTexture { get; internal set; }
        public TextureHandle motionVectorColor { get; internal set; }
        public bool isActiveTargetBackBuffer { get; internal set; }
    }

    public class UniversalRenderingData { public CullingResults cullResults { get; set; } }
    public class UniversalLightData { public int mainLightIndex { get; set; } = -1; }

    public static class RenderingUtils
    {
        /// <summary>
        /// tags are dropped in this stub, which leaves no shader passes set; URP sets each tag as a
        /// pass name.
        /// </summary>
        public static DrawingSettings CreateDrawingSettings(List<ShaderTagId> tags, UniversalRenderingData rd, UniversalCameraData cd, UniversalLightData ld, SortingCriteria s)
            => new DrawingSettings { sorting = s };
        public static DrawingSettings CreateDrawingSettings(ShaderTagId tag, UniversalRenderingData rd, UniversalCameraData cd, UniversalLightData ld, SortingCriteria s)
            => new DrawingSettings { sorting = s };
    }

    // Volume components ------------------------------------------------------------------------

    public class Bloom : VolumeComponent
    {
        public MinFloatParameter intensity { get; } = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter { get; } = new ClampedFloatParameter(0.7f, 0f, 1f);
        public BoolParameter highQualityFiltering { get; } = new BoolParameter(false);
    }
    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure { get; } = new FloatParameter(0f);
        public ClampedFloatParameter contrast { get; } = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter saturation { get; } = new ClampedFloatParameter(0f, -100f, 100f);
    }
    public class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature { get; } = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter tint { get; } = new ClampedFloatParameter(0f, -100f, 100f);
    }
    public class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity { get; } = new ClampedFloatParameter(0f, 0f, 1f);
    }
    public class ColorLookup : VolumeComponent
    {
        public TextureParameter texture { get; } = new TextureParameter(null);
        public ClampedFloatParameter contribution { get; } = new ClampedFloatParameter(0f, 0f, 1f);
    }
    public class DepthOfField : VolumeComponent
    {
        public EnumParameter<DepthOfFieldMode> mode { get; } = new EnumParameter<DepthOfFieldMode>(DepthOfFieldMode.Off);
        public MinFloatParameter focusDistance { get; } = new MinFloatParameter(10f, 0.1f);
        public ClampedFloatParameter focalLength { get; } = new ClampedFloatParameter(50f, 1f, 300f);
        public ClampedFloatParameter aperture { get; } = new ClampedFloatParameter(5.6f, 1f, 32f);
    }
    public class ScreenSpaceLensFlare : VolumeComponent
    {
        public MinFloatParameter intensity { get; } = new MinFloatParameter(0f, 0f);
        public ColorParameter tintColor { get; } = new ColorParameter(Color.white);
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Spatial-temporal post-processing upscaler.</summary>
    public static class STP
    {
        public static bool IsSupported() => SystemInfo.supportsComputeShaders;
        [Serializable]
        public class RuntimeResources : IRenderPipelineGraphicsSettings
        {
            public ComputeShader setupCS { get; set; }
            public ComputeShader preTaaCS { get; set; }
            public ComputeShader taaCS { get; set; }
        }
    }
}
