/*
 * Checks the quality features, namely LOD bias, anisotropic filtering, queued frames, shadow
 * distance and resolution, anti-aliasing and upscaling filter, and that F4 puts back the values
 * that were in place before. The FSR3 tests load compute shaders from a bundle and check a running
 * context, the motion probe and the refusal when shaders are missing.
 */
using SBGVisuals;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

public class QualityTests
{
    [Fact]
    public void QualityFeaturesWriteTheirSettingsAndPutTheGamesBackOnToggle()
    {
        // These values are set before the host starts, and they are the ones F4 must restore.
        QualitySettings.lodBias = 1.5f;
        QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
        QualitySettings.maxQueuedFrames = 3;
        var h = new Host();
        Cfg.QueuedFrames.Value = QueuedFramesMode.One;
        // Shadow values set after the host is built but before any frame are still the ones F4
        // restores.
        h.Asset.shadowDistance = 80f;
        h.Asset.mainLightShadowmapResolution = 2048;
        var camData = GameManager.Camera.GetUniversalAdditionalCameraData();
        h.Frames(2);
        Assert.Equal(3f, QualitySettings.lodBias);
        Assert.Equal(AnisotropicFiltering.ForceEnable, QualitySettings.anisotropicFiltering);
        Assert.Equal(1, QualitySettings.maxQueuedFrames);
        Assert.Equal(200f, h.Asset.shadowDistance);
        Assert.Equal(8192, h.Asset.mainLightShadowmapResolution);
        Assert.Equal(AntialiasingMode.SubpixelMorphologicalAntiAliasing, camData.antialiasing);

        h.Press(KeyCode.F4);
        Assert.Equal(1.5f, QualitySettings.lodBias);
        Assert.Equal(AnisotropicFiltering.Disable, QualitySettings.anisotropicFiltering);
        Assert.Equal(3, QualitySettings.maxQueuedFrames);
        Assert.Equal(80f, h.Asset.shadowDistance);
        Assert.Equal(2048, h.Asset.mainLightShadowmapResolution);
        Assert.Equal(AntialiasingMode.None, camData.antialiasing);
        h.Call("OnDestroy");
    }

    [Fact]
    public void AaOffKeepsTheGamesOwnAa()
    {
        // The callback makes FXAA the game's own choice; with Aa off the plugin leaves it in place
        // of its SMAA.
        var h = new Host(_ => GameManager.Camera.GetUniversalAdditionalCameraData().antialiasing = AntialiasingMode.FastApproximateAntialiasing);
        h.Frames(2);
        Assert.Equal(AntialiasingMode.SubpixelMorphologicalAntiAliasing, GameManager.Camera.GetUniversalAdditionalCameraData().antialiasing);
        Cfg.Aa.Value = AaChoice.Off;
        h.Frames(2);
        Assert.Equal(AntialiasingMode.FastApproximateAntialiasing, GameManager.Camera.GetUniversalAdditionalCameraData().antialiasing);
        h.Call("OnDestroy");
    }

    [Fact]
    public void UpscalerChoiceSetsTheUrpFilterBelowNativeScale()
    {
        var h = new Host();
        // 0.75 is below native scale, so the FSR1 choice maps to URP's FSR filter.
        Cfg.RenderScale.Value = 0.75f;
        Cfg.Upscaler.Value = UpscalerChoice.FSR1;
        h.Frames(2);
        Assert.Equal(0.75f, h.Asset.renderScale);
        Assert.Equal(UpscalingFilterSelection.FSR, h.Asset.upscalingFilter);
        h.Frames(4);   // the probe logs what URP resolved for the camera, four frames on
        Assert.Contains(h.Log, l => l.StartsWith("SBGVisuals upscaler: probe camera 'Main Camera' choice=FSR1 STP enabled=False resolved filter=FSR"));
        h.Press(KeyCode.F4);
        Assert.Equal(UpscalingFilterSelection.Auto, h.Asset.upscalingFilter);
        h.Call("OnDestroy");
    }
}

public class Fsr3Tests
{
    /// <summary>
    /// Starts a host whose config folder gets the shader bundle and a config file with the given
    /// lines under the quality section.
    /// </summary>
    static Host Start(string quality) => new Host(config =>
    {
        Host.Bundle(config);
        System.IO.File.WriteAllText(System.IO.Path.Combine(config, "com.galverel.sbgvisuals.cfg"), "[01 Quality]\n" + quality);
    });

    [Fact]
    public void Fsr3CreatesItsContextAndDispatchesEachFrameWithItsDebugLog()
    {
        // Fills the bundle with a compute shader for each name in Fsr3Rules.ShaderNames.
        AssetBundle.Placeholders["sbgvisuals.bundle"] = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(Fsr3Rules.ShaderNames, n => (Object)new ComputeShader { name = n }));
        var h = Start("Upscaler = FSR3\nRenderScale = 0.67\nFsr3DebugLog = true\n");
        Assert.True(h.FramesUntil(() => Fsr3Run.Context != null));
        // 1920 × 0.67 = 1286.4 and 1080 × 0.67 = 723.6, so the expected render size 1286x723 is
        // truncated, not rounded.
        Assert.Contains(h.Log, l => l.StartsWith("SBGVisuals fsr3: context created: render 1286x723 display 1920x1080"));
        h.Frames(2);
        float frame = Fsr3Run.Context.DebugLastConstants.frameIndex;
        h.Frames(10);
        // The frame index in the dispatched constants rises by exactly one per frame.
        Assert.Equal(frame + 10, Fsr3Run.Context.DebugLastConstants.frameIndex);
        Assert.True(h.FramesUntil(() => h.Log.Exists(l => l.StartsWith("SBGVisuals fsr3dbg: history accumulation (R8 Accumulation texture") && l.Contains(" 1920x1080 "))));
        // While FSR3 runs, URP's own filter is set to Linear.
        Assert.Equal(UpscalingFilterSelection.Linear, h.Asset.upscalingFilter);

        h.Press(KeyCode.F4);
        Assert.Equal(UpscalingFilterSelection.Auto, h.Asset.upscalingFilter);
        h.Call("OnDestroy");
    }

    [Fact]
    public void TheMotionViewProbeReadsBackTheMotionAtItsSize()
    {
        var h = Start("Fsr3Probe = true\nFsr3ProbeMode = MotionView\nRenderScale = 1\n");
        Assert.True(h.FramesUntil(() => h.Log.Exists(l => l.StartsWith("SBGVisuals fsr3probe: motion frame"))));
        // The motion copy is half the render size on each axis: 960x540 of 1920x1080.
        Assert.Contains(h.Log, l => l.Contains("| copy 960x540 of render 1920x1080 |"));
        Assert.DoesNotContain(h.Log, l => l.Contains("unexpected size"));
        h.Call("OnDestroy");
    }

    [Fact]
    public void Fsr3IsRefusedWithTheNamesOfTheComputeShadersTheBundleLacks()
    {
        AssetBundle.Placeholders["sbgvisuals.bundle"] = new Object[0];
        var h = new Host(Host.Bundle);
        Cfg.Upscaler.Value = UpscalerChoice.FSR3;
        Assert.True(h.FramesUntil(() => h.Log.Contains("shader bundle loaded: 0 shader(s)")));
        h.Frames(3);
        UnityEngine.Rendering.RenderPipelineManager.RenderCamera(GameManager.Camera);
        h.Frames(3);
        // With an empty bundle the start is refused, the log names the missing shaders, and the
        // game's filter stays Auto.
        Assert.Contains(h.Log, l => l.StartsWith("SBGVisuals fsr3: not started, the game's filter stays: compute shaders missing from the bundle: ffx_fsr3upscaler_accumulate_pass,"));
        Assert.Equal(UpscalingFilterSelection.Auto, h.Asset.upscalingFilter);
        h.Call("OnDestroy");
    }
}
