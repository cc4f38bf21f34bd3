/*
 * Checks the tools: the control variant of the first-person key runs an FPS test that writes a
 * CSV, a settings menu row captures a comparison set of pictures and restores the look, and each
 * new course gets one probe report file.
 */
using System.IO;
using System.Linq;
using SBGVisuals;
using UnityEngine;
using Xunit;

public class ToolsTests
{
    [Fact]
    public void CtrlFirstPersonKeyMeasuresEachFeatureOffAndWritesACsv()
    {
        var h = new Host();
        // Each measuring step lasts two seconds.
        Cfg.BenchSeconds.Value = 2f;
        h.Frames(1);
        h.Press(KeyCode.F6, control: true);
        Assert.Contains(h.Log, l => l.StartsWith("FPS test started"));
        Assert.True(h.FramesUntil(() => h.Log.Any(l => l.StartsWith("FPS test done"))));
        string bench = Path.Combine(BepInEx.Paths.ConfigPath, "SBGVisuals", "bench");
        Assert.True(h.FramesUntil(() => Directory.Exists(bench) && Directory.GetFiles(bench, "bench-*.csv").Length == 1));
        // The header is the third line, so two lines come before it.
        var lines = File.ReadAllLines(Directory.GetFiles(bench).Single());
        Assert.Equal("step,feature_off,frames,mean_ms,mean_fps,low1_fps", lines[2]);
        Assert.StartsWith("1,\"(baseline)\",12", lines[3]);
        // 1000 / 60 = 16.667 ms a frame; at a steady 60 fps the 1% low equals the mean.
        Assert.EndsWith(",16.667,60.0,60.0", lines[3]);   // steady 60 fps frames

        h.Press(KeyCode.F6, control: true);
        // A second press stops the test early, before F4.
        h.Press(KeyCode.F4);
        Assert.Contains(h.Log, l => l.StartsWith("FPS test stopped"));
        h.Call("OnDestroy");
    }

    [Fact]
    public void MenuToolRowCapturesTheComparisonSetAndPutsTheLookBack()
    {
        var h = new Host();
        var course = ScriptableObject.CreateInstance<CourseData>(); course.name = "Meadow";
        GameManager.AllCourses = new CourseCollection();
        GameManager.AllCourses.allHoles.Add(new HoleData { ParentCourse = course });
        CourseManager.SetHole(0);
        Cfg.TodSeconds.Value = 0.5f;
        Cfg.ScreenshotFolder.Value = Path.Combine(h.Root, "shots");
        var menu = SettingsMenu.Make();
        Assert.True(h.FramesUntil(() => LutStore.Entries != null && Host.Row(menu, "Tools: capture comparison set") != null));
        // The current time, weather and filter are saved, so the final check can show they were
        // put back.
        string time = Tod.Choice, weather = WeatherFeature.Current, filter = FiltersFeature.Current;

        Host.Row(menu, "Tools: capture comparison set").value = 1;
        Assert.Contains(h.Log, l => l.StartsWith("comparison set started"));
        Assert.True(h.FramesUntil(() => h.Log.Any(l => l.StartsWith("comparison set done"))));
        // The log line gives, after its prefix, the folder the pictures went to.
        string dir = h.Log.Single(l => l.StartsWith("comparison set done")).Substring("comparison set done: ".Length);
        const int pictures = 2 + 9 + 5 + 8;   // F4 off and on, Dynamic and 8 times of day, 5 weathers, 8 built-in filters
        Assert.True(h.FramesUntil(() => Directory.Exists(dir) && Directory.GetFiles(dir, "*.png").Length == pictures));
        Assert.Equal((time, weather, filter), (Tod.Choice, WeatherFeature.Current, FiltersFeature.Current));
        h.Call("OnDestroy");
    }
}

public class ProbeTests
{
    [Fact]
    public void EachNewCourseGetsOneProbeReportFile()
    {
        var h = new Host();
        var course = ScriptableObject.CreateInstance<CourseData>(); course.name = "Probe" + System.Guid.NewGuid().ToString("N");
        GameManager.AllCourses = new CourseCollection();
        GameManager.AllCourses.allHoles.Add(new HoleData { ParentCourse = course });
        h.Frames(240);   // lets a report still pending from an earlier test's hole go out first
        CourseManager.SetHole(0);
        // The report's file name is the course name passed through SafeName, in the probe folder.
        string file = Path.Combine(BepInEx.Paths.ConfigPath, "SBGVisuals", "probe", PureTools.SafeName(course.name) + ".txt");
        // Waits until the file holds the local player renderers section, not just until it exists.
        Assert.True(h.FramesUntil(() => File.Exists(file) && File.ReadAllText(file).Contains("--- local player renderers")));
        string report = File.ReadAllText(file);
        Assert.StartsWith($"PROBE report (SBGVisuals 0.9.1) course '{course.name}'", report);
        Assert.Contains("--- course fog stock values", report);
        h.Call("OnDestroy");
    }
}
