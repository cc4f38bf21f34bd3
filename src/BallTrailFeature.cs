/*
 * Draws a fading trail behind the local player's ball, using a TrailRenderer on its own GameObject
 * built when first needed. Tick follows the ball, resets on a hole change, and clears the trail
 * when the ball jumps, is hidden, is in a hazard or is below the hazard surface. Otherwise it
 * moves the object to the ball and lets Pure.TrailEmit decide emission from the speed. Style
 * pushes the clamped settings into the trail only when they change.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGVisuals;

/// <summary>Fading trail behind the own ball</summary>
internal sealed class BallTrailFeature : Feature
{
    private GameObject? go;
    private TrailRenderer? trail;
    private Material? mat;
    private Component? ball;
    private Vector3 last;
    private bool haveLast;
    /// <summary>
    /// Starts at int.MinValue so the first Tick always counts as a hole change and begins from
    /// rest.
    /// </summary>
    private int hole = int.MinValue;
    private float nextLookup;
    /// <summary>
    /// -1 lies outside every clamp range, so the first Style call always writes to the trail.
    /// </summary>
    private float sSec = -1f, sWidth = -1f, sOpa = -1f;

    public override string Name => "D2 ball trail";
    protected override bool Enabled => Cfg.BallTrailOn.Value;

    protected override void Apply() { /* per-frame */ }

    protected override void Restore()
    {
        if (go != null) Object.Destroy(go);
        if (mat != null) Object.Destroy(mat);
        go = null;
        trail = null;
        mat = null;
        ball = null;
        haveLast = false;
        nextLookup = 0f;
        sSec = sWidth = sOpa = -1f;   // the next trail is built afresh and styled again
    }

    protected override void Tick()
    {
        var h = CourseManager.CurrentHoleGlobalIndex;
        if (h != hole) { hole = h; Reset(); }
        if (Time.unscaledTime >= nextLookup) { nextLookup = Time.unscaledTime + 0.5f; ball = OwnBall.Find(); }
        if (ball == null) { Reset(); return; }

        bool hidden = OwnBall.Hidden(ball);
        bool haz = HazardState.Active();
        float surfaceY = HazardState.SurfaceY();
        var pos = ball.transform.position;
        float dt = Time.deltaTime;
        // A jump is judged on the distance moved since last frame. Speed is that distance over
        // deltaTime, and it is zero on the first frame or with a near-zero deltaTime.
        bool tp = haveLast && Pure.TrailTeleport((pos - last).magnitude);
        float spd = haveLast && dt > 0.0001f ? (pos - last).magnitude / dt : 0f;
        last = pos;
        haveLast = true;

        if (tp || hidden || haz || pos.y < surfaceY)
        {
            Clear();
            // The object still follows the ball, so when emission resumes it does not draw a
            // streak from an old position.
            if (go != null) go.transform.position = pos;
            return;
        }
        if (trail == null) Build();
        Style();
        go!.transform.position = pos;
        // A TrailRenderer adds points only while emitting; the points already shown fade out over
        // time.
        trail!.emitting = Pure.TrailEmit(spd, hidden, haz, pos.y, surfaceY);
    }

    /// <summary>Drop the trail: stop emission and erase the shown points.</summary>
    private void Clear()
    {
        if (trail != null)
        {
            trail.emitting = false;
            trail.Clear();
        }
    }

    /// <summary>New ball: start from rest with an empty trail.</summary>
    private void Reset()
    {
        haveLast = false;
        Clear();
    }

    private void Build()
    {
        // DontSave and DontDestroyOnLoad keep the object across scene loads until Restore destroys
        // it.
        go = new GameObject("SBGVisuals ball trail") { hideFlags = HideFlags.DontSave };
        Object.DontDestroyOnLoad(go);
        trail = go.AddComponent<TrailRenderer>();
        mat = WeatherFeature.MakeMaterial("SBGVisuals ball trail");
        mat.SetTexture("_BaseMap", Texture2D.whiteTexture);
        mat.mainTexture = Texture2D.whiteTexture;
        trail.sharedMaterial = mat;
        trail.shadowCastingMode = ShadowCastingMode.Off;
        trail.receiveShadows = false;
        trail.lightProbeUsage = LightProbeUsage.Off;
        trail.reflectionProbeUsage = ReflectionProbeUsage.Off;
        trail.minVertexDistance = 0.1f;
        trail.emitting = false;
    }

    private void Style()
    {
        // Each setting is held in range: 0.2–1.5 seconds, 0.02–0.2 width and 0–0.8 opacity.
        float sec = Pure.Clamp(Cfg.BallTrailSeconds.Value, 0.2f, 1.5f, 0.6f);
        float width = Pure.Clamp(Cfg.BallTrailWidth.Value, 0.02f, 0.2f, 0.08f);
        float opa = Pure.Clamp(Cfg.BallTrailOpacity.Value, 0f, 0.8f, 0.5f);
        if (sec == sSec && width == sWidth && opa == sOpa) return;
        sSec = sec;
        sWidth = width;
        sOpa = opa;
        trail!.time = sec;
        trail.widthMultiplier = width;
        var g = new Gradient();
        g.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(opa, 0f), new GradientAlphaKey(0f, 1f) });
        trail.colorGradient = g;
    }
}
