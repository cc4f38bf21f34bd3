/*
 * Checks start-up, the F4 toggle, reapplying the render scale after the game overwrites it, and
 * restoring the game's value on shutdown. The weather test steps the weather with the shift
 * variant of the cycle key and checks particles, overcast and wind lean.
 */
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
        // The game's own write of 1 is replaced by the configured 1.5 within 70 frames.
        Assert.Equal(1.5f, h.Asset.renderScale);

        Cfg.RenderScale.Value = 1.25f;
        h.Frames(2);
        Assert.Equal(1.25f, h.Asset.renderScale);

        h.Call("OnDestroy");
        // OnDestroy puts the game's 1 back.
        Assert.Equal(1f, h.Asset.renderScale);
    }
}

public class WeatherTests
{
    [Fact]
    public void ShiftCycleKeyStepsTheWeatherWithParticlesOvercastAndWind()
    {
        var h = new Host();
        WindManager.Wind = new Vector3(5f, 0f, 0f);   // half the top speed of 10
        h.Frames(1);
        Assert.Equal("Clear", WeatherFeature.Current);
        Assert.Null(GameObject.Find("SBGVisuals weather"));

        // With shift held, the cycle key steps the weather rather than the time of day.
        h.Press(KeyCode.F10, shift: true);
        Assert.Equal("Rain", WeatherFeature.Current);
        var ps = GameObject.Find("SBGVisuals weather").GetComponent<ParticleSystem>();
        Assert.Equal(900, ps.main.maxParticles);            // 0.6 of 1500
        Assert.Equal(1f, Tod.Overcast);
        Assert.InRange(ps.velocityOverLifetime.x, 0.01f, 1f);   // on its way to 3, smoothed over a second
        Assert.Equal(-12f, ps.velocityOverLifetime.y);
        h.Frames(400);
        Assert.Equal(3f, ps.velocityOverLifetime.x, 2);          // half of the top lean, 6
        Cfg.WindFollowOn.Value = false;
        h.Frames(400);
        Assert.Equal(1.5f, ps.velocityOverLifetime.x, 2);        // the fixed slant
        Cfg.WindFollowOn.Value = true;

        h.Press(KeyCode.F10, shift: true);
        h.Press(KeyCode.F10, shift: true);
        Assert.Equal("Snow", WeatherFeature.Current);
        // Two more presses from Rain reach Snow, whose system holds 600 particles.
        Assert.Equal(600, GameObject.Find("SBGVisuals weather").GetComponent<ParticleSystem>().main.maxParticles);

        h.Press(KeyCode.F4);
        Assert.Null(GameObject.Find("SBGVisuals weather"));
        // F4 removes the weather object and clears the overcast back to 0.
        Assert.Equal(0f, Tod.Overcast);
        h.Call("OnDestroy");
        WindManager.Wind = Vector3.zero;
    }
}
