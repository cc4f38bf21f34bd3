/*
 * Carries one FSR3 dispatch's inputs: render-graph texture handles, sizes, jitter, frame delta,
 * depth range, field of view, sharpness, motion scale and reset flag.
 */
using UnityEngine.Rendering.RenderGraphModule;

namespace SBGVisuals;

internal sealed class Fsr3PassData
{
    public TextureHandle Color;
    public TextureHandle Depth;
    public TextureHandle Motion;
    public TextureHandle Output;
    public bool DepthIsDepthFormat;
    public int RenderW, RenderH, DisplayW, DisplayH;
    public float Jx, Jy, Dt;
    public float Near, Far;
    public float Fov;
    public float Sharpness;
    public float MvX, MvY;
    public bool Reset;
}
