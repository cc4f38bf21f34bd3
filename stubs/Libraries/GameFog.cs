// Stand-in for the game's Game.Rendering.Fog volume override: fog start, end and colour.
using UnityEngine;
using UnityEngine.Rendering;

namespace Game.Rendering.Fog
{
    public class EnvironmentFogOverride : VolumeComponent
    {
        public MinFloatParameter fogStart { get; } = new MinFloatParameter(0f, 0f);
        public MinFloatParameter fogEnd { get; } = new MinFloatParameter(300f, 0f);
        public ColorParameter fogColor { get; } = new ColorParameter(Color.gray);
    }
}
