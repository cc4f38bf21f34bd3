/*
 * Declares the mod's settings as BepInEx config entries and registers them all in one call. Bind
 * takes the plugin's ConfigFile and keeps it in File. It then fills every static entry field
 * through a few private wrappers that differ only in value type and in the limit they attach: a
 * float range, an int list, or none. Each entry is identified by a section constant plus a key
 * string and carries a default and a description. The rest of the mod reads current values through
 * these static fields, which stay null until Bind has run, so Bind must be called before any of
 * them is read.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace SBGVisuals
{
    // Every config row.
    internal static class Cfg
    {
        /// <summary>
        /// Section names used by the rows below. The two-digit prefixes keep the sections in the
        /// listed order wherever names are sorted as text. An entry's identity is this string plus
        /// its key, so renaming a section or a key makes a new row, and the value stored under the
        /// old name is no longer read.
        /// </summary>
        public const string S0 = "00 General";
        public const string S1 = "01 Quality";
        public const string S2 = "02 Grass";
        public const string S3 = "03 Lighting";
        public const string S4 = "04 Color and filters";
        public const string S5 = "05 Effects";
        public const string S6 = "06 Camera";
        public const string S7 = "07 World";
        public const string S8 = "08 HUD";

        /// <summary>
        /// The ConfigFile passed to Bind, kept so that other code can reach the same file after
        /// binding. It is null before Bind runs.
        /// </summary>
        public static ConfigFile File;

        /// <summary>
        /// Key rows are bound directly with Bind rather than through a wrapper, because no KeyCode
        /// helper exists. They carry no acceptable-value limit. KeyCode.None is the value their
        /// descriptions give for switching a key off.
        /// </summary>
        public static ConfigEntry<KeyCode> ToggleKey, CycleKey;
        public static ConfigEntry<bool> ProbeOn, CourseLooksOn, ScreenshotOn, StatusOn;
        /// <summary>
        /// Float rows in this group all go through F, so each one has a clamp range set in Bind.
        /// </summary>
        public static ConfigEntry<float> BenchSeconds, ScreenshotScale, StatusSeconds;
        public static ConfigEntry<string> ScreenshotFolder;

        /// <summary>
        /// Quality rows. Most features come as a bool switch plus one or more value rows, and the
        /// switch and its values are separate entries.
        /// </summary>
        public static ConfigEntry<bool> RenderScaleOn;
        public static ConfigEntry<float> RenderScale;
        public static ConfigEntry<bool> AaOn;
        public static ConfigEntry<AaChoice> Aa;
        /// <summary>
        /// FxQuality is shared by three rows (SMAA quality, god rays quality and reflections
        /// quality), so changing that enum changes the choices offered by all three.
        /// </summary>
        public static ConfigEntry<FxQuality> AaQ;
        public static ConfigEntry<bool> AnisoOn;
        /// <summary>
        /// Limited to 2, 4, 8 or 16 by IL rather than by a range, so values between the steps, such
        /// as 6, are not accepted as they are.
        /// </summary>
        public static ConfigEntry<int> AnisoLevel;
        public static ConfigEntry<QueuedFramesMode> QueuedFrames;
        public static ConfigEntry<UpscalerChoice> Upscaler;
        public static ConfigEntry<float> FsrSharpness;
        public static ConfigEntry<bool> Fsr3Probe, Fsr3Debug;
        public static ConfigEntry<Fsr3Mode> Fsr3ProbeMode;
        /// <summary>
        /// Kept as text so it can hold either a word or a pair of numbers. Nothing in this class
        /// parses or checks it.
        /// </summary>
        public static ConfigEntry<string> Fsr3MotionScale;
        public static ConfigEntry<bool> FlyoverOn;
        public static ConfigEntry<bool> LodOn;
        public static ConfigEntry<float> LodMul;
        public static ConfigEntry<bool> ShadowOn;
        /// <summary>
        /// List-limited like AnisoLevel, to powers of two from 512 to 8192.
        /// </summary>
        public static ConfigEntry<int> ShadowRes;
        public static ConfigEntry<float> ShadowDist;
        public static ConfigEntry<bool> AoOn;
        public static ConfigEntry<float> AoIntensity;
        public static ConfigEntry<AoQuality> AoQ;

        public static ConfigEntry<bool> GradeOn;
        /// <summary>
        /// Grading deltas with ranges centred on zero, so 0 is the neutral default for each.
        /// PostExposure is the exception: its range ends at zero.
        /// </summary>
        public static ConfigEntry<float> Contrast, Saturation, PostExposure, Temperature, Tint;
        public static ConfigEntry<float> BloomIntensity, BloomScatter, VignetteIntensity;
        public static ConfigEntry<bool> BloomHq;

        public static ConfigEntry<bool> SunSkyOn;
        public static ConfigEntry<float> SunIntensity, AmbientScale;
        /// <summary>
        /// Colour rows are bound through Co with no range. A file value with a channel above 1 is
        /// therefore stored as given, and any limit on channels has to be applied by the code that
        /// reads it.
        /// </summary>
        public static ConfigEntry<Color> SunColor, SkyTint;

        public static ConfigEntry<bool> ToonOn;
        public static ConfigEntry<float> ToonShade, ToonSpecular;

        public static ConfigEntry<bool> GrassDensOn;
        /// <summary>
        /// The range starts at 1.0, so BepInEx clamps a stored 0.7 up to 1.0 instead of keeping a
        /// thinner density.
        /// </summary>
        public static ConfigEntry<float> GrassDens;
        public static ConfigEntry<bool> TerrainDetailOn;
        public static ConfigEntry<bool> GrassHeightOn;
        public static ConfigEntry<float> GrassRoughHeight;
        /// <summary>
        /// Free comma-separated text. Splitting it and matching words against layer names is not
        /// done in this class.
        /// </summary>
        public static ConfigEntry<string> GrassRoughWords;
        public static ConfigEntry<bool> GrassDistOn;
        public static ConfigEntry<float> GrassDist, GrassFadeEnd;

        public static ConfigEntry<bool> HazeOn;
        public static ConfigEntry<float> HazeStart, HazeEnd, HazeAlpha, HazeTintStrength;
        public static ConfigEntry<Color> HazeTint;

        public static ConfigEntry<bool> WaterOn;
        /// <summary>
        /// Two allowlist strings in a "name=values;name=values" shape. They are stored raw, with no
        /// parsing or checking here.
        /// </summary>
        public static ConfigEntry<string> WaterColors, WaterFloats;

        public static ConfigEntry<bool> OutlineOn;
        public static ConfigEntry<float> OutlineStrength, OutlineWidth, OutlineFadeEnd;
        public static ConfigEntry<bool> OutlineCreases;

        public static ConfigEntry<bool> RaysOn;
        public static ConfigEntry<float> RaysIntensity;
        public static ConfigEntry<FxQuality> RaysQ;

        public static ConfigEntry<bool> TodOn;
        /// <summary>
        /// Holds the TodMode enum. The field is named TodModeCfg because the name TodMode is
        /// already taken by that type.
        /// </summary>
        public static ConfigEntry<TodMode> TodModeCfg;
        public static ConfigEntry<TodPreset> TodStart;
        /// <summary>
        /// Bind uses TodSeconds as the blend time when the preset changes, and TodHoleSeconds as
        /// the length of the dynamic day. The names alone do not tell which is which.
        /// </summary>
        public static ConfigEntry<float> TodSeconds, TodHoleSeconds;
        public static ConfigEntry<bool> EffLightsOn, LightningOn;
        public static ConfigEntry<float> EffLightsStrength;
        public static ConfigEntry<bool> CityOn;
        public static ConfigEntry<float> CityStrength;
        public static ConfigEntry<bool> BallGlowOn;
        public static ConfigEntry<float> BallGlowStrength;
        public static ConfigEntry<bool> WindFollowOn;
        public static ConfigEntry<bool> BallTrailOn;
        public static ConfigEntry<bool> FpHeadBob, FpBodyOn, FpFovOn;
        public static ConfigEntry<float> BallTrailSeconds, BallTrailWidth, BallTrailOpacity;
        public static ConfigEntry<float> HeadBobAmount, FpFov;
        /// <summary>
        /// The haze ceiling is declared here, away from the other haze fields, but Bind places it
        /// in the lighting section beside them.
        /// </summary>
        public static ConfigEntry<float> HazeMaxEnd;
        public static ConfigEntry<float> NightStars, RichSunset;
        public static ConfigEntry<DynEnd> TodDynamicEnd;

        public static ConfigEntry<bool> CloudOn;
        public static ConfigEntry<bool> WaterFxOn;
        public static ConfigEntry<float> CloudStrength, CloudScale, CloudSpeed;
        public static ConfigEntry<float> WaterGlint, WaterFoam, WaterFoamWidth;
        public static ConfigEntry<bool> AoGrassOn;
        public static ConfigEntry<bool> SsrOn;
        public static ConfigEntry<float> SsrStrength, SsrDistance;
        public static ConfigEntry<FxQuality> SsrQ;
        /// <summary>
        /// Reflection word list, stored as raw text like the rough-layer word list.
        /// </summary>
        public static ConfigEntry<string> SsrWords;

        public static ConfigEntry<bool> WeatherOn;
        /// <summary>
        /// Only the start-up weather kind is stored. The description says the cycled choice lives
        /// in memory, so this row is not rewritten by cycling.
        /// </summary>
        public static ConfigEntry<WeatherKind> WeatherStart;
        public static ConfigEntry<float> WeatherIntensity, WeatherOvercast;
        public static ConfigEntry<bool> FlareOn;
        public static ConfigEntry<float> FlareStrength;

        public static ConfigEntry<bool> TiltOn;
        public static ConfigEntry<float> TiltStrength;
        public static ConfigEntry<bool> FirstPersonOn;
        /// <summary>
        /// A second key row bound directly, in the camera section. Its modifiers pick among three
        /// actions, but only the plain KeyCode is stored.
        /// </summary>
        public static ConfigEntry<KeyCode> FirstPersonKey;
        public static ConfigEntry<bool> PhotoModeOn, PhotoAfterHole;
        public static ConfigEntry<KeyCode> PhotoKey;
        public static ConfigEntry<bool> PhotoDofOn;
        public static ConfigEntry<float> PhotoDofStrength, PhotoFocusDistance;

        public static ConfigEntry<bool> FiltersOn;
        public static ConfigEntry<string> FilterStart;
        public static ConfigEntry<float> FilterStrength;

        public static ConfigEntry<bool> HudOn;
        /// <summary>
        /// One scale row per screen panel, filled by Bind in the fixed order of its name list.
        /// Index 0 is HoleProgressBarScale, index 3 is ScoreboardScale and index 6 is
        /// RestartPromptScale. The array is created with length 7 when the type loads, and its
        /// elements stay null until Bind runs. Readers index it by position, so the order of the
        /// names in Bind fixes what each index means.
        /// </summary>
        public static readonly ConfigEntry<float>[] HudSizes = new ConfigEntry<float>[7];

        /// <summary>
        /// Binds a bool row under section sec and key key with default def. It attaches a plain
        /// description and no acceptable-value limit.
        /// </summary>
        private static ConfigEntry<bool> Tg(ConfigFile c, string sec, string key, bool def, string desc)
        {
            return c.Bind(new ConfigDefinition(sec, key), def, new ConfigDescription(desc));
        }

        /// <summary>
        /// Binds a string row with no limit, so whatever text the file holds is kept as it is.
        /// </summary>
        private static ConfigEntry<string> Tx(ConfigFile c, string sec, string key, string def, string desc)
        {
            return c.Bind(new ConfigDefinition(sec, key), def, new ConfigDescription(desc));
        }

        /// <summary>
        /// Binds a UnityEngine.Color row with a plain description. No range is attached, so
        /// channels are not clamped at this level.
        /// </summary>
        private static ConfigEntry<Color> Co(ConfigFile c, string sec, string key, Color def, string desc)
        {
            return c.Bind(new ConfigDefinition(sec, key), def, new ConfigDescription(desc));
        }

        /// <summary>
        /// Binds a float row limited by an AcceptableValueRange from lo to hi. BepInEx clamps a
        /// value outside that range when it is set or loaded. For example, a file entry of 3.0 for
        /// RenderScale (range 0.5 to 2) is read as 2.0. Every default passed to F in this class
        /// lies inside its own range.
        /// </summary>
        private static ConfigEntry<float> F(ConfigFile c, string sec, string key, float def, string desc, float lo, float hi)
        {
            return c.Bind(new ConfigDefinition(sec, key), def,
                new ConfigDescription(desc, new AcceptableValueRange<float>(lo, hi)));
        }

        /// <summary>
        /// Binds an int row limited to the values in allowed through AcceptableValueList. The
        /// params array lets each call site list its choices inline. Both call sites pass a default
        /// that is one of the listed values.
        /// </summary>
        private static ConfigEntry<int> IL(ConfigFile c, string sec, string key, int def, string desc, params int[] allowed)
        {
            return c.Bind(new ConfigDefinition(sec, key), def, new ConfigDescription(desc, new AcceptableValueList<int>(allowed)));
        }

        /// <summary>
        /// Binds an enum row. The struct, System.Enum constraint lets only enum types through at
        /// compile time, and no acceptable-value limit is attached.
        /// </summary>
        private static ConfigEntry<T> E<T>(ConfigFile c, string sec, string key, T def, string desc) where T : struct, System.Enum
        {
            return c.Bind(new ConfigDefinition(sec, key), def, new ConfigDescription(desc));
        }

        /// <summary>
        /// Registers every row in the file and stores each returned entry in its static field.
        /// Every field declared above is assigned here. It must run before any other code reads an
        /// entry. The wrapper chosen for each row decides the limit that row gets: range, list or
        /// none.
        /// </summary>
        public static void Bind(ConfigFile c)
        {
            // File is set before any row is bound, so it is already available while the rows are
            // registered.
            File = c;
            // F4 by default. The description says modifiers are ignored, but this row itself
            // stores only the key.
            ToggleKey = c.Bind(new ConfigDefinition(S0, "ToggleKey"), KeyCode.F4,
                new ConfigDescription("Key that switches every SBG Visuals feature on or off (None disables the key). Off puts back every stock value. Needs no modifier: Shift, Ctrl or Alt with it do nothing."));
            // One key drives three cycles, which are told apart by the modifier held. The row
            // stores only the KeyCode, with F10 as the default.
            CycleKey = c.Bind(new ConfigDefinition(S0, "CycleKey"), KeyCode.F10,
                new ConfigDescription("F10 = next time of day (Dynamic, each preset, the course's own look), Shift+F10 = next weather, Ctrl+F10 = next filter. None disables all three. Any key press with Alt held is ignored. The choice lives in memory only; the config gives the start value."));
            // On by default. The description caps the reports at 12 courses per session.
            ProbeOn = Tg(c, S0, "ProbeEnabled", true,
                "Log one report (and write it to BepInEx/config/SBGVisuals/probe/<course>.txt) of render settings, grass, sky, fog, canvases, local player renderers, material names and water shaders the first time each course is loaded (at most 12 per session). For tuning: turn off once the settings are known.");
            CourseLooksOn = Tg(c, S0, "PerCourseLooksEnabled", true,
                "Remember the time of day, weather and filter you pick (F10, Shift+F10, Ctrl+F10) for each course and bring them back when a hole of that course starts. Kept in BepInEx/config/SBGVisuals/course-looks.txt (read once at start-up, saved in the background).");
            // Range 2 to 30 seconds. By the description's rule of dropping the first second of
            // each step, the 2 s floor still leaves 1 s measured, and the 5 s default leaves 4 s.
            BenchSeconds = F(c, S0, "BenchSecondsPerStep", 5f,
                "Seconds each step of the FPS test measures (Ctrl + the first-person key, or Graphics > SBG Visuals > Measure FPS). The first second of every step is thrown away. The result goes to BepInEx/config/SBGVisuals/bench.", 2f, 30f);

            RenderScaleOn = Tg(c, S1, "RenderScaleEnabled", true, "Supersampling through the URP render scale.");
            // Range 0.5 to 2 with a default of 1.5. Render scale multiplies each axis, so
            // 2560x1440 renders at 3840x2160, which is 2.25 times the pixels.
            RenderScale = F(c, S1, "RenderScale", 1.5f,
                "Render resolution multiplier, 0.5 to 2.0. 1.0 changes nothing. Above 1.0 costs a lot of GPU.", 0.5f, 2f);
            AaOn = Tg(c, S1, "AntiAliasingEnabled", true, "Post-process anti-aliasing on the main camera.");
            // The default is SMAA, the one mode the description says works in this build.
            Aa = E(c, S1, "AntiAliasingMode", AaChoice.SMAA,
                "Off, FXAA, SMAA or TAA. In this build the FXAA and STP shaders are stripped, so SMAA is the one that works. TAA is ignored by URP while MSAA is on.");
            AaQ = E(c, S1, "SmaaQuality", FxQuality.High, "SMAA quality: Low, Medium or High.");
            // The Upscaler defaults to Game, the value the description names as the only one the
            // FSR3 probe runs with.
            Upscaler = E(c, S1, "Upscaler", UpscalerChoice.Game,
                "How the scaled render reaches the screen: Game = the game's own, Linear, FSR1, STP or FSR3.");
            FsrSharpness = F(c, S1, "FsrSharpness", 0.5f, "Sharpening for FSR1 and FSR3, 0 to 1.", 0f, 1f);
            // Off by default. The probe's mode, motion scale and debug rows below only matter when
            // it is on.
            Fsr3Probe = Tg(c, S1, "Fsr3Probe", false, "Developer test passes that check the jitter, the motion vectors and the frame (see Fsr3ProbeMode). The probe and FSR3 are mutually exclusive: it runs with Upscaler = Game, never beside FSR3.");
            Fsr3ProbeMode = E(c, S1, "Fsr3ProbeMode", Fsr3Mode.AfterPost, "Where the FSR3 test passes run: AfterPost, BeforePost, BeforePostAfterPass or MotionView.");
            Fsr3MotionScale = Tx(c, S1, "Fsr3MotionScale", "auto", "Motion vector scale for FSR3: auto, or two factors such as -1,-1.");
            Fsr3Debug = Tg(c, S1, "Fsr3DebugLog", false, "Log FSR3 inputs and outputs once a second.");
            AnisoOn = Tg(c, S1, "AnisotropicEnabled", true, "Force anisotropic filtering.");
            // The default of 16 is the highest of the allowed levels.
            AnisoLevel = IL(c, S1, "AnisotropicLevel", 16, "Anisotropic filtering level.", 2, 4, 8, 16);
            FlyoverOn = Tg(c, S1, "MaxDistanceInFlyover", true,
                "During the hole flyover at the start of a hole, the grass, LOD bias and shadow distance use their farthest sensible values (never below your normal settings); your normal values return when the tee-off countdown starts. Only affects features that are switched on.");
            // GameDefault leaves the driver queue alone. One, Two and Three are the explicit
            // choices.
            QueuedFrames = E(c, S1, "LowLatencyQueuedFrames", QueuedFramesMode.GameDefault,
                "Low-latency mode. GameDefault = the game's own value. One, Two or Three = how many frames the graphics driver may queue ahead of the screen. Fewer can lower input delay and can cost some smoothness or FPS when the graphics card is the limit. Only on your own client.");
            LodOn = Tg(c, S1, "LodBiasEnabled", true,
                "Multiply the game's LOD bias (higher = detailed models stay in use farther away).");
            LodMul = F(c, S1, "LodBiasMultiplier", 2f,
                "Multiplier on the game's own LOD bias, 0.5 to 4. 1.0 changes nothing.", 0.5f, 4f);
            ShadowOn = Tg(c, S1, "ShadowsEnabled", true,
                "Sharper, longer sun shadows. Does nothing while shadows are off in the game menu. Never goes below the game's own values.");
            // The default of 8192 is the top of the list. An 8192 map holds 64 times the texels of
            // a 1024 map (8192² / 1024² = 64).
            ShadowRes = IL(c, S1, "ShadowResolution", 8192, "Shadow map size in pixels (never below the game's own).", 512, 1024, 2048, 4096, 8192);
            // Range 20 to 500 metres. A stored 600 is clamped to 500.
            ShadowDist = F(c, S1, "ShadowDistance", 200f, "Shadow distance in metres (never nearer than the game's own).", 20f, 500f);
            AoOn = Tg(c, S1, "AmbientOcclusionEnabled", true,
                "HTrace ambient occlusion: soft contact shadows in corners and under objects.");
            AoIntensity = F(c, S1, "AmbientOcclusionIntensity", 0.5f,
                "Strength of the occlusion, 0 to 1.", 0f, 1f);
            // The default is Medium. The resolution steps in the description are fractions of the
            // already scaled render. At RenderScale 1.5 on 2560x1440 the scaled render is
            // 3840x2160, so Medium works at 1920x1080.
            AoQ = E(c, S1, "AmbientOcclusionQuality", AoQuality.Medium,
                "Low = quarter resolution, Medium = half resolution (of the scaled render), High = full resolution (about 2.5 ms more than Medium at 1440p, looks the same).");
            // On by default. The description makes it depend on AoOn as well.
            AoGrassOn = Tg(c, S1, "AoGrassExclusionEnabled", true,
                "Keep the ambient occlusion off the grass (draws the scene depth without grass for the AO pass). Only active while ambient occlusion is on. It switches itself off with one log line if the AO feature's pass layout is not as expected.");

            // The density switch and its multiplier are separate rows. The multiplier only matters
            // while the switch is on.
            GrassDensOn = Tg(c, S2, "GrassDensityEnabled", true, "Grass blade density. Applied when the grass rings are rebuilt (live).");
            GrassDens = F(c, S2, "GrassDensity", 1f,
                "Blade density multiplier, 1.0 to 2.0 (never thinner than the game's own grass). 1.0 changes nothing.", 1f, 2f);
            GrassDistOn = Tg(c, S2, "GrassDistanceEnabled", true,
                "Grass draw distance with a gradual fade-out: extra rings of thinner and thicker-bladed grass beyond the game's own 48 m. Always clamped so the game's grass arrays cannot overflow.");
            // Range 1 to 3. With the 48 m base given in the description, 3 would put the game's
            // own rings out to 144 m.
            GrassDist = F(c, S2, "GrassDistanceScale", 1f,
                "Scales the game's own three grass rings, 1.0 to 3. 1.0 = the game's own distance (48 m); the gradual fade-out below comes on top.", 1f, 3f);
            // Range 40 to 160. The low end lies below the 48 m base named in the description,
            // where the fade adds nothing, so small values are accepted and act as no change.
            GrassFadeEnd = F(c, S2, "GrassFadeOutDistance", 110f,
                "Metres where the gradual grass fade-out ends (rings of falling density start at the end of the game's own rings). Values below the game's own distance add nothing. Far rings are limited by the safe tile count.", 40f, 160f);
            TerrainDetailOn = Tg(c, S2, "SandSnowDetailEnabled", true,
                "Wind ripples on sand and soft drifts on snow (surface lighting detail only; colours stay the game's own). No cost per frame.");
            GrassHeightOn = Tg(c, S2, "RoughHeightEnabled", true,
                "Taller grass on the rough (darker) terrain layers, the fairway and green stay as they are. Never shorter than the game's own grass.");
            // The lower bound of 1.0 is the clamp that keeps rough grass from being set shorter
            // than stock. A stored 0.8 becomes 1.0.
            GrassRoughHeight = F(c, S2, "RoughHeightMultiplier", 1.4f,
                "Height multiplier for the rough layers, 1.0 to 2.5 (1.0 changes nothing, below 1.0 is not allowed).", 1f, 2.5f);
            // The default list holds six words. Whole-word matching and the excluded names are
            // described in the row text.
            GrassRoughWords = Tx(c, S2, "RoughLayerWords", "rough, wild, long, dark, deep, heavy",
                "Words (comma separated, whole words) that mark a terrain layer name as rough. A name with green, fairway, tee, fringe, sand or bunker never counts. When no layer name matches, the terrain's tallest layer is the rough (if the layers differ in height). The log lists every terrain's layers when the grass is first seen.");

            // On by default. The darkening limits it describes are partly backed here by ranges
            // such as SunIntensity and AmbientScale (up to 1) and PostExposure (up to 0).
            TodOn = Tg(c, S3, "TimeOfDayEnabled", true,
                "Time of day. Can only darken: sun and ambient factors are at most 1, exposure at most 0, and the sun light never gets lower than 30 degrees (or the course's own, if lower), so shadows are never longer than stock allows.");
            TodModeCfg = E(c, S3, "TimeOfDayMode", TodMode.Dynamic,
                "Dynamic = every hole starts in the morning and moves through noon, afternoon and golden hour to sunset as the hole goes on. Fixed = the preset below. F10 cycles Dynamic, each preset, the course's own look.");
            TodStart = E(c, S3, "TimeOfDayFixedPreset", TodPreset.CoursesOwn,
                "Preset used when the mode is Fixed (and the first F10 step after Dynamic). Course's own changes nothing.");
            // The default of 0 is inside the range and selects the automatic length. For a par 4
            // hole that is 4 x 30 = 120 s by the description's rule.
            TodHoleSeconds = F(c, S3, "TimeOfDayHoleSeconds", 0f,
                "Length of the dynamic day in seconds, counted from tee-off. 0 = the hole's par x 30 s (the game's own max-time-based-on-par rule), or 240 s when the par is unknown. Max 3600.", 0f, 3600f);
            // The 0.1 floor keeps the blend time above zero. A stored 0 is clamped to 0.1.
            TodSeconds = F(c, S3, "TimeOfDayTransitionSeconds", 3f,
                "Blend time when the preset or mode changes, 0.1 to 30.", 0.1f, 30f);
            // The default is Dusk. Sunset is the other DynEnd choice named in the description.
            TodDynamicEnd = E(c, S3, "TimeOfDayDynamicEnd", DynEnd.Dusk,
                "Where the Dynamic day ends. Sunset = it stays at sunset when the hole's time is up. Dusk = it goes on for another quarter of the day into blue hour with stars. Both only ever darken.");
            NightStars = F(c, S3, "NightStarsStrength", 1f,
                "How strongly the stars show at dusk, 0 to 1. Needs a sky material with a stars property (otherwise the sky is just dark).", 0f, 1f);
            RichSunset = F(c, S3, "RichSunsetStrength", 1f,
                "Richer golden hour and sunset sky: warmer horizon and a stronger sun glow on the sky dome only (never the scene's light), 0 to 1. 0 = the plain sky colours.", 0f, 1f);
            SunSkyOn = Tg(c, S3, "SunSkyEnabled", true, "Sun, sky and ambient multipliers. All 1.0 / white changes nothing.");
            // The upper bound of 1 is the config-level limit behind "only darkens": a file value
            // of 1.5 is clamped to 1.
            SunIntensity = F(c, S3, "SunIntensity", 1f, "Multiplier on the sun light intensity, 0 to 1. The mod only ever darkens.", 0f, 1f);
            SunColor = Co(c, S3, "SunColor", Color.white, "Multiplier on the sun colour (each channel is only ever lowered).");
            SkyTint = Co(c, S3, "SkyTint", Color.white, "Multiplier on the sky and horizon colours.");
            // Same 0 to 1 range as SunIntensity, so the ambient probe can only be scaled down.
            AmbientScale = F(c, S3, "AmbientScale", 1f, "Multiplier on the ambient light probe, 0 to 1. The mod only ever darkens.", 0f, 1f);
            HazeOn = Tg(c, S3, "HazeEnabled", true, "Horizon haze through the course's own fog values. It can only get thicker or nearer than the course value, never thinner.");
            // Both scales end at 1, so the fog can only be pulled nearer. At the 0.9 default, a
            // course fog end of 500 m becomes 450 m.
            HazeStart = F(c, S3, "HazeStartScale", 0.9f, "Fog start distance multiplier, 0.3 to 1.0.", 0.3f, 1f);
            HazeEnd = F(c, S3, "HazeEndScale", 0.9f, "Fog end distance multiplier, 0.3 to 1.0.", 0.3f, 1f);
            HazeAlpha = F(c, S3, "HazeAlphaBoost", 0.05f, "Added to the fog colour alpha, 0 to 0.5.", 0f, 0.5f);
            HazeTint = Co(c, S3, "HazeTint", Color.white, "Colour the haze is pulled toward.");
            HazeTintStrength = F(c, S3, "HazeTintStrength", 0f, "0 keeps the course's own (biome) colour, 1 uses the tint.", 0f, 1f);
            // Range 150 to 5000 metres. The top value means no ceiling, and the default of 900
            // sits well inside.
            HazeMaxEnd = F(c, S3, "HazeMaxEndDistance", 900f,
                "Ceiling for where the haze is gone, metres, 150 to 5000 (5000 = no ceiling). Courses without their own fog override get haze from the scene fog values; the ceiling keeps a far, grey scene fog from doing nothing. Never farther than the course value.", 150f, 5000f);
            EffLightsOn = Tg(c, S3, "EffectLightsEnabled", true,
                "Short point lights from explosions, muzzle flashes, rocket and freeze-bomb trails and Thunderstorm strikes (up to 8, no shadows). Needs the game's \"dynamic lighting\" option. Adds nothing on a dark hole while time of day is the course's own; fades with fog; off while you are in a hazard and while any player is stealthed.");
            // Range 0 to 2. This is one of the few strengths above 1, shared with
            // CityNightStrength.
            EffLightsStrength = F(c, S3, "EffectLightsStrength", 0.5f, "Brightness of effect lights, 0 to 2.", 0f, 2f);
            LightningOn = Tg(c, S3, "EffectLightsLightning", true, "Also light Thunderstorm strikes.");
            CityOn = Tg(c, S3, "CityNightEnabled", true,
                "Lit windows, vehicle lights and lampposts on city holes. Scaled by how much light time of day took away, so it does nothing while time of day is the course's own.");
            CityStrength = F(c, S3, "CityNightStrength", 1f, "Brightness of the city lights, 0 to 2.", 0f, 2f);
            BallGlowOn = Tg(c, S3, "BallGlowEnabled", true, "Soft glow on YOUR OWN ball only, never above the light time of day took away, and never on other players' balls.");
            BallGlowStrength = F(c, S3, "BallGlowStrength", 0.6f, "Glow strength, 0 to 1.", 0f, 1f);

            GradeOn = Tg(c, S4, "GradingEnabled", true, "Colour grading: the course's own value plus the deltas below. A delta of 0 leaves that value alone.");
            // The defaults of +5 contrast and +8 saturation are the only non-zero grading deltas,
            // so grading changes the look even before the user edits anything.
            Contrast = F(c, S4, "ContrastDelta", 5f, "Added to the course's contrast, -100 to 100.", -100f, 100f);
            Saturation = F(c, S4, "SaturationDelta", 8f, "Added to the course's saturation, -100 to 100.", -100f, 100f);
            // The range -5 to 0 puts the neutral default at the upper limit. A stored +1 is
            // clamped to 0, so this row cannot brighten.
            PostExposure = F(c, S4, "PostExposureDelta", 0f,
                "In stops, -5 to 0. The mod only ever darkens, so values above 0 are not allowed.", -5f, 0f);
            Temperature = F(c, S4, "TemperatureDelta", 0f, "-100 (cool) to 100 (warm).", -100f, 100f);
            Tint = F(c, S4, "TintDelta", 0f, "-100 (green) to 100 (magenta).", -100f, 100f);
            BloomIntensity = F(c, S4, "BloomIntensityDelta", 0f, "Added to the course's bloom intensity, -10 to 10.", -10f, 10f);
            BloomScatter = F(c, S4, "BloomScatterDelta", 0f, "Added to the bloom scatter, -1 to 1.", -1f, 1f);
            BloomHq = Tg(c, S4, "BloomHighQualityFiltering", true, "High-quality bloom filtering (smoother glow).");
            VignetteIntensity = F(c, S4, "VignetteIntensityDelta", 0f, "Added to the course's vignette, -1 to 1.", -1f, 1f);
            FiltersOn = Tg(c, S4, "FiltersEnabled", true,
                "Photo filters on Ctrl+F10: built-in looks, then .cube files from BepInEx/config/SBGVisuals/luts (read once at start-up, first 32 files, 8 MB each). Every filter is scaled so it cannot lift shadows by more than 0.05 or get steeper than 1.6. Off in hazards.");
            // Held as text rather than as an enum, because its valid values include .cube file
            // names that are not known when binding.
            FilterStart = Tx(c, S4, "FilterStart", "None",
                "Filter at start-up (\"None\", a built-in look, or a .cube file name without extension).");
            FilterStrength = F(c, S4, "FilterStrength", 1f, "0 to 1, before the safety scale above.", 0f, 1f);

            // The toon rows sit in the colour section. Their scales run 0 to 3, so 1.0 is neutral
            // and lies inside the range.
            ToonOn = Tg(c, S4, "ToonMaterialEnabled", true,
                "Tweak the toon shader's shade and specular colours (only does something when a scale below is not 1.0).");
            ToonShade = F(c, S4, "ToonShadeScale", 1f, "Multiplier on the toon shade colours, 0 to 3. 1.0 changes nothing.", 0f, 3f);
            ToonSpecular = F(c, S4, "ToonSpecularScale", 1f, "Multiplier on the toon specular colour, 0 to 3. 1.0 changes nothing.", 0f, 3f);

            OutlineOn = Tg(c, S5, "OutlinesEnabled", true, "Thin dark depth-edge lines. Fades with distance and with the course fog; off in water and fog hazards.");
            OutlineStrength = F(c, S5, "OutlinesStrength", 0.7f, "Line opacity, 0 to 1.", 0f, 1f);
            OutlineWidth = F(c, S5, "OutlinesWidthPixels", 1.5f, "Line width in pixels, 0.5 to 3.", 0.5f, 3f);
            // Range 10 to 400 metres. At the 120 m default the lines start fading at 40 m, a third
            // of it, as the description gives.
            OutlineFadeEnd = F(c, S5, "OutlinesFadeDistance", 120f,
                "Lines are gone beyond this many metres (they start fading at a third of it), 10 to 400.", 10f, 400f);
            OutlineCreases = Tg(c, S5, "OutlinesCreases", true,
                "Also draw lines on sharp inside corners (normals rebuilt from depth). Turn off if grass looks noisy.");
            RaysOn = Tg(c, S5, "GodRaysEnabled", true,
                "Light shafts from the sun. Half resolution, off when the sun is behind the camera.");
            RaysIntensity = F(c, S5, "GodRaysIntensity", 0.5f, "Shaft brightness, 0 to 1.", 0f, 1f);
            // Uses the shared FxQuality enum. The description maps Low, Medium and High to 16, 24
            // and 32 samples.
            RaysQ = E(c, S5, "GodRaysQuality", FxQuality.High, "Samples per pixel: Low 16, Medium 24, High 32.");
            SsrOn = Tg(c, S5, "ReflectionsEnabled", true,
                "Screen-space reflections, only on surfaces whose material or shader name matches the word list below (ice, glass, metal...). Half resolution, never on water. Stays off if no matching surface is found.");
            SsrStrength = F(c, S5, "ReflectionsStrength", 0.5f, "Reflection opacity, 0 to 1.", 0f, 1f);
            SsrDistance = F(c, S5, "ReflectionsDistance", 40f, "How far a reflected ray travels, metres, 5 to 100.", 5f, 100f);
            // Uses the shared FxQuality enum again, here mapped to 8, 16 and 24 ray steps.
            SsrQ = E(c, S5, "ReflectionsQuality", FxQuality.High, "Ray steps: Low 8, Medium 16, High 24.");
            // The default holds ten words. Matching ignores case by the description, and water
            // words always win over this list.
            SsrWords = Tx(c, S5, "ReflectionsMaterialWords",
                "ice, glass, window, metal, chrome, mirror, marble, polished, puddle, wet",
                "Words (comma separated, whole words, case does not matter) that mark a material or shader name as reflective. A name with any water word (water, ocean, sea, lake...) is never reflective, whatever this says. The probe log lists the game's material names to pick from.");
            CloudOn = Tg(c, S5, "CloudShadowsEnabled", true,
                "Soft cloud shadows drifting over the ground. Only ever darkens (never brighter than the scene), fades out with a low or dark sun, never on the sky, off in hazards and while a player is stealthed, fades with the course fog.");
            // Capped at 0.4. By the description's rule a pixel keeps at least 1 - 0.4 = 60 % of
            // itself, and the 0.25 default keeps 75 %.
            CloudStrength = F(c, S5, "CloudShadowStrength", 0.25f, "How dark the shadows get, 0 to 0.4 (0.4 is the most: a pixel is never darker than 60 % of itself).", 0f, 0.4f);
            CloudScale = F(c, S5, "CloudShadowScale", 120f, "Size of one cloud patch in metres, 40 to 400.", 40f, 400f);
            // Range 0 to 10 m/s. At the 120 m default patch size and 3 m/s, a patch drifts its own
            // width in 40 s.
            CloudSpeed = F(c, S5, "CloudShadowSpeed", 3f, "Drift speed in metres per second, 0 to 10. With WindFollowEnabled on, the clouds also follow the game's own wind (this speed at the top wind speed).", 0f, 10f);
            FlareOn = Tg(c, S5, "LensFlareEnabled", true,
                "Soft lens flare toward a low sun that is on screen. Off in hazards.");
            FlareStrength = F(c, S5, "LensFlareIntensity", 0.5f, "0 to 1. Only shows with a low sun (none from 40 degrees up).", 0f, 1f);

            TiltOn = Tg(c, S6, "TiltShiftEnabled", true,
                "Miniature blur on the hole overview flyover only. Blur removes detail, it adds none.");
            TiltStrength = F(c, S6, "TiltShiftStrength", 0.5f, "0 to 4. Higher = more blur.", 0f, 4f);
            FirstPersonOn = Tg(c, S6, "FirstPersonEnabled", true,
                "First person key: switches to the game's own first-person camera (the one item aiming uses) while walking. Starts off each session. Swings, golf carts, spectating and the hole fly-over use the normal camera; first person comes back 2 s after a swing.");
            // F6 by default. Shift and Ctrl with this key pick screenshot and FPS test, so three
            // actions share one stored key.
            FirstPersonKey = c.Bind(new ConfigDefinition(S6, "FirstPersonKey"), KeyCode.F6,
                new ConfigDescription("Key that switches first person on or off (None disables it). Shift + this key = screenshot, Ctrl + this key = FPS test. Any key press with Alt held is ignored."));
            ScreenshotOn = Tg(c, S6, "ScreenshotEnabled", true,
                "Shift + the first-person key saves a PNG of what the game camera sees (no screen panels), also used by the comparison set. Refused while you are flash-blinded. Needs the URP single-camera render request; if it is missing the screenshot switches itself off with one log line.");
            // The range starts at 1, so this row never makes a picture smaller than the screen.
            ScreenshotScale = F(c, S6, "ScreenshotScale", 1f,
                "Picture size relative to the screen, 1 to 2.", 1f, 2f);
            ScreenshotFolder = Tx(c, S6, "ScreenshotFolder", "",
                "Folder for screenshots. Empty = Pictures\\Super Battle Golf. Comparison sets go to BepInEx/config/SBGVisuals/screenshots.");
            FpHeadBob = Tg(c, S6, "FirstPersonHeadBob", true,
                "A small up-and-down head bob while you walk in first person (3 cm at most). Zero while any item is equipped, so aiming never moves.");
            // Range 0 to 1. The description caps the bob at 3 cm.
            HeadBobAmount = F(c, S6, "HeadBobAmount", 0.5f, "Head bob strength, 0 to 1.", 0f, 1f);
            FpBodyOn = Tg(c, S6, "FirstPersonBodyVisible", true,
                "Show your own body, shoes and held items in first person (the head, hat and face stay hidden). Not while you are stealthed or hidden.");
            FpFovOn = Tg(c, S6, "FirstPersonFovEnabled", true,
                "Use the first-person view angle below in OUR first person only (never for item aiming). Also clears a leftover railgun zoom view angle.");
            // The default of 90 sits at the top of the range, so the default is already the widest
            // angle allowed.
            FpFov = F(c, S6, "FirstPersonFov", 90f, "Field of view in degrees, 45 to 90 (the game's own range).", 45f, 90f);
            // Off by default, one of the few features that starts off. PhotoAfterHole and PhotoKey
            // below add to it.
            PhotoModeOn = Tg(c, S6, "PhotoMode", false,
                "Photo mode: the game's own free camera (fly with the move keys, Space up, F down, Shift fast), only on the driving range, and, if PhotoModeAfterHole is on, after your own hole was scored in a free-for-all. Never during a hole you are still playing. Shift + the first-person key still saves a screenshot. Off by default.");
            PhotoAfterHole = Tg(c, S6, "PhotoModeAfterHole", false,
                "Also allow photo mode while you are spectating after you scored the hole (free-for-all only, never in Teams, never after an elimination).");
            // Defaults to KeyCode.None, unlike the other key rows, so photo mode has no key until
            // one is set.
            PhotoKey = c.Bind(new ConfigDefinition(S6, "PhotoKey"), KeyCode.None,
                new ConfigDescription("Key that switches photo mode on or off (None = no key, the default). Pick a key no other row uses. Any key press with Alt held is ignored."));
            PhotoDofOn = Tg(c, S6, "PhotoDofEnabled", true, "Background blur in photo mode only.");
            PhotoDofStrength = F(c, S6, "PhotoDofStrength", 0.8f, "0 to 4. Higher = more blur.", 0f, 4f);
            // Range 0 to 200 metres. The 0 default picks focus on the player instead of a fixed
            // distance.
            PhotoFocusDistance = F(c, S6, "PhotoDofFocusDistance", 0f,
                "Metres, 0 to 200. 0 focuses on your own player.", 0f, 200f);

            WaterOn = Tg(c, S7, "WaterLookEnabled", true,
                "Water surface look: only allowlisted colour and specular properties of materials whose shader name contains \"water\". Writes nothing while both lists below are empty.");
            // The default names one colour property with 1.3 on each of r, g and b.
            WaterColors = Tx(c, S7, "WaterColorFactors", "_SpecularColor=1.3,1.3,1.3",
                "Allowlist of colour properties, \"_Name=r,g,b;_Other=r,g,b\" (RGB multipliers, alpha is never touched). The default lifts the sun glint a little (skipped on a material without that property). More names: see the probe's water property dump.");
            WaterFloats = Tx(c, S7, "WaterFloatFactors", "",
                "Allowlist of float properties, \"_Name=factor;_Other=factor\". Names containing alpha, depth, clarity, refraction, foam, transparency and similar are always refused.");
            WaterFxOn = Tg(c, S7, "WaterFxEnabled", true,
                "Sun glints and shoreline foam on the hole's main water (water only, never on a fog sea). Glints only add light on the water surface and scale with the mod's own sun, none at night; foam comes from the terrain height map only. Off in hazards and while a player is stealthed. Needs sbgvisuals.bundle.");
            WaterGlint = F(c, S7, "WaterGlintStrength", 0.6f, "Sun glint brightness on the water, 0 to 1.", 0f, 1f);
            WaterFoam = F(c, S7, "WaterFoamStrength", 0.5f, "Shoreline foam brightness, 0 to 1.", 0f, 1f);
            WaterFoamWidth = F(c, S7, "WaterFoamWidth", 0.6f, "Foam band width as water depth next to the shore, metres, 0.1 to 2.", 0.1f, 2f);
            WeatherOn = Tg(c, S7, "WeatherEnabled", true,
                "Weather on Shift+F10 (Clear, Rain, Cartoon rain, Snow, Overcast). Particles follow the camera; the sky and sun grey a little (only darker, never brighter) and haze can only get nearer. Rain and snow lean with the game's wind (see WindFollowEnabled), straight down at no wind.");
            WeatherStart = E(c, S7, "WeatherStartKind", WeatherKind.Clear, "Weather at start-up. Clear = off.");
            // The 0.1 floor keeps some particles whenever weather is on. At the 0.6 default the
            // description's caps give at most 900 rain or 600 snow particles.
            WeatherIntensity = F(c, S7, "WeatherIntensity", 0.6f, "Particle amount, 0.1 to 1 (at most 1500 rain or 1000 snow particles).", 0.1f, 1f);
            WeatherOvercast = F(c, S7, "WeatherOvercastAmount", 1f, "How much the sky and sun grey under weather, 0 to 1.", 0f, 1f);
            WindFollowOn = Tg(c, S7, "WindFollowEnabled", true,
                "Rain and snow lean and drift with the game's own wind (read-only, the wind the game already shows with its particles and arrow), smoothed over a second. Off = a fixed slant.");
            BallTrailOn = Tg(c, S7, "BallTrailEnabled", true,
                "A short fading trail behind YOUR OWN ball while it flies or rolls fast. Never on other balls; off while your ball is hidden, while you are in a hazard and below the hazard surface.");
            // The three trail rows have narrower ranges than most: 0.2 to 1.5 s, 0.02 to 0.2 m and
            // an opacity of at most 0.8.
            BallTrailSeconds = F(c, S7, "BallTrailSeconds", 0.6f, "How long a trail point lasts, 0.2 to 1.5 seconds.", 0.2f, 1.5f);
            BallTrailWidth = F(c, S7, "BallTrailWidth", 0.08f, "Trail width in metres, 0.02 to 0.2.", 0.02f, 0.2f);
            BallTrailOpacity = F(c, S7, "BallTrailOpacity", 0.5f, "Trail opacity at the ball, 0 to 0.8.", 0f, 0.8f);

            StatusOn = Tg(c, S8, "StatusEnabled", true,
                "A small corner panel after any SBG Visuals key (time of day, weather, filter, first person, screenshot, tests): the changed line is highlighted, with the current choices below it.");
            // Range 1 to 10 seconds. A stored 0 is clamped to 1, so the panel always shows for
            // some time.
            StatusSeconds = F(c, S8, "StatusSeconds", 3f,
                "How long the panel stays, 1 to 10 seconds.", 1f, 10f);
            // The master switch for the seven scale rows built below.
            HudOn = Tg(c, S8, "HudEnabled", true,
                "Shrink or hide the 7 screen panels below. 1.0 = untouched. Never larger than the game's size. World-space markers and name tags are never touched.");
            // The seven names line up with the seven slots of HudSizes. Adding an eighth name
            // without enlarging the array would throw IndexOutOfRangeException at HudSizes[7]
            // during Bind.
            string[] nm = { "HoleProgressBar", "SwingPowerBar", "TextChat", "Scoreboard", "VoiceChatIndicators", "HoleInfo", "RestartPrompt" };
            // Each key is the panel name plus "Scale", so TextChat becomes TextChatScale at index
            // 2. All seven share one description, the 0 to 1 range and the default of 1.
            for (int i = 0; i < nm.Length; i++)
                HudSizes[i] = F(c, S8, nm[i] + "Scale", 1f, "0 (hidden) to 1.0 (stock size).", 0f, 1f);
        }
    }
}
