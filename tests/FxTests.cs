/*
 * Checks the shader-bundle passes, the first-person key, photo mode and the HUD scale on a fresh
 * Host. Bundle shaders come from AssetBundle.Placeholders once Host.Bundle has written the bundle
 * file, and the tests read the passes queued on the game camera's renderer and the render graph of
 * the last frame. The camera and HUD tests set up the player and camera modules by hand, press
 * keys, and check that a second press, F4 or OnDestroy undoes the change.
 */
using System.IO;
using System.Linq;
using SBGVisuals;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class FxTests
{
    [Fact]
    public void BundleShadersBecomePassesOnTheGameCameraAndGoAwayOnToggle()
    {
        AssetBundle.Placeholders["sbgvisuals.bundle"] = new Object[] {
            new Shader("Hidden/SBGVisuals/Outline"), new Shader("Hidden/SBGVisuals/GodRays"), new Shader("Hidden/SBGVisuals/SSR") { passCount = 3 } };
        var h = new Host(Host.Bundle);
        // The queue list is taken once before any frame runs and read again later to see what the
        // renderer has queued.
        var queued = GameManager.Camera.GetUniversalAdditionalCameraData().scriptableRenderer.Queued;
        Assert.True(h.FramesUntil(() => h.Log.Contains("shader bundle loaded: 3 shader(s)")));
        h.Frames(2);
        var graph = RenderPipelineManager.RenderCamera(GameManager.Camera);
        // One FxPass per loaded shader: outlines, god rays and SSR.
        Assert.Equal(3, queued.OfType<FxPass>().Count());
        Assert.Contains(h.Log, l => l == "B1 outlines: depth texture 2880x1620, camera target 2880x1620, screen 1920x1080");
        Assert.Contains(graph.Passes, p => p.Name == "SBG Outlines" && p.Ran);

        h.Press(KeyCode.F4);
        // A frame is rendered after F4 so the renderer queues again, and none of its passes may be
        // an FxPass.
        RenderPipelineManager.RenderCamera(GameManager.Camera);
        Assert.Empty(queued.OfType<FxPass>());
        h.Call("OnDestroy");
    }

    [Fact]
    public void GodRaysStepByQualityAndReflectionsTraceOnTheOpaqueTexture()
    {
        AssetBundle.Placeholders["sbgvisuals.bundle"] = new Object[] { new Shader("Hidden/SBGVisuals/GodRays"), new Shader("Hidden/SBGVisuals/SSR") { passCount = 3 } };
        var sun = Host.Sun(pitch: 20f, yaw: 180f);   // low and straight ahead of the camera
        var ice = new GameObject("Rink").AddComponent<MeshRenderer>();
        ice.sharedMaterial = new Material(new Shader("Universal Render Pipeline/Lit")) { name = "Ice" };
        var h = new Host(Host.Bundle);
        // Waits for the SSR mask to be ready and its composite pass to appear; then all five
        // passes must have run in the last graph.
        Assert.True(h.FramesUntil(() => SsrMask.Ready && h.Graph.Passes.Any(p => p.Name == "SBG SSR composite")));
        foreach (var name in new[] { "SBG SSR mask", "SBG SSR trace", "SBG SSR composite", "SBG God rays blur", "SBG God rays composite" })
            Assert.Contains(h.Graph.Passes, p => p.Name == name && p.Ran);

        var rays = (Material)typeof(FxFeature).GetField("Mat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(Rt.Features.OfType<GodRaysFeature>().Single());
        // The god-rays material carries its step count in the z of _SBG_Sun: 16, 24 and 32 for
        // Low, Medium and High, each applied within one frame.
        foreach (var (quality, steps) in new[] { (FxQuality.Low, 16f), (FxQuality.Medium, 24f), (FxQuality.High, 32f) })
        {
            Cfg.RaysQ.Value = quality;
            h.Frames(1);
            Assert.Equal(steps, rays.GetVector("_SBG_Sun").z);
        }
        h.Call("OnDestroy");
        Object.Destroy(sun.gameObject); Object.Destroy(ice.gameObject);
    }

    [Fact]
    public void AMissingBundleIsReportedAndTheFxFeaturesStayOff()
    {
        // No Bundle step, so no sbgvisuals.bundle file lies beside the plug-in.
        var h = new Host();
        h.Frames(2);
        Assert.Contains(h.Log, l => l.StartsWith("shader bundle unavailable, outlines/god rays/SSR stay off"));
        RenderPipelineManager.RenderCamera(GameManager.Camera);
        Assert.Empty(GameManager.Camera.GetUniversalAdditionalCameraData().scriptableRenderer.Queued.OfType<FxPass>());
        h.Call("OnDestroy");
    }
}

public class FirstPersonTests
{
    [Fact]
    public void FirstPersonKeyEntersTheFirstPersonModuleWithTheConfiguredViewAngleAndLeaves()
    {
        var h = new Host();
        h.Frames(1);
        // The wish is static and outlives an earlier test's plug-in: switch it off and let its 2 s hold run out.
        if (FirstPersonFeature.Wanted) { h.Press(KeyCode.F6); h.Frames(130); }
        var player = new GameObject("Player");
        GameManager.LocalPlayerInfo = player.AddComponent<PlayerInfo>();
        GameManager.LocalPlayerAsGolfer = player.AddComponent<PlayerGolfer>();
        CameraModuleController.FirstPerson = new GameObject("First person").AddComponent<FirstPersonCameraModule>();
        CameraModuleController.Orbit = new GameObject("Orbit").AddComponent<OrbitCameraModule>();
        // The orbit yaw of 40 must carry over to the first-person module on entering.
        CameraModuleController.Orbit.SetYaw(40f);
        CameraModuleController.TransitionTo(CameraModuleType.ThirdPerson);
        // The 70 set here must reach the first-person module as FovOverride and go back to null on
        // leaving.
        Cfg.FpFovOn.Value = true;
        Cfg.FpFov.Value = 70f;
        h.Frames(1);

        h.Press(KeyCode.F6);
        Assert.Equal(CameraModuleType.FirstPerson, CameraModuleController.CurrentModuleType);
        Assert.Equal(40f, CameraModuleController.FirstPerson.Yaw);
        Assert.Equal(70f, CameraModuleController.FirstPerson.FovOverride);

        h.Press(KeyCode.F6);
        Assert.Equal(CameraModuleType.ThirdPerson, CameraModuleController.CurrentModuleType);
        Assert.Null(CameraModuleController.FirstPerson.FovOverride);
        h.Call("OnDestroy");
    }
}

public class PhotoTests
{
    [Fact]
    public void PhotoKeyEntersPhotoModeOnlyOnTheDrivingRange()
    {
        var h = new Host();
        var player = new GameObject("Player");
        GameManager.LocalPlayerInfo = player.AddComponent<PlayerInfo>();
        GameManager.LocalPlayerAsGolfer = player.AddComponent<PlayerGolfer>();
        // Starts from the Pure module, which the second P press must return to.
        CameraModuleController.TransitionTo(CameraModuleType.Pure);
        Cfg.PhotoModeOn.Value = true;
        Cfg.PhotoKey.Value = KeyCode.P;
        h.Frames(1);

        h.Press(KeyCode.P);
        Assert.Equal(CameraModuleType.Pure, CameraModuleController.CurrentModuleType);   // not on a course

        // A DrivingRangeManager in the scene is what lets the same key enter photo mode.
        var range = new GameObject("Driving range").AddComponent<DrivingRangeManager>();
        h.Press(KeyCode.P);
        Assert.Equal(CameraModuleType.Photo, CameraModuleController.CurrentModuleType);
        h.Press(KeyCode.P);
        Assert.Equal(CameraModuleType.Pure, CameraModuleController.CurrentModuleType);
        Object.Destroy(range);
        h.Call("OnDestroy");
    }
}

public class HudTests
{
    [Fact]
    public void APanelScaleFromTheConfigReachesThePanelAndToggleGivesTheGamesSizeBack()
    {
        var board = new GameObject("Scoreboard").AddComponent<Scoreboard>();
        // The config file is written before start, so the plug-in reads a ScoreboardScale of 0.5
        // from the [08 HUD] section on its first load.
        var h = new Host(config => File.WriteAllText(Path.Combine(config, "com.galverel.sbgvisuals.cfg"), "[08 HUD]\nScoreboardScale = 0.5\n"));
        h.Frames(2);
        Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), board.transform.localScale);

        h.Press(KeyCode.F4);
        // F4 gives back the scoreboard's scale of one.
        Assert.Equal(Vector3.one, board.transform.localScale);
        h.Call("OnDestroy");
        Object.Destroy(board.gameObject);
    }
}
