/*
 * Drives a fresh Host through frames and key presses around a small scene built for each feature,
 * then checks what the plug-in changed and that F4 or a shutdown through OnDestroy gives the
 * game's values back. LookTests covers toon shading, city windows, the sun and water after a
 * night, the lens flare and the pooled explosion lights; CameraLookTests covers the depth-of-field
 * volume and the water glint pass; TerrainDetailTests covers sand detail copied into the terrain's
 * normal array. Each test ends by calling OnDestroy and destroying the objects it made.
 */
using System.IO;
using System.Linq;
using SBGVisuals;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The look features, each through Plugin with the little of the game's world it looks for.</summary>
public class LookTests
{
    /// <summary>
    /// Builds a material on Custom/ToonShader with only the listed properties, so each test gives
    /// just the properties its feature reads.
    /// </summary>
    static Material Toon(string name, params (string name, ShaderPropertyType type)[] props) =>
        new Material(new Shader("Custom/ToonShader", props)) { name = name };

    static MeshRenderer Show(Material m, string name = "Renderer")
    {
        var r = new GameObject(name).AddComponent<MeshRenderer>();
        r.sharedMaterial = m;
        return r;
    }

    [Fact]
    public void ToonShadeScalesTheShadeColoursAndToggleGivesThemBack()
    {
        var toon = Toon("Rock", ("_1st_ShadeColor", ShaderPropertyType.Color));
        toon.SetColor("_1st_ShadeColor", new Color(0.8f, 0.6f, 0.4f, 1f));
        var rock = Show(toon);
        var h = new Host();
        // A toon shade of 0.5 halves each shade channel within a few frames: 0.8, 0.6, 0.4 become
        // 0.4, 0.3, 0.2, with alpha left at 1.
        Cfg.ToonShade.Value = 0.5f;
        h.Frames(3);
        Assert.Equal(new Color(0.4f, 0.3f, 0.2f, 1f), toon.GetColor("_1st_ShadeColor"));

        h.Press(KeyCode.F4);
        Assert.Equal(new Color(0.8f, 0.6f, 0.4f, 1f), toon.GetColor("_1st_ShadeColor"));
        h.Call("OnDestroy");
        Object.Destroy(rock.gameObject);
    }

    [Fact]
    public void CityWindowsGlowAtNightAndToggleTurnsThemOff()
    {
        var sun = Host.Sun(pitch: 50f);
        // Loading a City scene path is what makes the night bring the window glow and a bloom of
        // 0.25.
        SceneManager.Load("Assets/Scenes/Holes/City/City 1.unity");
        var window = Toon("M_Buildings_Windows", ("_EmissiveColor", ShaderPropertyType.Color), ("_EmissiveTex", ShaderPropertyType.Texture));
        window.SetTexture("_EmissiveTex", new Texture2D(4, 4));
        window.SetColor("_EmissiveColor", new Color(1f, 0.5f, 0.25f, 1f));
        var house = Show(window, "House");
        var h = new Host();
        // 120 frames at 1/60 s each is two seconds, well past the half-second preset change.
        h.TimeOfDay("Night", 120);
        float level = 1f - Tod.OurLum / Tod.StockLum;   // how much the night darkens the game's sun
        Assert.Equal(0.25f, Tod.CityBloom);
        Assert.True(window.IsKeywordEnabled("_EMISSIVEENABLE_ON"));
        // For example, if the night brings OurLum to 40% of StockLum, level is 0.6 and the red
        // glow should be about 0.72.
        Assert.Equal(1.2f * level, window.GetColor("_EmissiveColor").r, 0.013f);   // windows glow 1.2 times the darkening, rewritten on changes of 0.01

        h.Press(KeyCode.F4);
        Assert.Equal(0f, Tod.CityBloom);
        // Off, the bloom falls to zero and the window's own emissive colour comes back.
        Assert.Equal(new Color(1f, 0.5f, 0.25f, 1f), window.GetColor("_EmissiveColor"));
        h.Call("OnDestroy");
        SceneManager.Load("Assets/Scenes/Menu.unity");
        foreach (var o in new Component[] { sun, house }) Object.Destroy(o.gameObject);
    }

    [Fact]
    public void ShutdownAfterACityNightGivesTheSunAndWaterBack()
    {
        var sun = Host.Sun(intensity: 1.2f, pitch: 50f);
        var lake = new Material(new Shader("Game/Water", ("_SpecularColor", ShaderPropertyType.Color))) { name = "Lake" };
        lake.SetColor("_SpecularColor", new Color(0.5f, 0.4f, 0.3f, 1f));
        SceneManager.Load("Assets/Scenes/Holes/City/City 1.unity");
        var h = new Host();
        h.TimeOfDay("Night", 120);
        Assert.Equal(0.25f, Tod.CityBloom);
        Assert.NotEqual(1.2f, sun.intensity);

        // OnDestroy alone, with no F4, must put back the sun's 1.2 intensity and white colour and
        // the water's specular colour.
        h.Call("OnDestroy");
        Assert.Equal(1.2f, sun.intensity);
        Assert.Equal(Color.white, sun.color);
        Assert.Equal(new Color(0.5f, 0.4f, 0.3f, 1f), lake.GetColor("_SpecularColor"));
        SceneManager.Load("Assets/Scenes/Menu.unity");
        Object.Destroy(sun.gameObject); Object.Destroy(lake);
    }

    [Fact]
    public void ALowSunInViewGivesALensFlareAndToggleTakesItAway()
    {
        var sun = Host.Sun(pitch: 20f, yaw: 180f);   // 20 degrees up, straight ahead of the camera
        var h = new Host();
        // The course's own preset keeps the game's sun; 90 frames is 1.5 s for the flare to
        // appear.
        h.TimeOfDay("Course's own", 90);
        var flare = OwnVolume.Comp<ScreenSpaceLensFlare>();
        Assert.True(flare.active);
        Assert.InRange(flare.intensity.value, 0.05f, 0.5f);   // never above LensFlareIntensity

        sun.transform.rotation = Quaternion.Euler(20f, 0f, 0f);   // behind the camera
        h.Frames(90);
        Assert.False(OwnVolume.Comp<ScreenSpaceLensFlare>().active);
        h.Call("OnDestroy");
        Object.Destroy(sun.gameObject);
    }

    [Fact]
    public void AnExplosionLightsAPooledLightWhereItPlays()
    {
        var sun = Host.Sun(pitch: 50f);
        var vfx = new GameObject("Vfx").AddComponent<VfxPersistentData>();
        var boom = new GameObject("Explosion").AddComponent<PoolableParticleSystem>();
        boom.transform.position = new Vector3(0f, 5f, 20f);
        // Returning the particle system to the EXPLOSION_LARGE pool puts it where the plug-in
        // scans; two frames pass before it plays so the scan has seen it.
        vfx.Pool(VfxType.EXPLOSION_LARGE).Return(boom);
        var h = new Host();
        h.Frames(2);
        boom.Play();
        h.Frames(3);
        // The pool's first light is found by its name and must sit on the explosion in the colour
        // (1, 0.55, 0.3).
        var light = GameObject.Find("SBGVisuals light 0").GetComponent<Light>();
        Assert.True(light.enabled);
        Assert.Equal((boom.transform.position, new Color(1f, 0.55f, 0.3f)), (light.transform.position, light.color));

        h.Frames(60);   // the flash is over
        Assert.False(light.enabled);

        var strike = new GameObject("Strike").AddComponent<PoolableParticleSystem>();
        var missile = new GameObject("Missile").AddComponent<PoolableParticleSystem>();
        vfx.Pool(VfxType.LIGHTNING_STRIKE).Return(strike);
        vfx.Pool(VfxType.GUIDED_MISSILE_LAUNCH).Return(missile);
        h.Frames(40);   // the pools are scanned again
        strike.Play();
        h.Frames(3);
        Assert.True(light.enabled);
        // The strike sits at the origin, so a light at 15 units up shows the offset above the hit
        // point.
        Assert.Equal(new Vector3(0f, 15f, 0f), light.transform.position);   // the strike's flash hangs above where it hits
        h.Frames(60);
        // With lightning off, the next flash comes from the missile launch, whose light sits at
        // the missile's position at the origin.
        Cfg.LightningOn.Value = false;   // only the strikes go dark
        missile.Play();
        h.Frames(3);
        Assert.True(light.enabled);
        Assert.Equal(Vector3.zero, light.transform.position);
        h.Call("OnDestroy");
        foreach (var o in new Component[] { sun, vfx, boom, strike, missile }) Object.Destroy(o.gameObject);
    }
}

/// <summary>Depth of field in the overhead view and in photo mode, and the water glint.</summary>
public class CameraLookTests
{
    /// <summary>
    /// Finds the lens volume by its name and fails the test when its profile holds no DepthOfField.
    /// </summary>
    static DepthOfField Lens(out Volume volume)
    {
        volume = GameObject.Find("SBGVisuals lens volume").GetComponent<Volume>();
        Assert.True(volume.sharedProfile.TryGet(out DepthOfField dof));
        return dof;
    }

    /// <summary>
    /// Sets a local player, starts the plug-in and only then switches camera module, so the change
    /// happens while the plug-in runs.
    /// </summary>
    static Host InView(CameraModuleType module)
    {
        var player = new GameObject("Player");
        GameManager.LocalPlayerInfo = player.AddComponent<PlayerInfo>();
        var h = new Host();
        CameraModuleController.TransitionTo(module);
        return h;
    }

    /// <summary>
    /// Shuts the plug-in down, returns to the third-person module and clears the local player for
    /// the next test.
    /// </summary>
    static void Leave(Host h)
    {
        h.Call("OnDestroy");
        CameraModuleController.TransitionTo(CameraModuleType.ThirdPerson);
        Object.Destroy(GameManager.LocalPlayerInfo.gameObject);
        GameManager.LocalPlayerInfo = null;
    }

    [Fact]
    public void TheOverviewGetsATiltShiftLensThatGoesOnToggle()
    {
        var h = InView(CameraModuleType.Overview);
        // Photo depth of field is off so only the tilt-shift settings shape the overview lens.
        Cfg.PhotoDofOn.Value = false;
        Cfg.TiltStrength.Value = 1f;
        h.Frames(60);
        var dof = Lens(out var volume);
        Assert.Equal((300f, 2f, 1f), (dof.focalLength.value, dof.aperture.value, volume.weight));   // f/2 at strength 1

        h.Press(KeyCode.F4);
        Assert.Null(GameObject.Find("SBGVisuals lens volume"));
        Leave(h);
    }

    [Fact]
    public void PhotoModeFocusesAtTheConfiguredDistanceAndTheLensGoesOnToggle()
    {
        var h = InView(CameraModuleType.Photo);
        // Tilt-shift is off so only the photo settings drive the lens, here focused at 12.
        Cfg.TiltOn.Value = false;
        Cfg.PhotoFocusDistance.Value = 12f;
        h.Frames(90);
        var dof = Lens(out var volume);
        Assert.Equal((100f, 5f, 1f), (dof.focalLength.value, dof.aperture.value, volume.weight));   // f/5 at strength 0.8
        Assert.Equal(12f, dof.focusDistance.value, 0.5f);

        h.Press(KeyCode.F4);
        Assert.Null(GameObject.Find("SBGVisuals lens volume"));
        Leave(h);
    }

    [Fact]
    public void WaterHolesGetAGlintPassThatDriftsAndGoesOnToggle()
    {
        // The bundle holds only the water shader, and Host.Bundle writes the bundle file the
        // plug-in opens.
        AssetBundle.Placeholders["sbgvisuals.bundle"] = new Object[] { new Shader("Hidden/SBGVisuals/Water") };
        var hazard = new GameObject("Water").AddComponent<MainOutOfBoundsHazard>();
        // A water hazard at height 0, with the camera 10 above it, is what makes this a water
        // hole.
        MainOutOfBoundsHazard.Type = OutOfBoundsHazard.Water;
        MainOutOfBoundsHazard.Height = 0f;
        var sun = Host.Sun(1f, 30f);
        var h = new Host(Host.Bundle);
        GameManager.Camera.transform.position = new Vector3(0f, 10f, 0f);
        Assert.True(Tod.Set("Course's own"));   // the game's own sun
        // Waits until the render graph shows the water pass having run.
        Assert.True(h.FramesUntil(() => h.Graph != null && h.Graph.Passes.Any(p => p.Name == "SBG Water fx" && p.Ran)));
        var water = Rt.Features.OfType<WaterFxFeature>().Single();
        // The pass's material is read from FxFeature's private Mat field to follow the drift
        // vector the shader receives.
        var mat = (Material)typeof(FxFeature).GetField("Mat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(water);
        float x = mat.GetVector("_SBG_WaterDrift").x;
        h.Frames(60);
        // 60 frames of 1/60 s is one second, so x grows by 0.25 × 1.5 = 0.375.
        Assert.Equal(0.375f, mat.GetVector("_SBG_WaterDrift").x - x, 0.01f);   // a second of the calm drift, 0.25 of 1.5 m/s along x

        h.Press(KeyCode.F4);
        Assert.DoesNotContain(h.Graph.Passes, p => p.Name == "SBG Water fx");
        h.Call("OnDestroy");
        // The hazard type is static, so it is set back to None for later tests.
        MainOutOfBoundsHazard.Type = OutOfBoundsHazard.None;
        foreach (var o in new Component[] { hazard, sun }) Object.Destroy(o.gameObject);
    }
}

public class TerrainDetailTests
{
    [Fact]
    public void SandLayersGetTheDetailTextureAndToggleCopiesTheGamesSliceBack()
    {
        var detail = new Texture2D(1024, 1024, TextureFormat.RGBA32, true) { name = "SBGSandDetail_RGBA32" };
        AssetBundle.Placeholders["sbgvisuals.bundle"] = new Object[] { detail };
        // Two 256 slices; slice 1 lines up with the second terrain layer, Bunker Sand.
        var normals = new Texture2DArray(256, 256, 2, TextureFormat.RGBA32, true) { name = "Normals" };
        var template = new Material((Shader)null);
        template.SetTexture("_NormalSAO", normals);
        var terrain = new GameObject("Terrain").AddComponent<Terrain>();
        terrain.materialTemplate = template;
        // Only Bunker Sand should match, giving the one terrain layer the log reports.
        terrain.terrainData = new TerrainData { terrainLayers = new[] { new TerrainLayer { name = "Grass" }, new TerrainLayer { name = "Bunker Sand" } } };
        var h = new Host(Host.Bundle);
        Assert.True(h.FramesUntil(() => h.Log.Contains("A15 sand/snow detail: detail on 1 terrain layer(s)")));
        // Content(slice, mip) reads back (source texture, source slice, source mip): slice 1 now
        // comes from the detail's mip 2, since 1024 halves twice to 256.
        Assert.Equal<object>(((Texture)detail, 0, 2), normals.Content(1, 0));   // the 256 mip of the 1024 texture
        Assert.Equal<object>(((Texture)normals, 0, 0), normals.Content(0, 0));

        h.Press(KeyCode.F4);
        Assert.Equal<object>(((Texture)normals, 1, 0), normals.Content(1, 0));
        h.Call("OnDestroy");
        Object.Destroy(terrain.gameObject);
    }
}
