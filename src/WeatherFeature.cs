using System;
using System.Reflection;
using UnityEngine;

namespace SBGVisuals
{
    /// <summary>
    /// The game's own wind: its direction and speed, and the top speed it can reach, read by
    /// reflection from WindManager's two static properties (see Bindings.WindBindings).
    /// </summary>
    internal static class Wind
    {
        const BindingFlags St = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly PropertyInfo wind = typeof(WindManager).GetProperty("Wind", St),
            max = typeof(WindManager).GetProperty("MaxPossibleWindSpeed", St);
        public static Vector3 Vector => wind != null ? (Vector3)wind.GetValue(null) : Vector3.zero;
        public static float Max => max != null ? (float)max.GetValue(null) : 0f;
    }

    /// <summary>
    /// Weather: rain, cartoon rain or snow particles that follow the camera, and an overcast sky
    /// for every kind but Clear. Restore takes the particles away and clears the overcast.
    /// </summary>
    internal sealed class WeatherFeature : Feature
    {
        static WeatherKind kind;
        static bool startTaken;
        GameObject go;
        ParticleSystem ps;
        Material mat;
        WeatherKind built = WeatherKind.Clear;
        float leanX, leanZ;

        public override string Name => "C2 weather";
        protected override bool Enabled => Cfg.WeatherOn.Value;

        public static string Current => PureTools.WeatherNames[(int)kind];

        // Settings changed: let the config start kind apply again.
        public static void Reconfigure() { startTaken = false; }

        // Jump to a named kind; an unknown name changes nothing.
        public static bool Set(string name)
        {
            int i = Array.FindIndex(PureTools.WeatherNames, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) return false;
            kind = (WeatherKind)i;
            startTaken = true;
            Rt.Mark("weather");
            return true;
        }

        // Hotkey: step to the next kind, wrapping around.
        public static void Next()
        {
            if (!Cfg.WeatherOn.Value || !Rt.On || Rt.Guard.IsOff("C2 weather")) { Keys.Show("Weather: off"); return; }
            startTaken = true;
            kind = (WeatherKind)(((int)kind + 1) % PureTools.WeatherNames.Length);
            Rt.Mark("weather");
            Keys.Show("Weather: " + Current);
        }

        // An unlit particle material; the ball trail uses it too.
        public static Material MakeMaterial(string name)
        {
            var sh = Shader.Find("Universal Render Pipeline/Particles/Unlit") ?? Shader.Find("Sprites/Default");
            return new Material(sh) { name = name, hideFlags = HideFlags.HideAndDontSave };
        }

        /// <summary>The particle count for a kind: intensity 0.1 to 1 of 1500 rain or 1000 snow.</summary>
        public static int Particles(WeatherKind k, float intensity)
        {
            int top = k == WeatherKind.Snow ? 1000 : k == WeatherKind.Rain || k == WeatherKind.CartoonRain ? 1500 : 0;
            return (int)Math.Round(top * Mathf.Clamp(intensity, 0.1f, 1f));
        }

        protected override void Apply()
        {
            if (!startTaken) { startTaken = true; kind = Cfg.WeatherStart.Value; }
            float overcast = kind == WeatherKind.Clear ? 0f : Mathf.Clamp01(Cfg.WeatherOvercast.Value);
            if (Tod.Overcast != overcast) { Tod.Overcast = overcast; Tod.SyncOwners(); }
            int n = Particles(kind, Cfg.WeatherIntensity.Value);
            if (n == 0) { Clear(); return; }
            if (go == null || built != kind) { Clear(); Build(); }
            var main = ps.main;
            main.maxParticles = n;
            Tick();
        }

        void Build()
        {
            go = new GameObject("SBGVisuals weather") { hideFlags = HideFlags.DontSave };
            UnityEngine.Object.DontDestroyOnLoad(go);
            ps = go.AddComponent<ParticleSystem>();
            mat = MakeMaterial("SBGVisuals weather");
            go.AddComponent<ParticleSystemRenderer>().sharedMaterial = mat;
            var main = ps.main;
            bool snow = kind == WeatherKind.Snow;
            main.startSpeed = snow ? 1.5f : 12f;
            main.startColor = kind == WeatherKind.CartoonRain ? new Color(0.55f, 0.75f, 1f, 1f) : new Color(1f, 1f, 1f, snow ? 0.9f : 0.5f);
            ps.Play();
            built = kind;
        }

        // Particles follow the camera; rain and snow lean with the wind, straight down at none,
        // smoothed over a second. With WindFollowEnabled off they keep a fixed slant, as a steady
        // wind along x at a quarter of the top speed would give.
        protected override void Tick()
        {
            Camera cam = GameManager.Camera;
            if (go == null || cam == null) return;
            go.transform.position = cam.transform.position + Vector3.up * 15f;
            var vel = ps.velocityOverLifetime;
            float fall = kind == WeatherKind.Snow ? 1.5f : 12f;
            bool follow = Cfg.WindFollowOn.Value;
            Vector3 w = follow ? Wind.Vector : Vector3.right;
            Pure.WindSlant(w.x, w.z, follow ? Wind.Max : 4f, fall * 0.5f, out float tx, out float tz);
            leanX = Pure.Smooth(leanX, tx, Time.deltaTime, 1f);
            leanZ = Pure.Smooth(leanZ, tz, Time.deltaTime, 1f);
            vel.x = leanX; vel.y = -fall; vel.z = leanZ;
        }

        void Clear()
        {
            if (go != null) UnityEngine.Object.Destroy(go);
            if (mat != null) UnityEngine.Object.Destroy(mat);
            go = null; ps = null; mat = null; built = WeatherKind.Clear; leanX = leanZ = 0f;
        }

        protected override void Restore()
        {
            Clear();
            if (Tod.Overcast != 0f) { Tod.Overcast = 0f; Tod.SyncOwners(); }
        }
    }
}
