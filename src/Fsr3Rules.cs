/*
 * Decides whether FSR 3 upscaling may run for a camera and frame, and derives the per-frame inputs
 * once it does. RefusalReason takes shader and format problem strings, such as the one
 * ShaderProblem builds, and CameraRefusal checks the camera; both give reasons to refuse.
 * PauseReason holds upscaling while the render scale is above 1, and PassThroughReason decides
 * each frame whether the source can be handed over. Other helpers derive jitter, near/far order,
 * field of view and motion vector scale, decide when the history must reset, and estimate the
 * context's GPU memory. Each reason method returns the first matching message or null, so the
 * order of its tests decides which message a user sees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SBGVisuals
{
    public static class Fsr3Rules
    {
        // The compute upscaler's context flags.
        public const int FlagHdr = 1 << 0;
        public const int FlagDisplayResMv = 1 << 1;
        public const int FlagJitterCancel = 1 << 2;
        public const int FlagDepthInverted = 1 << 3;
        public const int FlagDepthInfinite = 1 << 4;
        public const int FlagAutoExposure = 1 << 5;
        public const int FlagDynamicRes = 1 << 6;
        public const int FlagFp16 = 1 << 7;
        public const int FlagDebug = 1 << 8;

        // The flags the context must carry, and those it must not.
        public const int ContextFlagBits = FlagHdr | FlagJitterCancel | FlagDepthInverted | FlagAutoExposure;
        /// <summary>
        /// Between them the two masks cover all nine flags above, so bits higher than FlagDebug
        /// play no part in FlagsMatchPermutation.
        /// </summary>
        public const int ForbiddenFlagBits = FlagDisplayResMv | FlagDepthInfinite | FlagDynamicRes | FlagFp16 | FlagDebug;

        public const int PassThroughLimit = 60;

        // 'auto' or two explicit factors for the motion vector scale.
        public const string MotionScaleAuto = "auto";
        public static bool FlagsMatchPermutation(int flags)
        {
            // Every required bit must be set and every forbidden bit clear; for example 45 (Hdr,
            // JitterCancel, DepthInverted, AutoExposure) passes, while 173 (the same plus Fp16)
            // fails.
            return (flags & ContextFlagBits) == ContextFlagBits
                && (flags & ForbiddenFlagBits) == 0;
        }

        // Upscaling is refused outright if this returns non-null.
        public static string RefusalReason(bool probeOn, bool computeSupported, bool reversedZ,
            string shaderProblem, string formatProblem)
        {
            // The checks run in a fixed order and the first hit wins, so with the probe on the
            // user sees only the probe message, even when compute or reversed Z is missing too.
            if (probeOn) return "the FSR 3 dev probe (Fsr3Probe) is on; the probe and FSR3 are mutually exclusive, set Fsr3Probe to false";
            if (!computeSupported) return "this GPU or graphics API has no compute shaders";
            if (!reversedZ) return "the graphics API has no reversed Z buffer (the compute shaders are built for inverted depth)";
            if (shaderProblem != null) return shaderProblem;
            if (formatProblem != null) return formatProblem;
            return null;
        }

        // Missing shaders are reported before unsupported kernels.
        public static string ShaderProblem(IEnumerable<string> missing, IEnumerable<string> unsupported)
        {
            // Copying both sequences into lists enumerates each once and gives its count. A
            // missing shader is reported even if some kernels are also unsupported, and the
            // unsupported list then goes unmentioned.
            List<string> m = new List<string>(missing);
            List<string> u = new List<string>(unsupported);
            if (m.Count > 0) return "compute shaders missing from the bundle: " + string.Join(", ", m) + " (rebuild it with scripts\\build-shaders.ps1)";
            if (u.Count > 0) return "compute shader kernels not supported on this GPU: " + string.Join(", ", u);
            return null;
        }

        // The camera must be perspective, have post-processing on and have
        // no camera stack.
        public static string CameraRefusal(bool orthographic, bool postProcessingOn, bool hasCameraStack)
        {
            // Same first-hit order: an orthographic camera hides the post-processing and stack
            // checks.
            if (orthographic) return "the game camera is orthographic";
            if (!postProcessingOn) return "post-processing is off on the camera (FSR3 runs before it, as URP's STP does)";
            if (hasCameraStack) return "the camera has a camera stack";
            return null;
        }

        // RenderScale above 1 cannot upscale with FSR. Returns the
        // user-facing note while that is the case.
        public static string PauseReason(float renderScale)
        {
            // The negated comparison makes NaN yield null. For example 1.04 snaps to 1 and returns
            // null, while 1.25 returns a note that prints the raw value, 1.25.
            if (!(EffectiveRenderScale(renderScale) > 1.0001f))
            {
                return null;
            }
            return "RenderScale " + renderScale.ToString("F2", CultureInfo.InvariantCulture) +
                   " is above 1.0 and FSR cannot downscale (set RenderScale to 1.0 or lower; stealth also puts it back to stock)";
        }

        // Values within 0.05 of 1 count as 1.
        public static float EffectiveRenderScale(float assetRenderScale)
        {
            // Example: 0.97 and 1.03 become 1, while 0.9 and 1.1 pass through unchanged; NaN also
            // passes through because the comparison fails.
            return Math.Abs(1f - assetRenderScale) < 0.05f ? 1f : assetRenderScale;
        }

        // Why this frame's source can't be upscaled right now, or null if it
        // looks usable.
        public static string PassThroughReason(bool colorValid, bool backBuffer, bool resolveFinalTarget, int msaa,
            bool postProcess, bool hdr, bool sizeMatchesContext, bool depthValid, bool motionValid)
        {
            // The first failing condition names the reason. The size mismatch is tested last, so a
            // frame with both a size change and invalid depth reports the depth problem.
            if (!colorValid) return "cameraColor is invalid";
            if (backBuffer) return "the active target is the back buffer";
            if (!resolveFinalTarget) return "this camera does not resolve the final target";
            if (msaa > 1) return "the camera target is multisampled (" + msaa + ")";
            if (!postProcess) return "post-processing is off on this camera";
            if (!hdr) return "HDR rendering is off (the compute shaders are built for HDR input)";
            if (!depthValid) return "cameraDepthTexture is invalid";
            if (!motionValid) return "the motion vector texture is invalid";
            if (!sizeMatchesContext) return "the render or display size differs from the FSR context (it is recreated next frame)";
            return null;
        }

        // The FSR context is valid only for the exact dimensions it was
        // created with.
        public static bool SizesMatch(int ctxRenderW, int ctxRenderH, int ctxDisplayW, int ctxDisplayH,
            int renderW, int renderH, int displayW, int displayH)
        {
            // Exact equality on all four sizes; any single differing dimension returns false.
            return ctxRenderW == renderW && ctxRenderH == renderH
                && ctxDisplayW == displayW && ctxDisplayH == displayH;
        }

        // A color input must match the context's render size exactly.
        public static bool DescriptorMatches(int descW, int descH, int renderW, int renderH)
        {
            // A zero or negative render size never matches, even when the descriptor has the same
            // size.
            return descW == renderW && descH == renderH && renderW > 0 && renderH > 0;
        }

        // Rough estimate of the bytes the FSR context allocates on the GPU
        // for this size pair (render -> display).
        public static long EstimateBytes(int renderW, int renderH, int displayW, int displayH)
        {
            // Worked example for render 4x4 and display 8x8: inR 16, outP 64, res4 4. The core
            // comes to 1589, the upscale colour resources to 172 and the final outP term to 512,
            // for 2273 in total.
            long inR = (long)renderW * renderH;
            long outP = (long)displayW * displayH;
            // Integer halving truncates, so an odd width such as 1919 counts as 959. The casts to
            // long keep large sizes from overflowing int products.
            long res4 = (long)(renderW / 2) * (renderH / 2);

            // The last term multiplies before dividing, all in long, so res4 of 4 gives 64 / 3 =
            // 21 with the remainder dropped.
            long core =
                2L * inR +
                2L * inR * 2 +
                2L * outP * 8 +
                2L * inR * 8 +
                inR * 4 +
                inR * 4 +
                inR * 4 +
                res4 * 4 * 4 / 3;

            long upscaleColorResources =
                inR * 2 +
                res4 +
                outP +
                res4 * 2 +
                inR * 4;

            return core + upscaleColorResources + outP * 8;
        }

        // Clamped to 0.0001..1 s; NaN reads as one 60 Hz frame.
        public static float FrameDelta(float unscaledDeltaTime)
        {
            // Example: 0 or a negative delta becomes 0.0001, while 2.5 and positive infinity
            // become 1. The NaN test comes first because Math.Min and Math.Max would pass NaN
            // through.
            if (float.IsNaN(unscaledDeltaTime)) return 1f / 60f;
            return Math.Min(1f, Math.Max(0.0001f, unscaledDeltaTime));
        }

        // With reversed Z, near and far swap places.
        public static void NearFar(float near, float far, bool reversedZ, out float n, out float f)
        {
            // Example: near 0.1 and far 1000 with reversed Z give n = 1000 and f = 0.1.
            if (reversedZ) { n = far; f = near; }
            else { n = near; f = far; }
        }

        public static float FovRadians(float verticalFovDegrees)
        {
            // Example: 60 degrees gives about 1.0472 radians; nothing is clamped.
            return verticalFovDegrees * ((float)Math.PI / 180f);
        }

        public static bool Sharpening(float sharpness)
        {
            // Sharpening stays off for 0.001 and below, so tiny slider values count as zero.
            return sharpness > 0.001f;
        }

        // Parse 'auto' or two factors like "-1,-1" (the default). Returns
        // false with a note when the text is neither, so the caller falls
        // back to auto.
        public static bool ParseMotionScale(string text, out float fx, out float fy, out string note)
        {
            // Both factors start at -1 and are only overwritten on success, so a failed parse
            // still leaves -1, -1 in place for the auto fallback.
            fx = -1f;
            fy = -1f;
            note = null;
            string t = (text ?? "").Trim();
            // Null, blank text and any casing of auto all succeed with the -1, -1 defaults and no
            // note.
            if (t.Length == 0 || t.Equals(MotionScaleAuto, StringComparison.OrdinalIgnoreCase)) return true;
            string[] parts = t.Split(',');
            float a, b;
            // Exactly two comma-separated parts are required, and each is parsed with the
            // invariant culture. For example "0,5" splits into 0 and 5 and fails because 0 is
            // below the factor minimum, and "1,2,3" fails on the part count.
            if (parts.Length == 2
                && float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                && float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out b)
                && OkFactor(a) && OkFactor(b))
            {
                fx = a;
                fy = b;
                return true;
            }
            note = "Fsr3MotionScale '" + t + "' is not 'auto' or two factors like '-1,-1'; using auto";
            return false;
        }

        private static bool OkFactor(float v)
        {
            // Accepts magnitudes from 0.01 to 16 with either sign, so -1 and 2.5 pass while 0.005,
            // 20, NaN and infinities fail.
            return !float.IsNaN(v) && !float.IsInfinity(v) && Math.Abs(v) >= 0.01f && Math.Abs(v) <= 16f;
        }

        // Multiply the motion vector factors by the render size in pixels.
        public static void MotionVectorScale(float fx, float fy, int renderW, int renderH, out float sx, out float sy)
        {
            // Example: factors -1, -1 at a 1920x1080 render size give -1920, -1080.
            sx = fx * renderW;
            sy = fy * renderH;
        }

        // The camera moved too far for the history to be worth keeping.
        public const float CutDistance = 10f;   // metres
        public const float CutAngle = 75f;      // degrees

        /// <summary>
        /// Both limits are strict, so exactly 10 metres or 75 degrees is not a cut, while 10.5
        /// metres is.
        /// </summary>
        public static bool IsCameraCut(float distance, float angleDegrees)
        {
            // NaN inputs count as a cut.
            return float.IsNaN(distance) || float.IsNaN(angleDegrees)
                || distance > CutDistance || angleDegrees > CutAngle;
        }

        // Why this frame restarts the history, or null. Only the first
        // matching reason is reported.
        public static string ResetReason(string requested, bool first, int frameGap, bool cameraCut)
        {
            // A first frame outranks any requested reason, and a requested reason outranks the gap
            // and the cut. Example: frameGap 3 with no other reason gives "resumed after 2
            // frame(s) without FSR", while a gap of 1 means consecutive frames and adds nothing.
            if (first) return "first frame";
            if (requested != null) return requested;
            if (frameGap > 1) return "resumed after " + (frameGap - 1) + " frame(s) without FSR";
            if (cameraCut) return "camera cut";
            return null;
        }

        // This frame's jitter, its clip-space offset and the phase count.
        public static void FrameJitter(int frame, int renderW, int renderH, int displayW,
            out float jx, out float jy, out float cx, out float cy, out int phases)
        {
            // The phase count is computed first because Jitter takes it, and the resulting jitter
            // feeds ClipOffset, so these three calls must stay in this order.
            phases = Fsr3Math.PhaseCount(renderW, displayW);
            Fsr3Math.Jitter(frame, phases, out jx, out jy);
            Fsr3Math.ClipOffset(jx, jy, renderW, renderH, out cx, out cy);
        }

        // The shader basenames the bundle ships.
        public static readonly string[] ShaderNames = new string[] {
            "ffx_fsr3upscaler_accumulate_pass",
            "ffx_fsr3upscaler_autogen_reactive_pass",
            "ffx_fsr3upscaler_debug_view_pass",
            "ffx_fsr3upscaler_luma_instability_pass",
            "ffx_fsr3upscaler_luma_pyramid_pass",
            "ffx_fsr3upscaler_prepare_inputs_pass",
            "ffx_fsr3upscaler_prepare_reactivity_pass",
            "ffx_fsr3upscaler_rcas_pass",
            "ffx_fsr3upscaler_shading_change_pass",
            "ffx_fsr3upscaler_shading_change_pyramid_pass",
            "ffx_fsr3upscaler_tcr_autogen_pass",
        };
    }
}
