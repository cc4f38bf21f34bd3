/*
 * Turns particle effects into short-lived point lights. Every half second, EffectLightsFeature
 * finds pooled particle systems by reflection and hooks their play event. Each play is recorded in
 * a tracked list, and each tick turns live entries into light requests shaped by an intensity
 * envelope. LightPool collects those requests and weighs them against camera distance, fog, the
 * time-of-day gate and a hazard surface height. It assigns the best to eight reusable point
 * lights. Flush consumes and clears the requests, so it belongs after the frame's requests.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SBGVisuals
{
    internal static class LightPool
    {
        /// <summary>
        /// Fixed number of real lights; requests above this compete by score.
        /// </summary>
        public const int Cap = 8;

        private static readonly Light[] lights = new Light[Cap];
        /// <summary>
        /// Capacity 32 is only a start; Request caps the list at 64 to match the score arrays.
        /// </summary>
        private static readonly List<LightReq> reqs = new List<LightReq>(32);
        private static GameObject root;
        /// <summary>
        /// Parallel arrays indexed by request position; their size matches the 64-request cap.
        /// </summary>
        private static readonly float[] scores = new float[64];
        private static readonly float[] vals = new float[64];
        private static readonly float[] ranges = new float[64];
        private static readonly int[] pick = new int[Cap];
        /// <summary>
        /// Lets Flush return early when there are no requests and nothing is lit, while still
        /// running one pass to switch lights off.
        /// </summary>
        private static bool anyOn;

        /// <summary>
        /// Requests beyond 64 in a frame are dropped without notice.
        /// </summary>
        public static void Request(LightReq r) { if (reqs.Count < 64) reqs.Add(r); }

        private static bool DynamicLights()
        {
            UrpQualitySettingsCollection urp = GameManager.UrpQualitySettings;
            return urp != null && urp.IsFeatureActive(UrpQualitySettingsCollection.Features.DynamicLights);
        }

        private static void Ensure()
        {
            // The light objects are created on the first frame that picks any request.
            if (root != null) return;
            root = new GameObject("SBGVisuals lights") { hideFlags = HideFlags.DontSave };
            UnityEngine.Object.DontDestroyOnLoad(root);
            for (int i = 0; i < Cap; i++)
            {
                GameObject go = new GameObject("SBGVisuals light " + i) { hideFlags = HideFlags.DontSave };
                go.transform.SetParent(root.transform, false);
                Light l = go.AddComponent<Light>();
                l.type = LightType.Point;
                l.shadows = LightShadows.None;
                l.enabled = false;
                lights[i] = l;
            }
        }

        public static void Flush()
        {
            int n = reqs.Count;
            if (n == 0 && !anyOn) return;
            int picked = 0;
            if (n > 0)
            {
                Camera cam = GameManager.Camera;
                // With no camera, an active hazard or dynamic lights off, picked stays 0 and the
                // loop below disables every light.
                if (cam != null && !HazardState.Active() && DynamicLights())
                {
                    Transform ct = cam.transform;
                    Vector3 cp = ct.position, cf = ct.forward;
                    Vector4 fog = FogRead.Params();
                    float surface = HazardState.SurfaceY();
                    float gate = Tod.Gate();
                    for (int i = 0; i < n; i++)
                    {
                        LightReq r = reqs[i];
                        Vector3 d = r.Pos - cp;
                        // Value = intensity × time-of-day gate (lamps ignore it) × fog retention
                        // at the depth along the view direction; lights behind the camera count as
                        // depth 0.
                        float v = r.Intensity * (r.Lamp ? 1f : gate) * Pure.FogKeep(Math.Max(0f, Vector3.Dot(d, cf)), fog.x, fog.y);
                        // h is the height above the hazard surface. For example, pos.y 3 over
                        // surface 1 gives h 2, so a range of 7 shrinks to 1.8; h below 0.5 zeroes
                        // the value.
                        float h = r.Pos.y - surface, rng = r.Range;
                        if (h < 0.5f) v = 0f; // a point light never reaches a surface plane on/below it
                        else rng = Math.Min(rng, h * 0.9f); // nor past it within that point's own falloff
                        vals[i] = v;
                        ranges[i] = rng;
                        scores[i] = PureLight.PoolScore(v, rng, d.magnitude, r.Priority);
                    }
                    // Writes up to Cap request indices into pick and returns how many were chosen.
                    picked = PureLight.PickBest(scores, n, Cap, pick);
                }
            }
            if (picked > 0) Ensure();
            for (int i = 0; i < Cap; i++)
            {
                Light l = lights[i];
                // Before Ensure has run, the slots are empty and skipped.
                if (l == null) continue;
                if (i < picked)
                {
                    LightReq r = reqs[pick[i]];
                    l.transform.position = r.Pos;
                    l.color = r.Col;
                    // Range and intensity come from the adjusted arrays, not from the request
                    // itself.
                    l.range = ranges[pick[i]];
                    l.intensity = vals[pick[i]];
                    l.enabled = true;
                }
                else if (l.enabled)
                {
                    l.enabled = false;
                }
            }
            anyOn = picked > 0;
            // Requests live for one frame only; sources must request again each tick.
            reqs.Clear();
        }

        /// <summary>
        /// Clears the slot references so a later Ensure rebuilds the lights.
        /// </summary>
        public static void Destroy()
        {
            if (root != null) UnityEngine.Object.Destroy(root);
            root = null;
            anyOn = false;
            reqs.Clear();
            for (int i = 0; i < Cap; i++) lights[i] = null;
        }
    }

    internal sealed class EffectLightsFeature : Feature
    {
        /// <summary>
        /// Light recipe for one VFX type: color, peak intensity, range, duration, rise time, pool
        /// priority, and whether it is a lightning strike.
        /// </summary>
        private struct Look
        {
            public VfxType Type;
            public float R, G, B, Intensity, Range, Dur, Rise; public float Prio; public bool Strike;
            public Look(VfxType t, float r, float g, float b, float i, float range, float dur, float rise, float prio, bool strike = false)
            { Type = t; R = r; G = g; B = b; Intensity = i; Range = range; Dur = dur; Rise = rise; Prio = prio; Strike = strike; }
        }

        /// <summary>
        /// One playing effect; Pos is refreshed each tick only for looks whose light follows the
        /// particle lifetime.
        /// </summary>
        private sealed class Tracked
        {
            public PoolableParticleSystem Ps;
            public int Kind;
            public float Start;
            public Vector3 Pos;
        }

        private const float StrikeHeight = 15f; // strike flash hangs above the hit point
        // dur 0 = rides the particle lifetime.
        private static readonly Look[] Looks =
        {
            new Look(VfxType.GUNFIRE_SMALL,          1.00f, 0.80f, 0.50f,  3f,  7f, 0.12f, 0.02f, 1f),
            new Look(VfxType.GUNFIRE_MEDIUM,         1.00f, 0.75f, 0.45f,  4f,  8f, 0.14f, 0.02f, 1f),
            new Look(VfxType.EXPLOSION_SMALL,        1.00f, 0.60f, 0.25f,  7f, 14f, 0.6f,  0.03f, 1.5f),
            new Look(VfxType.EXPLOSION_LARGE,        1.00f, 0.55f, 0.30f,  8f, 16f, 0.7f,  0.03f, 1.5f),
            new Look(VfxType.ROCKET_LAUNCH_SMALL,    1.00f, 0.65f, 0.30f,  4f,  8f, 0.25f, 0.02f, 1f),
            new Look(VfxType.ROCKET_LAUNCH_MEDIUM,   1.00f, 0.70f, 0.35f,  4f,  8f, 0.20f, 0.02f, 1f),
            new Look(VfxType.IMPACT,                 1.00f, 0.55f, 0.20f,  2.5f,7f, 0f,    0.10f, 0.9f),
            new Look(VfxType.EXPLOSION_AFTERMATH,    1.00f, 0.60f, 0.25f,  9f, 16f, 0.7f,  0.03f, 1.5f),
            new Look(VfxType.LIGHT_CAPSULE,          0.55f, 0.80f, 1.00f,  3f,  7f, 0.25f, 0.03f, 1f),
            new Look(VfxType.GUIDED_MISSILE_LAUNCH,  0.50f, 0.80f, 1.00f,  6f, 12f, 0.5f,  0.04f, 1.3f),
            new Look(VfxType.LIGHTNING_BOLT,         0.55f, 0.80f, 1.00f,  2f,  6f, 0f,    0.10f, 0.9f),
            new Look(VfxType.TORCH_DAMAGE,           1.00f, 0.55f, 0.20f,  2.5f,7f, 0f,    0.10f, 0.9f),
            new Look(VfxType.LIGHTNING_STRIKE,       0.80f, 0.85f, 1.00f, 14f, 40f, 0.5f,  0.01f, 2f, true),
            new Look(VfxType.TACTICAL_NUKE_EXPLOSION,0.70f, 0.85f, 1.00f,  4f,  9f, 0.15f, 0.02f, 1f)
        };

        /// <summary>
        /// Stores the exact delegate added to each system, so Restore can remove it.
        /// </summary>
        private readonly Dictionary<PoolableParticleSystem, Action> hooked = new Dictionary<PoolableParticleSystem, Action>();
        private readonly List<Tracked> live = new List<Tracked>();
        /// <summary>
        /// Scratch list, so hooked is not modified while it is being enumerated.
        /// </summary>
        private readonly List<PoolableParticleSystem> dead = new List<PoolableParticleSystem>();
        private FieldInfo poolsField;
        private FieldInfo queueField;
        private float nextScan;

        public override string Name { get { return "C2 effect lights"; } }
        protected override bool Enabled { get { return Cfg.EffLightsOn.Value; } }

        protected override void Apply() { }

        /// <summary>
        /// Unsubscribes every hooked system; nextScan 0 makes the next enable scan at once.
        /// </summary>
        protected override void Restore()
        {
            foreach (KeyValuePair<PoolableParticleSystem, Action> kv in hooked)
                if (kv.Key != null) kv.Key.ParticlesPlayed -= kv.Value;
            hooked.Clear();
            live.Clear();
            nextScan = 0f;
        }

        protected override void Tick()
        {
            // Pools are rescanned every 0.5 s of unscaled time to pick up newly pooled systems.
            if (Time.unscaledTime >= nextScan) { nextScan = Time.unscaledTime + 0.5f; Scan(); }
            if (live.Count == 0) return;
            // Scaled time, matching the Start values that Played records.
            float now = Time.time;
            float str = Pure.Clamp(Cfg.EffLightsStrength.Value, 0f, 2f, 0.5f);
            GameSettings.AllSettings set = GameSettings.All; // explosion flashes off: softer, dimmer light
            // Missing settings count as flashes on.
            bool flashes = set == null || set.General == null || set.General.ExplosionFlashes;
            bool stealth = StealthState.Active(); // concealment veto is absolute: no emitted signature
            // Runs backwards so RemoveAt does not shift entries not yet visited.
            for (int i = live.Count - 1; i >= 0; i--)
            {
                Tracked b = live[i];
                Look q = Looks[b.Kind];
                float age = now - b.Start;
                // Fixed-duration looks end after Dur; looks with Dur 0 end when the object goes
                // inactive or stops playing.
                if (b.Ps == null || (q.Dur > 0f ? age >= q.Dur : !b.Ps.gameObject.activeInHierarchy || !b.Ps.IsPlaying))
                {
                    live.RemoveAt(i);
                    continue;
                }
                if (q.Dur <= 0f) b.Pos = b.Ps.transform.position;
                if (stealth) continue; // concealment active: emit nothing, keep tracking
                // Without explosion flashes, the rise is stretched to at least 0.25 s, and the
                // value below is halved: small gunfire at strength 1 and full envelope gives 3, or
                // 1.5.
                float env = PureLight.Envelope(age, flashes ? q.Rise : Math.Max(q.Rise, 0.25f), q.Dur);
                if (q.Strike) env *= PureLight.Flicker(age);
                float v = q.Intensity * str * env * (flashes ? 1f : 0.5f);
                // Negligible lights are not sent to the pool.
                if (v <= 0.001f) continue;
                LightPool.Request(new LightReq
                {
                    Pos = q.Strike ? b.Pos + Vector3.up * StrikeHeight : b.Pos,
                    Col = new Color(q.R, q.G, q.B),
                    Intensity = v,
                    Range = q.Range,
                    Priority = q.Prio
                });
            }
        }

        /// <summary>
        /// Drops destroyed systems from hooked, then hooks every not-yet-hooked system in the pools
        /// of the looked-up VFX types.
        /// </summary>
        private void Scan()
        {
            dead.Clear();
            foreach (PoolableParticleSystem ps in hooked.Keys)
                if (ps == null) dead.Add(ps);
            foreach (PoolableParticleSystem ps in dead) hooked.Remove(ps);
            if (!SingletonBehaviour<VfxPersistentData>.HasInstance) return;
            // Both FieldInfo lookups are cached; a missing field throws out of Scan.
            if (poolsField == null) poolsField = typeof(VfxPersistentData).GetField("vfxPools", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? throw new MissingFieldException("VfxPersistentData.vfxPools not found (game update?)");
            if (queueField == null) queueField = typeof(ObjectPool<PoolableParticleSystem>).GetField("pool", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? throw new MissingFieldException("ObjectPool.pool not found (game update?)");
            Dictionary<VfxType, ObjectPool<PoolableParticleSystem>> pools =
                poolsField.GetValue(SingletonBehaviour<VfxPersistentData>.Instance) as Dictionary<VfxType, ObjectPool<PoolableParticleSystem>>;
            if (pools == null) return;
            for (int k = 0; k < Looks.Length; k++)
            {
                ObjectPool<PoolableParticleSystem> pool;
                // Index k into Looks becomes the Kind stored for this system.
                if (!pools.TryGetValue(Looks[k].Type, out pool) || pool == null) continue;
                Queue<PoolableParticleSystem> queue = queueField.GetValue(pool) as Queue<PoolableParticleSystem>;
                if (queue == null) continue;
                // Only systems present in a pool's queue when a scan runs are hooked, each once.
                foreach (PoolableParticleSystem ps in queue)
                {
                    if (ps == null || hooked.ContainsKey(ps)) continue;
                    // Copied so each closure captures its own kind rather than the shared loop
                    // variable.
                    int kind = k;
                    Action h = () => Rt.Guard.Run(Name, () => Played(ps, kind));
                    ps.ParticlesPlayed += h;
                    hooked[ps] = h;
                }
            }
        }

        private void Played(PoolableParticleSystem ps, int kind)
        {
            // Handlers stay attached while the mod is off, so plays are ignored then.
            if (!Rt.On || !Enabled || ps == null) return;
            if (Looks[kind].Strike && !Cfg.LightningOn.Value) return;
            // A replay of an already tracked system restarts its envelope instead of adding a
            // duplicate entry.
            foreach (Tracked b in live)
            {
                if (b.Ps == ps)
                {
                    b.Start = Time.time;
                    b.Pos = ps.transform.position;
                    return;
                }
            }
            // At most 32 effects are tracked; further plays are ignored until entries expire.
            if (live.Count < 32) live.Add(new Tracked { Ps = ps, Kind = kind, Start = Time.time, Pos = ps.transform.position });
        }
    }
}
