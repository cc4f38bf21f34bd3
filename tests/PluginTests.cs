using SBGVisuals;
using UnityEngine;
using Xunit;

public class PluginTests
{
    [Fact]
    public void StartsTogglesReappliesDriftAndRestoresOnShutdown()
    {
        var h = new Host();
        h.Frames(1);
        Assert.Contains(h.Log, l => l.StartsWith("SBG Visuals 0.10.1 ready"));
        Assert.Equal(1.5f, h.Asset.renderScale);

        h.Press(KeyCode.F4);
        Assert.Equal(1f, h.Asset.renderScale);
        h.Press(KeyCode.F4);
        Assert.Equal(1.5f, h.Asset.renderScale);

        h.Asset.renderScale = 1f;   // the game writes its own value back
        h.Frames(70);
        Assert.Equal(1.5f, h.Asset.renderScale);

        Cfg.RenderScale.Value = 1.25f;
        h.Frames(2);
        Assert.Equal(1.25f, h.Asset.renderScale);

        h.Call("OnDestroy");
        Assert.Equal(1f, h.Asset.renderScale);
    }
}
