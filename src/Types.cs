using UnityEngine;

namespace SBGVisuals
{
    // The config's choice lists and the small value types the features share. Each enum's names
    // are what the config file stores, so they stay as the descriptions in Cfg name them.

    /// <summary>Off keeps the game's own anti-aliasing.</summary>
    public enum AaChoice { Off, FXAA, SMAA, TAA }
    public enum FxQuality { Low, Medium, High }
    public enum AoQuality { Low, Medium, High }
    public enum QueuedFramesMode { GameDefault, One, Two, Three }
    /// <summary>Names order of Presets.Names.</summary>
    public enum QualityPreset { Low, Medium, High, Ultra }
    public enum TodMode { Dynamic, Fixed }
    /// <summary>Parallel to PureLight.PresetNames.</summary>
    public enum TodPreset { CoursesOwn, Dawn, Morning, Noon, GoldenHour, Sunset, BlueHour, Night }
    public enum DynEnd { Sunset, Dusk }
    /// <summary>Parallel to PureTools.WeatherNames.</summary>
    public enum WeatherKind { Clear, Rain, CartoonRain, Snow, Overcast }
    public enum UpscalerChoice { Game, Linear, FSR1, STP, FSR3 }
    /// <summary>Named as URP's UpscalingFilterSelection members, which Sel matches by name.</summary>
    public enum UrpFilter { Linear, FSR, STP }
    public enum Fsr3Mode { AfterPost, BeforePost, BeforePostAfterPass, MotionView }
    public enum StepKind { Off, On, Time, Weather, Filter, Restore }
    public enum BKind { Type, Field, Property, Method, Event }

    /// <summary>A colour look applied to one pixel in place.</summary>
    public delegate void ColorLook(ref float r, ref float g, ref float b);

    /// <summary>A request for one pooled point light this frame.</summary>
    internal struct LightReq
    {
        public Vector3 Pos;
        public Color Col;
        public float Intensity, Range, Priority;
        /// <summary>Lamps are not dimmed by the time-of-day gate.</summary>
        public bool Lamp;
    }
}
