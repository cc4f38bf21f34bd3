/*
 * Loads the effects' shader bundle asynchronously and adds the registered effect passes to the
 * game camera. Start hooks beginCameraRendering and begins loading the file. Tick must then be
 * called each frame to move Status from LoadingBundle to LoadingShaders to Ready, filling the
 * shader and texture tables by asset name, or else to Failed with a reason. Features register
 * themselves when constructed and look up their shaders with Get. Shutdown unhooks, disposes every
 * registered feature and unloads the bundle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// An earlier copy of FxHost and its pass types; the build uses the one in FxHost.cs.
namespace SBGVisuals
{
    internal static class FxHost
    {
        public const string BundleFile = "sbgvisuals.bundle";

        public enum State { Idle, LoadingBundle, LoadingShaders, Ready, Failed }
        /// <summary>
        /// FxFeature.Apply reads this: Failed throws FailReason, and any state short of Ready keeps
        /// features inactive.
        /// </summary>
        public static State Status = State.Idle;
        public static string FailReason = "";

        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly List<FxFeature> fx = new List<FxFeature>();
        static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        // A texture from the bundle, or null.
        public static Texture2D Texture(string name)
            => textures.TryGetValue(name, out var t) ? t : null;

        static AssetBundleCreateRequest bundleReq;
        static AssetBundleRequest shaderReq;
        static AssetBundle bundle;
        /// <summary>
        /// Records the beginCameraRendering subscription so Shutdown unsubscribes only once.
        /// </summary>
        static bool hooked;

        public static void Register(FxFeature f) { fx.Add(f); }

        public static Shader Get(string name) { return shaders.TryGetValue(name, out var s) ? s : null; }

        public static void Start(string pluginDir)
        {
            // The hook is added before the file check, so it stays subscribed even when loading
            // fails; OnBegin then returns early because Status is not Ready.
            RenderPipelineManager.beginCameraRendering += OnBegin;
            hooked = true;

            string path = Path.Combine(pluginDir, BundleFile);
            if (!File.Exists(path)) { Fail(BundleFile + " not found next to the plugin DLL (" + pluginDir + ")"); return; }

            bundleReq = AssetBundle.LoadFromFileAsync(path);
            Status = State.LoadingBundle;
        }

        static void Fail(string why)
        {
            Status = State.Failed; FailReason = why;
            Rt.Log.LogWarning("shader bundle unavailable, outlines/god rays/SSR stay off: " + why);
            Rt.Mark("shader bundle failed");
        }

        // Per-frame pump. LoadAllAssetsAsync, not LoadAllAssets (decode-time hitch).
        public static void Tick()
        {
            // The else-if lets each Tick advance at most one stage, so finishing the bundle and
            // finishing the shaders happen on different frames.
            if (Status == State.LoadingBundle && bundleReq != null && bundleReq.isDone)
            {
                bundle = bundleReq.assetBundle;
                bundleReq = null;
                if (bundle == null) { Fail(BundleFile + " could not be read (wrong Unity version or corrupt file)"); return; }
                shaderReq = bundle.LoadAllAssetsAsync();
                Status = State.LoadingShaders;
            }
            else if (Status == State.LoadingShaders && shaderReq != null && shaderReq.isDone)
            {
                foreach (var a in shaderReq.allAssets)
                {
                    // A later asset with the same name overwrites an earlier one, and asset types
                    // other than shaders and textures are ignored.
                    if (a is Shader sh) shaders[sh.name] = sh;
                    else if (a is Texture2D t2) textures[t2.name] = t2;
                }
                shaderReq = null; Status = State.Ready;
                Rt.Log.LogInfo("shader bundle loaded: " + shaders.Count + " shader(s)");
                Rt.Mark("shader bundle loaded");
            }
        }

        public static void Shutdown()
        {
            if (hooked) { RenderPipelineManager.beginCameraRendering -= OnBegin; hooked = false; }
            foreach (var f in fx) f.Dispose();
            shaders.Clear();
            // Unload(false) releases the bundle but keeps the shader and texture objects already
            // loaded from it.
            if (bundle != null) { bundle.Unload(false); bundle = null; }
        }

        // Only the game camera gets the effect passes.
        static void OnBegin(ScriptableRenderContext ctx, Camera cam)
        {
            // Nothing is enqueued while the plug-in is off or before the shaders are Ready.
            if (!Rt.On || Status != State.Ready) return;
            try
            {
                var cam2 = GameManager.Camera;
                if (cam2 == null || cam != cam2) return;
                var data = cam.GetUniversalAdditionalCameraData();
                var r = data != null ? data.scriptableRenderer : null;
                if (r == null) return;
                for (int i = 0; i < fx.Count; i++)
                {
                    var f = fx[i];
                    // Features that are inactive, have no pass, or are switched off in Rt.Guard
                    // are skipped. An enqueue failure is rethrown inside Guard.Run under that
                    // feature's name, and a failure outside the loop under "fx host".
                    if (!f.Active || f.Pass == null || Rt.Guard.IsOff(f.Name)) continue;
                    try { r.EnqueuePass(f.Pass); }
                    catch (Exception e) { var ex = e; Rt.Guard.Run(f.Name, () => { throw ex; }); }
                }
            }
            catch (Exception e) { var ex = e; Rt.Guard.Run("fx host", () => { throw ex; }); }
        }
    }
    /// <summary>
    /// Per-pass values copied when a Blit pass is recorded and read back by its render function.
    /// </summary>
    internal sealed class FxPassData
    {
        public Material Mat;
        public TextureHandle Src;
        public int ShaderPass;
    }

    internal sealed class SsrMaskPassData
    {
        public Material Mat;
        public Renderer[] Rend;
        public int[] Sub;
        public int Count;
    }
    internal sealed class FxPass : ScriptableRenderPass
    {
        readonly FxFeature owner;
        public FxPass(FxFeature owner, ScriptableRenderPassInput inputs)
        {
            this.owner = owner;
            // Timing and the required inputs (depth, opaque colour) come from the owner;
            // ConfigureInput asks URP to produce those textures for this pass.
            renderPassEvent = owner.Event;
            ConfigureInput(inputs);
        }

        public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
        {
            // A feature switched off in Rt.Guard records nothing, and exceptions from Record go to
            // Guard.Run under the owner's name, the same way as in OnBegin.
            if (Rt.Guard.IsOff(owner.Name)) return;
            try { owner.Record(renderGraph, frameData); }
            catch (Exception e) { var ex = e; Rt.Guard.Run(owner.Name, () => { throw ex; }); }
        }
    }
}
