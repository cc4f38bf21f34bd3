/*
 * Reports the out-of-bounds hazard: whether the post-processing hazard volume is in effect, read
 * through a reflected `PostProcessingManager` field, and the height and type of the main hazard.
 * When the needed singleton is absent, each method returns a neutral result (false, negative
 * infinity or "none"), so callers may query at any time.
 */
using System;
using System.Reflection;
using Game.Rendering.Fog;
using UnityEngine;
using UnityEngine.Rendering;
namespace SBGVisuals;
// reads the out-of-bounds hazard state. The reflected read fails loudly on a renamed field.
internal static class HazardState
{
    /// <summary>
    /// Cached after the first successful lookup.
    /// </summary>
    static FieldInfo field;

    public static bool Active()
    {
        if (!SingletonBehaviour<PostProcessingManager>.HasInstance) return false;
        if (field == null)
            field = typeof(PostProcessingManager).GetField("underOutOfBoundsHazardVolume", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? throw new MissingFieldException("PostProcessingManager.underOutOfBoundsHazardVolume not found (game update?)");
        var v = field.GetValue(SingletonBehaviour<PostProcessingManager>.Instance) as Volume;
        // The volume counts as in effect only when it exists, is enabled and has a weight above
        // zero.
        return v != null && v.enabled && v.weight > 0f;
    }

    public static float SurfaceY()
    {
        // Negative infinity places every height above the surface when there is no hazard.
        return SingletonBehaviour<MainOutOfBoundsHazard>.HasInstance ? MainOutOfBoundsHazard.Height : float.NegativeInfinity;
    }

    public static bool MainIsWater()
    {
        return SingletonBehaviour<MainOutOfBoundsHazard>.HasInstance
            && MainOutOfBoundsHazard.Type == OutOfBoundsHazard.Water;
    }

    public static string Describe()
    {
        if (!SingletonBehaviour<MainOutOfBoundsHazard>.HasInstance) return "none on this hole";
        return "type=" + MainOutOfBoundsHazard.Type + " height=" + MainOutOfBoundsHazard.Height;
    }
}
