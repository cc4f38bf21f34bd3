namespace SBGVisuals
{
    /// <summary>
    /// One frame's time-of-day grading: multipliers and offsets for sun, ambient, exposure,
    /// sky, horizon, haze and water.
    /// </summary>
    public struct TodState
    {
        /// <summary>
        /// A default TodState is all zeros, which scales everything to nothing. Neutral sets the
        /// multipliers to 1 but leaves Active false and ExpDelta, Stars, DiscElev, ElevW and HazeW
        /// at 0.
        /// </summary>
        public bool Active;
        public float SunMul, SunR, SunG, SunB, AmbMul, ExpDelta;
        public float SkyR, SkyG, SkyB, HorR, HorG, HorB, SunGlow, Stars, DiscElev, ElevW;
        public float HazeR, HazeG, HazeB, HazeW, HazeScale;
        public float WaterR, WaterG, WaterB;
        /// <summary>Neutral multipliers: every scale at one.</summary>
        public static TodState Neutral => new TodState
        {
            SunMul = 1f, SunR = 1f, SunG = 1f, SunB = 1f, AmbMul = 1f,
            SkyR = 1f, SkyG = 1f, SkyB = 1f, HorR = 1f, HorG = 1f, HorB = 1f,
            SunGlow = 1f, HazeR = 1f, HazeG = 1f, HazeB = 1f, HazeScale = 1f, WaterR = 1f, WaterG = 1f, WaterB = 1f,
        };
    }
}
