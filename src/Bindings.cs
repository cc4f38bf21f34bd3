/*
 * Builds, once, a flat list of Binding entries, one for each external type, field, property,
 * method or event the add-on depends on. Each entry carries an assembly name, a type name, a
 * member kind, a member name, a static flag and a free-text note on where the member was found.
 * The public field All is filled by Build, which starts from a literal list and then appends the
 * output of seventeen private iterator methods, one per feature area, in a fixed order. Those
 * iterators run only when Build enumerates them, and nothing else in the class calls them.
 * Assembly-name constants keep each entry short, and the nested Props class gathers shader,
 * property and renderer name strings as constants.
 */
using System.Collections.Generic;

namespace SBGVisuals;

/// <summary>
/// Every game member and package member this mod touches, recorded once from the
/// decompiled source and the actual package DLLs.
/// </summary>
public static class Bindings
{
	/// <summary>
	/// Filled when the class is first touched, by a single call to Build. Every name Build reads is
	/// a const, so those values are inlined at compile time and are already set when this runs. If
	/// any of them became a static readonly field declared below All, Build would see null for it,
	/// because static field initialisers run in textual order. An exception thrown while building,
	/// such as a malformed huds or fields entry, surfaces as a TypeInitializationException on first
	/// access to Bindings and leaves the class unusable for the rest of the process.
	/// </summary>
	public static readonly List<Binding> All = Build();

	/// <summary>
	/// Groups name strings so callers can refer to them by identifier instead of repeating the
	/// literal. Being const, each value is copied into the calling code at compile time, so editing
	/// one here only takes effect in code that is rebuilt against the new value.
	/// </summary>
	public static class Props
	{
		/// <summary>
		/// A shader path containing a slash, unlike the constants after it. From Shade1 through
		/// SkyGradientTex each value starts with an underscore, the form Unity uses for shader
		/// property names.
		/// </summary>
		public const string ToonShader = "Custom/ToonShader";
		public const string Shade1 = "_1st_ShadeColor";
		public const string Shade2 = "_2nd_ShadeColor";
		public const string Specular = "_SpecularColor";
		public const string SkyColor = "_SkyColor";
		public const string HorizonColor = "_HorizonColor";
		public const string OcclusionTexture = "_ScreenSpaceOcclusionTexture";
		public const string SunGradient = "_SunGradientColor";
		public const string StarsExposure = "_StarsExposure";
		public const string SunScatter = "_SunScatterIntensity";
		public const string SunDirection = "_SunDirection";
		public const string SkyGradientTex = "_SkyGradientTex";
		/// <summary>
		/// These two contain spaces and have no leading underscore, so they are not in the
		/// shader-property form used above. They are matched as plain strings, and any change in
		/// spacing or case gives a different name.
		/// </summary>
		public const string StealthRenderer = "Stealth renderer";
		public const string OutlineRenderer = "Outline renderer";
	}

	/// <summary>
	/// Assembly simple names passed as the first argument of most Binding calls. GA holds
	/// "GameAssembly" and SA holds "SharedAssembly", while the others name render-pipeline,
	/// HTraceAO and engine core assemblies. The asset-bundle, terrain, UI, particle and
	/// image-conversion modules have no constant and are written as literals where they are used.
	/// </summary>
	private const string GA = "GameAssembly";
	private const string SA = "SharedAssembly";
	private const string URP = "Unity.RenderPipelines.Universal.Runtime";
	private const string CORE = "Unity.RenderPipelines.Core.Runtime";
	private const string HT = "HTraceAO.Rendering";
	private const string UCORE = "UnityEngine.CoreModule";

	/// <summary>
	/// Shared note text for entries that cite no source location. Some entries instead pass a
	/// longer note that starts with the same words plus a reason in brackets, such as "DLL only
	/// (weather)", so code matching notes by equality will not treat those as the same.
	/// </summary>
	private const string DllOnly = "DLL only";

	/// <summary>
	/// Entries for reaching the local player's ball through three chained reads, plus the
	/// scene-manager calls used to inspect loaded scene paths. Like each group method, it is an
	/// iterator: every yield return hands one Binding to AddRange in Build.
	/// </summary>
	private static IEnumerable<Binding> BallGlowBindings()
	{
		// Only this first game entry is static. OwnBall and IsHidden are instance members, so a
		// caller must first get a PlayerGolfer from this property and then the ball from OwnBall
		// before IsHidden can be read.
		yield return new Binding(GA, "GameManager", BKind.Property, "LocalPlayerAsGolfer", true, "GameManager.cs:541 (read by reflection: PlayerGolfer derives from the networking library)");
		yield return new Binding(GA, "PlayerGolfer", BKind.Property, "OwnBall", false, "PlayerGolfer.cs:209 (read-only reflection)");
		yield return new Binding(GA, "GolfBall", BKind.Property, "IsHidden", false, "GolfBall.cs:116 (read-only reflection)");
		// sceneCount and GetSceneAt are static on SceneManager, and path is an instance property
		// of the Scene value GetSceneAt returns. Together the three support a loop over scene
		// indices from zero up to sceneCount minus one, reading each path.
		yield return new Binding(UCORE, "UnityEngine.SceneManagement.SceneManager", BKind.Property, "sceneCount", true, "DLL only (city detection: scene path contains /Holes/City/)");
		yield return new Binding(UCORE, "UnityEngine.SceneManagement.SceneManager", BKind.Method, "GetSceneAt", true, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.SceneManagement.Scene", BKind.Property, "path", false, DllOnly);
	}

	/// <summary>
	/// Entries for a private material field on the grass renderer, a private pass field inside the
	/// HTraceAO renderer feature, and the render-graph calls for building a renderer list and
	/// binding it with a depth attachment.
	/// </summary>
	private static IEnumerable<Binding> AoGrassBindings()
	{
		yield return new Binding(GA, "TerrainGrassRenderer", BKind.Field, "materialInstance", false, "TerrainGrassRenderer.cs:249 (private, read-only reflection; created :324-346)");

		// The HTraceAO type is written with its full namespace, while the game's grass type in the
		// line above has none. The type-name string must be the exact full name, including
		// namespace, for a name-based lookup to match.
		yield return new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAORendererFeature", BKind.Field, "_gBufferPass", false, "DLL IL: HTraceAORendererFeature.Create / AddRenderPasses (private, read-only reflection)");

		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRendererFeature", BKind.Property, "isActive", false, DllOnly);
		// An enum value entered as a static field. C# enum members are public static fields of the
		// enum type, which is why the enum values in this file use BKind.Field with the static
		// flag set to true.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderPassEvent", BKind.Field, "AfterRenderingOpaques", true, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderingData", BKind.Field, "cullResults", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderingUtils", BKind.Method, "CreateDrawingSettings", true, DllOnly);
		// CreateRendererList is an instance method on RenderGraph. The next two are declared on
		// builder interfaces, so the recorded type is the interface that declares the method, not
		// a concrete builder class.
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph", BKind.Method, "CreateRendererList", false, DllOnly);
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IBaseRenderGraphBuilder", BKind.Method, "UseRendererList", false, DllOnly);
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IRenderAttachmentRenderGraphBuilder", BKind.Method, "SetRenderAttachmentDepth", false, DllOnly);
	}

	/// <summary>
	/// Starts from a collection-initialised list of entries that no group method produces, then
	/// appends each group in turn. The result keeps insertion order: literal entries first, then
	/// each group in the order of the AddRange calls, with each group's entries in yield order.
	/// Nothing here sorts, filters or removes duplicates, so a member yielded by two groups appears
	/// twice in All.
	/// </summary>
	private static List<Binding> Build()
	{
		// The collection initialiser calls Add once per element, in written order. Each new(...)
		// is target-typed to Binding and takes the same six positional arguments as the group
		// methods: assembly, type name, kind, member name, static flag, note. Nested types use the
		// CLR "Outer+Inner" form, as in GameSettings+GraphicsSettings, and type entries pass an
		// empty member name.
		var b = new List<Binding>
		{
			new(GA, "GameSettings+GraphicsSettings", BKind.Event, "OnGraphicsQualityApply", true, "GameSettings.cs:664 (raised :726)"),
			new(GA, "CourseManager", BKind.Event, "CurrentHoleGlobalIndexChanged", true, "CourseManager.cs:1278 (raised :4261)"),
			new(GA, "GameManager", BKind.Event, "SetCamera", true, "GameManager.cs:649 (raised :1184)"),
			new(GA, "CameraModuleController", BKind.Event, "ModuleTypeChanged", true, "CameraModuleController.cs:159"),
			new(GA, "CourseManager", BKind.Event, "MatchStateChanged", true, "CourseManager.cs:1274 (raised :4372 from the matchState hook; HoleOverview set :3833, TeeOff :3845)"),
			new(GA, "GameManager", BKind.Property, "Camera", true, "GameManager.cs:469"),
			new(GA, "GameManager", BKind.Property, "AllCourses", true, "GameManager.cs:455"),
			new(GA, "GameManager", BKind.Property, "UrpQualitySettings", true, "GameManager.cs:613"),
			new(GA, "GameManager", BKind.Property, "SharedGrassSettings", true, "GameManager.cs:637"),
			new(GA, "CourseManager", BKind.Property, "CurrentHoleGlobalIndex", true, "CourseManager.cs:1098"),
			new(GA, "CourseCollection", BKind.Field, "allHoles", false, "CourseCollection.cs:21"),
			new(GA, "HoleData", BKind.Property, "ParentCourse", false, "HoleData.cs:28"),
			new(GA, "CourseData", BKind.Property, "VolumeProfile", false, "CourseData.cs:80"),
			new(GA, "UrpQualitySettingsCollection", BKind.Method, "IsFeatureActive", false, "UrpQualitySettingsCollection.cs:50"),
			new(GA, "UrpQualitySettingsCollection+Features", BKind.Type, "", false, "UrpQualitySettingsCollection.cs:9-15"),
			new(GA, "DrivingRangeManager", BKind.Type, "", false, "DrivingRangeManager.cs:4; PostProcessingManager.cs:87"),
			new(GA, "PostProcessingManager", BKind.Field, "baseVolume", false, "PostProcessingManager.cs:7 (private, read by reflection)"),
			new(SA, "SingletonBehaviour`1", BKind.Property, "HasInstance", true, "PostProcessingManager.cs:87 usage; DLL"),
			new(SA, "SingletonBehaviour`1", BKind.Property, "Instance", true, "PostProcessingManager.cs usage; DLL"),
			new(GA, "TerrainGrassRendererSharedSettings", BKind.Field, "lodData", false, "TerrainGrassRendererSharedSettings.cs:21"),
			new(GA, "TerrainGrassRendererSharedSettings", BKind.Field, "tileSize", false, "TerrainGrassRendererSharedSettings.cs:23"),
			new(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "bladeDensity", false, "TerrainGrassRendererSharedSettings.cs:12"),
			new(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "nearDist", false, "TerrainGrassRendererSharedSettings.cs:16"),
			new(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "farDist", false, "TerrainGrassRendererSharedSettings.cs:18"),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "renderScale", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "mainLightShadowmapResolution", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "shadowDistance", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "shadowCascadeCount", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "cascade2Split", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "cascade3Split", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "cascade4Split", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "msaaSampleCount", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "supportsHDR", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "upscalingFilter", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData", BKind.Property, "antialiasing", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.AntialiasingMode", BKind.Type, "", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.CameraExtensions", BKind.Method, "GetUniversalAdditionalCameraData", true, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.ScriptableRendererData", BKind.Property, "rendererFeatures", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.ColorAdjustments", BKind.Field, "postExposure", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.ColorAdjustments", BKind.Field, "contrast", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.ColorAdjustments", BKind.Field, "saturation", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.WhiteBalance", BKind.Field, "temperature", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.WhiteBalance", BKind.Field, "tint", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.Bloom", BKind.Field, "intensity", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.Bloom", BKind.Field, "scatter", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.Bloom", BKind.Field, "highQualityFiltering", false, DllOnly),
			new(URP, "UnityEngine.Rendering.Universal.Vignette", BKind.Field, "intensity", false, DllOnly),
			new(CORE, "UnityEngine.Rendering.Volume", BKind.Property, "isGlobal", false, DllOnly),
			new(CORE, "UnityEngine.Rendering.Volume", BKind.Field, "priority", false, DllOnly),
			new(CORE, "UnityEngine.Rendering.Volume", BKind.Field, "weight", false, DllOnly),
			new(CORE, "UnityEngine.Rendering.Volume", BKind.Field, "sharedProfile", false, DllOnly),
			new(CORE, "UnityEngine.Rendering.VolumeProfile", BKind.Method, "Add", false, DllOnly),
			new(CORE, "UnityEngine.Rendering.VolumeProfile", BKind.Method, "TryGet", false, DllOnly),
			new(CORE, "UnityEngine.Rendering.VolumeProfile", BKind.Field, "components", false, DllOnly),
			new(CORE, "UnityEngine.Rendering.VolumeComponent", BKind.Field, "active", false, DllOnly),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "Enable", false, "DLL; usage LightGreen AmbientOcclusion.cs:44"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "AmbientOcclusionMode", false, "DLL; usage LightGreen AmbientOcclusion.cs:45"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "InjectionPoint", false, "DLL; usage LightGreen AmbientOcclusion.cs:46"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "ReconstructNormals", false, "DLL; usage LightGreen AmbientOcclusion.cs:47"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAOResolution", false, "DLL; usage LightGreen AmbientOcclusion.cs:78"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAOSliceCount", false, "DLL; usage LightGreen AmbientOcclusion.cs:79"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAOStepCount", false, "DLL; usage LightGreen AmbientOcclusion.cs:80"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAOWorldSpaceRadius", false, "DLL; usage LightGreen AmbientOcclusion.cs:49"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAODenoising", false, "DLL; usage LightGreen AmbientOcclusion.cs:50"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "Intensity", false, "DLL; usage LightGreen AmbientOcclusion.cs:51"),
			new(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "DirectLightingOcclusion", false, "DLL; usage LightGreen AmbientOcclusion.cs:52"),
			new(HT, "HTraceAO.Rendering.Shared.Globals.AmbientOcclusionMode", BKind.Field, "GTAO", true, "DLL"),
			new(HT, "HTraceAO.Rendering.Shared.Globals.URPInjectionPoint", BKind.Field, "AfterOpaque", true, "DLL"),
			new(HT, "HTraceAO.Rendering.Shared.Globals.GTAOResolutionMode", BKind.Field, "Half", true, "DLL"),
			new(HT, "HTraceAO.Rendering.Shared.Globals.GTAOResolutionMode", BKind.Field, "Quarter", true, "DLL"),
			new(HT, "HTraceAO.Rendering.Shared.Globals.GTAODenoisingMode", BKind.Field, "SpatioTemporal", true, "DLL"),
			new(UCORE, "UnityEngine.Texture", BKind.Method, "SetGlobalAnisotropicFilteringLimits", true, DllOnly),
			new(UCORE, "UnityEngine.QualitySettings", BKind.Property, "lodBias", true, DllOnly),
			new(UCORE, "UnityEngine.QualitySettings", BKind.Property, "anisotropicFiltering", true, DllOnly),
			new(UCORE, "UnityEngine.RenderSettings", BKind.Property, "sun", true, DllOnly),
			new(UCORE, "UnityEngine.RenderSettings", BKind.Property, "skybox", true, DllOnly),
			new(UCORE, "UnityEngine.RenderSettings", BKind.Property, "ambientProbe", true, DllOnly),
		};

		// AddRange enumerates the iterator to its end here, and this is the only point where each
		// group's body runs. If a group throws partway through, Build stops and no later group is
		// added. Because this happens during type initialisation, the exception propagates as
		// described at All.
		b.AddRange(HazeBindings());
		b.AddRange(FxBindings());
		b.AddRange(HazardBindings());
		b.AddRange(StealthBindings());
		b.AddRange(LightBindings());
		// Moving any of these calls changes where its group's entries sit in All but does not
		// change the entries themselves.
		b.AddRange(BallGlowBindings());
		b.AddRange(AoGrassBindings());
		b.AddRange(CameraBindings());
		b.AddRange(RingBindings());
		b.AddRange(MenuBindings());
		b.AddRange(ToolsBindings());
		b.AddRange(WindBindings());
		// Camera, player, trail, terrain and material entries, described at each method.
		b.AddRange(PlayerViewBindings());
		b.AddRange(WaterFoamBindings());
		b.AddRange(UpscalerBindings());
		b.AddRange(Fsr3ProbeBindings());
		// The FSR 3 group goes last, right after its probe group, so its entries end the list.
		b.AddRange(Fsr3Bindings());
		// Returned as a List, so All holds entries already built. Reading All never re-runs the
		// iterator methods or builds a new Binding.
		return b;
	}

	// FSR 3 upscaling: members referenced by the FSR 3 code.
	// Declarations only, so every entry is "DLL only".
	private static IEnumerable<Binding> Fsr3Bindings()
	{
		// This group is laid out by assembly (CORE, then URP, then UCORE) and by type within each
		// assembly. Keeping to that layout makes a missing or repeated member easy to see when an
		// entry is added.
		yield return new Binding(CORE, "UnityEngine.Rendering.CommandBufferHelpers", BKind.Method, "GetNativeCommandBuffer", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// The backtick suffix is the CLR metadata name of a generic type with two type parameters,
		// so this entry names the open generic delegate type rather than any one closed form of
		// it.
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.BaseRenderFunc`2", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IUnsafeRenderGraphBuilder", BKind.Method, "SetRenderFunc", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph", BKind.Method, "AddUnsafePass", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph", BKind.Method, "CreateTexture", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// A struct that is both constructed and read gets one Type entry with an empty member
		// name, plus one Field entry for each field used. Here those fields are clearBuffer,
		// enableRandomWrite, filterMode, format and name.
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureDesc", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureDesc", BKind.Field, "clearBuffer", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureDesc", BKind.Field, "enableRandomWrite", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureDesc", BKind.Field, "filterMode", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureDesc", BKind.Field, "format", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureDesc", BKind.Field, "name", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// op_Implicit is the metadata name of a C# implicit conversion operator. Operators are
		// static, hence the true flag. A type may define several conversions under this one name,
		// and a single entry does not say which overload is meant.
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureHandle", BKind.Method, "op_Implicit", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// cmd is an instance field of the context passed into an unsafe pass, so the flag is
		// false. The command buffer it holds is the receiver of SetGlobalVector in the entry
		// below.
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.UnsafeGraphContext", BKind.Field, "cmd", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(CORE, "UnityEngine.Rendering.UnsafeCommandBuffer", BKind.Method, "SetGlobalVector", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPass", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "isHdrEnabled", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "farClipPlane", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "nearClipPlane", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// Color appears once as a type and twice as static properties, clear and white. Those two
		// are properties in Unity, not fields, which is why they use BKind.Property.
		yield return new Binding(UCORE, "UnityEngine.Color", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(UCORE, "UnityEngine.Color", BKind.Property, "clear", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Color", BKind.Property, "white", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Component", BKind.Property, "transform", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.ComputeBuffer", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(UCORE, "UnityEngine.ComputeBuffer", BKind.Method, "Release", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.ComputeShader", BKind.Method, "FindKernel", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.ComputeShader", BKind.Method, "IsSupported", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// Each Mathf entry is static. Max, Min and Clamp-style helpers have float and int
		// overloads, and an entry records only the name, not which overload.
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "Atan", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "Clamp01", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "Cos", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// Epsilon is declared on Mathf as a static readonly field, not a property, so it uses
		// BKind.Field. That differs from Color.clear above, which is a property.
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Field, "Epsilon", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "FloorToInt", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "Log", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "Max", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "Min", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "RoundToInt", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "Sin", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Mathf", BKind.Method, "Tan", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// m00, m02, m11 and m12 are public instance fields of the matrix struct. Each element read
		// is its own entry, and op_Multiply records the static operator used for matrix products.
		yield return new Binding(UCORE, "UnityEngine.Matrix4x4", BKind.Field, "m00", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Matrix4x4", BKind.Field, "m02", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Matrix4x4", BKind.Field, "m11", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Matrix4x4", BKind.Field, "m12", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Matrix4x4", BKind.Method, "op_Multiply", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.MissingReferenceException", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		// UnityEngine.Object overloads == and != as op_Equality and op_Inequality. Those overloads
		// also report a destroyed object as equal to null, so comparisons through them behave
		// differently from a plain reference check.
		yield return new Binding(UCORE, "UnityEngine.Object", BKind.Method, "Destroy", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Object", BKind.Method, "op_Equality", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Object", BKind.Method, "op_Inequality", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Object", BKind.Property, "name", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Quaternion", BKind.Method, "Angle", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RectInt", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(UCORE, "UnityEngine.RectInt", BKind.Property, "height", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RectInt", BKind.Property, "width", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RectInt", BKind.Property, "x", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RectInt", BKind.Property, "y", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// Every CommandBuffer method here is an instance method on the engine command buffer,
		// distinct from the UnsafeCommandBuffer and RasterCommandBuffer types in CORE that carry
		// their own SetGlobalVector.
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "ClearRenderTarget", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "DisableKeyword", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "DispatchCompute", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "EnableKeyword", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "GetTemporaryRT", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "ReleaseTemporaryRT", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "SetBufferData", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "SetComputeConstantBufferParam", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "SetComputeTextureParam", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.CommandBuffer", BKind.Method, "SetRenderTarget", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.LocalKeyword", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(UCORE, "UnityEngine.Rendering.LocalKeyword", BKind.Property, "isValid", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// A static event on RenderPipelineManager. A handler added to it stays attached for the
		// life of the process until it is removed with -=, whatever object it was added from.
		yield return new Binding(UCORE, "UnityEngine.Rendering.RenderPipelineManager", BKind.Event, "endCameraRendering", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// Equals is an instance method and op_Implicit a static conversion, so the two entries on
		// the same type differ in their static flag.
		yield return new Binding(UCORE, "UnityEngine.Rendering.RenderTargetIdentifier", BKind.Method, "Equals", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Rendering.RenderTargetIdentifier", BKind.Method, "op_Implicit", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RenderTexture", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		// Create and Release are instance methods. autoGenerateMips, enableRandomWrite and
		// useMipMap are settings Unity expects to be fixed before the texture is created.
		yield return new Binding(UCORE, "UnityEngine.RenderTexture", BKind.Method, "Create", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RenderTexture", BKind.Method, "Release", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RenderTexture", BKind.Property, "autoGenerateMips", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RenderTexture", BKind.Property, "enableRandomWrite", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RenderTexture", BKind.Property, "useMipMap", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RenderTextureDescriptor", BKind.Property, "height", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.RenderTextureDescriptor", BKind.Property, "width", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// SystemInfo exposes only static members, so all three entries are static, with
		// IsFormatSupported recorded as a method and the other two as properties.
		yield return new Binding(UCORE, "UnityEngine.SystemInfo", BKind.Property, "supportsComputeShaders", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.SystemInfo", BKind.Property, "usesReversedZBuffer", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.SystemInfo", BKind.Method, "IsFormatSupported", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Texture2D", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(UCORE, "UnityEngine.Texture2D", BKind.Method, "Apply", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Texture2D", BKind.Method, "SetPixelData", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		// Time exposes static properties; frameCount and the two unscaled timings are read without
		// an instance.
		yield return new Binding(UCORE, "UnityEngine.Time", BKind.Property, "frameCount", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Time", BKind.Property, "unscaledDeltaTime", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Time", BKind.Property, "unscaledTime", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Transform", BKind.Property, "position", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Transform", BKind.Property, "rotation", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Vector2", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		// The Vector2 and Vector2Int operator entries use the compiled operator names op_Division,
		// op_Subtraction and op_Implicit, all static.
		yield return new Binding(UCORE, "UnityEngine.Vector2", BKind.Method, "op_Division", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Vector2", BKind.Method, "op_Subtraction", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Vector2Int", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(UCORE, "UnityEngine.Vector2Int", BKind.Property, "x", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Vector2Int", BKind.Property, "y", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Vector2Int", BKind.Method, "op_Division", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Vector2Int", BKind.Method, "op_Implicit", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Vector3", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		yield return new Binding(UCORE, "UnityEngine.Vector3", BKind.Method, "Distance", true, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
		yield return new Binding(UCORE, "UnityEngine.Vector4", BKind.Type, "", false, "DLL list: constructed or named by the FSR 3 code");
		// C# compiles an indexer into a property named Item, so the Vector4 indexer is recorded
		// under that name as an instance property.
		yield return new Binding(UCORE, "UnityEngine.Vector4", BKind.Property, "Item", false, "DLL list: referenced by the FSR 3 code (Fsr3/*, Fsr3Feature)");
	}

	// Measurement probes for the FSR 3 path: the projection matrix, motion
	// vectors and the camera antialiasing.
	private static IEnumerable<Binding> Fsr3ProbeBindings()
	{
		// Unity.RenderPipelines.Universal.Runtime
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPassInput", BKind.Field, "Motion", true, "ilspy ScriptableRenderPassInput (Flags: Depth 1, Normal 2, Color 4, Motion 8); UniversalRenderer.GetRenderPassInputs sets requiresMotionVectors from it");
		// AfterRenderingPostProcessing, AfterRendering and, further down,
		// BeforeRenderingPostProcessing are separate enum values recorded as static fields. Their
		// notes place passes at those points before or after the final blit.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderPassEvent", BKind.Field, "AfterRenderingPostProcessing", true, "ilspy UniversalRenderer.RecordRenderGraph: RecordCustomRenderGraphPasses(AfterRenderingPostProcessing), then FinalBlit reads universalResourceData.cameraColor");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderPassEvent", BKind.Field, "AfterRendering", true, "ilspy UniversalRenderer.RecordRenderGraph: RecordCustomRenderGraphPasses(AfterRendering) after the FinalBlit");
		// cameraColor, motionVectorColor and isActiveTargetBackBuffer are instance properties of
		// the per-frame resource data. cameraColor is the one whose note records a setter as well
		// as a getter.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", BKind.Property, "cameraColor", false, "ilspy UniversalResourceData.cameraColor (public get/set, set = CheckAndSetTextureHandle; the STP path assigns a display-size '_CameraColorUpscaled' the same way)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", BKind.Property, "motionVectorColor", false, "ilspy UniversalResourceData.motionVectorColor (public; UniversalRenderer.CreateMotionVectorTextures: R16G16_SFloat, camera target size)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", BKind.Property, "isActiveTargetBackBuffer", false, "ilspy UniversalResourceData.isActiveTargetBackBuffer (public get)");
		// The AntialiasingMode type itself is entered in Build's literal list. This adds only its
		// None value, as a static field.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.AntialiasingMode", BKind.Field, "None", true, "ilspy AntialiasingMode");

		// Unity.RenderPipelines.Core.Runtime
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph", BKind.Method, "GetTextureDesc", false, "ilspy RenderGraph.GetTextureDesc(in TextureHandle) (public)");
		// colorFormat is recorded as a property while the TextureDesc members in the FSR 3 group
		// are fields. The kind must match how each member is declared for a kind-specific lookup
		// to find it.
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureDesc", BKind.Property, "colorFormat", false, "ilspy TextureDesc.colorFormat (public; GraphicsFormat.None for a depth format)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureDesc", BKind.Method, "CalculateFinalDimensions", false, "ilspy TextureDesc.CalculateFinalDimensions (public; Explicit = width x height)");

		// UnityEngine.CoreModule
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "projectionMatrix", false, "ilspy UniversalRenderPipeline.InitializeAdditionalCameraData:1192 reads camera.projectionMatrix after CameraRenderingScope fires BeginCameraRendering (UniversalRenderPipeline.cs:810-820)");
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "nonJitteredProjectionMatrix", false, "Unity API (read only here: logged to show whether our jitter lands in it)");
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Method, "ResetProjectionMatrix", false, "Unity API; undoes a projectionMatrix assignment");
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "pixelWidth", false, "Unity API (display size of the camera)");
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "pixelHeight", false, "Unity API");
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "fieldOfView", false, "Unity API (stock-projection check)");
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "aspect", false, "Unity API (stock-projection check)");
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "orthographic", false, "Unity API (the probe refuses an orthographic camera)");
		// Matrix4x4.Translate is static and builds a translation matrix from a vector, so it needs
		// no matrix instance.
		yield return new Binding(UCORE, "UnityEngine.Matrix4x4", BKind.Method, "Translate", true, "Unity API; FSR3Unity Fsr3UpscalerImageEffect.ApplyJitter uses the same translation");

		// BeforeRenderingPostProcessing sits between the opaque and post-processing events listed
		// elsewhere. The note ties it to passes recorded before post-processing reads its source
		// colour.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderPassEvent", BKind.Field, "BeforeRenderingPostProcessing", true, "ilspy UniversalRenderer.OnAfterRendering: RecordCustomRenderGraphPasses(BeforeRenderingPostProcessing) runs before the post-processing source (activeColorTexture) is read");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "resolveFinalTarget", false, "ilspy UniversalCameraData.resolveFinalTarget (public field; read in UniversalRenderer.OnAfterRendering)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IBaseRenderGraphBuilder", BKind.Method, "AllowGlobalStateModification", false, "ilspy IBaseRenderGraphBuilder.AllowGlobalStateModification(bool); URP's UpdateCameraResolution pass sets _ScreenSize with it");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph", BKind.Method, "ImportTexture", false, "ilspy RenderGraph.ImportTexture(RTHandle) (public; URP imports its debug texture with it, UniversalRenderer.cs:12134)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RasterCommandBuffer", BKind.Method, "SetGlobalVector", false, "ilspy RasterCommandBuffer.SetGlobalVector(int, Vector4) (public)");
		// RTHandles, plural, holds the static Alloc; RTHandle, singular, is the instance type with
		// Release. The names differ by one letter and are separate types, so each entry carries
		// its own type string and static flag.
		yield return new Binding(CORE, "UnityEngine.Rendering.RTHandles", BKind.Method, "Alloc", true, "ilspy RTHandles.Alloc(RenderTexture, bool transferOwnership = false) (public static; transferOwnership false: we destroy the texture ourselves)");
		yield return new Binding(CORE, "UnityEngine.Rendering.RTHandle", BKind.Method, "Release", false, "ilspy RTHandle.Release (public)");
		// width and height on the readback request are instance properties. The same request type
		// also appears in ToolsBindings with GetData and hasError.
		yield return new Binding(UCORE, "UnityEngine.Rendering.AsyncGPUReadbackRequest", BKind.Property, "width", false, "ilspy AsyncGPUReadbackRequest.width");
		yield return new Binding(UCORE, "UnityEngine.Rendering.AsyncGPUReadbackRequest", BKind.Property, "height", false, "ilspy AsyncGPUReadbackRequest.height");
		// PropertyToID is static and maps a property name string to an integer id. The escaped
		// quotes inside the note are part of the note text.
		yield return new Binding(UCORE, "UnityEngine.Shader", BKind.Method, "PropertyToID", true, "Unity API; URP ShaderPropertyId.screenSize = PropertyToID(\"_ScreenSize\") (Unity.RenderPipelines.Universal.Runtime.decompiled.cs:30445)");
	}

	/// <summary>
	/// Entries for custom render passes recorded through the render graph, fog settings read from
	/// RenderSettings, a few engine helpers, and the asset bundle calls that load compute shaders.
	/// </summary>
	private static IEnumerable<Binding> FxBindings()
	{
		// Unity.RenderPipelines.Universal.Runtime
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData", BKind.Property, "scriptableRenderer", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderer", BKind.Method, "EnqueuePass", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPass", BKind.Property, "renderPassEvent", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPass", BKind.Method, "ConfigureInput", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPass", BKind.Method, "RecordRenderGraph", false, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:48");
		// An enum value recorded as a static field, like every RenderPassEvent entry in the file.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderPassEvent", BKind.Field, "BeforeRenderingTransparents", true, "decompiled/GameAssembly/Game.Rendering.*/*Feature.cs:12 (events)");
		// Depth and Color are values of ScriptableRenderPassInput, the flags type whose Motion
		// value is entered in the probe group; ConfigureInput above is the instance method that
		// takes these values.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPassInput", BKind.Field, "Depth", true, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPassInput", BKind.Field, "Color", true, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", BKind.Property, "activeColorTexture", false, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:61");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", BKind.Property, "cameraDepthTexture", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", BKind.Property, "cameraOpaqueTexture", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "cameraTargetDescriptor", false, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:58");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "camera", false, DllOnly);
		// CreateRenderGraphTexture is static on UniversalRenderer, unlike the RenderGraph methods
		// below, which are instance methods on the graph object.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderer", BKind.Method, "CreateRenderGraphTexture", true, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:69");

		// Unity.RenderPipelines.Core.Runtime
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph", BKind.Method, "AddRasterRenderPass", false, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:66");
		// SetRenderAttachment and SetRenderFunc are declared on different builder interfaces, and
		// UseTexture and AllowPassCulling on a third. Each entry names the interface that declares
		// the method.
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IRenderAttachmentRenderGraphBuilder", BKind.Method, "SetRenderAttachment", false, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:71");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IRasterRenderGraphBuilder", BKind.Method, "SetRenderFunc", false, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:73");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IBaseRenderGraphBuilder", BKind.Method, "UseTexture", false, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:70");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IBaseRenderGraphBuilder", BKind.Method, "AllowPassCulling", false, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:72");
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureHandle", BKind.Method, "IsValid", false, DllOnly);
		// ContextContainer.Get is generic. The entry records only the method name, not the type
		// arguments it is called with.
		yield return new Binding(CORE, "UnityEngine.Rendering.ContextContainer", BKind.Method, "Get", false, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:56");
		// BlitTexture is static on Blitter and has several overloads. The entry does not pick one.
		yield return new Binding(CORE, "UnityEngine.Rendering.Blitter", BKind.Method, "BlitTexture", true, "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:75");

		// UnityEngine (fog reads and helpers)
		yield return new Binding(UCORE, "UnityEngine.Rendering.RenderPipelineManager", BKind.Event, "beginCameraRendering", true, "decompiled/GameAssembly/Game.Rendering.Fog/ (fog feature file, Create)");
		yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fog", true, "Game.Rendering.Fog fog feature file:116, read-only here");
		yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fogMode", true, "Game.Rendering.Fog fog feature file:117, read-only here");
		yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fogStartDistance", true, "Game.Rendering.Fog fog feature file:119, read-only here");
		yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fogEndDistance", true, "Game.Rendering.Fog fog feature file:120, read-only here");
		// enabled is declared on Behaviour, not on each component subclass, so the entry names
		// Behaviour as the declaring type.
		yield return new Binding(UCORE, "UnityEngine.Behaviour", BKind.Property, "enabled", false, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Method, "WorldToViewportPoint", false, DllOnly);
		// A static read of a global shader float array. The note records the name of the array it
		// is read under.
		yield return new Binding(UCORE, "UnityEngine.Shader", BKind.Method, "GetGlobalFloatArray", true, "ScreenSpacePlanarReflections.cs:80 area (it sets _SSPR_PLANES); read-only here");
		yield return new Binding(UCORE, "UnityEngine.SystemInfo", BKind.Property, "graphicsUVStartsAtTop", true, DllOnly);

		// Compute shaders and the asset bundle they are loaded from
		yield return new Binding(UCORE, "UnityEngine.ComputeShader", BKind.Type, "", false, "DLL only (FSR 3 compute shaders loaded from the bundle)");
		// The five asset-bundle entries form one chain. LoadFromFileAsync is static and returns a
		// create request, whose assetBundle property yields the bundle. LoadAllAssetsAsync on that
		// bundle returns a request whose allAssets holds the loaded objects, and Unload is the
		// instance method that releases the bundle.
		yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundle", BKind.Method, "LoadFromFileAsync", true, DllOnly);
		yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundle", BKind.Method, "LoadAllAssetsAsync", false, DllOnly);
		yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundle", BKind.Method, "Unload", false, DllOnly);
		yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundleCreateRequest", BKind.Property, "assetBundle", false, DllOnly);
		yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundleRequest", BKind.Property, "allAssets", false, DllOnly);
	}

	/// <summary>
	/// Entries for grass LOD settings, private grass renderer state, the hole clock, camera
	/// antialiasing quality and a few renderer and material reads.
	/// </summary>
	private static IEnumerable<Binding> RingBindings()
	{
		yield return new Binding(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "bladeSegments", false, "TerrainGrassRendererSharedSettings.cs:10");
		yield return new Binding(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "thicknessScale", false, "TerrainGrassRendererSharedSettings.cs:14");
		// Private instance fields and a private method on the grass renderer, each reached by
		// reflection. All three carry the false static flag, so an instance of the renderer is
		// required.
		yield return new Binding(GA, "TerrainGrassRenderer", BKind.Field, "lodBatches", false, "TerrainGrassRenderer.cs:231 (private, read-only reflection: must be empty before the swap)");
		yield return new Binding(GA, "TerrainGrassRenderer", BKind.Field, "grassMeshes", false, "TerrainGrassRenderer.cs:217 (private, read-only reflection: length checked after the swap)");
		yield return new Binding(GA, "TerrainGrassRenderer", BKind.Method, "UpdateGrassMesh", false, "TerrainGrassRenderer.cs:448 (private, called by reflection; builds one mesh per ring, :462-467)");
		yield return new Binding(GA, "TerrainGrassRenderer", BKind.Property, "Settings", false, "TerrainGrassRenderer.cs:251");
		// renderParams is private and instance-scoped. The MaterialPropertyBlock entries below
		// record the SetVector and GetVector calls on a property block.
		yield return new Binding(GA, "TerrainGrassRenderer", BKind.Field, "renderParams", false, "TerrainGrassRenderer.cs:227 (private, read-only reflection; matProps built :349, _SplatHeight set :368)");
		yield return new Binding(GA, "TerrainGrassRendererSettings", BKind.Field, "grassHeights", false, "TerrainGrassRendererSettings.cs:16 (stock, read only: also the job's tile filter, GenerateGrassTilePositionsJob.cs:64)");
		// The terrain module name is a literal here and in WaterFoamBindings rather than a shared
		// constant.
		yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.Terrain", BKind.Property, "terrainData", false, "TerrainGrassRenderer.cs:361-363");
		yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.TerrainData", BKind.Property, "terrainLayers", false, "TerrainGrassRenderer.cs:362-365");
		yield return new Binding(UCORE, "UnityEngine.MaterialPropertyBlock", BKind.Method, "SetVector", false, "TerrainGrassRenderer.cs:368 (same call)");
		yield return new Binding(UCORE, "UnityEngine.MaterialPropertyBlock", BKind.Method, "GetVector", false, DllOnly);

		// Hole clock: match state, tee-off end and par.
		yield return new Binding(GA, "CourseManager", BKind.Property, "MatchState", true, "CourseManager.cs:1110");
		// MatchState and TeeoffEndTimestamp are static on CourseManager, while Par is an instance
		// property of HoleData. A hole must be in hand before its par can be read.
		yield return new Binding(GA, "CourseManager", BKind.Property, "TeeoffEndTimestamp", true, "CourseManager.cs:1158 (set :4323)");
		yield return new Binding(GA, "HoleData", BKind.Property, "Par", false, "HoleData.cs:39 (the game's max-time rule is par x 30, CourseManager.cs:3859)");
		yield return new Binding(GA, "MatchState", BKind.Type, "", false, "MatchState.cs:1");

		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData", BKind.Property, "antialiasingQuality", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.AntialiasingQuality", BKind.Type, "", false, DllOnly);
		// The same GTAOResolutionMode enum has Half and Quarter entered in Build's literal list.
		// This adds Full, so the enum's values are spread over two places.
		yield return new Binding(HT, "HTraceAO.Rendering.Shared.Globals.GTAOResolutionMode", BKind.Field, "Full", true, "DLL");
		yield return new Binding(CORE, "UnityEngine.Rendering.RasterCommandBuffer", BKind.Method, "DrawRenderer", false, DllOnly);
		yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IBaseRenderGraphBuilder", BKind.Method, "SetGlobalTextureAfterPass", false, DllOnly);
		// isVisible and bounds are instance properties on Renderer. passCount is an instance
		// property on Material.
		yield return new Binding(UCORE, "UnityEngine.Renderer", BKind.Property, "isVisible", false, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.Renderer", BKind.Property, "bounds", false, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.Material", BKind.Property, "passCount", false, DllOnly);
	}

	/// <summary>
	/// Entries for a private post-processing volume field and static reads of the main
	/// out-of-bounds hazard, including one value compared against it.
	/// </summary>
	private static IEnumerable<Binding> HazardBindings()
	{
		// A private instance field, so reading it needs the PostProcessingManager instance, which
		// the SingletonBehaviour`1 entries in Build record.
		yield return new Binding(GA, "PostProcessingManager", BKind.Field, "underOutOfBoundsHazardVolume", false, "PostProcessingManager.cs:13 (private, read-only reflection); enabled/weight set at :46-72");
		yield return new Binding(GA, "MainOutOfBoundsHazard", BKind.Property, "Height", true, "MainOutOfBoundsHazard.cs:8 (read-only)");
		yield return new Binding(GA, "MainOutOfBoundsHazard", BKind.Property, "Type", true, "MainOutOfBoundsHazard.cs:20 (read-only, probe line)");
		// Recorded as a static field, as enum values and constants are. The note describes the
		// comparison it is used in.
		yield return new Binding(GA, "OutOfBoundsHazard", BKind.Field, "Water", true, "OutOfBoundsHazard.cs:3 (read-only compare: effects that need water stay off on a fog sea)");
	}

	/// <summary>
	/// Three instance fields of the fog override type. This is the first group Build appends, so
	/// its entries directly follow the literal list in All.
	/// </summary>
	private static IEnumerable<Binding> HazeBindings()
	{
		yield return new Binding(GA, "Game.Rendering.Fog.EnvironmentFogOverride", BKind.Field, "fogColor", false, "Game.Rendering.Fog/EnvironmentFogOverride.cs:10");
		yield return new Binding(GA, "Game.Rendering.Fog.EnvironmentFogOverride", BKind.Field, "fogStart", false, "Game.Rendering.Fog/EnvironmentFogOverride.cs:12");
		yield return new Binding(GA, "Game.Rendering.Fog.EnvironmentFogOverride", BKind.Field, "fogEnd", false, "Game.Rendering.Fog/EnvironmentFogOverride.cs:14");
	}

	/// <summary>
	/// Entries for the camera module state, HUD panel types, a canvas event, weather particles and
	/// post-processing volume components.
	/// </summary>
	private static IEnumerable<Binding> CameraBindings()
	{
		// CurrentModuleType is static on the controller, and Photo and Overview are values it can
		// be compared with, recorded as static fields.
		yield return new Binding(GA, "CameraModuleController", BKind.Property, "CurrentModuleType", true, "CameraModuleController.cs:99");
		yield return new Binding(GA, "CameraModuleType", BKind.Field, "Photo", true, "CameraModuleType.cs:6");
		yield return new Binding(GA, "CameraModuleType", BKind.Field, "Overview", true, "CameraModuleType.cs:7");
		// A static event on Canvas. The UI module name is written as a literal here and again in
		// ToolsBindings.
		yield return new Binding("UnityEngine.UIModule", "UnityEngine.Canvas", BKind.Event, "willRenderCanvases", true, "DLL only (HUD scales are re-asserted just before canvases render)");
		yield return new Binding("UnityEngine.ParticleSystemModule", "UnityEngine.ParticleSystem", BKind.Type, "", false, "DLL only (weather)");
		// Each item is "TypeName:suffix". The part before the colon becomes the type name of a
		// Type entry, and the part after it is appended to the note.
		string[] huds = { "HoleProgressBarUi:7", "SwingPowerBarUi:8", "TextChatUi:9", "Scoreboard:13", "VoiceChatIndicatorsHud:5", "HoleInfoUi:6", "RestartPrompt:5" };
		foreach (string h in huds)
		{
			// Split(':') yields the name at index 0 and the suffix at index 1. An item without a
			// colon gives a one-element array, so p[1] throws IndexOutOfRangeException. Because
			// this runs inside Build, that exception would surface during type initialisation. Any
			// extra colons create further parts, which are ignored.
			var p = h.Split(':');
			// Example: "Scoreboard:13" splits into "Scoreboard" and "13", giving a Type entry for
			// Scoreboard with the note "Scoreboard.cs:13 (SingletonBehaviour screen panel)" and an
			// empty member name.
			yield return new Binding(GA, p[0], BKind.Type, "", false, p[0] + ".cs:" + p[1] + " (SingletonBehaviour screen panel)");
		}

		// Instance fields on the lens flare, depth of field and colour lookup volume components.
		// Bokeh is a static enum value, and UniversalRenderPipeline.asset at the end is a static
		// property.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScreenSpaceLensFlare", BKind.Field, "intensity", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScreenSpaceLensFlare", BKind.Field, "tintColor", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfField", BKind.Field, "mode", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfField", BKind.Field, "focusDistance", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfField", BKind.Field, "focalLength", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfField", BKind.Field, "aperture", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfFieldMode", BKind.Field, "Bokeh", true, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ColorLookup", BKind.Field, "texture", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.ColorLookup", BKind.Field, "contribution", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "colorGradingLutSize", false, DllOnly);
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipeline", BKind.Property, "asset", true, DllOnly);
	}

	/// <summary>
	/// Entries for pooled particle systems and their play event, the VFX pool storage, named VFX
	/// kinds and the settings that govern explosion flashes and dynamic lights.
	/// </summary>
	private static IEnumerable<Binding> LightBindings()
	{
		// An instance event, unlike the game events in Build's literal list, which are static. A
		// handler has to be attached to each particle system separately.
		yield return new Binding(GA, "PoolableParticleSystem", BKind.Event, "ParticlesPlayed", false, "PoolableParticleSystem.cs:24 (raised :57)");
		yield return new Binding(GA, "PoolableParticleSystem", BKind.Property, "IsPlaying", false, "PoolableParticleSystem.cs:20");
		// A private field on VfxPersistentData, then a private field on the generic ObjectPool`1.
		// The pool entry names the open generic type, so reading it needs a closed form matching
		// the pool's item type.
		yield return new Binding(GA, "VfxPersistentData", BKind.Field, "vfxPools", false, "VfxPersistentData.cs:31 (private, read-only reflection; filled :78-93)");
		yield return new Binding(GA, "ObjectPool`1", BKind.Field, "pool", false, "ObjectPool.cs:22 (private, read-only reflection; initial :119-127, returned :163-178)");
		// Same "Name:suffix" format as huds in CameraBindings. Here the name is a VfxType member,
		// not a type.
		string[] fields = { "DuelingPistolMuzzle:33", "ShotgunMuzzle:41", "MineExplosion:57", "OrbitalLaserExplosion:67", "RocketLauncherBackBlast:75", "RocketLauncherMuzzle:77", "RocketLauncherRocketTrail:79", "RocketLauncherRocketExplosion:81", "FreezeBombMuzzle:217", "FreezeBombImpact:223", "FreezeBombTrail:225", "RocketDriverTrail:233", "ThunderstormStrike:275", "RailgunShoot:291" };
		foreach (string f in fields)
		{
			var p = f.Split(':');
			// Example: "MineExplosion:57" gives a static Field entry for VfxType.MineExplosion
			// with the note "VfxType.cs:57". A missing colon throws at p[1] exactly as in
			// CameraBindings.
			yield return new Binding(GA, "VfxType", BKind.Field, p[0], true, "VfxType.cs:" + p[1]);
		}
		// GameSettings.All is static. General and ExplosionFlashes are instance properties on the
		// nested settings types, so the three are read as a chain starting from All.
		yield return new Binding(GA, "GameSettings", BKind.Property, "All", true, "GameSettings.cs:1379");
		yield return new Binding(GA, "GameSettings+AllSettings", BKind.Property, "General", false, "GameSettings.cs:1321");
		yield return new Binding(GA, "GameSettings+GeneralSettings", BKind.Property, "ExplosionFlashes", false, "GameSettings.cs:854");
		// DynamicLights is a static member of the nested Features type. The Features type itself
		// is entered in Build's literal list.
		yield return new Binding(GA, "UrpQualitySettingsCollection+Features", BKind.Field, "DynamicLights", true, "UrpQualitySettingsCollection.cs:14 (set at GameSettings.cs:701-705)");
		yield return new Binding(GA, "VfxPersistentData", BKind.Type, "", false, "VfxPersistentData.cs:4");
	}

	/// <summary>
	/// Entries for the settings menu rows and the dropdown, slider and navigation members used when
	/// those rows are cloned and filled.
	/// </summary>
	private static IEnumerable<Binding> MenuBindings()
	{
		// Four instance fields on SettingsMenu. Two of the notes state that the row they point to
		// is cloned.
		yield return new Binding(GA, "SettingsMenu", BKind.Field, "graphicsNavigationGroup", false, "decompiled/GameAssembly/SettingsMenu.cs:42");
		yield return new Binding(GA, "SettingsMenu", BKind.Field, "resolutions", false, "decompiled/GameAssembly/SettingsMenu.cs:44");
		yield return new Binding(GA, "SettingsMenu", BKind.Field, "vsync", false, "decompiled/GameAssembly/SettingsMenu.cs:48 (always-active dropdown row, cloned)");
		yield return new Binding(GA, "SettingsMenu", BKind.Field, "fpsLimit", false, "decompiled/GameAssembly/SettingsMenu.cs:50 (slider row, cloned; may be inactive while vsync is on, the clone is activated)");
		// Private fields on DropdownOption, read or cleared by reflection. The public members
		// below are reached normally.
		yield return new Binding(GA, "DropdownOption", BKind.Field, "dropdown", false, "decompiled/GameAssembly/DropdownOption.cs:10 (private, read by reflection)");
		yield return new Binding(GA, "DropdownOption", BKind.Field, "localized", false, "decompiled/GameAssembly/DropdownOption.cs:13 (private, cleared by reflection on our clones)");
		yield return new Binding(GA, "DropdownOption", BKind.Field, "nameLabel", false, "decompiled/GameAssembly/DropdownOption.cs:16 (private, read by reflection)");
		yield return new Binding(GA, "DropdownOption", BKind.Method, "Initialize", false, "decompiled/GameAssembly/DropdownOption.cs:62");
		yield return new Binding(GA, "DropdownOption", BKind.Method, "SetOptions", false, "decompiled/GameAssembly/DropdownOption.cs:78");
		yield return new Binding(GA, "DropdownOption", BKind.Property, "OptionsCount", false, "decompiled/GameAssembly/DropdownOption.cs:36");
		yield return new Binding(GA, "DropdownOption", BKind.Property, "value", false, "decompiled/GameAssembly/DropdownOption.cs:42");
		yield return new Binding(GA, "DropdownOption", BKind.Property, "valueWithoutNotify", false, "decompiled/GameAssembly/DropdownOption.cs:54");
		// SliderOption's private nameLabel field sits alongside its public Initialize, SetLimits
		// and SetValueText methods and its value properties, all instance members.
		yield return new Binding(GA, "SliderOption", BKind.Field, "nameLabel", false, "decompiled/GameAssembly/SliderOption.cs:13 (private, read by reflection)");
		yield return new Binding(GA, "SliderOption", BKind.Method, "Initialize", false, "decompiled/GameAssembly/SliderOption.cs:60");
		yield return new Binding(GA, "SliderOption", BKind.Method, "SetLimits", false, "decompiled/GameAssembly/SliderOption.cs:81");
		yield return new Binding(GA, "SliderOption", BKind.Method, "SetValueText", false, "decompiled/GameAssembly/SliderOption.cs:76");
		yield return new Binding(GA, "SliderOption", BKind.Property, "Slider", false, "decompiled/GameAssembly/SliderOption.cs:24");
		yield return new Binding(GA, "SliderOption", BKind.Property, "value", false, "decompiled/GameAssembly/SliderOption.cs:28");
		yield return new Binding(GA, "SliderOption", BKind.Property, "valueWithoutNotify", false, "decompiled/GameAssembly/SliderOption.cs:40");
		// The only navigation entry: an instance method on SingleAxisNavigationGroup.
		yield return new Binding(GA, "SingleAxisNavigationGroup", BKind.Method, "UpdateNavigation", false, "decompiled/GameAssembly/SingleAxisNavigationGroup.cs:40");
	}

	/// <summary>
	/// Entries for a private HUD alpha field, a plane component type, the single-camera screenshot
	/// request with GPU readback and PNG encoding, and probe reads of materials, renderers,
	/// canvases and frame caps.
	/// </summary>
	private static IEnumerable<Binding> ToolsBindings()
	{
		// A private instance field on HudManager, read by reflection.
		yield return new Binding(GA, "HudManager", BKind.Field, "externalAlpha", false, "HudManager.cs:12 (private, read-only reflection; blindness sets it to 0 at PlayerInfo.cs:4435)");
		yield return new Binding(GA, "SsprPlaneObject", BKind.Type, "", false, "SsprPlaneObject.cs:3 (probe: has the reflection plane component)");

		// Screenshot: single-camera render request and GPU readback.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipeline+SingleCameraRequest", BKind.Type, "", false, "DLL only (URP 17.3 single-camera render request, screenshot)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipeline+SingleCameraRequest", BKind.Field, "destination", false, DllOnly);
		// Both RenderPipeline entries are static. SupportsRenderRequest checks whether a request
		// type is accepted, and SubmitRenderRequest sends one.
		yield return new Binding(UCORE, "UnityEngine.Rendering.RenderPipeline", BKind.Method, "SubmitRenderRequest", true, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.Rendering.RenderPipeline", BKind.Method, "SupportsRenderRequest", true, DllOnly);
		// Request is static and returns a request value. hasError and GetData are instance members
		// on that value, and hasError is the flag that says whether GetData holds valid data.
		yield return new Binding(UCORE, "UnityEngine.Rendering.AsyncGPUReadback", BKind.Method, "Request", true, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.Rendering.AsyncGPUReadbackRequest", BKind.Method, "GetData", false, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.Rendering.AsyncGPUReadbackRequest", BKind.Property, "hasError", false, DllOnly);
		// EncodeArrayToPNG is static and takes raw pixel data, so it needs no texture object.
		yield return new Binding("UnityEngine.ImageConversionModule", "UnityEngine.ImageConversion", BKind.Method, "EncodeArrayToPNG", true, "DLL only (FreeFunction, thread-safe flag set; runs on the background writer)");

		// Probes: material keywords and renderer state.
		yield return new Binding(UCORE, "UnityEngine.Material", BKind.Property, "enabledKeywords", false, "DLL only (probe)");
		yield return new Binding(UCORE, "UnityEngine.Material", BKind.Method, "GetPassName", false, "DLL only (probe)");
		yield return new Binding(UCORE, "UnityEngine.Renderer", BKind.Property, "forceRenderingOff", false, "DLL only (probe, local player renderers)");

		// UI probe: root canvas state.
		yield return new Binding("UnityEngine.UIModule", "UnityEngine.Canvas", BKind.Property, "isRootCanvas", false, "DLL only (probe)");
		yield return new Binding("UnityEngine.UIModule", "UnityEngine.Canvas", BKind.Property, "renderMode", false, "DLL only (probe)");
		// Both are static engine settings, read here as notes on the frame cap.
		yield return new Binding(UCORE, "UnityEngine.Application", BKind.Property, "targetFrameRate", true, "DLL only (FPS test notes the cap)");
		yield return new Binding(UCORE, "UnityEngine.QualitySettings", BKind.Property, "vSyncCount", true, "DLL only (FPS test notes the cap)");
	}

	/// <summary>
	/// Entries for the first-person camera module, inventory checks, player visibility and
	/// cosmetics renderers, a trail renderer, fog colour and the transform root.
	/// </summary>
	private static IEnumerable<Binding> PlayerViewBindings()
	{
		// Railgun aim zoom.
		yield return new Binding(GA, "FirstPersonCameraModule", BKind.Field, "localPosition", false, "FirstPersonCameraModule.cs:14 (private, read-only reflection, once per module before any zoom)");
		yield return new Binding(GA, "FirstPersonCameraModule", BKind.Method, "SetLocalPosition", false, "FirstPersonCameraModule.cs:116-119 (the railgun zoom is the only other caller, PlayerInventory.cs:3936)");
		yield return new Binding(GA, "FirstPersonCameraModule", BKind.Method, "OverrideFovInstantly", false, "FirstPersonCameraModule.cs:153-158 (railgun zoom PlayerInventory.cs:3937)");
		yield return new Binding(GA, "FirstPersonCameraModule", BKind.Method, "CancelFovOverrideInstantly", false, "FirstPersonCameraModule.cs:160-163");
		yield return new Binding(GA, "FirstPersonCameraModule", BKind.Property, "Viewer", false, "FirstPersonCameraModule.cs:49 (the local player's transform, GameplayCameraManager.cs:228)");
		yield return new Binding(GA, "FirstPersonCameraModule", BKind.Property, "FieldOfView", false, "FirstPersonCameraModule.cs:59");
		// GetEffectivelyEquippedItem is an instance method, and ItemType.None, a few entries
		// below, is the static value it is compared with.
		yield return new Binding(GA, "PlayerInventory", BKind.Method, "GetEffectivelyEquippedItem", false, "PlayerInventory.cs:538 (head bob is zero while any item is equipped)");
		yield return new Binding(GA, "PlayerInventory", BKind.Property, "IsInFirstPersonAim", false, "PlayerInventory.cs:158 (the railgun zoom only, :3950-3967)");
		yield return new Binding(GA, "ItemType", BKind.Field, "None", true, "ItemType.cs:3");

		// First-person body hiding.
		yield return new Binding(GA, "PlayerInfo", BKind.Property, "Movement", false, "PlayerInfo.cs:235");
		yield return new Binding(GA, "PlayerMovement", BKind.Property, "IsVisible", false, "PlayerMovement.cs:417 (ShouldRender gate, PlayerCosmeticsSwitcher.cs:560-575)");
		// bodyRenderer and shoesRenderer are instance fields on the cosmetics switcher.
		// UpdateVisibilityAndActiveRenderFeatures is the instance method on the same type.
		yield return new Binding(GA, "PlayerCosmeticsSwitcher", BKind.Field, "bodyRenderer", false, "PlayerCosmeticsSwitcher.cs:252");
		yield return new Binding(GA, "PlayerCosmeticsSwitcher", BKind.Field, "shoesRenderer", false, "PlayerCosmeticsSwitcher.cs:254");
		yield return new Binding(GA, "PlayerCosmeticsSwitcher", BKind.Method, "UpdateVisibilityAndActiveRenderFeatures", false, "PlayerCosmeticsSwitcher.cs:1748 (the game's own recompute, also run on camera module changes :1807-1815)");

		// Own-ball trail.
		yield return new Binding(GA, "LayerSettings", BKind.Property, "ItemsLayer", false, "LayerSettings.cs:45 (equipment layer, EquipmentSwitcher.cs:112)");
		yield return new Binding(GA, "GameManager", BKind.Property, "LayerSettings", true, "GameManager.cs:179");
		yield return new Binding(GA, "GameManager", BKind.Property, "LocalPlayerInventory", true, "GameManager.cs:553");
		// All five TrailRenderer entries are instance members: four properties and the Clear
		// method.
		yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Property, "emitting", false, "DLL only (own-ball trail)");
		yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Property, "time", false, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Property, "widthMultiplier", false, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Property, "colorGradient", false, DllOnly);
		yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Method, "Clear", false, DllOnly);

		// Stock haze read for courses without a fog override.
		yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fogColor", true, "Game.Rendering.Fog fog feature file:111-114, read-only here (stock haze on courses without a fog override)");
		yield return new Binding(UCORE, "UnityEngine.Transform", BKind.Property, "root", false, "DLL only (local player hierarchy scan)");
	}

	// Water foam: the terrain height map, the water material queue and the sun level.
	private static IEnumerable<Binding> WaterFoamBindings()
	{
		// activeTerrains is static on Terrain. The three TerrainData entries after it are instance
		// properties of the data each terrain holds.
		yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.Terrain", BKind.Property, "activeTerrains", true, "DLL only (read-only; the terrain nearest the camera supplies the foam height map)");
		yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.TerrainData", BKind.Property, "heightmapTexture", false, "TerrainGrassRenderer.cs:350 (same read, game's own grass)");
		yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.TerrainData", BKind.Property, "size", false, "TerrainGrassRenderer.cs:366 (same read)");
		yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.TerrainData", BKind.Property, "heightmapResolution", false, "DLL only (texel-centre mapping of the height map)");
		// renderQueue is an instance property read from a material. SetTexture in the next entry
		// is an instance method on a material.
		yield return new Binding(UCORE, "UnityEngine.Material", BKind.Property, "renderQueue", false, "DLL only (water material queue decides the pass event; read only)");
		yield return new Binding(UCORE, "UnityEngine.Material", BKind.Method, "SetTexture", false, "DLL only (our own effect material)");
		// intensity is an instance property on Light. The note records it as a read.
		yield return new Binding(UCORE, "UnityEngine.Light", BKind.Property, "intensity", false, "DLL only (read: our own sun level; RenderSettings.sun is never written by D3)");
		// An enum value recorded as a static field, matching BeforeRenderingTransparents in
		// FxBindings.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderPassEvent", BKind.Field, "AfterRenderingTransparents", true, "decompiled/GameAssembly/Game.Rendering.*/*Feature.cs:12 (events)");
	}

	/// <summary>
	/// Entries for reaching each player's render feature flags through a chain of reads.
	/// RemotePlayers or LocalPlayerInfo, both static on GameManager, lead to a PlayerInfo. Its
	/// Cosmetics gives a PlayerCosmetics, whose Switcher gives the switcher holding the private
	/// renderFeatureFlags field.
	/// </summary>
	private static IEnumerable<Binding> StealthBindings()
	{
		yield return new Binding(GA, "PlayerCosmeticsSwitcher", BKind.Field, "renderFeatureFlags", false, "PlayerCosmeticsSwitcher.cs:327 (private, read-only reflection); flags :14-21");
		yield return new Binding(GA, "PlayerCosmetics", BKind.Property, "Switcher", false, "PlayerInfo.cs:777 usage");
		yield return new Binding(GA, "PlayerInfo", BKind.Property, "Cosmetics", false, "PlayerInfo.cs:255");
		yield return new Binding(GA, "GameManager", BKind.Property, "RemotePlayers", true, "GameManager.cs:589");
		yield return new Binding(GA, "GameManager", BKind.Property, "LocalPlayerInfo", true, "GameManager.cs:505");
	}

	// Upscaler modes.
	// Declarations only, so every entry is "DLL only".
	private static IEnumerable<Binding> UpscalerBindings()
	{
		// Unity.RenderPipelines.Universal.Runtime
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "fsrOverrideSharpness", false, "ilspy UniversalRenderPipelineAsset.fsrOverrideSharpness (public get/set)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "fsrSharpness", false, "ilspy UniversalRenderPipelineAsset.fsrSharpness (public get/set)");
		// The enum type plus entries for Linear, FSR and STP, each a static field. The note says
		// values are mapped by name, so the three member strings must match the enum's member
		// names exactly.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UpscalingFilterSelection", BKind.Type, "", false, "ilspy: public enum Auto, Linear, Point, FSR, STP (mapped by name)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UpscalingFilterSelection", BKind.Field, "Linear", true, "ilspy UpscalingFilterSelection");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UpscalingFilterSelection", BKind.Field, "FSR", true, "ilspy UpscalingFilterSelection");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UpscalingFilterSelection", BKind.Field, "STP", true, "ilspy UpscalingFilterSelection");
		// Instance fields on the per-camera data. upscalingFilter is internal and IsSTPEnabled is
		// an internal method, which is why both notes say reflection.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "antialiasing", false, "ilspy UniversalCameraData.antialiasing (public field)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "postProcessEnabled", false, "ilspy UniversalCameraData.postProcessEnabled (public field)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "renderScale", false, "ilspy UniversalCameraData.renderScale (public field)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "upscalingFilter", false, "ilspy UniversalCameraData.upscalingFilter (internal field, read by reflection)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Method, "IsSTPEnabled", false, "ilspy UniversalCameraData.IsSTPEnabled (internal, read by reflection): IsSTPRequested() && IsTemporalAAEnabled()");
		// renderType, cameraStack and renderPostProcessing are instance properties of the
		// additional camera data. CameraRenderType.Base is the static enum value renderType is
		// compared with.
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData", BKind.Property, "renderType", false, "ilspy UniversalAdditionalCameraData.renderType (public)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData", BKind.Property, "cameraStack", false, "ilspy UniversalAdditionalCameraData.cameraStack (public; only read for a Base camera, it logs a warning otherwise)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData", BKind.Property, "renderPostProcessing", false, "ilspy UniversalAdditionalCameraData.renderPostProcessing (public)");
		yield return new Binding(URP, "UnityEngine.Rendering.Universal.CameraRenderType", BKind.Field, "Base", true, "ilspy UniversalAdditionalCameraData.cameraStack getter");
		// Unity.RenderPipelines.Core.Runtime
		yield return new Binding(CORE, "UnityEngine.Rendering.STP", BKind.Type, "", false, "ilspy STP (public static class, Core.Runtime)");
		yield return new Binding(CORE, "UnityEngine.Rendering.STP", BKind.Method, "IsSupported", true, "ilspy STP.IsSupported: compute shaders and not OpenGL ES");
		// RuntimeResources is a nested type written with "+". Its three properties are instance
		// members, so an instance has to be obtained first, through the settings call below.
		yield return new Binding(CORE, "UnityEngine.Rendering.STP+RuntimeResources", BKind.Type, "", false, "ilspy STP+RuntimeResources (internal, found by reflection; STP.Execute reads it via GetRenderPipelineSettings)");
		yield return new Binding(CORE, "UnityEngine.Rendering.STP+RuntimeResources", BKind.Property, "setupCS", false, "ilspy STP+RuntimeResources.setupCS");
		yield return new Binding(CORE, "UnityEngine.Rendering.STP+RuntimeResources", BKind.Property, "preTaaCS", false, "ilspy STP+RuntimeResources.preTaaCS");
		yield return new Binding(CORE, "UnityEngine.Rendering.STP+RuntimeResources", BKind.Property, "taaCS", false, "ilspy STP+RuntimeResources.taaCS");
		// UnityEngine.CoreModule
		yield return new Binding(UCORE, "UnityEngine.Rendering.GraphicsSettings", BKind.Method, "GetRenderPipelineSettings", true, "ilspy STP.Execute: GraphicsSettings.GetRenderPipelineSettings<RuntimeResources>() (generic, called by reflection)");
		// allowDynamicResolution is an instance property on Camera. msaaSamples is an instance
		// property on the render texture descriptor.
		yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Property, "allowDynamicResolution", false, "ilspy UniversalCameraData.IsTemporalAAEnabled reads camera.allowDynamicResolution");
		yield return new Binding(UCORE, "UnityEngine.RenderTextureDescriptor", BKind.Property, "msaaSamples", false, "ilspy UniversalRenderPipeline: cameraTargetDescriptor.msaaSamples = msaaSamples");
	}

	/// <summary>
	/// Two static properties on WindManager, both read by reflection.
	/// </summary>
	private static IEnumerable<Binding> WindBindings()
	{
		yield return new Binding(GA, "WindManager", BKind.Property, "Wind", true, "WindManager.cs:69-79 (read-only reflection; direction x speed, set in UpdateWind :346-347)");
		yield return new Binding(GA, "WindManager", BKind.Property, "MaxPossibleWindSpeed", true, "WindManager.cs:105-115 (read-only reflection; the game scales its own wind particles by speed / this, :371)");
	}
}
