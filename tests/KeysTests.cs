using System.IO;
using System.Linq;
using SBGVisuals;
using UnityEngine;
using Xunit;

public class KeysTests
{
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
        Assert.True(h.FramesUntil(() => Panel(h).Any(l => l.StartsWith("Screenshot saved: "))));
        var png = Directory.GetFiles(Path.Combine(h.Root, "shots"), "*.png").Single();
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png).Take(4).ToArray());

        Cfg.ScreenshotOn.Value = false;
        h.Press(KeyCode.F6, shift: true);
        Assert.Contains("Screenshot: off", Panel(h));
        h.Call("OnDestroy");
    }
}
