// The example start: does the host's part (BepInEx's loader and Unity's player loop) and no more.
// It makes a BepInEx folder, creates the Plugin component as the loader does, calls its Unity
// messages for some frames, sends key events through OnGUI, and prints the plug-in's log.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

string root = Path.Combine(Path.GetTempPath(), "sbgvisuals-example");
if (Directory.Exists(root)) Directory.Delete(root, true);
BepInEx.Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config")).FullName;
BepInEx.Paths.PluginPath = AppContext.BaseDirectory;   // the plug-in's DLL and its sbgvisuals.bundle
// The art that the blank sbgvisuals.bundle placeholder stands for: the effect shaders, by name.
AssetBundle.Placeholders["sbgvisuals.bundle"] = new UnityEngine.Object[] {
    new Shader("Hidden/SBGVisuals/Outline"), new Shader("Hidden/SBGVisuals/GodRays"),
    new Shader("Hidden/SBGVisuals/SSR") { passCount = 3 }, new Shader("Hidden/SBGVisuals/Water"),
    new Shader("Hidden/SBGVisuals/Clouds") };

// Two colour filters in the config folder: one good, one that does not parse.
string luts = Directory.CreateDirectory(Path.Combine(BepInEx.Paths.ConfigPath, "SBGVisuals", "luts")).FullName;
File.WriteAllText(Path.Combine(luts, "Teal.cube"), "LUT_3D_SIZE 2\n0 0.1 0.1\n1 0.1 0.1\n0 1 0.1\n1 1 0.1\n0 0.1 1\n1 0.1 1\n0 1 1\n1 1 1\n");
File.WriteAllText(Path.Combine(luts, "Broken.cube"), "LUT_3D_SIZE 2\n0 0 zero\n");

// A little of the game's world for the features to act on: grass rings, a terrain grass renderer, the sun.
var grass = ScriptableObject.CreateInstance<TerrainGrassRendererSharedSettings>();
grass.lodData = new[] {
    new TerrainGrassRendererSharedSettings.LodData { bladeSegments = 3, bladeDensity = 8, thicknessScale = 1f, nearDist = 0f, farDist = 20f },
    new TerrainGrassRendererSharedSettings.LodData { bladeSegments = 1, bladeDensity = 4, thicknessScale = 1f, nearDist = 20f, farDist = 60f } };
GameManager.SharedGrassSettings = grass;
new GameObject("Terrain grass").AddComponent<TerrainGrassRenderer>();
var sun = new GameObject("Sun").AddComponent<Light>();
sun.type = LightType.Directional; sun.intensity = 2f;
RenderSettings.sun = sun;
void World(string when) => Console.WriteLine($"   world {when}: grass reaches {grass.lodData[^1].farDist} m (game's 60), sun intensity {sun.intensity} (game's 2)");

var host = new GameObject("BepInEx_Manager");
var plugin = host.AddComponent<SBGVisuals.Plugin>();
plugin.Logger.LogEvent += (level, line) => Console.WriteLine($"[{level,-7}] {line}");
void Call(string message) => typeof(SBGVisuals.Plugin).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(plugin, null);

// The game's URP asset: one renderer whose data holds the HTrace AO feature.
var rendererData = ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.ScriptableRendererData>();
rendererData.rendererFeatures.Add(ScriptableObject.CreateInstance<HTraceAO.Rendering.URP.Infrastructure.HTraceAORendererFeature>());
UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline = UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset.Create(rendererData);
GameManager.SetGameCamera(new GameObject("Main Camera").AddComponent<Camera>());
Call("Awake");
Call("Start");
void Frames(int n) { for (int i = 0; i < n; i++) { System.Threading.Thread.Sleep(16); Time.Step(1f / 60f); Call("Update"); Canvas.SendWillRenderCanvases(); UnityEngine.Rendering.RenderPipelineManager.RenderCamera(GameManager.Camera); Event.current = new Event { type = EventType.Repaint }; Call("OnGUI"); } }
void Press(string what, KeyCode k, bool shift = false, bool control = false)
{
    Console.WriteLine($"-- key: {what}");
    Event.current = Event.KeyboardEvent(k, shift, control);
    Call("OnGUI");
    Frames(10);
    lock (GUI.Drawn) GUI.Drawn.Clear();
    Frames(1);
    lock (GUI.Drawn) Console.WriteLine("   panel: " + string.Join(" | ", new System.Collections.Generic.HashSet<string>(GUI.Drawn)));
}

Frames(3);
World("after start-up");
// The player opens the game's settings menu; the plug-in adds its section to the Graphics tab.
SettingsMenu.Make();
Frames(70);
Console.WriteLine("-- settings menu: pick Weather = Snow");
GameObject.Find("SBGVisuals Weather").GetComponent<DropdownOption>().value = 3;
Frames(10);
foreach (var line in File.ReadAllLines(Path.Combine(BepInEx.Paths.ConfigPath, "com.galverel.sbgvisuals.cfg")))
    if (line.StartsWith("WeatherStartKind")) Console.WriteLine("   config: " + line);
Press("F10, next time of day", KeyCode.F10);
for (int i = 0; i < 10; i++) Press("Ctrl+F10, next filter", KeyCode.F10, control: true);
for (int i = 0; i < 5; i++)
{
    Press("Shift+F10, next weather", KeyCode.F10, shift: true);
    var rain = GameObject.Find("SBGVisuals weather");
    Console.WriteLine("   weather particles: " + (rain != null ? rain.GetComponent<ParticleSystem>().main.maxParticles : 0));
}
Press("F6, first person", KeyCode.F6);
var camera = GameManager.Camera;
Console.WriteLine($"   camera: fov {camera.fieldOfView}, passes: " + string.Join(", ", UnityEngine.Rendering.Universal.CameraExtensions.GetUniversalAdditionalCameraData(camera).scriptableRenderer.Queued.Select(p => p.GetType().Name)));
Press("Shift+F6, screenshot", KeyCode.F6, shift: true);
Press("F4, toggle off", KeyCode.F4);
World("after toggle-off");
Press("F4, toggle on", KeyCode.F4);
Frames(70);
Call("OnDestroy");
Console.WriteLine("-- done");
