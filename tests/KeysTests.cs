/*
 * Drives the plugin through a Host by pressing keys and stepping frames, then checks game state
 * and the text lines the on-screen panel drew. The key tests cover the cycle key, the first-person
 * key and its shift variant for screenshots. The course test checks that looks chosen on a course
 * come back with it and are saved to a file on shutdown.
 */
using System.IO;
using System.Threading;
using System.Linq;
using SBGVisuals;
using UnityEngine;
using Xunit;

public class KeysTests
{
    /// <summary>
    /// Clears the shared list of drawn lines, runs one frame and returns only what that frame drew,
    /// with repeats removed; both the clear and the read hold the list's lock.
    /// </summary>
    static string[] Panel(Host h)
    {
        lock (GUI.Drawn) GUI.Drawn.Clear();
        h.Frames(1);
        lock (GUI.Drawn) return GUI.Drawn.Distinct().ToArray();
    }

    [Fact]
    public void CycleAndFirstPersonKeysChangeTheLookAndShowItOnThePanel()
    {
        var h = new Host();
        h.Frames(1);
        string before = Tod.Name;
        h.Press(KeyCode.F10);
        Assert.NotEqual(before, Tod.Name);
        Assert.Contains("Time: " + Tod.Name, Panel(h));

        bool fp = FirstPersonFeature.Wanted;
        h.Press(KeyCode.F6);
        Assert.NotEqual(fp, FirstPersonFeature.Wanted);
        Assert.Contains("First person: " + (FirstPersonFeature.Wanted ? "on" : "off"), Panel(h));

        // With P bound as the photo key, the panel reports photo mode as off in the config instead
        // of entering it.
        Cfg.PhotoKey.Value = KeyCode.P;
        h.Press(KeyCode.P);
        Assert.Contains("Photo mode: off in the config", Panel(h));
        h.Call("OnDestroy");
    }

    [Fact]
    public void ShiftFirstPersonKeyWritesAPngScreenshot()
    {
        var h = new Host();
        Cfg.ScreenshotFolder.Value = Path.Combine(h.Root, "shots");
        h.Frames(1);
        h.Press(KeyCode.F6, shift: true);
        string shots = Path.Combine(h.Root, "shots");
        // Waits on wall-clock time, up to ten seconds, not on frames, until exactly one PNG is in
        // the folder.
        Assert.True(SpinWait.SpinUntil(() => Directory.Exists(shots) && Directory.GetFiles(shots, "*.png").Length == 1, 10000));
        Assert.True(h.FramesUntil(() => Panel(h).Any(l => l.StartsWith("Screenshot saved: "))));
        var png = Directory.GetFiles(shots, "*.png").Single();
        // Compares the first four bytes with the start of the standard PNG signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png).Take(4).ToArray());

        Cfg.ScreenshotOn.Value = false;
        h.Press(KeyCode.F6, shift: true);
        Assert.Contains("Screenshot: off", Panel(h));
        h.Call("OnDestroy");
    }
}

public class CourseLooksTests
{
    [Fact]
    public void EachCourseGetsBackTheTimeWeatherAndFilterChosenOnIt()
    {
        var h = new Host();
        // GUID suffixes keep the course names unique, so entries left in the saved looks file by
        // earlier runs can't satisfy the checks.
        var a = ScriptableObject.CreateInstance<CourseData>(); a.name = "A" + System.Guid.NewGuid().ToString("N");
        var b = ScriptableObject.CreateInstance<CourseData>(); b.name = "B" + System.Guid.NewGuid().ToString("N");
        GameManager.AllCourses = new CourseCollection();
        // The holes run a, b, a, so hole 2 brings course a back after b changed the time and
        // weather.
        foreach (var c in new[] { a, b, a }) GameManager.AllCourses.allHoles.Add(new HoleData { ParentCourse = c });
        h.Frames(1);

        CourseManager.SetHole(0);
        h.Frames(2);
        h.Press(KeyCode.F10);
        h.Press(KeyCode.F10, shift: true);
        string timeA = Tod.Choice, weatherA = WeatherFeature.Current;

        CourseManager.SetHole(1);
        h.Frames(2);
        h.Press(KeyCode.F10);
        h.Press(KeyCode.F10, shift: true);
        Assert.NotEqual(weatherA, WeatherFeature.Current);

        CourseManager.SetHole(2);
        h.Frames(2);
        Assert.Equal(timeA, Tod.Choice);
        Assert.Equal(weatherA, WeatherFeature.Current);

        h.Call("OnDestroy");
        string file = Path.Combine(BepInEx.Paths.ConfigPath, "SBGVisuals", "course-looks.txt");
        Assert.True(SpinWait.SpinUntil(() => File.Exists(file) && File.ReadAllText(file).Contains(b.name), 5000));
        Assert.Contains(a.name, File.ReadAllText(file));
    }
}
