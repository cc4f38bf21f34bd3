// Stand-in for UnityEngine.Rendering.RenderGraphModule: a render graph that records passes, the
// textures they declare and their render functions, and runs each function with its pass data
// once recording ends. Nothing is executed on a GPU.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Rendering.RenderGraphModule
{
    [Flags] public enum AccessFlags { None = 0, Read = 1, Write = 2, WriteAll = 6, ReadWrite = 3 }

    public struct TextureHandle
    {
        internal int id;
        public bool IsValid() => id != 0;
        /// <summary>
        /// Both conversions always give null in this stub, unlike Unity, where inside a render
        /// function they give the graph's texture.
        /// </summary>
        public static implicit operator RTHandle(TextureHandle h) => null;
        public static implicit operator Texture(TextureHandle h) => null;
    }

    public struct RendererListHandle { internal int id; public bool IsValid() => id != 0; }

    public struct TextureDesc
    {
        public int width, height, slices;
        public GraphicsFormat colorFormat, format;
        public string name;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        public bool enableRandomWrite, clearBuffer, useMipMap;
        public MSAASamples msaaSamples;
        public TextureDimension dimension;
        public TextureDesc(int w, int h) : this() { width = w; height = h; slices = 1; msaaSamples = MSAASamples.None; dimension = TextureDimension.Tex2D; }
        public TextureDesc(int w, int h, bool dynamicResolution, bool xrReady) : this(w, h) { }
        public TextureDesc(RenderTextureDescriptor d) : this(d.width, d.height) { colorFormat = format = d.graphicsFormat; msaaSamples = (MSAASamples)Math.Max(1, d.msaaSamples); }
        public Vector2Int CalculateFinalDimensions() => new Vector2Int(width, height);
    }
    public enum MSAASamples { None = 1 }

    public delegate void BaseRenderFunc<PassData, ContextType>(PassData data, ContextType context) where PassData : class, new();

    public class RasterGraphContext { public RasterCommandBuffer cmd { get; } = new RasterCommandBuffer(); }
    public class UnsafeGraphContext { public UnsafeCommandBuffer cmd { get; } = new UnsafeCommandBuffer(); }

    public interface IBaseRenderGraphBuilder : IDisposable
    {
        void UseTexture(in TextureHandle t, AccessFlags flags = AccessFlags.Read);
        void UseRendererList(in RendererListHandle l);
        void AllowPassCulling(bool v);
        void AllowGlobalStateModification(bool v);
        void SetGlobalTextureAfterPass(in TextureHandle t, int propertyId);
    }
    public interface IRasterRenderGraphBuilder : IBaseRenderGraphBuilder
    {
        void SetRenderAttachment(TextureHandle t, int index, AccessFlags flags = AccessFlags.Write);
        void SetRenderAttachmentDepth(TextureHandle t, AccessFlags flags = AccessFlags.Write);
        void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> f) where PassData : class, new();
    }
    public interface IUnsafeRenderGraphBuilder : IBaseRenderGraphBuilder
    {
        void SetRenderFunc<PassData>(BaseRenderFunc<PassData, UnsafeGraphContext> f) where PassData : class, new();
    }

    /// <summary>One recorded pass: its name, what it declared and its render function.</summary>
    public sealed class RecordedPass
    {
        public string Name;
        public readonly List<TextureHandle> Reads = new List<TextureHandle>();
        public readonly List<TextureHandle> Writes = new List<TextureHandle>();
        internal Action Run;
        public bool Ran { get; internal set; }
    }

    sealed class Builder : IRasterRenderGraphBuilder, IUnsafeRenderGraphBuilder
    {
        readonly RecordedPass p;
        readonly object data;
        public Builder(RecordedPass p, object data) { this.p = p; this.data = data; }
        public void UseTexture(in TextureHandle t, AccessFlags f = AccessFlags.Read) { if ((f & AccessFlags.Read) != 0) p.Reads.Add(t); if ((f & AccessFlags.Write) != 0) p.Writes.Add(t); }
        public void UseRendererList(in RendererListHandle l) { }
        /// <summary>
        /// Ignored here, and Execute runs every recorded pass; Unity may cull a pass whose outputs
        /// nothing reads while culling is allowed.
        /// </summary>
        public void AllowPassCulling(bool v) { }
        public void AllowGlobalStateModification(bool v) { }
        /// <summary>
        /// Ignored in this stub, so no global texture is bound after the pass, unlike Unity.
        /// </summary>
        public void SetGlobalTextureAfterPass(in TextureHandle t, int id) { }
        public void SetRenderAttachment(TextureHandle t, int i, AccessFlags f = AccessFlags.Write) => p.Writes.Add(t);
        public void SetRenderAttachmentDepth(TextureHandle t, AccessFlags f = AccessFlags.Write) => p.Writes.Add(t);
        public void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> f) where PassData : class, new() => p.Run = () => f((PassData)data, new RasterGraphContext());
        public void SetRenderFunc<PassData>(BaseRenderFunc<PassData, UnsafeGraphContext> f) where PassData : class, new() => p.Run = () => f((PassData)data, new UnsafeGraphContext());
        public void Dispose() { }
    }

    public class RenderGraph
    {
        readonly List<TextureDesc> textures = new List<TextureDesc> { default };
        public List<RecordedPass> Passes { get; } = new List<RecordedPass>();

        public TextureHandle CreateTexture(TextureDesc d) { textures.Add(d); return new TextureHandle { id = textures.Count - 1 }; }
        public TextureHandle CreateTexture(in TextureHandle like) => CreateTexture(GetTextureDesc(like));
        public TextureHandle ImportTexture(RTHandle h)
        {
            var rt = h?.rt;
            return CreateTexture(rt ? new TextureDesc(rt.width, rt.height) { colorFormat = rt.graphicsFormat, format = rt.graphicsFormat, name = rt.name } : new TextureDesc(1, 1));
        }
        public TextureDesc GetTextureDesc(in TextureHandle h) => h.id > 0 && h.id < textures.Count ? textures[h.id] : default;
        public RendererListHandle CreateRendererList(in RendererListParams p) => new RendererListHandle { id = 1 };

        public IRasterRenderGraphBuilder AddRasterRenderPass<PassData>(string name, out PassData data) where PassData : class, new()
        { data = new PassData(); var p = new RecordedPass { Name = name }; Passes.Add(p); return new Builder(p, data); }
        public IUnsafeRenderGraphBuilder AddUnsafePass<PassData>(string name, out PassData data) where PassData : class, new()
        { data = new PassData(); var p = new RecordedPass { Name = name }; Passes.Add(p); return new Builder(p, data); }

        /// <summary>Recording has ended: each pass's render function runs with its pass data, in order.</summary>
        internal void Execute() { foreach (var p in Passes) { p.Run?.Invoke(); p.Ran = p.Run != null; } }
    }
}

namespace UnityEngine.Rendering
{
    public struct RenderQueueRange { public int lowerBound, upperBound; }
    /// <summary>
    /// layerMask is dropped in this stub, unlike Unity's FilteringSettings, which keeps it.
    /// </summary>
    public struct FilteringSettings { public RenderQueueRange renderQueueRange; public FilteringSettings(RenderQueueRange r, int layerMask = -1) { renderQueueRange = r; } }
    public struct DrawingSettings
    {
        public SortingCriteria sorting; public ShaderTagId[] passes;
        public void SetShaderPassName(int index, ShaderTagId tag) { if (passes == null) passes = new ShaderTagId[16]; passes[index] = tag; }
    }
    public struct CullingResults { }
    public struct RendererListParams
    {
        public CullingResults cullingResults; public DrawingSettings drawSettings; public FilteringSettings filteringSettings;
        public RendererListParams(CullingResults c, DrawingSettings d, FilteringSettings f) { cullingResults = c; drawSettings = d; filteringSettings = f; }
    }
}
