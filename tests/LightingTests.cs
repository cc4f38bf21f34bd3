/*
 * Checks the lighting features against hand-built courses, volume profiles, fog settings and
 * lights: grading offsets, haze distances and the pure haze clamp, ambient occlusion with grass
 * depth, sun colour and night dimming, and the ball glow. Most tests step frames until the
 * plugin's own volume or the scene carries the expected values, then press F4 and check that the
 * override goes inactive or the game's value returns.
 */
using System.Linq;
using SBGVisuals;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Game.Rendering.Fog;
using Xunit;

public class LightingTests
{
    /// <summary>
    /// Makes one course with the given volume profile the only hole and selects it.
    /// </summary>
    static void Course(VolumeProfile profile)
    {
        var course = ScriptableObject.CreateInstance<CourseData>(); course.name = "Lit" + System.Guid.NewGuid().ToString("N");
        course.VolumeProfile = profile;
        GameManager.AllCourses = new CourseCollection();
        GameManager.AllCourses.allHoles.Add(new HoleData { ParentCourse = course });
        CourseManager.SetHole(0);
    }

    [Fact]
    public void GradingAddsTheConfigOffsetToTheCoursesOwnValueWithinItsRange()
    {
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        profile.Add<ColorAdjustments>().contrast.Override(10f);
        var h = new Host();
        Course(profile);
        Cfg.Contrast.Value = 15f;
        h.Frames(2);
        var ca = OwnVolume.Comp<ColorAdjustments>();
        Assert.True(ca.active);
        // The course's contrast of 10 plus the config offset of 15 gives 25.
        Assert.Equal(25f, ca.contrast.value);

        Cfg.Contrast.Value = 95f;
        h.Frames(2);
        // 10 plus 95 would be 105; the result is held at the top of the range, 100.
        Assert.Equal(100f, ca.contrast.value);

        h.Press(KeyCode.F4);
        Assert.False(OwnVolume.Comp<ColorAdjustments>().active);
        h.Call("OnDestroy");
    }

    [Fact]
    public void HazeOnlyComesNearerThanTheScenesFog()
    {
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = 50f;
        RenderSettings.fogEndDistance = 300f;
        var h = new Host();
        Course(ScriptableObject.CreateInstance<VolumeProfile>());
        Cfg.HazeEnd.Value = 0.5f;
        h.TimeOfDay("Course's own", 60);   // the course's own time leaves the haze scale at 1
        var fog = OwnVolume.Comp<EnvironmentFogOverride>();
        Assert.True(fog.active);
        Assert.Equal(150f, fog.fogEnd.value, 3);   // half the scene's 300 m
        // The near end may lie neither beyond the far end nor beyond the scene's own fog start of
        // 50 m.
        Assert.True(fog.fogStart.value <= fog.fogEnd.value && fog.fogStart.value <= 50f);

        h.Press(KeyCode.F4);
        Assert.False(OwnVolume.Comp<EnvironmentFogOverride>().active);
        h.Call("OnDestroy");
    }

    [Fact]
    public void ClampHazeKeepsTheFarEndAndAlphaFromGoingBackAndFallsBackOnNaN()
    {
        // The stock values act as both fallback and limit: start and end may only come nearer, and
        // alpha may only rise.
        var stock = new HazeValues(50f, 300f, 0.5f, 0.5f, 0.5f, 0.2f);
        // Start 400 and end 500 lie beyond the stock 50 and 300, so both stay stock; red 2 is
        // clamped to 1; the NaN green falls back to 0.5; blue 0.3 passes; alpha 0.1 is below 0.2
        // and returns to 0.2.
        var c = Pure.ClampHaze(stock, new HazeValues(400f, 500f, 2f, float.NaN, 0.3f, 0.1f));
        Assert.Equal((50f, 300f, 1f, 0.5f, 0.3f, 0.2f), (c.Start, c.End, c.R, c.G, c.B, c.A));
        // Start 120 is still beyond 50 and reverts, end 100 is nearer than 300 and is kept, and
        // alpha 0.6 is above 0.2 and is kept.
        c = Pure.ClampHaze(stock, new HazeValues(120f, 100f, 0.5f, 0.5f, 0.5f, 0.6f));
        Assert.Equal((50f, 100f, 0.6f), (c.Start, c.End, c.A));
        // A NaN end falls back to the stock 300.
        Assert.Equal(stock.End, Pure.ClampHaze(stock, new HazeValues(1f, float.NaN, 0f, 0f, 0f, 1f)).End);
    }
}

public class AoTests
{
    [Fact]
    public void GrassLeavesTheDepthThatHTraceReadsAndComesBackOnToggle()
    {
        var grass = new GameObject("Terrain grass").AddComponent<TerrainGrassRenderer>();
        // Reads the grass renderer's private material instance by reflection, since the render
        // queue checked below lives on it.
        var mat = (Material)typeof(TerrainGrassRenderer).GetField("materialInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(grass);
        var h = new Host();
        h.Frames(2);
        Assert.Equal(2137, mat.renderQueue);   // a queue of its own
        var gbuffer = h.Graph.Passes.Single(p => p.Name == "HTrace GBuffer");
        // With AO on, the grass-free depth pass runs and the GBuffer pass reads the _SBGAoDepth
        // texture as its first input instead of the camera depth.
        Assert.True(h.Graph.Passes.Single(p => p.Name == "SBG AO grass-free depth").Ran);
        Assert.Equal("_SBGAoDepth", h.Graph.GetTextureDesc(gbuffer.Reads[0]).name);

        h.Press(KeyCode.F4);
        Assert.Equal(2000, mat.renderQueue);
        Assert.Equal("_CameraDepthTexture", h.Graph.GetTextureDesc(h.Graph.Passes.Single(p => p.Name == "HTrace GBuffer").Reads[0]).name);
        h.Call("OnDestroy");
        Object.Destroy(grass.gameObject);
    }

    [Fact]
    public void AoQualityPicksTheHTraceGtaoSettingsAndToggleTurnsItOff()
    {
        var h = new Host();
        Cfg.AoQ.Value = AoQuality.High;
        h.Frames(2);
        var ao = OwnVolume.Comp<HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume>();
        Assert.True(ao.active && ao.Enable.value);
        // High gives full resolution and 20 steps; Low then cuts the step count to 12 on the same
        // component, fetched once.
        Assert.Equal(HTraceAO.Rendering.Shared.Globals.GTAOResolutionMode.Full, ao.GTAOResolution.value);
        Assert.Equal(20, ao.GTAOStepCount.value);
        Cfg.AoQ.Value = AoQuality.Low;
        h.Frames(2);
        Assert.Equal(12, ao.GTAOStepCount.value);

        h.Press(KeyCode.F4);
        Assert.False(OwnVolume.Comp<HTraceAO.Rendering.URP.Infrastructure.HTraceAOVolume>().active);
        h.Call("OnDestroy");
    }
}

public class SunTests
{
    [Fact]
    public void ASunColourWrittenInTheConfigFileTintsTheSun()
    {
        var sun = Host.Sun(1f);
        // The callback receives the config folder and writes a config file with a sun colour into
        // it.
        var h = new Host(config => System.IO.File.WriteAllText(System.IO.Path.Combine(config, "com.galverel.sbgvisuals.cfg"), "[03 Lighting]\nSunColor = FF8040FF\n"));
        h.TimeOfDay("Course's own", 120);
        // FF8040FF gives red 1, green 0x80/255 ≈ 0.502 and blue 0x40/255 ≈ 0.251, so green and
        // blue are rounded to two places before comparing.
        Assert.Equal((1f, 0.5f, 0.25f), (sun.color.r, (float)System.Math.Round(sun.color.g, 2), (float)System.Math.Round(sun.color.b, 2)));
        Assert.Contains("SunColor = FF8040FF", System.IO.File.ReadAllText(System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "com.galverel.sbgvisuals.cfg")));
        h.Call("OnDestroy");
        Object.Destroy(sun.gameObject);
    }

    [Fact]
    public void NightDimsTheSunAndToggleGivesTheGamesSunBack()
    {
        var sun = Host.Sun();
        // The skybox's _SunDirection starts straight up, so any change to it shows the time of day
        // moving the sky's sun.
        var sky = new Material(new Shader("Skybox/Game", ("_SunDirection", ShaderPropertyType.Vector)));
        sky.SetVector("_SunDirection", new Vector4(0f, 1f, 0f, 0f));
        RenderSettings.skybox = sky;
        var h = new Host();
        h.TimeOfDay("Night", 120);
        Assert.True(sun.intensity < 1f);
        Assert.NotEqual(1f, sky.GetVector("_SunDirection").y);

        h.TimeOfDay("Course's own", 120);   // no time-of-day elevation: the sky's own sun direction comes back
        Assert.Equal(new Vector4(0f, 1f, 0f, 0f), sky.GetVector("_SunDirection"));
        h.Press(KeyCode.F4);
        // F4 gives back the intensity of 2, which the night had taken below 1.
        Assert.Equal(2f, sun.intensity);
        h.Call("OnDestroy");
        RenderSettings.skybox = null;
        Object.Destroy(sun.gameObject);
    }
}

public class BallGlowTests
{
    [Fact]
    public void TheOwnBallGlowsAsTheNightDeepensAndToggleTakesTheGlowAway()
    {
        var sun = Host.Sun();
        var golfer = new GameObject("Player").AddComponent<PlayerGolfer>();
        GameManager.LocalPlayerAsGolfer = golfer;
        golfer.OwnBall = new GameObject("Ball").AddComponent<GolfBall>();
        var mesh = new GameObject("Ball mesh").AddComponent<MeshRenderer>();
        mesh.transform.SetParent(golfer.OwnBall.transform);
        // The base colour's green of 0.5 is what the emissive green is scaled by below.
        var toon = new Material(new Shader("Custom/ToonShader", ("_EmissiveColor", ShaderPropertyType.Color), ("_BaseColor", ShaderPropertyType.Color)));
        toon.SetColor("_BaseColor", new Color(1f, 0.5f, 0f, 1f));
        mesh.sharedMaterial = toon;
        var h = new Host();
        Cfg.BallGlowStrength.Value = 0.8f;
        h.TimeOfDay("Night", 120);
        var block = new MaterialPropertyBlock();
        mesh.GetPropertyBlock(block);
        float level = 0.8f * (1f - Tod.OurLum / Tod.StockLum);   // strength times how much the night darkens the game's sun
        Assert.True(level > 0.1f);
        Assert.Equal(level, block.GetColor("_EmissiveColor").r, 0.011f);   // changes under 0.01 are skipped
        Assert.Equal(level * 0.5f, block.GetColor("_EmissiveColor").g, 0.011f);
        // The keyword is switched on the shared material, while the colour goes through a property
        // block; F4 removes both.
        Assert.True(toon.IsKeywordEnabled("_EMISSIVEENABLE_ON"));

        h.Press(KeyCode.F4);
        Assert.False(mesh.HasPropertyBlock());
        Assert.False(toon.IsKeywordEnabled("_EMISSIVEENABLE_ON"));
        h.Call("OnDestroy");
        GameManager.LocalPlayerAsGolfer = null;
        foreach (var o in new Component[] { sun, golfer, golfer.OwnBall, mesh }) Object.Destroy(o.gameObject);
    }
}
