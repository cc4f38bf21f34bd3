using System;
using System.Collections.Concurrent;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals {
  // One screenshot at a time: queue the single-camera request, read the colour buffer back
  // on the GPU, encode+write a PNG off the main thread.
  internal static class Shot {
    /// <summary>
    /// The same format is used to read back and to encode, at 4 bytes per pixel, which is what
    /// rowBytes = w * 4 assumes.
    /// </summary>
    const GraphicsFormat Fmt = GraphicsFormat.R8G8B8A8_SRGB;

    static bool inFlight;
    static float startedAt;
    static RenderTexture rt;
    static System.Action<bool, string> activeDone;

    public static bool Busy => inFlight;

    public static void Key() {
      if (!Cfg.ScreenshotOn.Value) { Keys.Show("Screenshot: off"); return; }
      string dir = Cfg.ScreenshotFolder.Value;
      if (string.IsNullOrWhiteSpace(dir))
        dir = System.IO.Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
          "Super Battle Golf");
      string name = PureTools.ShotName(PureTools.Stamp(DateTime.Now),
        CourseProfiles.Id(), CourseManager.CurrentHoleGlobalIndex + 1);
      string refused = Request(System.IO.Path.Combine(dir, name), (ok, msg) =>
        Keys.Show(ok ? "Screenshot saved: " + name : "Screenshot failed: " + msg));
      if (refused != null) Keys.Show("Screenshot: " + refused);
    }

    // A blinded player must not be able to photograph what the HUD hides: an
    // HudManager.externalAlpha below 1 counts as blinded.
    static System.Reflection.FieldInfo alphaField;

    static bool Blinded() {
      // With no HUD there is nothing to hide, so capture is allowed.
      if (!SingletonBehaviour<HudManager>.HasInstance) return false;
      // The field is looked up once. If it is missing this throws instead of letting captures
      // through.
      alphaField ??= typeof(HudManager).GetField("externalAlpha",
        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
        ?? throw new System.MissingFieldException("HudManager.externalAlpha not found (game update?)");
      return (float)alphaField.GetValue(SingletonBehaviour<HudManager>.Instance) < 1f;
    }

    // Start a capture; null = started, otherwise the reason. `done` is called once with the
    // final result of a started capture.
    public static string Request(string path, System.Action<bool, string> done) {
      // Only one capture runs at a time. Compare treats "busy" as a refusal and asks again on a
      // later tick.
      if (inFlight) return "busy";
      Camera cam = GameManager.Camera;
      if (cam == null) return "no camera";
      if (Blinded()) return "unavailable while blinded";
      UniversalRenderPipeline.SingleCameraRequest req = new UniversalRenderPipeline.SingleCameraRequest();
      if (!RenderPipeline.SupportsRenderRequest(cam, req))
        throw new System.NotSupportedException("the URP single-camera render request is not supported here");
      float scale = Pure.Clamp(Cfg.ScreenshotScale.Value, 1f, 2f, 1f);
      // At scale 2, a 2560x1440 window gives 5120x2880, inside the 8192 cap. Each side is kept
      // between 16 and the cap.
      int cap = Math.Min(8192, SystemInfo.maxTextureSize);
      int w = Math.Max(16, Math.Min(cap, Mathf.RoundToInt(Screen.width * scale)));
      int h = Math.Max(16, Math.Min(cap, Mathf.RoundToInt(Screen.height * scale)));
      RenderTexture target = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
      target.name = "SBGVisuals screenshot";
      target.hideFlags = HideFlags.DontSave;
      // If any step up to queuing the readback throws, state is reset and the target destroyed
      // before rethrowing, so Busy cannot stay stuck.
      try {
        target.Create();
        req.destination = target;
        RenderPipeline.SubmitRenderRequest(cam, req);
        rt = target;
        inFlight = true;
        startedAt = Time.unscaledTime;
        activeDone = done;
        // The callback keeps this target, so a late callback for an older target can be told
        // apart.
        AsyncGPUReadback.Request(target, 0, Fmt, r => OnReadback(r, target, path, w, h));
      } catch (Exception) {
        inFlight = false; activeDone = null; rt = null;
        UnityEngine.Object.Destroy(target);
        throw;
      }
      return null;
    }

    static void Release() {
      if (rt != null) { rt.Release(); UnityEngine.Object.Destroy(rt); }
      rt = null;
    }

    // Every dimension is captured at request time, since the window can be resized in between.
    static void OnReadback(AsyncGPUReadbackRequest r, RenderTexture target, string path, int w, int h) {
      if (!inFlight || rt != target) return; // stale callback after Tick gave up
      var cb = activeDone;
      // State is cleared before the callback runs, so the callback already sees Busy as false.
      inFlight = false; activeDone = null; Release();
      try {
        if (r.hasError) { cb?.Invoke(false, "GPU readback failed"); return; }
        // The data is copied out because encoding runs later on another thread.
        byte[] data = r.GetData<byte>().ToArray();
        int rowBytes = w * 4;
        // At 1920x1080 the readback needs at least 1920 * 4 * 1080 = 8,294,400 bytes.
        if (data.Length < rowBytes * h) { cb?.Invoke(false, "short readback"); return; }
        Bg.Write(path, () => {
          // GPU readback starts at the bottom row, while the PNG starts at the top.
          byte[] rows = PureTools.FlipRows(data, rowBytes, h);
          for (int i = 3; i < rows.Length; i += 4) rows[i] = 255; // PNG out opaque
          return ImageConversion.EncodeArrayToPNG(rows, Fmt, (uint)w, (uint)h, (uint)rowBytes);
        }, err => cb?.Invoke(err == null, err ?? path));
      } catch (Exception e) { cb?.Invoke(false, e.GetType().Name + ": " + e.Message); }
    }

    // A request the pipeline silently dropped must not wedge the single shot forever,
    // so give up after 10 s and release the target.
    public static void Tick() {
      // Unscaled time keeps the timeout running while the game's time scale is 0.
      if (!inFlight || Time.unscaledTime - startedAt < 10f) return;
      var cb = activeDone;
      inFlight = false; activeDone = null; Release();
      cb?.Invoke(false, "readback timed out");
    }
  }

  // Step through the times of day, weathers and filters on one unchanged scene and
  // write a labelled PNG per step, then put the player's settings back.
  internal static class Compare {
    static CompareStep[] steps;
    static int i;
    static int startHole;
    static bool waiting;
    static string startTod = "", startWeather = "", startFilter = "", course = "", dir = "";
    static bool startOn;
    static float waitUntil;
    static float retryUntil;

    public static bool Running => steps != null;

    public static void Toggle() {
      if (steps != null) { Abort("stopped"); return; }
      Start();
    }

    static void Start() {
      if (!Cfg.ScreenshotOn.Value) { Keys.Show("Comparison set: screenshots are off"); return; }
      LutEntry[] entries = LutStore.Entries;
      if (entries == null) { Keys.Show("Comparison set: filters still loading"); return; }
      string id = CourseProfiles.Id();
      if (id == null) { Keys.Show("Comparison set: start a hole first"); return; }
      // Starting is refused while a benchmark or another screenshot is running.
      if (Bench.Running || Shot.Busy) { Keys.Show("Comparison set: busy"); return; }
      var names = new System.Collections.Generic.List<string>();
      // Filter names are taken from index 1 on, and there are never more of them than
      // Looks.All.Length.
      for (int i = 1; i < entries.Length && i <= Looks.All.Length; i++) names.Add(entries[i].Name);
      // These are the player's settings before anything changes. Restore puts them back.
      startOn = Rt.On;
      startTod = Tod.Choice;
      startWeather = WeatherFeature.Current;
      startFilter = FiltersFeature.Current;
      course = id;
      startHole = CourseManager.CurrentHoleGlobalIndex;
      dir = System.IO.Path.Combine(Bg.Dir, "screenshots",
        "tuning-" + PureTools.Stamp(DateTime.Now));
      steps = PureTools.CompareSteps(PureTools.TodChoices,
        PureTools.WeatherNames, names);
      i = 0;
      // Pictures are counted as steps.Length - 1, and reaching a Restore step finishes the set.
      Rt.Log.LogInfo($"comparison set started: {steps.Length - 1} pictures -> {dir}");
      Enter();
    }

    static void Enter() {
      CompareStep s = steps[i];
      if (s.Kind == StepKind.Restore) { Finish(); return; }
      // Each step changes only its own setting and keeps the others at their starting values, so
      // pictures differ in one thing.
      Rt.On = s.Kind != StepKind.Off;
      Tod.Set(s.Kind == StepKind.Time ? s.Value : startTod);
      WeatherFeature.Set(s.Kind == StepKind.Weather ? s.Value : startWeather);
      FiltersFeature.Set(s.Kind == StepKind.Filter ? s.Value : startFilter);
      Rt.Mark("config changed");
      // This waits at least 1 s. With TodSeconds at 2 the wait is 2.5 s, and with 0.2 it is 0.5 +
      // 0.5 = 1 s.
      waitUntil = Time.unscaledTime + Mathf.Max(0.5f, Cfg.TodSeconds.Value) + 0.5f;
      // A refused request is retried on later ticks for up to 20 s after the wait ends.
      retryUntil = waitUntil + 20f;
      waiting = true;
      Keys.Show($"Comparison set: {i + 1}/{steps.Length - 1}");
    }

    public static void Tick() {
      if (steps == null) return;
      try {
        // Once the hole changes, the scene is no longer the same one, so the set stops.
        if (CourseManager.CurrentHoleGlobalIndex != startHole) { Abort("hole changed"); return; }
        if (!waiting || Time.unscaledTime < waitUntil) return;
        string refused = Shot.Request(
          System.IO.Path.Combine(dir, PureTools.CompareName(course, startHole + 1, steps[i].Label)),
          OnShot);
        if (refused == null) waiting = false;
        else if (Time.unscaledTime > retryUntil) Abort("screenshot refused: " + refused);
      } catch (Exception) {
        Abort("error");
        throw;
      }
    }

    static void OnShot(bool ok, string msg) {
      if (steps == null) return; // stale callback after Abort
      if (!ok) { Abort("screenshot failed: " + msg); return; }
      // The set advances only after a picture was written.
      i++;
      Enter();
    }

    static void Restore() {
      Rt.On = startOn;
      Tod.Set(startTod);
      WeatherFeature.Set(startWeather);
      FiltersFeature.Set(startFilter);
      Rt.Mark("config changed");
    }

    static void Finish() {
      Restore();
      steps = null;
      Rt.Log.LogInfo("comparison set done: " + dir);
      Keys.Show("Comparison set saved");
    }

    // Stops a running set and puts the player's settings back.
    public static void Abort(string why) {
      if (steps == null) return;
      // Steps are cleared first, so late shot callbacks and repeated aborts return early.
      steps = null;
      // A restore failure is only logged, so the abort always completes.
      try { Restore(); } catch (Exception e) { Rt.Log.LogWarning("comparison set restore failed: " + e.GetType().Name + ": " + e.Message); }
      Rt.Log.LogInfo("comparison set stopped: " + why);
      try { Keys.Show("Comparison set stopped: " + why); } catch (Exception) { }
    }
  }
}
