using System;

namespace SBGVisuals
{
    /// <summary>
    /// Pure camera and grading helpers: LUT safety, HUD, depth of field, flare, head bob and overcast.
    /// </summary>
    public static class PureCam
    {
        /// <summary>
        /// Photo mode eligibility: always on the driving range; otherwise only when opted in after
        /// the hole, spectating, scored and not in teams.
        /// </summary>
        public static bool PhotoAllowed(bool drivingRange, bool spectating, bool scored, bool teams, bool afterHoleOptIn)
        {
            // The driving range overrides every other condition.
            return drivingRange || (afterHoleOptIn && spectating && scored && !teams);
        }

        /// <summary>Max honest visible white lift below 25% luminance.</summary>
        public const float MaxLift = 0.05f;
        /// <summary>Max honest neighbor-step luminance jump.</summary>
        public const float MaxSlope = 1.6f;

        private static float Cl(float v, float lo, float hi, float fallback)
            => Pure.Clamp(v, lo, hi, fallback);

        /// <summary>
        /// Returns 0 if either value is NaN.
        /// </summary>
        public static float LutSafeContribution(float maxLift, float maxSlope)
        {
            if (float.IsNaN(maxLift) || float.IsNaN(maxSlope)) return 0f;
            float c = 1f;
            // This scales the lift down to MaxLift. For example, a lift of 0.1 gives 0.5.
            if (maxLift > MaxLift) c = Math.Min(c, MaxLift / maxLift);
            // 0.6 is MaxSlope - 1, so a slope of 2.2 gives 0.5. The smaller of the two limits
            // wins.
            if (maxSlope > MaxSlope) c = Math.Min(c, 0.6f / (maxSlope - 1f));
            return Math.Max(0f, c);
        }

        /// <summary>
        /// Lift at/below 25%, max neighbor-step slope, of one candidate ramp.
        /// </summary>
        public static void RampStats(float[] r, float[] g, float[] b, out float lift, out float slope)
        {
            // r, g and b must have the same length, with at least two samples.
            int n = r.Length;
            lift = 0f; slope = 0f;
            float step = 1f / (n - 1);
            for (int i = 0; i < n; i++)
            {
                float v = i * step;
                // Sample i stands for input i/(n-1). Lift is how far any channel rises above that
                // identity.
                if (v <= 0.25f + 1e-6f)
                    lift = Math.Max(lift, Math.Max(r[i] - v, Math.Max(g[i] - v, b[i] - v)));
                if (i > 0)
                {
                    float d = Math.Max(r[i] - r[i - 1], Math.Max(g[i] - g[i - 1], b[i] - b[i - 1]));
                    // The rise is divided by step width, so an identity ramp has slope 1.
                    slope = Math.Max(slope, d / step);
                }
            }
        }

        /// <summary>HUD multiplier clamp: NaN reads as opaque.</summary>
        public static float HudScale(float v)
        {
            return float.IsNaN(v) ? 1f : Math.Min(1f, Math.Max(0f, v));
        }

        /// <summary>
        /// Ray/plane depth along a forward ray (dirY is the ray direction's world y component).
        /// On the bad path (parallel, above the plane, NaN) it falls back to min(max, max(0.5, fallback)).
        /// </summary>
        public static float RayPlaneDistance(float camY, float dirY, float planeY, float fallback, float max)
        {
            float den = camY - planeY;
            if (float.IsNaN(den) || float.IsNaN(dirY) || den <= 0.01f || dirY >= -0.02f)
                return Math.Min(max, Math.Max(0.5f, fallback));
            // For example, camY 10, plane 0 and dirY -0.25 give 40. The result is floored at 0.5
            // and capped at max.
            return Math.Min(max, Math.Max(0.5f, den / -dirY));
        }

        /// <summary>
        /// DoF value ranges, NaN-safe clamps each: focus 0.5-2000, focal length 20-300 mm,
        /// aperture 1-32.
        /// </summary>
        public static void DofClamp(ref float focus, ref float focal, ref float aperture)
        {
            // The last argument is the value used for NaN or infinite input.
            focus = Cl(focus, 0.5f, 2000f, 50f);
            focal = Cl(focal, 20f, 300f, 50f);
            aperture = Cl(aperture, 1f, 32f, 5.6f);
        }

        /// <summary>Flare brightness: strength knob, sun visibility, low-sun ramp. NaN gives 0.</summary>
        public static float FlareIntensity(float strength, float discElevDeg, float visibility)
        {
            if (float.IsNaN(discElevDeg) || float.IsNaN(visibility)) return 0f;
            float st = Cl(strength, 0f, 1f, 0f);
            // The ramp is 1 up to 10° and falls to 0 at 40°, and the low term fades in from the
            // horizon to 3°. For example, 25° gives ramp 0.5.
            float ramp = 1f - Math.Min(1f, Math.Max(0f, (discElevDeg - 10f) / 30f));
            float low = Math.Min(1f, Math.Max(0f, discElevDeg / 3f));
            return st * Math.Min(1f, Math.Max(0f, visibility)) * ramp * low;
        }

        /// <summary>First-person FOV clamp into 45..90, 90 for anything that isn't a number.</summary>
        public static float FirstPersonFov(float v)
        {
            return Cl(v, 45f, 90f, 90f);
        }

        /// <summary>Phase sine eye shift; nothing while an item is equipped.</summary>
        public static float HeadBob(float phase, float speed, float amount, bool itemEquipped)
        {
            if (itemEquipped) return 0f;
            if (float.IsNaN(phase) || float.IsNaN(speed) || float.IsNaN(amount)) return 0f;
            float amt = Math.Min(1f, Math.Max(0f, amount));
            // Speed 6 or more counts as full, so the bob never exceeds MaxBob.
            float spd = Math.Min(1f, Math.Max(0f, speed / 6f));
            return MaxBob * amt * spd * (float)Math.Sin(phase);
        }

        public const float MaxBob = 0.03f;

        public static float Ease(float cur, float target, float dt, float secs)
        {
            // A linear step of dt/secs per call, not exponential. For example, dt 0.1 over secs
            // 0.5 moves 0.2. secs <= 0 moves a full 1.0.
            float step = secs <= 0f ? 1f : dt / secs;
            if (cur < target) return Math.Min(target, cur + step);
            return Math.Max(target, cur - step);
        }

        /// <summary>
        /// Overcast: dims sun, ambient, exposure and sky by k in 0..1, greys the haze, lowers the
        /// haze scale, then clamps the state. k &lt;= 0 leaves the state unchanged.
        /// </summary>
        public static TodState ApplyOvercast(TodState s, float k)
        {
            k = Cl(k, 0f, 1f, 0f);
            if (k <= 0f) return s;
            s.SunMul *= 1f - 0.30f * k;     // direct light dims
            s.AmbMul *= 1f - 0.10f * k;
            s.ExpDelta -= 0.15f * k;
            s.SkyR *= 1f - 0.25f * k;
            s.SkyG *= 1f - 0.22f * k;
            s.SkyB *= 1f - 0.18f * k;
            // The grey is written only when it raises the haze weight.
            if (s.HazeW < 0.4f * k)         // grey haze only when it is weaker than the overcast
            {
                s.HazeR = 0.70f;
                s.HazeG = 0.72f;
                s.HazeB = 0.75f;
                s.HazeW = 0.4f * k;
            }
            s.HazeScale *= 1f - 0.2f * k;
            // Clamped last, after every multiplier and offset.
            return PureLight.ClampTod(s);
        }
    }
}
