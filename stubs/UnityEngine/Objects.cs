// Stand-in for UnityEngine's render objects (Camera, Light, Renderer, Material, Shader, textures,
// Terrain, ParticleSystem, AssetBundle, Canvas, LODGroup): each keeps what is set on it; nothing is
// drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's rendering types as plain data holders. Properties keep whatever is set on
    /// them. Materials and property blocks share one id-keyed store. Texture copies only record
    /// which source mip each target mip came from, and no pixel is ever drawn.
    /// </summary>
    public enum LightType { Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Soft = 2 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RHalf = 15, RGHalf = 16, RGBAHalf = 17, R8 = 63 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGHalf = 13, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum RenderTextureSubElement { Color = 0, Depth = 1, Default = 3 }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
    public enum ColorSpace { Linear = 1 }
    public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Here main is a plain settable property, whereas Unity's is read-only and returns the
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get; set; }
        public float fieldOfView { get; set; } = 60f;
        Matrix4x4? projection, nonJittered;
        /// <summary>Derived from the field of view, aspect and clip planes until a script sets its own.</summary>
        public Matrix4x4 projectionMatrix { get => projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); set => projection = value; }
        public Matrix4x4 nonJitteredProjectionMatrix { get => nonJittered ?? projectionMatrix; set => nonJittered = value; }
        public void ResetProjectionMatrix() { projection = null; nonJittered = null; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get; set; } = 16f / 9f;
        public bool orthographic { get; set; }
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;
        public bool allowDynamicResolution { get; set; }
        public int cullingMask { get; set; } = -1;
        /// <summary>
        /// Unlike Unity, this ignores camera roll, orthographic mode and any projectionMatrix a
        /// script has set. It undoes yaw, then pitch, and divides by a depth clamped to at least
        /// 1e-4.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Euler(-transform.eulerAngles.x, 0, 0) * (Quaternion.Euler(0, -transform.eulerAngles.y, 0) * (p - transform.position));
            float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * Math.Max(local.z, 1e-4f);
            return new Vector3(0.5f + local.x / (h * aspect) / 2, 0.5f + local.y / h / 2, local.z);
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public int cullingMask { get; set; } = -1;
        public LightRenderMode renderMode { get; set; }
    }
    public enum LightRenderMode { Auto }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void Encapsulate(Bounds b)
        {
            Vector3 lo = Vector3.Min(min, b.min), hi = Vector3.Max(max, b.max);
            center = (lo + hi) * 0.5f; size = hi - lo;
        }
        public float SqrDistance(Vector3 p)
        {
            Vector3 q = Vector3.Max(min, Vector3.Min(p, max));
            return (p - q).sqrMagnitude;
        }
    }

    public class Renderer : Component
    {
        Material[] materials0 = new Material[0];
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        /// <summary>
        /// Unity reports whether any camera sees the renderer; here the value depends only on the
        /// two flags.
        /// </summary>
        public bool isVisible => enabled && !forceRenderingOff;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public Bounds bounds { get; set; }
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get => materials0.Length > 0 ? materials0[0] : null; set => materials0 = new[] { value }; }
        /// <summary>
        /// Reading material in Unity makes a per-renderer copy of the shared material; here it
        /// returns the shared material itself, so edits reach every user.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] sharedMaterials { get => (Material[])materials0.Clone(); set => materials0 = (Material[])value.Clone(); }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(materials0); }
        public bool HasPropertyBlock() => block != null;
        public void SetPropertyBlock(MaterialPropertyBlock b) { block = b == null ? null : b.Copy(); }
        public void GetPropertyBlock(MaterialPropertyBlock b) { b.Clear(); if (block != null) b.CopyFrom(block); }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; } = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys { get; private set; } = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
    }
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float widthMultiplier { get; set; } = 1f;
        public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get; set; } = true;
        public Gradient colorGradient { get; set; } = new Gradient();
        /// <summary>
        /// Nothing adds positions in this stub, so the count stays 0 unless Clear resets it. In
        /// Unity it grows as the trail emits.
        /// </summary>
        public int positionCount { get; private set; }
        public void Clear() => positionCount = 0;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>Unity hands out module structs that write through to the system; here they are the stores themselves.</summary>
        public MainModule main { get; } = new MainModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public class MainModule { public int maxParticles { get; set; } = 1000; public float startSpeed { get; set; } = 5f; public Color startColor { get; set; } = Color.white; }
        public class VelocityOverLifetimeModule { public float x { get; set; } public float y { get; set; } public float z { get; set; } }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class LODGroup : Component
    {
        public bool enabled { get; set; } = true;
    }

    public enum RenderMode {  }

    public class Canvas : Behaviour
    {
        public static event Action willRenderCanvases;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public RenderMode renderMode { get; set; }
        /// <summary>
        /// Unity treats a canvas as root when no parent canvas is above it; here any parent
        /// transform at all makes it non-root.
        /// </summary>
        public bool isRootCanvas => transform.parent == null;
        public static void SendWillRenderCanvases() => willRenderCanvases?.Invoke();
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        internal static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        internal readonly List<(string name, ShaderPropertyType type)> props = new List<(string, ShaderPropertyType)>();
        public bool isSupported { get; set; } = true;
        public int passCount { get; set; } = 1;
        /// <summary>Pass names; a pass without one reads as "Pass" + index.</summary>
        public List<string> passNames = new List<string>();
        public Rendering.ShaderTagId FindPassTagValue(int pass, Rendering.ShaderTagId tag) => new Rendering.ShaderTagId(pass < passNames.Count ? passNames[pass] : "Pass" + pass);

        /// <summary>A shader the game or a bundle holds; Find finds it by name from then on.</summary>
        public Shader(string name, params (string name, ShaderPropertyType type)[] properties)
        {
            this.name = name; props.AddRange(properties);
            known[name] = this;
        }
        public static Shader Find(string name) => known.TryGetValue(name, out var s) && s ? s : null;
        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        }
        internal static string NameOf(int id) { lock (ids) return ids.FirstOrDefault(p => p.Value == id).Key; }
        public int GetPropertyCount() => props.Count;
        public string GetPropertyName(int i) => props[i].name;
        public ShaderPropertyType GetPropertyType(int i) => props[i].type;
        public static void SetGlobalTexture(int id, Texture t) => globals[id] = t;
        public static void SetGlobalTexture(string n, Texture t) => globals[PropertyToID(n)] = t;
        public static void SetGlobalVector(int id, Vector4 v) => globals[id] = v;
        public static void SetGlobalVector(string n, Vector4 v) => globals[PropertyToID(n)] = v;
        public static void SetGlobalFloat(int id, float v) => globals[id] = v;
        public static void SetGlobalFloat(string n, float v) => globals[PropertyToID(n)] = v;
        public static float[] GetGlobalFloatArray(string n) => globals.TryGetValue(PropertyToID(n), out var v) ? (float[])((float[])v).Clone() : null;
    }

    /// <summary>A property store shared by Material and MaterialPropertyBlock.</summary>
    public abstract class PropertyStore : Object
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        static int Id(string n) => Shader.PropertyToID(n);
        T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        public virtual bool HasProperty(int id) => values.ContainsKey(id);
        public bool HasProperty(string n) => HasProperty(Id(n));
        public float GetFloat(int id) => Get(id, 0f);
        public float GetFloat(string n) => GetFloat(Id(n));
        public int GetInt(string n) => (int)GetFloat(n);
        public Color GetColor(int id) => values.TryGetValue(id, out var v) ? v is Vector4 w ? (Color)w : v is Color c ? c : default : default;
        public Color GetColor(string n) => GetColor(Id(n));
        public Vector4 GetVector(int id) => values.TryGetValue(id, out var v) ? v is Color c ? (Vector4)c : v is Vector4 w ? w : default : default;
        public Vector4 GetVector(string n) => GetVector(Id(n));
        public Texture GetTexture(int id) => Get<Texture>(id, null);
        public Texture GetTexture(string n) => GetTexture(Id(n));
        public void SetFloat(int id, float v) => values[id] = v;
        public void SetFloat(string n, float v) => SetFloat(Id(n), v);
        public void SetColor(int id, Color v) => values[id] = v;
        public void SetColor(string n, Color v) => SetColor(Id(n), v);
        public void SetVector(int id, Vector4 v) => values[id] = v;
        public void SetVector(string n, Vector4 v) => SetVector(Id(n), v);
        public void SetTexture(int id, Texture v) => values[id] = v;
        public void SetTexture(string n, Texture v) => SetTexture(Id(n), v);
    }

    public class Material : PropertyStore
    {
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public int passCount => shader ? shader.passCount : 0;
        public Material(Shader s) { shader = s; name = s ? s.name : ""; }
        public Material(Material m) { shader = m.shader; name = m.name; renderQueue = m.renderQueue; foreach (var p in m.values) values[p.Key] = p.Value; keywords.UnionWith(m.keywords); }
        /// <summary>
        /// Unity answers only from the shader's properties. Here, a value set on the material under
        /// any name also counts.
        /// </summary>
        public override bool HasProperty(int id) => base.HasProperty(id) || (shader && shader.props.Any(p => Shader.PropertyToID(p.name) == id));
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public bool HasTexture(string n) => HasProperty(n);
        public bool HasTexture(int id) => HasProperty(id);
        public bool HasFloat(string n) => HasProperty(n);
        public bool HasColor(string n) => HasProperty(n);
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); keywords.UnionWith(value); } }
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public Rendering.LocalKeyword[] enabledKeywords => keywords.Select(k => new Rendering.LocalKeyword(k)).ToArray();
        public string GetPassName(int p) => shader.FindPassTagValue(p, default).name;
        public int GetInteger(string n) => GetInt(n);
    }

    public struct RenderParams { public Material material; public MaterialPropertyBlock matProps; }

    public sealed class MaterialPropertyBlock : PropertyStore
    {
        public void Clear() => values.Clear();
        internal MaterialPropertyBlock Copy() { var b = new MaterialPropertyBlock(); b.CopyFrom(this); return b; }
        internal void CopyFrom(MaterialPropertyBlock o) { foreach (var p in o.values) values[p.Key] = p.Value; }
    }

    public class Texture : Object
    {
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static int minAniso { get; private set; } = 1;
        public static int maxAniso { get; private set; } = 16;
        public static void SetGlobalAnisotropicFilteringLimits(int min, int max) { minAniso = min; maxAniso = max; }
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int mipmapCount { get; set; } = 1;
        public GraphicsFormat graphicsFormat { get; set; }
        internal static int Chain(int w, int h) => (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(w, h)), 2)) + 1;

        readonly Dictionary<(int, int), object> content = new Dictionary<(int, int), object>();
        /// <summary>Host side: what one mip of one element holds, as GPU copies left it: the
        /// (texture, element, mip) it came from, itself until something is copied in.</summary>
        public object Content(int element, int mip) => content.TryGetValue((element, mip), out var c) ? c : (this, element, mip);
        internal void CopyFrom(Texture src, int srcElement, int srcMip, int element, int mip) => content[(element, mip)] = src.Content(srcElement, srcMip);
    }

    public class Texture2D : Texture
    {
        byte[] raw;
        Color[] pixels;
        public TextureFormat format { get; }
        /// <summary>
        /// Unity's two-argument constructor builds a full mip chain; this one passes false, so
        /// mipmapCount is 1.
        /// </summary>
        public Texture2D(int w, int h) : this(w, h, TextureFormat.RGBA32, false) { }
        public Texture2D(int w, int h, TextureFormat f, bool mip, bool linear = false) { width = w; height = h; format = f; pixels = new Color[w * h]; mipmapCount = mip ? Chain(w, h) : 1; }
        public Texture2D(int w, int h, TextureFormat f, int mipCount, bool linear) : this(w, h, f, mipCount > 1, linear) { mipmapCount = mipCount; }
        /// <summary>A stand-in render texture holds no pixels, so what was read stays as it was.</summary>
        public void ReadPixels(Rect r, int x, int y, bool recalculateMipMaps = true) { }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "UnityWhite" };
        public void SetPixels(Color[] c) => pixels = (Color[])c.Clone();
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void LoadRawTextureData(byte[] d) => raw = (byte[])d.Clone();
        /// <summary>
        /// Unlike the byte[] overload and Unity, this overload drops the data.
        /// </summary>
        public void LoadRawTextureData<T>(Unity.Collections.NativeArray<T> d) where T : struct { }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Texture2DArray : Texture
    {
        public int depth { get; }
        public TextureFormat format { get; }
        public Texture2DArray(int w, int h, int depth, TextureFormat f, bool mip) { width = w; height = h; this.depth = depth; format = f; mipmapCount = mip ? Chain(w, h) : 1; }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height, msaaSamples, depthBufferBits, volumeDepth, mipCount;
        public GraphicsFormat graphicsFormat, depthStencilFormat, stencilFormat;
        public bool useMipMap, autoGenerateMips, enableRandomWrite, sRGB;
        public TextureDimension dimension;
        public RenderTextureDescriptor(int w, int h) : this(w, h, GraphicsFormat.R8G8B8A8_UNorm, GraphicsFormat.None) { }
        public RenderTextureDescriptor(int w, int h, GraphicsFormat color, GraphicsFormat depth) : this()
        { width = w; height = h; graphicsFormat = color; depthStencilFormat = depth; msaaSamples = 1; volumeDepth = 1; mipCount = -1; dimension = TextureDimension.Tex2D; }
        public RenderTextureDescriptor(int w, int h, RenderTextureFormat f, int depthBits) : this(w, h, GraphicsFormat.R8G8B8A8_UNorm, GraphicsFormat.None) { depthBufferBits = depthBits; }
        public RenderTextureFormat colorFormat { get; set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureDescriptor descriptor { get; }
        public RenderTextureFormat format { get; }
        public bool enableRandomWrite { get; set; }
        public bool IsCreated() => created;
        bool created;
        public RenderTexture(RenderTextureDescriptor d) { descriptor = d; width = d.width; height = d.height; graphicsFormat = d.graphicsFormat; }
        public RenderTexture(int w, int h, int depth, RenderTextureFormat f = RenderTextureFormat.Default, RenderTextureReadWrite rw = RenderTextureReadWrite.Default)
            : this(new RenderTextureDescriptor(w, h, f, depth)) { format = f; }
        public RenderTexture(int w, int h, int depth, GraphicsFormat f) : this(new RenderTextureDescriptor(w, h, f, GraphicsFormat.None)) { }
        public bool Create() => created = true;
        public void Release() => created = false;
        /// <summary>
        /// Unity reuses pooled textures; here every call builds a new one, and ReleaseTemporary
        /// destroys it.
        /// </summary>
        public static RenderTexture GetTemporary(int w, int h, int depth = 0, RenderTextureFormat f = RenderTextureFormat.Default, RenderTextureReadWrite rw = RenderTextureReadWrite.Default)
            => new RenderTexture(w, h, depth, f, rw);
        public static RenderTexture GetTemporary(RenderTextureDescriptor d) => new RenderTexture(d);
        public static void ReleaseTemporary(RenderTexture t) => Destroy(t);
    }

    public class Mesh : Object { }

    public class ComputeShader : Object
    {
        /// <summary>
        /// Any name gives kernel 0, and every kernel reports as supported; Unity looks both up in
        /// the compiled shader.
        /// </summary>
        public int FindKernel(string n) => 0;
        public bool IsSupported(int kernel) => true;
    }

    public class TerrainData : Object
    {
        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
        public TerrainLayer[] terrainLayers { get; set; } = new TerrainLayer[0];
        public float detailObjectDensity { get; set; } = 1f;
        public int heightmapResolution { get; set; } = 513;
        public RenderTexture heightmapTexture { get; set; }
    }
    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
    }

    public class Terrain : Behaviour
    {
        public static Terrain[] activeTerrains => FindObjectsByType<Terrain>(FindObjectsSortMode.None);
        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
        public float detailObjectDensity { get; set; } = 1f;
    }

    public class AsyncOperation
    {
        /// <summary>
        /// Operations here are complete as soon as they are built, so progress goes straight to 1.
        /// In Unity, loads run over later frames.
        /// </summary>
        public bool isDone { get; protected set; }
        public float progress => isDone ? 1f : 0f;
    }

    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();
        public AssetBundle(IEnumerable<Object> assets) { this.assets.AddRange(assets); }
        /// <summary>The game art a blank placeholder bundle stands for, by file name; the host fills it.</summary>
        public static Dictionary<string, Object[]> Placeholders { get; } = new Dictionary<string, Object[]>();
        /// <summary>Reads the file; a blank bundle holds what Placeholders gives for its name, an unreadable one gives null.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundle b = null;
            string file = System.IO.Path.GetFileName(path);
            try { if (System.IO.File.Exists(path)) { System.IO.File.ReadAllBytes(path); b = new AssetBundle(Placeholders.TryGetValue(file, out var a) ? a : new Object[0]) { name = file }; } }
            catch (System.IO.IOException) { }
            return new AssetBundleCreateRequest(b);
        }
        public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest(assets.ToArray());
        public AssetBundleRequest LoadAllAssetsAsync<T>() => new AssetBundleRequest(assets.OfType<T>().Cast<Object>().ToArray());
        public Object[] LoadAllAssets() => assets.ToArray();
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
        public void Unload(bool unloadAllLoadedObjects) { if (unloadAllLoadedObjects) foreach (var a in assets) Destroy(a); Destroy(this); }
    }
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; }
        public AssetBundleCreateRequest(AssetBundle b) { assetBundle = b; isDone = true; }
    }
    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; }
        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;
        public AssetBundleRequest(Object[] a) { allAssets = a; isDone = true; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { lock (Object.Live) return Object.Live.OfType<T>().ToArray(); }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both Blit overloads do nothing, not even record Content as CopyTexture does, so the
        /// destination keeps its earlier Content.
        /// </summary>
        public static void Blit(Texture src, RenderTexture dst) { }
        public static void Blit(Texture src, RenderTexture dst, Material m, int pass = -1) { }
        /// <summary>
        /// Unity copies every element; this overload copies only element 0's mips into element 0.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst) => CopyTexture(src, 0, dst, 0);
        public static void CopyTexture(Texture src, int srcElement, Texture dst, int dstElement)
        {
            for (int mip = 0; mip < src.mipmapCount; mip++) dst.CopyFrom(src, srcElement, mip, dstElement, mip);
        }
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) => dst.CopyFrom(src, srcElement, srcMip, dstElement, dstMip);
    }

    public static class ImageConversion
    {
        /// <summary>Encodes raw RGBA8 (or RGB8) pixels, bottom row first as Unity stores them, into a PNG file's bytes.</summary>
        public static byte[] EncodeArrayToPNG(Array array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0)
        {
            int ch = format == GraphicsFormat.R8G8B8_UNorm || format == GraphicsFormat.R8G8B8_SRGB ? 3 : 4;
            var src = array as byte[] ?? throw new ArgumentException("byte array expected");
            int stride = rowBytes > 0 ? (int)rowBytes : (int)width * ch;
            var raw = new byte[(stride + 1) * height];
            for (int y = 0; y < height; y++)
            {
                raw[y * (stride + 1)] = 0;
                Buffer.BlockCopy(src, ((int)height - 1 - y) * stride, raw, y * (stride + 1) + 1, (int)width * ch);
            }
            using (var ms = new System.IO.MemoryStream())
            {
                ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var ihdr = new byte[13];
                BigEndian(ihdr, 0, width); BigEndian(ihdr, 4, height);
                ihdr[8] = 8; ihdr[9] = (byte)(ch == 4 ? 6 : 2);
                Chunk(ms, "IHDR", ihdr);
                using (var z = new System.IO.MemoryStream())
                {
                    z.WriteByte(0x78); z.WriteByte(0x01);
                    using (var d = new System.IO.Compression.DeflateStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) d.Write(raw, 0, raw.Length);
                    uint a = 1, b = 0;
                    foreach (var v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
                    var adler = new byte[4]; BigEndian(adler, 0, (b << 16) | a); z.Write(adler, 0, 4);
                    Chunk(ms, "IDAT", z.ToArray());
                }
                Chunk(ms, "IEND", new byte[0]);
                return ms.ToArray();
            }
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(System.IO.Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var b in head.Skip(4).Concat(data)) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            var c = new byte[4]; BigEndian(c, 0, ~crc); s.Write(c, 0, 4);
        }
    }
}
