/*
 * Checks world features: the ball trail that follows the local player's ball, stops under a hazard
 * and is rebuilt from config after F4, the pure cloud drift sum, and the grass LOD distances
 * stretched by config and put back on F4.
 */
using SBGVisuals;
using UnityEngine;
using Xunit;

public class WorldTests
{
    [Fact]
    public void AMovingBallDrawsATrailThatFollowsItAndGoesOnToggle()
    {
        var h = new Host();
        var player = new GameObject("Player");
        var golfer = player.AddComponent<PlayerGolfer>();
        GameManager.LocalPlayerAsGolfer = golfer;
        golfer.OwnBall = new GameObject("Ball").AddComponent<GolfBall>();
        h.Frames(1);
        // Moves the ball half a unit a frame for 40 frames, so the trail sees a moving ball.
        for (int i = 0; i < 40; i++) { golfer.OwnBall.transform.position = new Vector3(i * 0.5f, 1f, 0f); h.Frames(1); }
        var trail = GameObject.Find("SBGVisuals ball trail");
        Assert.NotNull(trail);
        Assert.True(trail.GetComponent<TrailRenderer>().emitting);
        // The trail object sits at the ball's position.
        Assert.Equal(golfer.OwnBall.transform.position, trail.transform.position);
        var post = PostProcessingManager.Make();   // under the hazard the trail stops, and comes back out of it
        post.SetUnderHazard(true);
        h.Frames(1);
        Assert.False(trail.GetComponent<TrailRenderer>().emitting);
        post.SetUnderHazard(false);
        // After the hazard ends, a few more moving frames bring emission back.
        for (int i = 40; i < 44; i++) { golfer.OwnBall.transform.position = new Vector3(i * 0.5f, 1f, 0f); h.Frames(1); }
        Assert.True(trail.GetComponent<TrailRenderer>().emitting);
        Object.Destroy(post.gameObject);

        h.Press(KeyCode.F4);
        Assert.Null(GameObject.Find("SBGVisuals ball trail"));
        h.Press(KeyCode.F4);   // back on: the new trail is styled as the config says
        for (int i = 0; i < 40; i++) { golfer.OwnBall.transform.position = new Vector3(20f - i * 0.5f, 1f, 0f); h.Frames(1); }
        var again = GameObject.Find("SBGVisuals ball trail").GetComponent<TrailRenderer>();
        Assert.Equal((0.6f, 0.08f), (again.time, again.widthMultiplier));
        h.Call("OnDestroy");
        GameManager.LocalPlayerAsGolfer = null;
    }

    [Fact]
    public void CloudDriftFollowsTheWindOnlyWhenAskedAndWithAWind()
    {
        Pure.CloudDrift(5f, -5f, 10f, 4f, false, out float vx, out float vz);
        // Without wind following, the drift is the base (1, 0.32) whatever the wind.
        Assert.Equal((1f, 0.32f), (vx, vz));
        Pure.CloudDrift(5f, -5f, 10f, 4f, true, out vx, out vz);
        // The expected values equal the base drift plus the wind (5, −5) scaled by 4 over the top
        // speed of 10: 1 + 2 = 3 and 0.32 − 2 = −1.68.
        Assert.Equal(3f, vx, 4); Assert.Equal(-1.68f, vz, 4);
        Pure.CloudDrift(5f, -5f, 0f, 4f, true, out vx, out vz);    // no top speed known: base drift
        Assert.Equal((1f, 0.32f), (vx, vz));
    }

    [Fact]
    public void GrassRingsReachFurtherAndTheGamesRingsComeBackOnToggle()
    {
        var grass = ScriptableObject.CreateInstance<TerrainGrassRendererSharedSettings>();
        var stock = new[] {
            new TerrainGrassRendererSharedSettings.LodData { bladeSegments = 3, bladeDensity = 8, thicknessScale = 1f, nearDist = 0f, farDist = 20f },
            new TerrainGrassRendererSharedSettings.LodData { bladeSegments = 1, bladeDensity = 4, thicknessScale = 1f, nearDist = 20f, farDist = 60f } };
        // The stock array is kept so that reference equality shows later whether it is the one in
        // place.
        grass.lodData = stock;
        GameManager.SharedGrassSettings = grass;
        new GameObject("Terrain grass").AddComponent<TerrainGrassRenderer>();
        var h = new Host();
        Cfg.GrassDist.Value = 2f;
        // A new array replaces the stock one; the comparison is by reference, not by contents.
        Assert.True(h.FramesUntil(() => grass.lodData != stock));
        Assert.True(grass.lodData[grass.lodData.Length - 1].farDist > 60f);
        foreach (float d in new[] { 1.5f, 2.5f })   // changed again and again in one run
        {
            var before = grass.lodData;
            Cfg.GrassDist.Value = d;
            Assert.True(h.FramesUntil(() => grass.lodData != before));
        }
        // No log line starting with A11 appears across the repeated changes.
        Assert.DoesNotContain(h.Log, l => l.StartsWith("A11"));

        h.Press(KeyCode.F4);
        // F4 puts back the very same stock array.
        Assert.True(h.FramesUntil(() => grass.lodData == stock));
        h.Call("OnDestroy");
        GameManager.SharedGrassSettings = null;
    }
}
