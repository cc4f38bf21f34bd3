// Stand-in for UnityEngine.Rendering, UnityEngine.Experimental.Rendering and
// UnityEngine.SceneManagement: the pipeline registry, volumes and their parameters, readback and
// the scene manager. Volumes keep their overrides; nothing renders, and a readback hands back
// zeroed pixel bytes of the size asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    { None = 0, R8G8B8_SRGB = 29, R8G8B8A8_SRGB = 8, R8_UNorm = 5, R8G8B8_UNorm = 30, R8G8B8A8_UNorm = 4, R16_SFloat = 45, R16G16_SFloat = 46, R16G16B16A16_SFloat = 48, R32_SFloat = 49, R32G32B32A32_SFloat = 52, R32_UInt = 53, B10G11R11_UFloatPack32 = 74, D32_SFloat = 94, D32_SFloat_S8_UInt = 95 }
    public enum GraphicsFormatUsage { None = 0, Sample = 1, Linear = 2, Render = 16, Blend = 32, LoadStore = 64 }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; set; }
        public string path { get; set; }
    }

    public static class SceneManager
    {
        static readonly List<Scene> loaded = new List<Scene>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int i) => loaded[i];
        /// <summary>Host side: the game loads a scene and Unity raises sceneLoaded.</summary>
        public static void Load(string path, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single) loaded.Clear();
            var s = new Scene { name = System.IO.Path.GetFileNameWithoutExtension(path), path = path };
            loaded.Add(s);
            sceneLoaded?.Invoke(s, mode);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { Off }
    public enum ReflectionProbeUsage { Off }
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }
    public enum GraphicsDeviceType { Direct3D11 = 2 }
    public enum TextureDimension { Unknown = -1, None, Any, Tex2D }
    [Flags] public enum SortingCriteria { None = 0, CommonOpaque = 59 }

    public struct ShaderTagId { public string name; public ShaderTagId(string n) { name = n; } }

    public struct LocalKeyword { public string name; public LocalKeyword(string n) { name = n; } }

    public struct SphericalHarmonicsL2
    {
        float[] c;
        public float this[int rgb, int coefficient]
        {
            get => c == null ? 0f : c[rgb * 9 + coefficient];
            set { if (c == null) c = new float[27]; c[rgb * 9 + coefficient] = value; }
        }
        public static bool operator ==(SphericalHarmonicsL2 a, SphericalHarmonicsL2 b)
        {
            for (int i = 0; i < 3; i++) for (int k = 0; k < 9; k++) if (a[i, k] != b[i, k]) return false;
            return true;
        }
        public static bool operator !=(SphericalHarmonicsL2 a, SphericalHarmonicsL2 b) => !(a == b);
        public override bool Equals(object o) => o is SphericalHarmonicsL2 s && s == this;
        public override int GetHashCode() => 0;
        public static SphericalHarmonicsL2 operator *(SphericalHarmonicsL2 a, float s)
        {
            var r = new SphericalHarmonicsL2();
            for (int i = 0; i < 3; i++) for (int k = 0; k < 9; k++) r[i, k] = a[i, k] * s;
            return r;
        }
    }

    public abstract class RenderPipelineAsset : ScriptableObject { }
    public abstract class RenderPipeline
    {
        public static bool SupportsRenderRequest<T>(Camera cam, T request) => cam;
        /// <summary>Runs the request at once: a single-camera request's destination holds the camera's frame.</summary>
        public static void SubmitRenderRequest<T>(Camera cam, T request) { if (request is IRenderRequest r) r.Render(cam); }
    }
    public interface IRenderRequest { void Render(Camera cam); }

    public interface IRenderPipelineGraphicsSettings { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) ?? defaultRenderPipeline;
        static readonly List<IRenderPipelineGraphicsSettings> settings = new List<IRenderPipelineGraphicsSettings>();
        public static void Register(IRenderPipelineGraphicsSettings s) => settings.Add(s);
        public static T GetRenderPipelineSettings<T>() where T : class, IRenderPipelineGraphicsSettings => settings.OfType<T>().FirstOrDefault();
    }

    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
        /// <summary>Host side: the pipeline renders one camera's frame; gives the graph it recorded and ran.</summary>
        public static RenderGraphModule.RenderGraph RenderCamera(Camera cam)
        {
            // Passes are enqueued anew for each frame of a camera.
            var renderer = Universal.CameraExtensions.GetUniversalAdditionalCameraData(cam).scriptableRenderer;
            renderer.Queued.Clear();
            beginCameraRendering?.Invoke(default, cam);
            var graph = renderer.Render(cam, GraphicsSettings.currentRenderPipeline as Universal.UniversalRenderPipelineAsset);
            endCameraRendering?.Invoke(default, cam);
            return graph;
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        byte[] data;
        public int width { get; private set; }
        public int height { get; private set; }
        public bool done { get; private set; }
        public bool hasError { get; private set; }
        internal static AsyncGPUReadbackRequest Of(int w, int h, int bytesPerPixel) =>
            new AsyncGPUReadbackRequest { width = w, height = h, data = new byte[w * h * bytesPerPixel], done = true };
        public void Update() { }
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => new NativeArray<T>(data);
    }

    public static class AsyncGPUReadback
    {
        // Bytes a pixel of the format asked for.
        static int Bpp(GraphicsFormat f)
        {
            switch (f)
            {
                case GraphicsFormat.R8_UNorm: return 1;
                case GraphicsFormat.R16_SFloat: return 2;
                case GraphicsFormat.R8G8B8_UNorm: case GraphicsFormat.R8G8B8_SRGB: return 3;
                case GraphicsFormat.R16G16B16A16_SFloat: return 8;
                case GraphicsFormat.R32G32B32A32_SFloat: return 16;
                default: return 4;
            }
        }
        static int Bpp(TextureFormat f) => f == TextureFormat.R8 ? 1 : f == TextureFormat.RHalf ? 2 : f == TextureFormat.RGBAHalf ? 8 : 4;
        /// <summary>
        /// This overload assumes four bytes a pixel whatever the texture's format; Unity reads back
        /// in the texture's own format.
        /// </summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mip = 0, Action<AsyncGPUReadbackRequest> callback = null)
            => Request(src, mip, GraphicsFormat.R8G8B8A8_UNorm, callback);
        public static AsyncGPUReadbackRequest Request(Texture src, int mip, GraphicsFormat f, Action<AsyncGPUReadbackRequest> callback = null)
            => Read(src, Bpp(f), callback);
        public static AsyncGPUReadbackRequest Request(Texture src, int mip, TextureFormat f, Action<AsyncGPUReadbackRequest> callback = null)
            => Read(src, Bpp(f), callback);
        static AsyncGPUReadbackRequest Read(Texture src, int bytesPerPixel, Action<AsyncGPUReadbackRequest> callback)
        {
            // Every overload sizes the data by the full texture and ignores mip; Unity sizes it by
            // the chosen mip level.
            var r = AsyncGPUReadbackRequest.Of(src.width, src.height, bytesPerPixel);
            // The callback runs before Request returns, and the request is already done; in Unity
            // it runs frames later, once the GPU copy completes.
            callback?.Invoke(r);
            return r;
        }
    }

    public class CommandBuffer
    {
        public string name { get; set; }
        /// <summary>
        /// Sets the global at once in this stub; Unity's command buffer only records it and applies
        /// it when the buffer executes.
        /// </summary>
        public void SetGlobalVector(int id, Vector4 v) => Shader.SetGlobalVector(id, v);
        public void SetGlobalTexture(int id, RTHandle t) { }
        public void DispatchCompute(ComputeShader cs, int kernel, int x, int y, int z) { }
        public void SetComputeTextureParam(ComputeShader cs, int kernel, int id, RenderTargetIdentifier t) { }
        public void DrawRendererList(RendererList l) { }
        public void DrawRenderer(Renderer r, Material m, int sub = 0, int pass = -1) { }
        public void Blit(RenderTargetIdentifier a, RenderTargetIdentifier b) { }
        public void CopyTexture(RenderTargetIdentifier a, RenderTargetIdentifier b) { }
    }
    public struct RenderTargetIdentifier
    {
        public static implicit operator RenderTargetIdentifier(Texture t) => default;
        public static implicit operator RenderTargetIdentifier(RTHandle t) => default;
        public static implicit operator RenderTargetIdentifier(RenderGraphModule.TextureHandle t) => default;
    }
    public struct RendererList { }

    public class RasterCommandBuffer
    {
        public void SetGlobalVector(int id, Vector4 v) => Shader.SetGlobalVector(id, v);
        public void DrawRendererList(RenderGraphModule.RendererListHandle l) { }
        public void DrawRenderer(Renderer r, Material m, int sub = 0, int pass = -1) { }
    }
    public class UnsafeCommandBuffer : CommandBuffer { }

    public static class CommandBufferHelpers
    {
        public static CommandBuffer GetNativeCommandBuffer(UnsafeCommandBuffer cmd) => cmd;
    }

    public static class Blitter
    {
        public static void BlitTexture(RasterCommandBuffer cmd, RenderGraphModule.TextureHandle src, Vector4 scaleBias, Material m, int pass) { }
        public static void BlitTexture(RasterCommandBuffer cmd, RenderGraphModule.TextureHandle src, Vector4 scaleBias, float mip, bool bilinear) { }
        public static void BlitTexture(RasterCommandBuffer cmd, Vector4 scaleBias, Material m, int pass) { }
        public static void BlitTexture(CommandBuffer cmd, RTHandle src, Vector4 scaleBias, Material m, int pass) { }
    }

    public class RTHandle
    {
        public RenderTexture rt { get; internal set; }
        public string name => rt ? rt.name : "";
        public void Release() { if (rt) Object.Destroy(rt); rt = null; }
        public static implicit operator Texture(RTHandle h) => h?.rt;
        public static implicit operator RenderTexture(RTHandle h) => h?.rt;
    }
    public static class RTHandles
    {
        public static RTHandle Alloc(RenderTexture t) => new RTHandle { rt = t };
        public static RTHandle Alloc(Texture t) => new RTHandle { rt = t as RenderTexture };
        /// <summary>
        /// filter and wrap are ignored in this stub; Unity's RTHandles.Alloc applies them to the
        /// texture.
        /// </summary>
        public static RTHandle Alloc(RenderTextureDescriptor d, FilterMode filter = FilterMode.Point, TextureWrapMode wrap = TextureWrapMode.Repeat, string name = "")
            => new RTHandle { rt = new RenderTexture(d) { name = name } };
    }

    public class ContextContainer
    {
        readonly Dictionary<Type, object> items = new Dictionary<Type, object>();
        public T Get<T>() where T : class, new()
        {
            // A missing item is created on first Get in this stub, while Unity's ContextContainer
            // throws unless it was created first.
            if (!items.TryGetValue(typeof(T), out var o)) items[typeof(T)] = o = new T();
            return (T)o;
        }
        public bool Contains<T>() => items.ContainsKey(typeof(T));
    }

    // Volumes -----------------------------------------------------------------------------------

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
    }
    public class VolumeParameter<T> : VolumeParameter
    {
        public T value { get; set; }
        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
        public static implicit operator T(VolumeParameter<T> p) => p.value;
    }
    public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool v, bool o = false) : base(v, o) { } }
    public class IntParameter : VolumeParameter<int> { public IntParameter(int v, bool o = false) : base(v, o) { } }
    /// <summary>
    /// min and max are dropped, so a value outside the range is stored as is; Unity clamps it.
    /// </summary>
    public class ClampedIntParameter : VolumeParameter<int> { public ClampedIntParameter(int v, int min, int max, bool o = false) : base(v, o) { } }
    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float v, bool o = false) : base(v, o) { } }
    /// <summary>
    /// min is dropped, so a lower value is stored as is; Unity clamps it.
    /// </summary>
    public class MinFloatParameter : VolumeParameter<float> { public MinFloatParameter(float v, float min, bool o = false) : base(v, o) { } }
    public class ClampedFloatParameter : VolumeParameter<float> { public ClampedFloatParameter(float v, float min, float max, bool o = false) : base(v, o) { } }
    public class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color v, bool o = false) : base(v, o) { } }
    public class TextureParameter : VolumeParameter<Texture> { public TextureParameter(Texture v, bool o = false) : base(v, o) { } }
    public class EnumParameter<T> : VolumeParameter<T> { public EnumParameter(T v, bool o = false) : base(v, o) { } }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components { get; } = new List<VolumeComponent>();
        public bool TryGet<T>(out T c) where T : VolumeComponent { c = components.OfType<T>().FirstOrDefault(); return c != null; }
        public bool Has<T>() where T : VolumeComponent => components.OfType<T>().Any();
        /// <summary>
        /// overrides is ignored in this stub; in Unity it sets the override state of every
        /// parameter of the new component.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (Has<T>()) throw new InvalidOperationException("Component already exists in the volume");
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }
        public void Remove<T>() where T : VolumeComponent => components.RemoveAll(c => c is T);
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal { get; set; } = true;
        public float priority { get; set; }
        public float weight { get; set; } = 1f;
        public VolumeProfile sharedProfile { get; set; }
        /// <summary>
        /// Gives sharedProfile itself, so edits through profile change the shared asset; Unity
        /// gives the volume its own copy on first access.
        /// </summary>
        public VolumeProfile profile { get => sharedProfile ??= ScriptableObject.CreateInstance<VolumeProfile>(); set => sharedProfile = value; }
    }
}
