/*
 * Bench runs a frame-rate test as a small state machine that Tick drives once per frame. Start
 * builds a plan of feature names, Next sets Rt.BenchOff so the named feature re-syncs off, Tick
 * records unscaled frame times after a one-second settle, and EndStep stores the stats and
 * advances. Finish then writes a CSV through Bg and logs the largest gains. Bg chains all file
 * work onto one Task so it runs one job at a time off the main thread, and queues callbacks that
 * Pump runs on the main thread. Binding is a plain record whose ToString formats it for messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace SBGVisuals
{
    // One binding for a game type, method, property, or field, recorded so a game update that renames something is one edit here.
    public sealed class Binding
    {
        public string Asm;
        public string Type;
        public string Member;
        public string Cite;
        public BKind Kind;
        public bool Static;

        public Binding(string asm, string type, BKind kind, string member, bool isStatic, string cite)
        {
            Asm = asm; Type = type; Kind = kind; Member = member; Static = isStatic; Cite = cite;
        }

        public override string ToString()
        {
            // Member must not be null because its Length is read, and an empty Member drops the
            // dotted part, giving "asm: Type (Kind)".
            return Asm + ": " + Type + (Member.Length > 0 ? "." + Member : "") + " (" + Kind.ToString() + ")";
        }
    }

    // Runs the frame-rate test: a baseline, then each live feature switched off in turn, then the baseline again,
    // with a frame-time average taken on the real update loop.
    internal static class Bench
    {
        sealed class Result
        {
            public string Feature = "";
            public int Frames;
            public double MeanMs;
            public double Low1Fps;
        }

        /// <summary>
        /// Holds one step's frame deltas. When it fills, Tick stops recording but the step still
        /// ends on time, so at the 30-second cap this only matters above about 1333 fps.
        /// </summary>
        static readonly float[] buf = new float[40000];
        static readonly List<Result> results = new List<Result>();
        static string stamp = "";
        /// <summary>
        /// A non-null plan is the only running flag: Running, Tick and Abort all test it.
        /// </summary>
        static string[] plan;
        static int step;
        static float stepStart;
        static float seconds;
        static int n;

        public static bool Running { get { return plan != null; } }

        public static void Toggle()
        {
            if (plan != null) { Abort("stopped"); return; }
            Start();
        }

        static void Start()
        {
            if (!Rt.On) { Keys.Show("FPS test: switch the mod on (F4) first"); return; }
            if (Compare.Running || Shot.Busy) { Keys.Show("FPS test: busy"); return; }
            var live = new List<string>();
            foreach (var f in Rt.Features) if (f.IsLive) live.Add(f.Name);
            plan = PureTools.BenchPlan(live);
            results.Clear();
            // Set to -1 so that the first Next increments it to step 0.
            step = -1;
            // Runs the configured per-step time through Pure.Clamp with bounds 2 and 30.
            seconds = Pure.Clamp(Cfg.BenchSeconds.Value, 2f, 30f, 5f);
            stamp = PureTools.Stamp(DateTime.Now);
            // The estimate adds one second per step for the discarded settle time, so 6 steps of 5
            // s give 36 s.
            Rt.Log.LogInfo("FPS test started: " + plan.Length + " steps of " + seconds
                + " s (about " + Mathf.CeilToInt(plan.Length * (seconds + 1f)) + " s). Keep the camera still.");
            Next();
        }

        static void Set(string name)
        {
            // Syncs both the feature that was off and the one now named, so switching from A to B
            // turns A back on and B off, and Set(null) only restores A.
            var before = Rt.BenchOff;
            Rt.BenchOff = name;
            foreach (var f in Rt.Features)
                if (f.Name == before || f.Name == name) f.Sync();
        }

        static void Next()
        {
            // Restores the previous feature before advancing, so it is back on even when this call
            // ends in Finish.
            Set(null);
            step++;
            if (step >= plan.Length) { Finish(); return; }
            Set(plan[step]);
            // Unscaled time keeps step timing independent of Time.timeScale.
            stepStart = Time.unscaledTime;
            n = 0;
            Keys.Show("FPS test: " + (step + 1) + "/" + plan.Length);
        }

        public static void Tick()
        {
            if (plan == null) return;
            try
            {
                if (!Rt.On) { Abort("the mod was switched off"); return; }
                var now = Time.unscaledTime;
                // The first second after a switch is dropped so the feature change settles before
                // any frame is counted.
                if (now - stepStart >= 1f && n < buf.Length)
                    buf[n++] = Time.unscaledDeltaTime;
                // A step lasts 1 + seconds in total, for example 6 s when seconds is 5.
                if (now - stepStart >= 1f + seconds) EndStep();
            }
            catch (Exception)
            {
                // Restores the features and clears the plan before rethrowing, so a failing frame
                // cannot leave a feature switched off.
                Abort("error");
                throw;
            }
        }

        static void EndStep()
        {
            double mean, low;
            PureTools.FrameStats(buf, n, out mean, out low);
            // Plan entries that are null are labelled as baseline steps.
            results.Add(new Result { Feature = plan[step] ?? "(baseline)", Frames = n, MeanMs = mean, Low1Fps = low });
            Next();
        }

        static string Inv(double v, string f)
        {
            // The invariant culture keeps '.' as the decimal mark, so the CSV parses the same in
            // any locale.
            return v.ToString(f, System.Globalization.CultureInfo.InvariantCulture);
        }

        static void Finish()
        {
            var res = results.ToArray();
            // Clearing plan first stops Tick and makes Running false while the report is built.
            plan = null;
            var vsync = QualitySettings.vSyncCount;
            var target = Application.targetFrameRate;
            // Any vsync or target frame rate counts as a cap, because either can flatten the
            // differences between steps.
            var capped = vsync > 0 || target > 0;
            var sb = new StringBuilder();
            sb.Append("# SBGVisuals ").Append(Rt.Version).Append(" FPS test, ").Append(seconds)
              .Append(" s per step (first second discarded), ")
              .Append(Screen.width).Append('x').Append(Screen.height).Append('\n');
            sb.Append("# vSyncCount=").Append(vsync).Append(" targetFrameRate=").Append(target)
              .Append(capped ? " WARNING: a frame cap hides differences between steps" : "").Append('\n');
            sb.Append("step,feature_off,frames,mean_ms,mean_fps,low1_fps\n");
            // mean_fps is 1000 divided by mean_ms, so 16.667 ms gives 60.0, and a zero mean writes
            // 0.
            for (var i = 0; i < res.Length; i++)
                sb.Append(i + 1).Append(",\"").Append(res[i].Feature).Append("\",").Append(res[i].Frames).Append(',')
                  .Append(Inv(res[i].MeanMs, "0.000")).Append(',')
                  .Append(Inv(res[i].MeanMs > 0 ? 1000.0 / res[i].MeanMs : 0, "0.0")).Append(',')
                  .Append(Inv(res[i].Low1Fps, "0.0")).Append('\n');
            // The bytes are built here on the main thread, so the producer passed to Bg only
            // returns the captured array and never touches Unity.
            var bytes = Encoding.UTF8.GetBytes(sb.ToString());
            Bg.Write("bench/bench-" + stamp + ".csv", () => bytes);

            // Gain per feature relative to the average of the two all-on baselines, biggest first.
            var baseline = res.Length >= 2 && res[0].MeanMs > 0 && res[res.Length - 1].MeanMs > 0
                ? 500.0 / res[0].MeanMs + 500.0 / res[res.Length - 1].MeanMs : 0;
            var gains = new List<KeyValuePair<string, double>>();
            // Skips the first and last results as the baselines. A step at 18 ms gives 55.6 − 45 =
            // +10.6 fps.
            for (var i = 1; i < res.Length - 1; i++)
                if (res[i].MeanMs > 0) gains.Add(new KeyValuePair<string, double>(res[i].Feature, 1000.0 / res[i].MeanMs - baseline));
            // Sorts largest gain first, so only the three biggest are named below.
            gains.Sort((a, b) => b.Value.CompareTo(a.Value));
            var top = new StringBuilder();
            for (var i = 0; i < gains.Count && i < 3; i++)
                top.Append(i > 0 ? ", " : "").Append(gains[i].Key).Append(" +").Append(Inv(gains[i].Value, "0.0")).Append(" fps");

            Rt.Log.LogInfo("FPS test done: baseline " + Inv(baseline, "0.0") + " fps; biggest gain when off: "
                + (top.Length > 0 ? top.ToString() : "none") + "; csv bench-" + stamp + ".csv"
                + (capped ? ". WARNING: vSyncCount=" + vsync + " targetFrameRate=" + target
                          + " caps the frame rate and hides differences." : ""));
            Keys.Show("FPS test done" + (capped ? " (frame cap on: see log)" : ""));
        }

        public static void Abort(string why)
        {
            // Returns at once when no test is running, so a second call does nothing.
            if (plan == null) return;
            plan = null;
            // The restore is guarded so that its failure is only logged, and BenchOff is still
            // cleared on the next line.
            try { Set(null); }
            catch (Exception e) { Rt.Log.LogWarning("FPS test restore failed: " + e.GetType().Name + ": " + e.Message); }
            Rt.BenchOff = null;
            Rt.Log.LogInfo("FPS test stopped: " + why);
            try { Keys.Show("FPS test stopped: " + why); } catch (Exception) { }
        }
    }

    // Background writer and main-thread scheduler for everything that touches a file.
    // Background work goes one step at a time through one queue writing into the mod folder, and anything that
    // can run after it finishes goes back to the main thread, through Pump, between updates.
    internal static class Bg
    {
        static string dir = "";
        /// <summary>
        /// Each job is chained onto the end of this task, so jobs run strictly one after another.
        /// </summary>
        static Task tail = Task.CompletedTask;
        static readonly object gate = new object();
        static readonly ConcurrentQueue<Action> main = new ConcurrentQueue<Action>();
        static int saveQueued;

        public static string Dir { get { return dir; } }

        public static void Start(string configDir)
        {
            dir = System.IO.Path.Combine(configDir, "SBGVisuals");
        }

        static void Enqueue(Action work)
        {
            // The lock keeps two threads from chaining onto the same tail and running their jobs
            // in parallel.
            lock (gate)
                tail = tail.ContinueWith(_ =>
                {
                    // Failures are caught inside the job, so the task never faults and later
                    // continuations still run. The warning is posted so logging happens on the
                    // main thread.
                    try { work(); }
                    catch (Exception e) { Post(delegate { Rt.Log.LogWarning("background writer: " + e.GetType().Name + ": " + e.Message); }); }
                }, TaskScheduler.Default);
        }

        static void Post(Action a)
        {
            main.Enqueue(a);
        }

        static string Full(string path)
        {
            // Relative paths resolve under the mod folder. Before Start, dir is empty and Combine
            // leaves the path unchanged.
            return System.IO.Path.IsPathRooted(path) ? path : System.IO.Path.Combine(dir, path);
        }

        // producer runs on a thread of the pool, so it must not call Unity; done, when given, runs on the main thread with null or the failure text.
        public static void Write(string path, Func<byte[]> producer, Action<string> done = null)
        {
            Enqueue(delegate
            {
                string err = null;
                try
                {
                    var full = Full(path);
                    // Creates any missing folders, such as bench/, before writing.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
                    System.IO.File.WriteAllBytes(full, producer());
                }
                catch (Exception e)
                {
                    err = e.GetType().Name + ": " + e.Message;
                    Post(delegate { Rt.Log.LogWarning("background writer: " + path + ": " + err); });
                }
                // done is posted on success and on failure alike, with err left null only on
                // success.
                if (done != null) Post(delegate { done(err); });
            });
        }

        // done runs on the main thread with the file's text, or null when it is not there yet.
        public static void Read(string path, Action<string> done)
        {
            Enqueue(delegate
            {
                string text = null;
                try
                {
                    var full = Full(path);
                    // A missing file is not an error: text stays null and done still runs.
                    if (System.IO.File.Exists(full)) text = System.IO.File.ReadAllText(full);
                }
                catch (Exception e)
                {
                    Post(delegate { Rt.Log.LogWarning("background reader: " + path + ": " + e.GetType().Name + ": " + e.Message); });
                }
                Post(delegate { done(text); });
            });
        }

        // Queued once however often it is asked, so a burst of changes makes one write of the file.
        public static void SaveConfig(BepInEx.Configuration.ConfigFile f)
        {
            // Only the caller that changes the flag from 0 to 1 queues a save. Later calls return
            // until the job starts.
            if (Interlocked.Exchange(ref saveQueued, 1) != 0) return;
            Enqueue(delegate
            {
                // The flag is reset before Save, so a change made during the write queues one more
                // save.
                Interlocked.Exchange(ref saveQueued, 0);
                f.Save();
            });
        }

        public static void Pump()  // from Update on the main thread
        {
            Action a;
            // Drains everything posted so far. A throwing callback is logged and does not stop the
            // ones after it.
            while (main.TryDequeue(out a))
                try { a(); }
                catch (Exception e) { Rt.Log.LogWarning("background callback: " + e.GetType().Name + ": " + e.Message); }
        }

        // Waits up to two seconds for what is queued, then runs what it posted back.
        public static void Shutdown()
        {
            Task t;
            // Takes the tail under the lock so that work queued afterwards is not waited on.
            lock (gate) t = tail;
            // A timeout just returns, and any wait error is ignored so shutdown can go on.
            try { t.Wait(2000); } catch (Exception) { }
            // Runs the callbacks that finished jobs posted, including their warnings.
            Pump();
        }
    }
}
