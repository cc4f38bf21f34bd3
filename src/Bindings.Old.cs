/*
 * Builds, once, a flat list of Binding rows naming each assembly, type and member that the plugin
 * reaches by name, and keeps the shader and renderer name strings it matches at run time. The
 * static All field calls Build, which starts from an inline list of core rows and then appends the
 * rows from fourteen iterator methods in a fixed order. Each row carries an assembly short name, a
 * reflection-style type name, a member kind, a member name, a flag and a free-text note on where
 * the member is declared or used. Nothing in this file resolves or checks any of these names; the
 * list is data only.
 */
using System.Collections.Generic;

namespace SBGVisuals
{
    /// <summary>
    /// Manifest of every game API and privately-declared field this plugin binds by
    /// name, kept so that future game updates can be checked against it.
    /// The game's main assembly is named <c>GameAssembly</c> in the shipped build.
    /// </summary>
    public static class Bindings
    {
        /// <summary>
        /// Filled by the static field initializer, so Build runs the first time Bindings is
        /// touched. Build reads only const strings, so the order of static fields does not matter.
        /// Any exception thrown inside Build, such as a malformed row in one of the split arrays
        /// further down, surfaces as a TypeInitializationException and leaves Bindings unusable for
        /// the rest of the process. readonly fixes only the reference; the List itself can still be
        /// changed.
        /// </summary>
        public static readonly List<Binding> All = Build();

        /// <summary>
        /// These names are matched against materials, shaders and objects at run time. They are not
        /// Binding rows, so a rename in the game's shaders or scene objects is not covered by the
        /// All manifest.
        /// </summary>
        public static class Props
        {
            /// <summary>
            /// The shader game materials use. Matching by name also catches
            /// courses the game loads later.
            /// </summary>
            public const string ToonShader = "Custom/ToonShader";

            /// <summary>
            /// The underscore names follow Unity's convention for shader property identifiers. A
            /// typo here gives no compile error and shows up only as a property that never matches.
            /// </summary>
            public const string Shade1 = "_1st_ShadeColor";
            public const string Shade2 = "_2nd_ShadeColor";
            public const string Specular = "_SpecularColor";
            public const string SkyColor = "_SkyColor";
            public const string HorizonColor = "_HorizonColor";
            /// <summary>
            /// The screen-space occlusion texture.
            /// </summary>
            public const string OcclusionTexture = "_ScreenSpaceOcclusionTexture";

            /// <summary>
            /// The remaining names are in the same underscore form, except the last two, which
            /// contain spaces and so are not in the property-identifier form.
            /// </summary>
            public const string SunGradient = "_SunGradientColor";
            public const string StarsExposure = "_StarsExposure";
            public const string SunScatter = "_SunScatterIntensity";
            public const string SunDirection = "_SunDirection";
            public const string SkyGradientTex = "_SkyGradientTex";
            /// <summary>
            /// The two renderer names are plain strings with spaces. They must match the game's
            /// names exactly, including case and spacing.
            /// </summary>
            public const string StealthRenderer = "Stealth renderer";
            public const string OutlineRenderer = "Outline renderer";
        }

        /// <summary>
        /// Assembly short names are passed as the first Binding argument. GA and SA are the game's
        /// own assemblies, URP and CORE are the render pipeline packages, HT is the AO library, and
        /// UCORE is Unity's core module. Other Unity modules (AssetBundle, Terrain, UI,
        /// ParticleSystem, ImageConversion) are written out inline at each row.
        /// </summary>
        private const string GA = "GameAssembly";
        private const string SA = "SharedAssembly";
        private const string URP = "Unity.RenderPipelines.Universal.Runtime";
        private const string CORE = "Unity.RenderPipelines.Core.Runtime";
        private const string HT = "HTraceAO.Rendering";
        private const string UCORE = "UnityEngine.CoreModule";
        /// <summary>
        /// Note text for rows whose only evidence is the compiled assembly. Sharing one constant
        /// keeps those rows' notes identical, so they are easy to search for.
        /// </summary>
        private const string DllOnly = "DLL only";

        /// <summary>
        /// Rows for drawing the game's grass into the AO path. Two private fields are read by
        /// reflection. The rest are the URP and RenderGraph members a custom pass needs to build a
        /// renderer list from the culling results and bind a depth attachment.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> AoGrassBindings()
        {
            // TerrainGrassRenderer.materialInstance: the grass material, read by
            // reflection only.
            yield return new Binding(GA, "TerrainGrassRenderer", BKind.Field, "materialInstance", false,
                "TerrainGrassRenderer.cs:249 (private, read-only reflection; created :324-346)");
            // The AO feature's GBuffer pass, read by reflection only.
            yield return new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAORendererFeature",
                BKind.Field, "_gBufferPass", false, "DLL IL: HTraceAORendererFeature.Create / AddRenderPasses (private, read-only reflection)");
            // RenderGraph members for the mod's own grass pass.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRendererFeature",
                BKind.Property, "isActive", false, DllOnly);
            // Enum values are listed as Field rows with the flag set. Across the Unity and
            // AO-library rows, the flag is set for members the API declares static (enum values,
            // RenderSettings, QualitySettings, static helpers) and cleared for instance members.
            // New rows should keep that pattern.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderPassEvent",
                BKind.Field, "AfterRenderingOpaques", true, DllOnly);
            // cullResults is a public field on the frame's rendering data, not a property, so its
            // kind must stay Field for lookups by kind to succeed.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderingData",
                BKind.Field, "cullResults", false, DllOnly);
            // CreateDrawingSettings is a static helper on RenderingUtils, hence the set flag. Its
            // overloads share one name and are not told apart here.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderingUtils",
                BKind.Method, "CreateDrawingSettings", true, DllOnly);
            // RenderGraph and its builder interfaces live in the Core package, so these rows use
            // CORE even though the pass is a URP feature. Builder methods are listed under the
            // interface named here, not under the concrete builder type.
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph",
                BKind.Method, "CreateRendererList", false, DllOnly);
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IBaseRenderGraphBuilder",
                BKind.Method, "UseRendererList", false, DllOnly);
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IRenderAttachmentRenderGraphBuilder",
                BKind.Method, "SetRenderAttachmentDepth", false, DllOnly);
        }

        /// <summary>
        /// Rows behind the own-ball reticle, plus the scene queries used to tell whether a city
        /// hole is loaded.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> BallGlowBindings()
        {
            // The own-ball reticle (BallGlow.cs) reads the local player's ball
            // through these properties.
            yield return new Binding(GA, "GameManager", BKind.Property, "LocalPlayerAsGolfer", true,
                "GameManager.cs:541 (read by reflection: PlayerGolfer derives from the networking library)");
            // These form a chain: the static LocalPlayerAsGolfer gives a PlayerGolfer, its OwnBall
            // gives the GolfBall, and IsHidden is read on that ball. A rename at any link breaks
            // every later step, so these three rows are checked together.
            yield return new Binding(GA, "PlayerGolfer", BKind.Property, "OwnBall", false,
                "PlayerGolfer.cs:209 (read-only reflection)");
            yield return new Binding(GA, "GolfBall", BKind.Property, "IsHidden", false,
                "GolfBall.cs:116 (read-only reflection)");
            // City detection: a loaded scene whose path contains /Holes/City/.
            yield return new Binding(UCORE, "UnityEngine.SceneManagement.SceneManager", BKind.Property, "sceneCount", true,
                "DLL only (city detection: scene path contains /Holes/City/)");
            // GetSceneAt takes an index from 0 to sceneCount minus 1; with two loaded scenes,
            // indices 0 and 1 are valid.
            yield return new Binding(UCORE, "UnityEngine.SceneManagement.SceneManager", BKind.Method, "GetSceneAt", true, DllOnly);
            // Scene is a struct and path is an instance property on it, so its flag is clear while
            // the two SceneManager rows above are static.
            yield return new Binding(UCORE, "UnityEngine.SceneManagement.Scene", BKind.Property, "path", false, DllOnly);
        }

        /// <summary>
        /// The inline rows cover game events and singleton state, grass LOD settings, URP asset and
        /// camera members, volume components, AO volume fields and enum values, and global quality
        /// and render settings. The group methods then append their rows. Rows are never
        /// de-duplicated, so a member named in two groups appears twice in All.
        /// </summary>
        private static List<Binding> Build()
        {
            // Nested types use '+' between outer and inner names, as in
            // GameSettings+GraphicsSettings, matching CLR reflection type names.
            // SingletonBehaviour`1 names the open generic with its arity after a backtick. Type
            // rows pass an empty member name, and their kind is Type.
            var r = new List<Binding>
            {
                new Binding(GA, "GameSettings+GraphicsSettings", BKind.Event, "OnGraphicsQualityApply", true, "GameSettings.cs:664 (raised :726)"),
                new Binding(GA, "CourseManager", BKind.Event, "CurrentHoleGlobalIndexChanged", true, "CourseManager.cs:1278 (raised :4261)"),
                new Binding(GA, "GameManager", BKind.Event, "SetCamera", true, "GameManager.cs:649 (raised :1184)"),
                new Binding(GA, "CameraModuleController", BKind.Event, "ModuleTypeChanged", true, "CameraModuleController.cs:159"),
                new Binding(GA, "CourseManager", BKind.Event, "MatchStateChanged", true, "CourseManager.cs:1274 (raised :4372 from the matchState hook; HoleOverview set :3833, TeeOff :3845)"),

                new Binding(GA, "GameManager", BKind.Property, "Camera", true, "GameManager.cs:469"),
                new Binding(GA, "GameManager", BKind.Property, "AllCourses", true, "GameManager.cs:455"),
                new Binding(GA, "GameManager", BKind.Property, "UrpQualitySettings", true, "GameManager.cs:613"),
                new Binding(GA, "GameManager", BKind.Property, "SharedGrassSettings", true, "GameManager.cs:637"),
                new Binding(GA, "CourseManager", BKind.Property, "CurrentHoleGlobalIndex", true, "CourseManager.cs:1098"),
                new Binding(GA, "CourseCollection", BKind.Field, "allHoles", false, "CourseCollection.cs:21"),
                new Binding(GA, "HoleData", BKind.Property, "ParentCourse", false, "HoleData.cs:28"),
                new Binding(GA, "CourseData", BKind.Property, "VolumeProfile", false, "CourseData.cs:80"),
                new Binding(GA, "UrpQualitySettingsCollection", BKind.Method, "IsFeatureActive", false, "UrpQualitySettingsCollection.cs:50"),
                new Binding(GA, "UrpQualitySettingsCollection+Features", BKind.Type, "", false, "UrpQualitySettingsCollection.cs:9-15"),
                new Binding(GA, "DrivingRangeManager", BKind.Type, "", false, "DrivingRangeManager.cs:4; PostProcessingManager.cs:87"),
                new Binding(GA, "PostProcessingManager", BKind.Field, "baseVolume", false, "PostProcessingManager.cs:7 (private, read by reflection)"),

                new Binding(SA, "SingletonBehaviour`1", BKind.Property, "HasInstance", true, "PostProcessingManager.cs:87 usage; DLL"),
                new Binding(SA, "SingletonBehaviour`1", BKind.Property, "Instance", true, "PostProcessingManager.cs usage; DLL"),

                new Binding(GA, "TerrainGrassRendererSharedSettings", BKind.Field, "lodData", false, "TerrainGrassRendererSharedSettings.cs:21"),
                new Binding(GA, "TerrainGrassRendererSharedSettings", BKind.Field, "tileSize", false, "TerrainGrassRendererSharedSettings.cs:23"),
                new Binding(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "bladeDensity", false, "TerrainGrassRendererSharedSettings.cs:12"),
                new Binding(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "nearDist", false, "TerrainGrassRendererSharedSettings.cs:16"),
                new Binding(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "farDist", false, "TerrainGrassRendererSharedSettings.cs:18"),

                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "renderScale", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "mainLightShadowmapResolution", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "shadowDistance", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "shadowCascadeCount", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "cascade2Split", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "cascade3Split", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "cascade4Split", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "msaaSampleCount", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "supportsHDR", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "upscalingFilter", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData", BKind.Property, "antialiasing", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.AntialiasingMode", BKind.Type, "", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.CameraExtensions", BKind.Method, "GetUniversalAdditionalCameraData", true, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRendererData", BKind.Property, "rendererFeatures", false, DllOnly),

                new Binding(URP, "UnityEngine.Rendering.Universal.ColorAdjustments", BKind.Field, "postExposure", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.ColorAdjustments", BKind.Field, "contrast", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.ColorAdjustments", BKind.Field, "saturation", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.WhiteBalance", BKind.Field, "temperature", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.WhiteBalance", BKind.Field, "tint", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.Bloom", BKind.Field, "intensity", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.Bloom", BKind.Field, "scatter", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.Bloom", BKind.Field, "highQualityFiltering", false, DllOnly),
                new Binding(URP, "UnityEngine.Rendering.Universal.Vignette", BKind.Field, "intensity", false, DllOnly),
                new Binding(CORE, "UnityEngine.Rendering.Volume", BKind.Property, "isGlobal", false, DllOnly),
                new Binding(CORE, "UnityEngine.Rendering.Volume", BKind.Field, "priority", false, DllOnly),
                new Binding(CORE, "UnityEngine.Rendering.Volume", BKind.Field, "weight", false, DllOnly),
                new Binding(CORE, "UnityEngine.Rendering.Volume", BKind.Field, "sharedProfile", false, DllOnly),
                new Binding(CORE, "UnityEngine.Rendering.VolumeProfile", BKind.Method, "Add", false, DllOnly),
                new Binding(CORE, "UnityEngine.Rendering.VolumeProfile", BKind.Method, "TryGet", false, DllOnly),
                new Binding(CORE, "UnityEngine.Rendering.VolumeProfile", BKind.Field, "components", false, DllOnly),
                new Binding(CORE, "UnityEngine.Rendering.VolumeComponent", BKind.Field, "active", false, DllOnly),

                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "Enable", false, "DLL; usage LightGreen AmbientOcclusion.cs:44"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "AmbientOcclusionMode", false, "DLL; usage LightGreen AmbientOcclusion.cs:45"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "InjectionPoint", false, "DLL; usage LightGreen AmbientOcclusion.cs:46"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "ReconstructNormals", false, "DLL; usage LightGreen AmbientOcclusion.cs:47"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAOResolution", false, "DLL; usage LightGreen AmbientOcclusion.cs:78"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAOSliceCount", false, "DLL; usage LightGreen AmbientOcclusion.cs:79"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAOStepCount", false, "DLL; usage LightGreen AmbientOcclusion.cs:80"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAOWorldSpaceRadius", false, "DLL; usage LightGreen AmbientOcclusion.cs:49"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "GTAODenoising", false, "DLL; usage LightGreen AmbientOcclusion.cs:50"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "Intensity", false, "DLL; usage LightGreen AmbientOcclusion.cs:51"),
                new Binding(HT, "HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume", BKind.Field, "DirectLightingOcclusion", false, "DLL; usage LightGreen AmbientOcclusion.cs:52"),
                new Binding(HT, "HTraceAO.Rendering.Shared.Globals.AmbientOcclusionMode", BKind.Field, "GTAO", true, "DLL"),
                new Binding(HT, "HTraceAO.Rendering.Shared.Globals.URPInjectionPoint", BKind.Field, "AfterOpaque", true, "DLL"),
                new Binding(HT, "HTraceAO.Rendering.Shared.Globals.GTAOResolutionMode", BKind.Field, "Half", true, "DLL"),
                new Binding(HT, "HTraceAO.Rendering.Shared.Globals.GTAOResolutionMode", BKind.Field, "Quarter", true, "DLL"),
                new Binding(HT, "HTraceAO.Rendering.Shared.Globals.GTAODenoisingMode", BKind.Field, "SpatioTemporal", true, "DLL"),

                new Binding(UCORE, "UnityEngine.Texture", BKind.Method, "SetGlobalAnisotropicFilteringLimits", true, DllOnly),
                new Binding(UCORE, "UnityEngine.QualitySettings", BKind.Property, "lodBias", true, DllOnly),
                new Binding(UCORE, "UnityEngine.QualitySettings", BKind.Property, "anisotropicFiltering", true, DllOnly),
                new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "sun", true, DllOnly),
                new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "skybox", true, DllOnly),
                new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "ambientProbe", true, DllOnly)
            };
            // Each AddRange enumerates one iterator to the end, so that group's yield statements
            // run here, once, during type initialization. Calling a group method again elsewhere
            // would build a fresh, separate set of Binding objects.
            r.AddRange(HazeBindings());
            r.AddRange(FxBindings());
            r.AddRange(HazardBindings());
            r.AddRange(StealthBindings());
            r.AddRange(LightBindings());
            r.AddRange(BallGlowBindings());
            // AoGrassBindings adds RenderPassEvent.AfterRenderingOpaques, while FxBindings has
            // already added BeforeRenderingTransparents and WaterFoamBindings later adds
            // AfterRenderingTransparents. Distinct values of the same enum are separate rows.
            r.AddRange(AoGrassBindings());
            r.AddRange(CameraBindings());
            r.AddRange(RingBindings());
            r.AddRange(MenuBindings());
            r.AddRange(ToolsBindings());
            r.AddRange(WindBindings());
            r.AddRange(PlayerViewBindings());
            r.AddRange(WaterFoamBindings());
            // This list becomes All itself. The reference is handed over without a copy, so every
            // reader of All shares this one instance.
            return r;
        }

        /// <summary>
        /// Rows for screen-space effect passes: the renderer and pass members that enqueue and
        /// configure a pass, the RenderGraph calls that record it, the game fog settings read back,
        /// a shader global read, and asset bundle loading.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> FxBindings()
        {
            // Screen-space FX: passes go through
            // ScriptableRenderer.EnqueuePass(ScriptableRenderPass).
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData", BKind.Property, "scriptableRenderer", false, DllOnly);
            // EnqueuePass is an instance method on the camera's ScriptableRenderer, reached
            // through the scriptableRenderer property listed just above.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderer", BKind.Method, "EnqueuePass", false, DllOnly);
            // renderPassEvent chooses where in the frame an enqueued pass runs, using the
            // RenderPassEvent values listed in these groups.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPass", BKind.Property, "renderPassEvent", false, DllOnly);
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPass", BKind.Method, "ConfigureInput", false, DllOnly);
            // RecordRenderGraph is the override point where a pass records its RenderGraph work.
            // Its flag is clear because it is an instance method.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPass", BKind.Method, "RecordRenderGraph", false,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:48");
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderPassEvent", BKind.Field, "BeforeRenderingTransparents", true,
                "decompiled/GameAssembly/Game.Rendering.*/*Feature.cs:12 (events)");
            // ScriptableRenderPassInput is a flags enum. Depth and Color are separate rows, though
            // a pass can request both at once by combining them with a bitwise or.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPassInput", BKind.Field, "Depth", true, DllOnly);
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScriptableRenderPassInput", BKind.Field, "Color", true, DllOnly);
            // UniversalResourceData exposes its frame textures as properties, whereas
            // UniversalCameraData below exposes camera and cameraTargetDescriptor as public
            // fields. That is why the kinds differ between the two groups.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", BKind.Property, "activeColorTexture", false,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:61");
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", BKind.Property, "cameraDepthTexture", false, DllOnly);
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", BKind.Property, "cameraOpaqueTexture", false, DllOnly);
            // cameraTargetDescriptor is a public field holding the camera target's texture
            // description, so its kind is Field rather than Property.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "cameraTargetDescriptor", false,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:58");
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalCameraData", BKind.Field, "camera", false, DllOnly);
            // CreateRenderGraphTexture is static on UniversalRenderer, so no renderer instance is
            // needed to create a texture handle.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderer", BKind.Method, "CreateRenderGraphTexture", true,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:69");

            // These are the usual steps of a raster pass. AddRasterRenderPass returns a builder;
            // UseTexture declares a read, SetRenderAttachment sets the target, AllowPassCulling
            // controls culling, and SetRenderFunc registers the callback that draws, here with
            // Blitter.BlitTexture.
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph", BKind.Method, "AddRasterRenderPass", false,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:66");
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IRenderAttachmentRenderGraphBuilder", BKind.Method, "SetRenderAttachment", false,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:71");
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IRasterRenderGraphBuilder", BKind.Method, "SetRenderFunc", false,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:73");
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IBaseRenderGraphBuilder", BKind.Method, "UseTexture", false,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:70");
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IBaseRenderGraphBuilder", BKind.Method, "AllowPassCulling", false,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:72");
            // TextureHandle is a struct, and IsValid is an instance method on it, so its flag is
            // clear.
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.TextureHandle", BKind.Method, "IsValid", false, DllOnly);
            // ContextContainer.Get is generic. The row names only the method, with no type
            // arguments.
            yield return new Binding(CORE, "UnityEngine.Rendering.ContextContainer", BKind.Method, "Get", false,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:56");
            yield return new Binding(CORE, "UnityEngine.Rendering.Blitter", BKind.Method, "BlitTexture", true,
                "decompiled/GameAssembly/Game.Rendering.Blur/BlurPass.cs:75");

            // beginCameraRendering is a static event, raised before each camera renders.
            yield return new Binding(UCORE, "UnityEngine.Rendering.RenderPipelineManager", BKind.Event, "beginCameraRendering", true,
                "decompiled/GameAssembly/Game.Rendering.Fog/ (fog feature file, Create)");
            // The four fog properties are static on RenderSettings and are only read here.
            yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fog", true,
                "Game.Rendering.Fog fog feature file:116, read-only here");
            yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fogMode", true,
                "Game.Rendering.Fog fog feature file:117, read-only here");
            yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fogStartDistance", true,
                "Game.Rendering.Fog fog feature file:119, read-only here");
            yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fogEndDistance", true,
                "Game.Rendering.Fog fog feature file:120, read-only here");

            // Behaviour.enabled is declared on Behaviour, not on the derived component types that
            // use it, so the row names the declaring class.
            yield return new Binding(UCORE, "UnityEngine.Behaviour", BKind.Property, "enabled", false, DllOnly);
            yield return new Binding(UCORE, "UnityEngine.Camera", BKind.Method, "WorldToViewportPoint", false, DllOnly);
            // GetGlobalFloatArray reads a shader global array by name. Its flag is set because it
            // is static on Shader.
            yield return new Binding(UCORE, "UnityEngine.Shader", BKind.Method, "GetGlobalFloatArray", true,
                "ScreenSpacePlanarReflections.cs:80 area (it sets _SSPR_PLANES); read-only here");
            // graphicsUVStartsAtTop is a static query telling whether texture V runs from the top
            // on the current graphics API. A blit may need to flip vertically depending on this
            // value.
            yield return new Binding(UCORE, "UnityEngine.SystemInfo", BKind.Property, "graphicsUVStartsAtTop", true, DllOnly);

            // Asset bundle loading.
            yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundle", BKind.Method, "LoadFromFileAsync", true, DllOnly);
            // LoadFromFileAsync is static and returns an AssetBundleCreateRequest, whose
            // assetBundle property yields the bundle. LoadAllAssetsAsync and Unload are instance
            // methods on that bundle, and allAssets is read from the AssetBundleRequest that
            // LoadAllAssetsAsync returns.
            yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundle", BKind.Method, "LoadAllAssetsAsync", false, DllOnly);
            yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundle", BKind.Method, "Unload", false, DllOnly);
            yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundleCreateRequest", BKind.Property, "assetBundle", false, DllOnly);
            yield return new Binding("UnityEngine.AssetBundleModule", "UnityEngine.AssetBundleRequest", BKind.Property, "allAssets", false, DllOnly);
        }

        /// <summary>
        /// Rows for rebuilding the grass blade meshes, for the prepass strength read, for match
        /// timing, and for a few render and renderer members.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> RingBindings()
        {
            // Grass blade mesh rebuild: the LodData fields and the renderer's
            // private mesh state.
            yield return new Binding(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "bladeSegments", false,
                "TerrainGrassRendererSharedSettings.cs:10");
            // thicknessScale sits in the same nested LodData type as bladeSegments, so both rows
            // use the '+' form of the name.
            yield return new Binding(GA, "TerrainGrassRendererSharedSettings+LodData", BKind.Field, "thicknessScale", false,
                "TerrainGrassRendererSharedSettings.cs:14");
            // The notes on these two private fields set an order: lodBatches must be empty before
            // the mesh swap, and the length of grassMeshes is checked after it.
            yield return new Binding(GA, "TerrainGrassRenderer", BKind.Field, "lodBatches", false,
                "TerrainGrassRenderer.cs:231 (private, read-only reflection: must be empty before the swap)");
            yield return new Binding(GA, "TerrainGrassRenderer", BKind.Field, "grassMeshes", false,
                "TerrainGrassRenderer.cs:217 (private, read-only reflection: length checked after the swap)");
            // UpdateGrassMesh is private and invoked by reflection, so its signature must still
            // match whatever arguments the caller passes.
            yield return new Binding(GA, "TerrainGrassRenderer", BKind.Method, "UpdateGrassMesh", false,
                "TerrainGrassRenderer.cs:448 (private, called by reflection; builds one mesh per ring, :462-467)");
            // Settings is an instance property on the renderer.
            yield return new Binding(GA, "TerrainGrassRenderer", BKind.Property, "Settings", false,
                "TerrainGrassRenderer.cs:251");
            // The prepass strength path (TerrainGrassRenderer.cs:361-368 feeds
            // _SplatHeight with the terrain's tallest layer scale every Setup).
            yield return new Binding(GA, "TerrainGrassRenderer", BKind.Field, "renderParams", false,
                "TerrainGrassRenderer.cs:227 (private, read-only reflection; matProps built :349, _SplatHeight set :368)");
            // grassHeights is read only. Per its note, it also filters tiles in the game's
            // placement job, so the same values affect more than one system.
            yield return new Binding(GA, "TerrainGrassRendererSettings", BKind.Field, "grassHeights", false,
                "TerrainGrassRendererSettings.cs:16 (stock, read only: also the job's tile filter, GenerateGrassTilePositionsJob.cs:64)");
            // terrainData and terrainLayers are followed from the terrain to its layer list,
            // reading the same way the game's grass setup reads them.
            yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.Terrain", BKind.Property, "terrainData", false,
                "TerrainGrassRenderer.cs:361-363");
            yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.TerrainData", BKind.Property, "terrainLayers", false,
                "TerrainGrassRenderer.cs:362-365");
            // SetVector and GetVector are instance methods on a MaterialPropertyBlock. A value
            // written with SetVector under a name can be read back with GetVector under the same
            // name.
            yield return new Binding(UCORE, "UnityEngine.MaterialPropertyBlock", BKind.Method, "SetVector", false,
                "TerrainGrassRenderer.cs:368 (same call)");
            yield return new Binding(UCORE, "UnityEngine.MaterialPropertyBlock", BKind.Method, "GetVector", false, DllOnly);
            // Match timing: the match phase and the teeoff deadline.
            yield return new Binding(GA, "CourseManager", BKind.Property, "MatchState", true, "CourseManager.cs:1110");
            // The timestamp is static like MatchState above, so it can be read without a
            // CourseManager instance.
            yield return new Binding(GA, "CourseManager", BKind.Property, "TeeoffEndTimestamp", true,
                "CourseManager.cs:1158 (set :4323)");
            // Per the note's rule, the maximum time is par times 30, so a par 4 hole gives 4 × 30
            // = 120.
            yield return new Binding(GA, "HoleData", BKind.Property, "Par", false,
                "HoleData.cs:39 (the game's max-time rule is par x 30, CourseManager.cs:3859)");
            // Type-only row: only the existence of the MatchState type in the game assembly is
            // recorded.
            yield return new Binding(GA, "MatchState", BKind.Type, "", false, "MatchState.cs:1");

            // Anti-aliasing quality on the camera's additional data.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData", BKind.Property, "antialiasingQuality", false, DllOnly);
            // AntialiasingQuality is the enum type assigned through the antialiasingQuality
            // property just above.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.AntialiasingQuality", BKind.Type, "", false, DllOnly);

            // Full-resolution GTAO.
            yield return new Binding(HT, "HTraceAO.Rendering.Shared.Globals.GTAOResolutionMode", BKind.Field, "Full", true, "DLL");

            // DrawRenderer is an instance method on the raster command buffer handed to a pass's
            // render function.
            yield return new Binding(CORE, "UnityEngine.Rendering.RasterCommandBuffer", BKind.Method, "DrawRenderer", false, DllOnly);
            // SetGlobalTextureAfterPass is called on the builder, so the texture becomes a shader
            // global once the pass ends.
            yield return new Binding(CORE, "UnityEngine.Rendering.RenderGraphModule.IBaseRenderGraphBuilder", BKind.Method, "SetGlobalTextureAfterPass", false, DllOnly);

            // Renderer.isVisible and Renderer.bounds are instance properties read from each
            // renderer. Material.passCount gives how many passes a material's shader has.
            yield return new Binding(UCORE, "UnityEngine.Renderer", BKind.Property, "isVisible", false, DllOnly);
            yield return new Binding(UCORE, "UnityEngine.Renderer", BKind.Property, "bounds", false, DllOnly);
            yield return new Binding(UCORE, "UnityEngine.Material", BKind.Property, "passCount", false, DllOnly);
        }

        /// <summary>
        /// Rows for the out-of-bounds hazard: a private volume field and the hazard's height, type
        /// and the Water value.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> HazardBindings()
        {
            // The out-of-bounds haze's own volume object and the hazard "Height"
            // (read-only at MainOutOfBoundsHazard.cs:8).
            yield return new Binding(GA, "PostProcessingManager", BKind.Field, "underOutOfBoundsHazardVolume", false,
                "PostProcessingManager.cs:13 (private, read-only reflection); enabled/weight set at :46-72");
            // Height and Type carry the set flag, unlike instance members, and both are only read.
            yield return new Binding(GA, "MainOutOfBoundsHazard", BKind.Property, "Height", true, "MainOutOfBoundsHazard.cs:8 (read-only)");
            yield return new Binding(GA, "MainOutOfBoundsHazard", BKind.Property, "Type", true, "MainOutOfBoundsHazard.cs:20 (read-only, probe line)");
            // Water is an enum value of OutOfBoundsHazard, compared against the hazard's Type read
            // above.
            yield return new Binding(GA, "OutOfBoundsHazard", BKind.Field, "Water", true,
                "OutOfBoundsHazard.cs:3 (read-only compare: effects that need water stay off on a fog sea)");
        }

        /// <summary>
        /// The three fog fields are instance fields on the course's fog override component, so
        /// their flags are clear.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> HazeBindings()
        {
            // Course-authored distance fog (Game.Rendering.Fog/EnvironmentFogOverride.cs).
            // Read-only.
            yield return new Binding(GA, "Game.Rendering.Fog.EnvironmentFogOverride", BKind.Field, "fogColor", false,
                "Game.Rendering.Fog/EnvironmentFogOverride.cs:10");
            // fogStart and fogEnd pair with fogColor, describing a start-to-end distance range.
            yield return new Binding(GA, "Game.Rendering.Fog.EnvironmentFogOverride", BKind.Field, "fogStart", false,
                "Game.Rendering.Fog/EnvironmentFogOverride.cs:12");
            yield return new Binding(GA, "Game.Rendering.Fog.EnvironmentFogOverride", BKind.Field, "fogEnd", false,
                "Game.Rendering.Fog/EnvironmentFogOverride.cs:14");
        }

        /// <summary>
        /// Rows for camera-module gating, the canvas pre-render event, the HUD panel types, and the
        /// lens flare, depth of field and colour lookup volume members plus the pipeline's LUT
        /// size.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> CameraBindings()
        {
            // Photo-mode and overview gating: the game's own camera module enum
            // values (CameraModuleController.cs:99 reading the current module type).
            yield return new Binding(GA, "CameraModuleController", BKind.Property, "CurrentModuleType", true,
                "CameraModuleController.cs:99");
            // Photo and Overview are CameraModuleType enum values, compared against
            // CurrentModuleType.
            yield return new Binding(GA, "CameraModuleType", BKind.Field, "Photo", true, "CameraModuleType.cs:6");
            yield return new Binding(GA, "CameraModuleType", BKind.Field, "Overview", true, "CameraModuleType.cs:7");
            // HUD scales are re-asserted just before canvases render.
            yield return new Binding("UnityEngine.UIModule", "UnityEngine.Canvas", BKind.Event, "willRenderCanvases", true,
                "DLL only (HUD scales are re-asserted just before canvases render)");
            // A type reference only (weather).
            yield return new Binding("UnityEngine.ParticleSystemModule", "UnityEngine.ParticleSystem", BKind.Type, "",
                false, "DLL only (weather)");
            // Per-class manifest for the HUD rows: one Type row per screen-space
            // panel the mod scales.
            string[] hud =
            {
                "HoleProgressBarUi:7",
                "SwingPowerBarUi:8",
                "TextChatUi:9",
                "Scoreboard:13",
                "VoiceChatIndicatorsHud:5",
                "HoleInfoUi:6",
                "RestartPrompt:5"
            };
            // Each row must be "TypeName:number". Split(':') gives c[0] as the type and c[1] as
            // the number. For "Scoreboard:13", that makes a Type row for Scoreboard with the note
            // "Scoreboard.cs:13 (SingletonBehaviour screen panel)". A row without a colon would
            // make c[1] throw during type initialization.
            foreach (string row in hud)
            {
                var c = row.Split(':');
                yield return new Binding(GA, c[0], BKind.Type, "", false,
                    c[0] + ".cs:" + c[1] + " (SingletonBehaviour screen panel)");
            }
            // Lens flare.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScreenSpaceLensFlare", BKind.Field, "intensity", false, DllOnly);
            // tintColor and intensity are fields on the lens flare volume component, as with the
            // other volume overrides.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ScreenSpaceLensFlare", BKind.Field, "tintColor", false, DllOnly);
            // Depth of field.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfField", BKind.Field, "mode", false, DllOnly);
            // focusDistance applies in Gaussian as well as Bokeh mode, but focalLength and
            // aperture are used only by Bokeh, the value listed below.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfField", BKind.Field, "focusDistance", false, DllOnly);
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfField", BKind.Field, "focalLength", false, DllOnly);
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfField", BKind.Field, "aperture", false, DllOnly);
            // Bokeh is an enum value of DepthOfFieldMode, so it is a static Field row.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.DepthOfFieldMode", BKind.Field, "Bokeh", true, DllOnly);
            // Color grading LUT.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ColorLookup", BKind.Field, "texture", false, DllOnly);
            // contribution scales how strongly the lookup texture is applied.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.ColorLookup", BKind.Field, "contribution", false, DllOnly);
            // colorGradingLutSize is an instance property of the pipeline asset, while
            // UniversalRenderPipeline.asset below is static and returns the active asset.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset", BKind.Property, "colorGradingLutSize", false, DllOnly);
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipeline", BKind.Property, "asset", true, DllOnly);
        }

        /// <summary>
        /// Rows for lights on projectile effects: pooled particle events and state, the private
        /// pool fields read by reflection, the VfxType values the lights key on, and the game's own
        /// flash and dynamic-light settings.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> LightBindings()
        {
            // Projectile glow: the game's pooled particle instances.
            yield return new Binding(GA, "PoolableParticleSystem", BKind.Event, "ParticlesPlayed", false,
                "PoolableParticleSystem.cs:24 (raised :57)");
            // IsPlaying is an instance property, read on each pooled particle system.
            yield return new Binding(GA, "PoolableParticleSystem", BKind.Property, "IsPlaying", false,
                "PoolableParticleSystem.cs:20");
            yield return new Binding(GA, "VfxPersistentData", BKind.Field, "vfxPools", false,
                "VfxPersistentData.cs:31 (private, read-only reflection; filled :78-93)");
            // ObjectPool`1 is the open generic pool type with one type parameter. Reading its
            // private pool field by reflection needs a closed type, or a field lookup on the
            // generic definition.
            yield return new Binding(GA, "ObjectPool`1", BKind.Field, "pool", false,
                "ObjectPool.cs:22 (private, read-only reflection; initial :119-127, returned :163-178)");

            // VfxType members the lights key on.
            string[] vfx =
            {
                "DuelingPistolMuzzle:33", "ShotgunMuzzle:41", "MineExplosion:57", "OrbitalLaserExplosion:67",
                "RocketLauncherBackBlast:75", "RocketLauncherMuzzle:77", "RocketLauncherRocketTrail:79",
                "RocketLauncherRocketExplosion:81", "FreezeBombMuzzle:217", "FreezeBombImpact:223",
                "FreezeBombTrail:225", "RocketDriverTrail:233", "ThunderstormStrike:275", "RailgunShoot:291"
            };
            // Same split as the HUD rows. "ShotgunMuzzle:41" becomes a Field row for ShotgunMuzzle
            // on VfxType with the note "VfxType.cs:41". Every entry needs exactly one colon to
            // give a usable c[1].
            foreach (string row in vfx)
            {
                var c = row.Split(':');
                yield return new Binding(GA, "VfxType", BKind.Field, c[0], true, "VfxType.cs:" + c[1]);
            }

            // The game's own explosion flashes setting.
            yield return new Binding(GA, "GameSettings", BKind.Property, "All", true, "GameSettings.cs:1379");
            // This chain runs from the static GameSettings.All to its General settings, then to
            // ExplosionFlashes. AllSettings and GeneralSettings are nested types, written with
            // '+'.
            yield return new Binding(GA, "GameSettings+AllSettings", BKind.Property, "General", false, "GameSettings.cs:1321");
            yield return new Binding(GA, "GameSettings+GeneralSettings", BKind.Property, "ExplosionFlashes", false, "GameSettings.cs:854");
            // The dynamic-lights Graphics toggle.
            yield return new Binding(GA, "UrpQualitySettingsCollection+Features", BKind.Field, "DynamicLights", true,
                "UrpQualitySettingsCollection.cs:14 (set at GameSettings.cs:701-705)");
            // Type-only row for VfxPersistentData, whose private field vfxPools is listed earlier
            // in this group.
            yield return new Binding(GA, "VfxPersistentData", BKind.Type, "", false, "VfxPersistentData.cs:4");
        }

        /// <summary>
        /// Rows for adding settings-menu entries: private fields of the menu, dropdown and slider
        /// members used to set up clones, and the navigation refresh.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> MenuBindings()
        {
            // Settings menu rows: the graphics navigation group and the option
            // components are reached reflectively and cloned.
            yield return new Binding(GA, "SettingsMenu", BKind.Field, "graphicsNavigationGroup", false,
                "decompiled/GameAssembly/SettingsMenu.cs:42");
            // resolutions, vsync and fpsLimit are private option rows on the menu. The notes
            // record that vsync is always active and fpsLimit may be inactive.
            yield return new Binding(GA, "SettingsMenu", BKind.Field, "resolutions", false,
                "decompiled/GameAssembly/SettingsMenu.cs:44");
            yield return new Binding(GA, "SettingsMenu", BKind.Field, "vsync", false,
                "decompiled/GameAssembly/SettingsMenu.cs:48 (always-active dropdown row, cloned)");
            yield return new Binding(GA, "SettingsMenu", BKind.Field, "fpsLimit", false,
                "decompiled/GameAssembly/SettingsMenu.cs:50 (slider row, cloned; may be inactive while vsync is on, the clone is activated)");
            // dropdown and nameLabel are read, but localized is cleared on the clones. These are
            // private, so a change to their names breaks only the reflective path.
            yield return new Binding(GA, "DropdownOption", BKind.Field, "dropdown", false,
                "decompiled/GameAssembly/DropdownOption.cs:10 (private, read by reflection)");
            yield return new Binding(GA, "DropdownOption", BKind.Field, "localized", false,
                "decompiled/GameAssembly/DropdownOption.cs:13 (private, cleared by reflection on our clones)");
            yield return new Binding(GA, "DropdownOption", BKind.Field, "nameLabel", false,
                "decompiled/GameAssembly/DropdownOption.cs:16 (private, read by reflection)");
            // Initialize and then SetOptions fill a dropdown. OptionsCount, value and
            // valueWithoutNotify then read or set it, the last without raising change callbacks.
            yield return new Binding(GA, "DropdownOption", BKind.Method, "Initialize", false,
                "decompiled/GameAssembly/DropdownOption.cs:62");
            yield return new Binding(GA, "DropdownOption", BKind.Method, "SetOptions", false,
                "decompiled/GameAssembly/DropdownOption.cs:78");
            yield return new Binding(GA, "DropdownOption", BKind.Property, "OptionsCount", false,
                "decompiled/GameAssembly/DropdownOption.cs:36");
            yield return new Binding(GA, "DropdownOption", BKind.Property, "value", false,
                "decompiled/GameAssembly/DropdownOption.cs:42");
            yield return new Binding(GA, "DropdownOption", BKind.Property, "valueWithoutNotify", false,
                "decompiled/GameAssembly/DropdownOption.cs:54");
            // FPS limit slider; the slider's label is read by reflection.
            yield return new Binding(GA, "SliderOption", BKind.Field, "nameLabel", false,
                "decompiled/GameAssembly/SliderOption.cs:13 (private, read by reflection)");
            // On the slider, SetLimits sets the range and SetValueText the shown text.
            // valueWithoutNotify changes the value without firing listeners, mirroring the
            // dropdown rows.
            yield return new Binding(GA, "SliderOption", BKind.Method, "Initialize", false,
                "decompiled/GameAssembly/SliderOption.cs:60");
            yield return new Binding(GA, "SliderOption", BKind.Method, "SetLimits", false,
                "decompiled/GameAssembly/SliderOption.cs:81");
            yield return new Binding(GA, "SliderOption", BKind.Method, "SetValueText", false,
                "decompiled/GameAssembly/SliderOption.cs:76");
            // Slider exposes the underlying UI slider component; value goes through the option's
            // own wrapper.
            yield return new Binding(GA, "SliderOption", BKind.Property, "Slider", false,
                "decompiled/GameAssembly/SliderOption.cs:24");
            yield return new Binding(GA, "SliderOption", BKind.Property, "value", false,
                "decompiled/GameAssembly/SliderOption.cs:28");
            yield return new Binding(GA, "SliderOption", BKind.Property, "valueWithoutNotify", false,
                "decompiled/GameAssembly/SliderOption.cs:40");
            // Navigation refresh after rows are added.
            yield return new Binding(GA, "SingleAxisNavigationGroup", BKind.Method, "UpdateNavigation", false,
                "decompiled/GameAssembly/SingleAxisNavigationGroup.cs:40");
        }

        /// <summary>
        /// Rows for the blindness overlay, a reflection-plane probe, the screenshot path
        /// (single-camera request, async GPU readback, PNG encoding), and assorted material,
        /// renderer, canvas and frame-rate probes.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> ToolsBindings()
        {
            // Blindness overlay: the game's own HUD-alpha multiplier.
            yield return new Binding(GA, "HudManager", BKind.Field, "externalAlpha", false,
                "HudManager.cs:12 (private, read-only reflection; blindness sets it to 0 at PlayerInfo.cs:4435)");
            // Reflection plane marker, a type reference only.
            yield return new Binding(GA, "SsprPlaneObject", BKind.Type, "", false,
                "SsprPlaneObject.cs:3 (probe: has the reflection plane component)");
            // Screenshot: single-camera render request and async readback.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipeline+SingleCameraRequest", BKind.Type, "", false,
                "DLL only (URP 17.3 single-camera render request, screenshot)");
            // destination is a public field on the single-camera request and holds the render
            // target that the request writes into.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.UniversalRenderPipeline+SingleCameraRequest", BKind.Field, "destination", false, DllOnly);
            // Pipeline render request entry.
            yield return new Binding(UCORE, "UnityEngine.Rendering.RenderPipeline",
                BKind.Method, "SubmitRenderRequest", true, DllOnly);
            // SupportsRenderRequest can be checked before SubmitRenderRequest to find out whether
            // the pipeline accepts a given request type.
            yield return new Binding(UCORE, "UnityEngine.Rendering.RenderPipeline",
                BKind.Method, "SupportsRenderRequest", true, DllOnly);
            // Request starts an asynchronous readback. GetData and hasError are read on the
            // AsyncGPUReadbackRequest once it completes, and hasError tells whether the data is
            // usable.
            yield return new Binding(UCORE, "UnityEngine.Rendering.AsyncGPUReadback", BKind.Method, "Request", true, DllOnly);
            yield return new Binding(UCORE, "UnityEngine.Rendering.AsyncGPUReadbackRequest", BKind.Method, "GetData", false, DllOnly);
            yield return new Binding(UCORE, "UnityEngine.Rendering.AsyncGPUReadbackRequest", BKind.Property, "hasError", false, DllOnly);
            // PNG encoding on the background writer.
            yield return new Binding("UnityEngine.ImageConversionModule", "UnityEngine.ImageConversion", BKind.Method,
                "EncodeArrayToPNG", true, "DLL only (FreeFunction, thread-safe flag set; runs on the background writer)");
            // Material probes.
            yield return new Binding(UCORE, "UnityEngine.Material", BKind.Property, "enabledKeywords", false, "DLL only (probe)");
            // enabledKeywords and GetPassName are per-material reads. GetPassName takes a pass
            // index from 0 to passCount minus 1.
            yield return new Binding(UCORE, "UnityEngine.Material", BKind.Method, "GetPassName", false, "DLL only (probe)");
            // Local-player renderer and canvas probes, and the FPS test notes.
            yield return new Binding(UCORE, "UnityEngine.Renderer", BKind.Property, "forceRenderingOff", false, "DLL only (probe, local player renderers)");
            // isRootCanvas and renderMode are instance properties, read on each canvas.
            yield return new Binding("UnityEngine.UIModule", "UnityEngine.Canvas", BKind.Property, "isRootCanvas", false, "DLL only (probe)");
            yield return new Binding("UnityEngine.UIModule", "UnityEngine.Canvas", BKind.Property, "renderMode", false, "DLL only (probe)");
            // targetFrameRate and vSyncCount are static settings read for the frame-rate notes.
            // When vSyncCount is above zero, Unity ignores targetFrameRate.
            yield return new Binding(UCORE, "UnityEngine.Application", BKind.Property, "targetFrameRate", true, "DLL only (FPS test notes the cap)");
            yield return new Binding(UCORE, "UnityEngine.QualitySettings", BKind.Property, "vSyncCount", true, "DLL only (FPS test notes the cap)");
        }

        /// <summary>
        /// Rows for the first-person view: camera module position and field-of-view overrides,
        /// head-bob conditions, player and cosmetics visibility, the equipment layer, the own-ball
        /// trail, fog colour and the hierarchy root.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> PlayerViewBindings()
        {
            // FOV clarity: the first-person camera module's position and FOV
            // override members.
            yield return new Binding(GA, "FirstPersonCameraModule", BKind.Field, "localPosition", false,
                "FirstPersonCameraModule.cs:14 (private, read-only reflection, once per module before any zoom)");
            // SetLocalPosition is called by reflection. Per its note, the game calls it from one
            // other place, so both callers set the same field.
            yield return new Binding(GA, "FirstPersonCameraModule", BKind.Method, "SetLocalPosition", false,
                "FirstPersonCameraModule.cs:116-119 (the railgun zoom is the only other caller, PlayerInventory.cs:3936)");
            // OverrideFovInstantly and CancelFovOverrideInstantly work as a pair; an override
            // stays in place until the cancel call is made.
            yield return new Binding(GA, "FirstPersonCameraModule", BKind.Method, "OverrideFovInstantly", false,
                "FirstPersonCameraModule.cs:153-158 (railgun zoom PlayerInventory.cs:3937)");
            yield return new Binding(GA, "FirstPersonCameraModule", BKind.Method, "CancelFovOverrideInstantly", false,
                "FirstPersonCameraModule.cs:160-163");
            // Viewer and FieldOfView are instance properties on the module.
            yield return new Binding(GA, "FirstPersonCameraModule", BKind.Property, "Viewer", false,
                "FirstPersonCameraModule.cs:49 (the local player's transform, GameplayCameraManager.cs:228)");
            yield return new Binding(GA, "FirstPersonCameraModule", BKind.Property, "FieldOfView", false,
                "FirstPersonCameraModule.cs:59");
            // Head bob: the game keeps the bob zero while aiming and while any
            // item is equipped.
            yield return new Binding(GA, "PlayerInventory", BKind.Method, "GetEffectivelyEquippedItem", false,
                "PlayerInventory.cs:538 (head bob is zero while any item is equipped)");
            // IsInFirstPersonAim is an instance property. Per its note, it is true only during the
            // railgun zoom.
            yield return new Binding(GA, "PlayerInventory", BKind.Property, "IsInFirstPersonAim", false,
                "PlayerInventory.cs:158 (the railgun zoom only, :3950-3967)");
            // ItemType.None is the value compared with the result of GetEffectivelyEquippedItem to
            // tell whether anything is equipped.
            yield return new Binding(GA, "ItemType", BKind.Field, "None", true, "ItemType.cs:3");

            // First-person cleanliness: player visibility, cosmetics renderers
            // and the equipment layer.
            yield return new Binding(GA, "PlayerInfo", BKind.Property, "Movement", false, "PlayerInfo.cs:235");
            // This chain runs from PlayerInfo.Movement to PlayerMovement.IsVisible. Both are
            // instance properties, read on the player's objects.
            yield return new Binding(GA, "PlayerMovement", BKind.Property, "IsVisible", false,
                "PlayerMovement.cs:417 (ShouldRender gate, PlayerCosmeticsSwitcher.cs:560-575)");
            // bodyRenderer and shoesRenderer are instance fields on the cosmetics switcher.
            yield return new Binding(GA, "PlayerCosmeticsSwitcher", BKind.Field, "bodyRenderer", false,
                "PlayerCosmeticsSwitcher.cs:252");
            yield return new Binding(GA, "PlayerCosmeticsSwitcher", BKind.Field, "shoesRenderer", false,
                "PlayerCosmeticsSwitcher.cs:254");
            // UpdateVisibilityAndActiveRenderFeatures is the game's own recompute. Calling it
            // re-applies the game's visibility rules to the player's renderers.
            yield return new Binding(GA, "PlayerCosmeticsSwitcher", BKind.Method, "UpdateVisibilityAndActiveRenderFeatures", false,
                "PlayerCosmeticsSwitcher.cs:1748 (the game's own recompute, also run on camera module changes :1807-1815)");
            // ItemsLayer is an instance property of LayerSettings, reached through the static
            // GameManager.LayerSettings below.
            yield return new Binding(GA, "LayerSettings", BKind.Property, "ItemsLayer", false,
                "LayerSettings.cs:45 (equipment layer, EquipmentSwitcher.cs:112)");
            // Both properties are static on GameManager, as the set flags show, so no manager
            // instance is needed.
            yield return new Binding(GA, "GameManager", BKind.Property, "LayerSettings", true, "GameManager.cs:179");
            yield return new Binding(GA, "GameManager", BKind.Property, "LocalPlayerInventory", true,
                "GameManager.cs:553");

            // Golf ball trail.
            yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Property, "emitting", false, "DLL only (own-ball trail)");
            // time, widthMultiplier and colorGradient shape the trail. Clear removes the points
            // already emitted, while emitting only stops new ones from being added.
            yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Property, "time", false, DllOnly);
            yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Property, "widthMultiplier", false, DllOnly);
            // colorGradient returns a Gradient, so a change to it takes effect only once the
            // gradient is assigned back to the property.
            yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Property, "colorGradient", false, DllOnly);
            yield return new Binding(UCORE, "UnityEngine.TrailRenderer", BKind.Method, "Clear", false, DllOnly);

            // Stock haze on courses without their own fog override. Read-only.
            yield return new Binding(UCORE, "UnityEngine.RenderSettings", BKind.Property, "fogColor", true,
                "Game.Rendering.Fog fog feature file:111-114, read-only here (stock haze on courses without a fog override)");
            // Local player hierarchy scan.
            yield return new Binding(UCORE, "UnityEngine.Transform", BKind.Property, "root", false, "DLL only (local player hierarchy scan)");
        }

        /// <summary>
        /// Rows for the water effect's terrain height map, the water material's render queue, the
        /// sun light level, and the pass event used after transparents.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> WaterFoamBindings()
        {
            // Water effect: the terrain height map nearest the camera, the water
            // material's queue and the sun level, all read-only.
            yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.Terrain", BKind.Property, "activeTerrains", true,
                "DLL only (read-only; the terrain nearest the camera supplies the foam height map)");
            // heightmapTexture is read from the TerrainData of a terrain taken from the static
            // activeTerrains array above.
            yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.TerrainData", BKind.Property, "heightmapTexture", false,
                "TerrainGrassRenderer.cs:350 (same read, game's own grass)");
            // size gives the terrain's world extent and heightmapResolution its sample count.
            // Together they map a world position onto the height map.
            yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.TerrainData", BKind.Property, "size", false,
                "TerrainGrassRenderer.cs:366 (same read)");
            yield return new Binding("UnityEngine.TerrainModule", "UnityEngine.TerrainData", BKind.Property, "heightmapResolution", false,
                "DLL only (texel-centre mapping of the height map)");
            // renderQueue is an instance property of the material; Unity's transparent queue
            // starts at 3000.
            yield return new Binding(UCORE, "UnityEngine.Material", BKind.Property, "renderQueue", false,
                "DLL only (water material queue decides the pass event; read only)");
            // SetTexture is called only on the plugin's own material, not on game materials.
            yield return new Binding(UCORE, "UnityEngine.Material", BKind.Method, "SetTexture", false,
                "DLL only (our own effect material)");
            // intensity is an instance property on the sun Light and is only read here.
            yield return new Binding(UCORE, "UnityEngine.Light", BKind.Property, "intensity", false,
                "DLL only (read: our own sun level; RenderSettings.sun is never written by D3)");
            // AfterRenderingTransparents is the third RenderPassEvent value in the manifest, after
            // AfterRenderingOpaques and BeforeRenderingTransparents.
            yield return new Binding(URP, "UnityEngine.Rendering.Universal.RenderPassEvent", BKind.Field, "AfterRenderingTransparents", true,
                "decompiled/GameAssembly/Game.Rendering.*/*Feature.cs:12 (events)");
        }

        /// <summary>
        /// Rows for the stealth render-feature flags and for reaching each player's cosmetics
        /// switcher from the local and remote player lists.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> StealthBindings()
        {
            // Stealth render-feature flags: PlayerCosmeticsSwitcher.renderFeatureFlags (private, read by reflection) and the
            // PlayerCosmeticsSwitcher/PlayerCosmetics getters.
            yield return new Binding(GA, "PlayerCosmeticsSwitcher", BKind.Field, "renderFeatureFlags", false, "PlayerCosmeticsSwitcher.cs:327 (private, read-only reflection); flags :14-21");
            // The path runs from PlayerInfo.Cosmetics to PlayerCosmetics.Switcher and then to the
            // private renderFeatureFlags field. The first two steps are instance properties.
            yield return new Binding(GA, "PlayerCosmetics", BKind.Property, "Switcher", false, "PlayerInfo.cs:777 usage");
            yield return new Binding(GA, "PlayerInfo", BKind.Property, "Cosmetics", false, "PlayerInfo.cs:255");
            // RemotePlayers and LocalPlayerInfo are static on GameManager, so both players'
            // switchers are reached from the same entry point.
            yield return new Binding(GA, "GameManager", BKind.Property, "RemotePlayers", true, "GameManager.cs:589");
            // The local player's info.
            yield return new Binding(GA, "GameManager", BKind.Property, "LocalPlayerInfo", true, "GameManager.cs:505");
        }

        /// <summary>
        /// Rows for the local wind feed: the game's two static wind members, both read only.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Binding> WindBindings()
        {
            // The local wind feed: the game's own two wind members, read-only.
            yield return new Binding(GA, "WindManager", BKind.Property, "Wind", true,
                "WindManager.cs:69-79 (read-only reflection; direction x speed, set in UpdateWind :346-347)");
            // Per its note, the game divides wind speed by this maximum to scale its wind
            // particles. For example, a speed of 5 with a maximum of 10 gives 0.5.
            yield return new Binding(GA, "WindManager", BKind.Property, "MaxPossibleWindSpeed", true,
                "WindManager.cs:105-115 (read-only reflection; the game scales its own wind particles by speed / this, :371)");
        }
    }
}
