/*
 * Writes a valid and a broken .cube file into the luts folder under the config path before start,
 * and checks that the broken one is skipped with its line and reason. Ctrl+F10 then cycles to the
 * valid filter, whose table reaches the ColorLookup override, and F4 turns that override off.
 */
using System.IO;
using SBGVisuals;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

public class FilterTests
{
    [Fact]
    public void CtrlCycleKeyReachesACubeFileFromTheConfigFolderAndShowsItsLut()
    {
        var h = new Host(config =>
        {
            string dir = Directory.CreateDirectory(Path.Combine(config, "SBGVisuals", "luts")).FullName;
            File.WriteAllText(Path.Combine(dir, "Teal.cube"), "LUT_3D_SIZE 2\n0 0 0\n1 0 0\n0 1 0\n1 1 0\n0 0 1\n1 0 1\n0 1 1\n1 1 1\n");
            File.WriteAllText(Path.Combine(dir, "Broken.cube"), "LUT_3D_SIZE 2\n0 0 x\n");
        });
        Assert.True(h.FramesUntil(() => LutStore.Entries != null && System.Array.Exists(LutStore.Entries, e => e.Name == "Teal")));
        Assert.DoesNotContain(LutStore.Entries, e => e.Name == "Broken");
        Assert.Contains("Broken.cube skipped: line 2: not three numbers", LutStore.Errors);

        // At most one press per entry, so a missing entry fails the next assert instead of looping
        // on.
        for (int i = 0; i < LutStore.Entries.Length && FiltersFeature.Current != "Teal"; i++) h.Press(KeyCode.F10, control: true);
        Assert.Equal("Teal", FiltersFeature.Current);
        var look = OwnVolume.Comp<ColorLookup>();
        Assert.True(h.FramesUntil(() => look.active && look.texture.value != null));
        Assert.Equal("SBGVisuals filter", look.texture.value.name);

        h.Press(KeyCode.F4);
        Assert.False(OwnVolume.Comp<ColorLookup>().active);
        h.Call("OnDestroy");
    }
}
