// Stand-in for AMD FidelityFX FSR3 for Unity (FidelityFX, FidelityFX.FSR3): a context that creates
// its internal textures at the sizes it is given, takes dispatches and keeps its last constants and
// frame index; it computes no upscaled image.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace FidelityFX
{
    public struct ResourceView
    {
        public RenderTargetIdentifier RenderTarget;
        public RenderTextureSubElement SubElement;
        public bool IsValid;
        public ResourceView(RenderTargetIdentifier rt, RenderTextureSubElement sub = RenderTextureSubElement.Default) { RenderTarget = rt; SubElement = sub; IsValid = true; }
        public static ResourceView Unassigned => default;
    }
}

namespace FidelityFX.FSR3
{
    public class Fsr3UpscalerShaders
    {
        public ComputeShader prepareInputsPass, lumaPyramidPass, shadingChangePyramidPass, shadingChangePass,
            prepareReactivityPass, lumaInstabilityPass, accumulatePass, sharpenPass;
    }

    public class Fsr3UpscalerResources
    {
        public RenderTexture[] Accumulation = new RenderTexture[2];
        public RenderTexture[] Luma = new RenderTexture[2];
        public RenderTexture DilatedVelocity;
        /// <summary>
        /// This body is empty in this stub, while FSR3 releases the temporary render targets it
        /// allocated for the frame through the command buffer.
        /// </summary>
        public static void DestroyAliasableResources(CommandBuffer cb) { }
    }

    public static class Fsr3Upscaler
    {
        [Flags]
        public enum InitializationFlags
        { EnableHighDynamicRange = 1 << 0, EnableMotionVectorsJitterCancellation = 1 << 2, EnableDepthInverted = 1 << 3, EnableAutoExposure = 1 << 5 }

        public class DispatchDescription
        {
            public FidelityFX.ResourceView Color, Depth, MotionVectors, Exposure, Reactive, TransparencyAndComposition, Output;
            public Vector2 JitterOffset, MotionVectorScale;
            public Vector2Int RenderSize, UpscaleSize;
            public bool EnableSharpening, Reset;
            public float Sharpness, FrameTimeDelta, PreExposure = 1f, CameraNear, CameraFar, CameraFovAngleVertical, ViewSpaceToMetersFactor = 1f, VelocityFactor = 1f;
        }

        public struct UpscalerConstants
        {
            public Vector2Int maxRenderSize;
            public Vector2 jitterOffset, previousFrameJitterOffset, motionVectorScale, motionVectorJitterCancellation;
            public Vector4 deviceToViewDepth;
            public float tanHalfFOV, jitterPhaseCount, deltaTime, deltaPreExposure, frameIndex;
        }

        /// <summary>
        /// The shaders and flags are ignored in this stub, while FSR3 builds its context on those
        /// compute shaders and uses the flags to set its HDR, depth and exposure handling.
        /// </summary>
        public static Fsr3UpscalerContext CreateContext(Vector2Int displaySize, Vector2Int maxRenderSize, Fsr3UpscalerShaders shaders, InitializationFlags flags)
            => new Fsr3UpscalerContext(displaySize, maxRenderSize);
    }

    public class Fsr3UpscalerContext
    {
        readonly Vector2Int display, maxRender;
        Fsr3Upscaler.UpscalerConstants k;
        public Fsr3UpscalerContext(Vector2Int display, Vector2Int maxRender)
        {
            this.display = display; this.maxRender = maxRender;
            var r = DebugResources;
            for (int i = 0; i < 2; i++)
            {
                r.Accumulation[i] = new RenderTexture(display.x, display.y, 0, GraphicsFormat.R8_UNorm) { name = "FSR3_Accumulation" + i };
                r.Luma[i] = new RenderTexture(maxRender.x, maxRender.y, 0, GraphicsFormat.R16_SFloat) { name = "FSR3_Luma" + i };
            }
            r.DilatedVelocity = new RenderTexture(maxRender.x, maxRender.y, 0, GraphicsFormat.R16G16_SFloat) { name = "FSR3_DilatedVelocity" };
        }
        public Fsr3Upscaler.UpscalerConstants DebugLastConstants => k;
        public int DebugLastFrameIndex { get; private set; }
        public bool DebugLastResetAccumulation { get; private set; }
        public Fsr3UpscalerResources DebugResources { get; } = new Fsr3UpscalerResources();

        public void Dispatch(Fsr3Upscaler.DispatchDescription d, CommandBuffer cb)
        {
            DebugLastResetAccumulation = d.Reset;
            k.previousFrameJitterOffset = k.jitterOffset;
            k.jitterOffset = d.JitterOffset;
            k.motionVectorScale = d.MotionVectorScale;
            k.motionVectorJitterCancellation = new Vector2(d.JitterOffset.x / Math.Max(1, d.RenderSize.x), d.JitterOffset.y / Math.Max(1, d.RenderSize.y));
            k.maxRenderSize = maxRender;
            k.deltaTime = d.FrameTimeDelta;
            k.tanHalfFOV = (float)Math.Tan(d.CameraFovAngleVertical / 2);
            k.frameIndex = d.Reset ? 0 : k.frameIndex + 1;
            DebugLastFrameIndex = (DebugLastFrameIndex + 1) & 1;
        }

        public void Destroy()
        {
            var r = DebugResources;
            foreach (var t in r.Accumulation.Concat(r.Luma).Append(r.DilatedVelocity)) if (t) UnityEngine.Object.Destroy(t);
        }
    }
}
