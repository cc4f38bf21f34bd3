// Stand-in for the game's own types (assembly GameAssembly, global namespace): managers, settings,
// camera modules, the settings menu and its option rows, grass and effect pools. Static state is
// plain and settable; the events fire when the example start or a test raises them, as the game
// would.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public enum MatchState { None = 0, HoleFlyover = 1, Summary = 4 }
public enum CameraModuleType { _None_, Pure, ThirdPerson, FirstPerson, Photo, Overview, Orbit }

public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;
    public SingletonBehaviour() { instance = this as T; }
    public static bool HasInstance => instance;
    public static T Instance => instance;
}

public static class GameSettings
{
    public static class GraphicsSettings
    {
        public static event Action OnGraphicsQualityApply;
        /// <summary>The game applies its graphics settings.</summary>
        public static void Apply() => OnGraphicsQualityApply?.Invoke();
    }
    public class AllSettings
    {
        public GeneralSettings General { get; set; } = new GeneralSettings();
    }
    public class GeneralSettings { public bool ExplosionFlashes { get; set; } = true; }
    public static AllSettings All { get; set; } = new AllSettings();
}

public class HoleData { public string name; public int Par { get; set; } = 4; public CourseData ParentCourse { get; set; } }
public class CourseData : ScriptableObject { public VolumeProfile VolumeProfile { get; set; } }
public class CourseCollection { public List<HoleData> allHoles = new List<HoleData>(); }

public static class CourseManager
{
    public static event Action CurrentHoleGlobalIndexChanged;
    public static event Action<MatchState, MatchState> MatchStateChanged;
    public static int CurrentHoleGlobalIndex { get; private set; } = -1;
    public static MatchState MatchState { get; private set; }
    public static double TeeoffEndTimestamp { get; set; }
    /// <summary>The game moves to another hole.</summary>
    public static void SetHole(int globalIndex) { CurrentHoleGlobalIndex = globalIndex; CurrentHoleGlobalIndexChanged?.Invoke(); }
}

public static class GameManager
{
    public static PlayerInfo LocalPlayerInfo { get; set; }
    public static PlayerGolfer LocalPlayerAsGolfer { get; set; }
    public static PlayerSpectator LocalPlayerAsSpectator { get; set; }
    public static PlayerInventory LocalPlayerInventory { get; set; }
    public static List<PlayerInfo> RemotePlayers { get; } = new List<PlayerInfo>();
    public static ItemSettings ItemSettings { get; set; } = new ItemSettings();
    public static LayerSettings LayerSettings { get; set; } = new LayerSettings();
    public static TerrainGrassRendererSharedSettings SharedGrassSettings { get; set; }
    public static event Action SetCamera;
    public static Camera Camera { get; private set; }
    public static CourseCollection AllCourses { get; set; } = new CourseCollection();
    public static UrpQualitySettingsCollection UrpQualitySettings { get; set; } = new UrpQualitySettingsCollection();
    /// <summary>The game sets its gameplay camera.</summary>
    public static void SetGameCamera(Camera c) { Camera = c; SetCamera?.Invoke(); }
}

public class UrpQualitySettingsCollection
{
    public enum Features { DynamicLights, Shadows }
    /// <summary>What the game's quality level turns on; all on by default.</summary>
    public HashSet<Features> Active { get; } = new HashSet<Features> { Features.DynamicLights, Features.Shadows };
    public bool IsFeatureActive(Features f) => Active.Contains(f);
}

public static class CameraModuleController
{
    public static event Action ModuleTypeChanged;
    public static CameraModuleType CurrentModuleType { get; private set; } = CameraModuleType.ThirdPerson;
    public static bool IsTransitioning { get; set; }
    public static FirstPersonCameraModule FirstPerson { get; set; }
    public static OrbitCameraModule Orbit { get; set; }
    public static bool TryGetFirstPersonModule(out FirstPersonCameraModule m) { m = FirstPerson; return m != null; }
    public static bool TryGetOrbitModule(out OrbitCameraModule m) { m = Orbit; return m != null; }
    public static void TransitionTo(CameraModuleType t) { if (t == CurrentModuleType) return; CurrentModuleType = t; ModuleTypeChanged?.Invoke(); }
}

public static class GameplayCameraManager
{
    public static void TransitionTo(CameraModuleType t) => CameraModuleController.TransitionTo(t);
}

public class CameraModule : MonoBehaviour
{
    public float Pitch { get; private set; }
    public float Yaw { get; private set; }
    public float FieldOfView { get; set; } = 60f;
    public void SetPitch(float v) => Pitch = v;
    public void SetYaw(float v) => Yaw = v;
}
public class FirstPersonCameraModule : CameraModule
{
    public Transform Viewer => transform;
    public float? FovOverride { get; private set; }
    public void SetLocalPosition(Vector3 p) => transform.localPosition = p;
    public void OverrideFovInstantly(float fov) => FovOverride = fov;
    public void CancelFovOverrideInstantly() => FovOverride = null;
}
public class OrbitCameraModule : CameraModule { }
/// <summary>The game's wind: its current vector and the top speed it reaches (statics the host sets).</summary>
public class WindManager : MonoBehaviour
{
    public static Vector3 Wind { get; set; }
    public static float MaxPossibleWindSpeed { get; set; } = 10f;
}
/// <summary>The game's marker for a screen-space planar reflection surface.</summary>
public class SsprPlaneObject : MonoBehaviour { }

public class PlayerMovement : MonoBehaviour
{
    public static event Action LocalPlayerTeleportedToRespawnPosition;
    public bool IsVisible { get; set; } = true;
}

public class HudManager : SingletonBehaviour<HudManager>
{
    float externalAlpha = 1f;
}

public class PostProcessingManager : SingletonBehaviour<PostProcessingManager>
{
    Volume baseVolume;
    Volume underOutOfBoundsHazardVolume;

    /// <summary>Places the manager as the game's scene holds it: the base volume and the hazard
    /// volume, which is off until the player is under the hazard.</summary>
    public static PostProcessingManager Make()
    {
        var m = new GameObject("PostProcessingManager").AddComponent<PostProcessingManager>();
        m.baseVolume = m.gameObject.AddComponent<Volume>();
        m.underOutOfBoundsHazardVolume = new GameObject("Under hazard").AddComponent<Volume>();
        m.SetUnderHazard(false);
        return m;
    }
    /// <summary>The game: the local player's camera goes under the hazard surface or comes out.</summary>
    public void SetUnderHazard(bool under) { underOutOfBoundsHazardVolume.enabled = under; underOutOfBoundsHazardVolume.weight = under ? 1f : 0f; }
}

// Settings menu -------------------------------------------------------------------------------

public class LocalizeDropdown : MonoBehaviour { }

public class DropdownOption : MonoBehaviour
{
    TMP_Dropdown dropdown;
    LocalizeDropdown localized;
    TMP_Text nameLabel;
    public int OptionsCount => dropdown != null ? dropdown.options.Count : 0;
    public int value { get => dropdown.value; set => dropdown.value = value; }
    public int valueWithoutNotify { get => dropdown.value; set => dropdown.SetValueWithoutNotify(value); }
    public void SetOptions(List<string> names) { dropdown.options.Clear(); dropdown.options.AddRange(names); }
    public void Initialize(Action onChanged, int start)
    {
        dropdown.SetValueWithoutNotify(start);
        dropdown.onValueChanged += _ => onChanged();
    }
    /// <summary>Builds a row the way the game's prefab holds it.</summary>
    public static DropdownOption Make(string name, Transform parent, params string[] options)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        var d = go.AddComponent<DropdownOption>();
        var label = new GameObject("Label", typeof(RectTransform)); label.transform.SetParent(go.transform);
        d.nameLabel = label.AddComponent<TextMeshProUGUI>(); d.nameLabel.text = name;
        var dd = new GameObject("Dropdown", typeof(RectTransform)); dd.transform.SetParent(go.transform);
        d.dropdown = dd.AddComponent<TMP_Dropdown>(); d.dropdown.options.AddRange(options);
        d.localized = go.AddComponent<LocalizeDropdown>();
        return d;
    }
}

public class SliderOption : MonoBehaviour
{
    UnityEngine.UI.Slider slider;
    TMP_Text nameLabel;
    TMP_Text valueLabel;
    public UnityEngine.UI.Slider Slider => slider;
    public float value { get => slider.value; set => slider.value = value; }
    public float valueWithoutNotify { get => slider.value; set => slider.SetValueWithoutNotify(value); }
    public void SetLimits(float lo, float hi) { slider.minValue = lo; slider.maxValue = hi; }
    public void SetValueText(string s) => valueLabel.text = s;
    public void Initialize(Action onChanged, float start)
    {
        slider.SetValueWithoutNotify(start);
        slider.onValueChanged += _ => onChanged();
        onChanged();
    }
    public static SliderOption Make(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        var s = go.AddComponent<SliderOption>();
        var label = new GameObject("Label", typeof(RectTransform)); label.transform.SetParent(go.transform);
        s.nameLabel = label.AddComponent<TextMeshProUGUI>(); s.nameLabel.text = name;
        var val = new GameObject("Value", typeof(RectTransform)); val.transform.SetParent(go.transform);
        s.valueLabel = val.AddComponent<TextMeshProUGUI>();
        var sl = new GameObject("Slider", typeof(RectTransform)); sl.transform.SetParent(go.transform);
        s.slider = sl.AddComponent<UnityEngine.UI.Slider>();
        return s;
    }
}

public class SingleAxisNavigationGroup : MonoBehaviour
{
    public void UpdateNavigation() { }
}

public class UiTooltip : MonoBehaviour { }

public class SettingsMenu : MonoBehaviour
{
    public DropdownOption resolutions;
    public DropdownOption vsync;
    public SliderOption fpsLimit;
    public SingleAxisNavigationGroup graphicsNavigationGroup;

    /// <summary>Builds the menu as the game's prefab holds it: the Graphics page with its navigation
    /// group and scroll view, and a Display section with the resolution, vsync and fps rows.</summary>
    public static SettingsMenu Make()
    {
        var root = new GameObject("Settings Menu", typeof(RectTransform));
        var m = root.AddComponent<SettingsMenu>();
        var page = new GameObject("Graphics", typeof(RectTransform)); page.transform.SetParent(root.transform);
        m.graphicsNavigationGroup = page.AddComponent<SingleAxisNavigationGroup>();
        var view = new GameObject("Scroll View", typeof(RectTransform)); view.transform.SetParent(page.transform);
        var content = new GameObject("Content", typeof(RectTransform)); content.transform.SetParent(view.transform);
        view.AddComponent<UnityEngine.UI.ScrollRect>().content = (RectTransform)content.transform;
        var section = new GameObject("Display", typeof(RectTransform)); section.transform.SetParent(content.transform);
        var title = new GameObject("Title", typeof(RectTransform)); title.transform.SetParent(section.transform);
        title.AddComponent<TextMeshProUGUI>().text = "Display";
        m.resolutions = DropdownOption.Make("Resolution", section.transform, "1920x1080", "2560x1440");
        m.vsync = DropdownOption.Make("VSync", section.transform, "Off", "On");
        m.fpsLimit = SliderOption.Make("FPS limit", section.transform);
        return m;
    }
}

// Players ------------------------------------------------------------------------------------

public enum PlayerMatchResolution { None, Submitted }
public enum GameMode { Stroke, Match }
public enum OutOfBoundsHazard { None, Water }

public struct ActiveGolfCartSeat
{
    public int Seat;
    public bool IsValid() => Seat > 0;
}

public class ItemSettings { public float RailgunZoomCameraLocalHeight = 1.6f; }
public class LayerSettings { public int ItemsLayer = 9; }

public class PlayerInfo : MonoBehaviour
{
    public PlayerCosmetics Cosmetics { get; set; } = new PlayerCosmetics();
    public ActiveGolfCartSeat ActiveGolfCartSeat { get; set; }
    public PlayerMovement Movement => GetComponent<PlayerMovement>();
}

public class PlayerCosmetics { public PlayerCosmeticsSwitcher Switcher { get; set; } }

public class PlayerCosmeticsSwitcher : MonoBehaviour
{
    int renderFeatureFlags;
    public Renderer bodyRenderer;
    public Renderer shoesRenderer;
    public void UpdateVisibilityAndActiveRenderFeatures() { }
}

public class GolfBall : MonoBehaviour { public bool IsHidden { get; set; } }

public class PlayerGolfer : MonoBehaviour
{
    public GolfBall OwnBall { get; set; }
    public bool IsAimingSwing { get; set; }
    public bool IsChargingSwing { get; set; }
    public bool IsSwinging { get; set; }
    public PlayerMatchResolution MatchResolution { get; set; }
}

public class PlayerSpectator : MonoBehaviour { public bool IsSpectating { get; set; } }

public class PlayerInventory : MonoBehaviour
{
    public bool IsInFirstPersonAim { get; set; }
    public int EquippedItem { get; set; }
    public int GetEffectivelyEquippedItem(bool ignoreHidden) => EquippedItem;
}

public static class MatchSetupMenu { public static GameMode CurrentGameMode { get; set; } }

public class DrivingRangeManager : SingletonBehaviour<DrivingRangeManager> { }

public class MainOutOfBoundsHazard : SingletonBehaviour<MainOutOfBoundsHazard>
{
    public static float Height { get; set; }
    public static OutOfBoundsHazard Type { get; set; }
}

// Grass ----------------------------------------------------------------------------------------

public class TerrainGrassRendererSettings : ScriptableObject { public Vector4 grassHeights; }

public class TerrainGrassRendererSharedSettings : ScriptableObject
{
    [Serializable]
    public struct LodData { public int bladeSegments, bladeDensity; public float thicknessScale, nearDist, farDist; }
    public LodData[] lodData = new LodData[0];
    public float tileSize = 8f;
}

public class TerrainGrassRenderer : MonoBehaviour
{
    Material materialInstance = new Material((Shader)null) { name = "Terrain grass" };
    RenderParams renderParams = new RenderParams { matProps = new MaterialPropertyBlock() };
    /// <summary>Batches in flight while a mesh is built; empty once it is.</summary>
    List<object> lodBatches = new List<object>();
    Mesh[] grassMeshes;
    public TerrainGrassRendererSettings Settings { get; set; }
    void UpdateGrassMesh()
    {
        var lods = GameManager.SharedGrassSettings?.lodData ?? new TerrainGrassRendererSharedSettings.LodData[0];
        grassMeshes = new Mesh[lods.Length];
        lodBatches.Clear();
    }
}

// Effects --------------------------------------------------------------------------------------

public enum VfxType
{
    GUNFIRE_SMALL, GUNFIRE_MEDIUM, EXPLOSION_SMALL, EXPLOSION_LARGE, ROCKET_LAUNCH_SMALL, ROCKET_LAUNCH_MEDIUM, IMPACT,
    EXPLOSION_AFTERMATH, LIGHT_CAPSULE, LIGHTNING_STRIKE, LIGHTNING_BOLT, TORCH_DAMAGE, GUIDED_MISSILE_LAUNCH, TACTICAL_NUKE_EXPLOSION, MineExplosion
}

public class PoolableParticleSystem : MonoBehaviour
{
    public event Action ParticlesPlayed;
    public bool IsPlaying { get; private set; }
    public void Play() { IsPlaying = true; ParticlesPlayed?.Invoke(); }
    public void Stop() => IsPlaying = false;
}

public class ObjectPool<T>
{
    Queue<T> pool = new Queue<T>();
    public void Return(T item) => pool.Enqueue(item);
}

public class VfxPersistentData : SingletonBehaviour<VfxPersistentData>
{
    Dictionary<VfxType, ObjectPool<PoolableParticleSystem>> vfxPools = new Dictionary<VfxType, ObjectPool<PoolableParticleSystem>>();
    /// <summary>The game's pool for one kind of effect.</summary>
    public ObjectPool<PoolableParticleSystem> Pool(VfxType t) { if (!vfxPools.TryGetValue(t, out var p)) vfxPools[t] = p = new ObjectPool<PoolableParticleSystem>(); return p; }
}

// HUD panels the HUD size rows scale.
public class HoleProgressBarUi : SingletonBehaviour<HoleProgressBarUi> { }
public class SwingPowerBarUi : SingletonBehaviour<SwingPowerBarUi> { }
public class TextChatUi : SingletonBehaviour<TextChatUi> { }
public class Scoreboard : SingletonBehaviour<Scoreboard> { }
public class VoiceChatIndicatorsHud : SingletonBehaviour<VoiceChatIndicatorsHud> { }
public class HoleInfoUi : SingletonBehaviour<HoleInfoUi> { }
public class RestartPrompt : SingletonBehaviour<RestartPrompt> { }
