// Stand-in for UnityEngine's global state (Time, Screen, Application, QualitySettings,
// RenderSettings, SystemInfo, LayerMask) and IMGUI input and drawing (Event, KeyCode, GUI,
// GUIStyle). Values are plain settable fields; the host (example start or test) advances Time
// with Time.Step and hands key events in through Event.current.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; set; }
        public static double timeAsDouble => time;
        public static float deltaTime { get; set; } = 1f / 60f;
        public static float unscaledTime { get; set; }
        public static float unscaledDeltaTime { get; set; } = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; set; }

        /// <summary>Host side: one frame of dt seconds (scaled time moves by dt * timeScale).</summary>
        public static void Step(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static string unityVersion => "6000.0.0f1";
    }

    public static class QualitySettings
    {
        public static string[] names { get; set; } = { "Low", "Medium", "High", "Ultra" };
        public static int level { get; set; } = 2;
        public static RenderPipelineAsset[] renderPipelines { get; set; } = new RenderPipelineAsset[4];
        public static int GetQualityLevel() => level;
        public static RenderPipelineAsset GetRenderPipelineAssetAt(int i) => i >= 0 && i < renderPipelines.Length ? renderPipelines[i] : null;
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Linear;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static float lodBias { get; set; } = 1f;
        public static int maxQueuedFrames { get; set; } = 2;
        public static int vSyncCount { get; set; } = 1;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Stand-in GPU";
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Direct3D11;
        public static bool graphicsUVStartsAtTop => true;
        public static int maxTextureSize => 16384;
        public static bool supportsComputeShaders => true;
        public static bool usesReversedZBuffer => true;
        public static CopyTextureSupport copyTextureSupport => CopyTextureSupport.Basic | CopyTextureSupport.Copy3D | CopyTextureSupport.DifferentTypes | CopyTextureSupport.TextureToRT | CopyTextureSupport.RTToTexture;
        /// <summary>
        /// Every format except None is reported supported for any usage, which is ignored. In Unity
        /// the answer depends on the format, the usage and the graphics device.
        /// </summary>
        public static bool IsFormatSupported(GraphicsFormat f, GraphicsFormatUsage u) => f != GraphicsFormat.None;
    }

    public static class LayerMask
    {
        public static string[] Names { get; } = new string[32];
        /// <summary>
        /// Names starts all null, so every layer, even 0, gives an empty string until the host
        /// fills Names in. In Unity, built-in layers such as 0 already have names.
        /// </summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? "" : "";
    }

    public static class Debug
    {
        public static void Log(object m) => Console.WriteLine(m);
        /// <summary>
        /// Warnings go to the console exactly as plain logs do. Unity logs them at warning level.
        /// </summary>
        public static void LogWarning(object m) => Console.WriteLine(m);
    }

    public enum EventType { KeyDown = 4, Repaint = 7, Used = 12 }

    public enum KeyCode
    { None = 0, Return = 13, Pause = 19, Space = 32, Alpha1 = 49, A = 97, B, C, E = 101, F, G, H, L = 108, N = 110, P = 112, R = 114, T = 116, W = 119, X, Y, Z,
        Delete = 127, Insert = 277, Home, End, PageUp, PageDown, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }
        public void Use() => type = EventType.Used;
        public static Event KeyboardEvent(KeyCode k, bool shift = false, bool control = false, bool alt = false)
            => new Event { type = EventType.KeyDown, keyCode = k, shift = shift, control = control, alt = alt };
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; normal.textColor = other.normal.textColor; }
    }

    public class GUIStyleState { public Color textColor { get; set; } = Color.white; }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { fontSize = 12 };
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        /// <summary>The text labels drawn since the host last cleared this list: the screen, as far as IMGUI text goes.</summary>
        public static List<string> Drawn { get; } = new List<string>();
        public static void Label(Rect r, string text, GUIStyle style) { lock (Drawn) Drawn.Add(text); }
        /// <summary>
        /// This stub's body is empty, and nothing is recorded. In Unity the texture is drawn into
        /// the rect.
        /// </summary>
        public static void DrawTexture(Rect r, Texture t) { }
    }
}
