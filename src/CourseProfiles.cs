/*
 * Reads the game's per-course and base post-processing values and uses them as baselines for the
 * mod's own volume, and configures a screen-space ambient occlusion volume. Course() and Base()
 * supply the two profiles, and Float<T> searches them in that order. GradingFeature.Apply sets
 * each parameter to the game's baseline plus the user's offset, and VolumeParam.Set turns the
 * override on or off. AoFeature subscribes ClearOcclusion to camera rendering in Apply and removes
 * it in Restore, using hooked to track that state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using HTraceAO.Rendering.Shared.Globals;
using HTraceAO.Rendering.URP.Infrastructure;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace SBGVisuals
{
    // Reads the game's own scene volume values, so course-specific renderer settings
    // (AO, colour grading) stay course-specific: the course's profile first, then the
    // shared base profile of PostProcessingManager.
    static class CourseProfiles
    {
        /// <summary>
        /// Reflection handle for PostProcessingManager's private baseVolume field. Base fills it on
        /// first use and retries the lookup on each call while it is still null.
        /// </summary>
        static FieldInfo baseField;

        // The active course's own profile; null at the driving range.
        public static VolumeProfile Course()
        {
            // The driving range check runs first, so the driving range gives null even when the
            // hole index would be valid.
            if (SingletonBehaviour<DrivingRangeManager>.HasInstance) return null;
            int g = CourseManager.CurrentHoleGlobalIndex;
            List<HoleData> all = GameManager.AllCourses?.allHoles;
            // A missing course list or an out-of-range index gives null, for example an index of
            // -1 or one equal to allHoles.Count.
            if (all == null || g < 0 || g >= all.Count) return null;
            return all[g].ParentCourse?.VolumeProfile;
        }

        // The active course's data asset name; null at the driving range.
        public static string Id()
        {
            if (SingletonBehaviour<DrivingRangeManager>.HasInstance) return null;
            int g = CourseManager.CurrentHoleGlobalIndex;
            List<HoleData> all = GameManager.AllCourses?.allHoles;
            if (all == null || g < 0 || g >= all.Count) return null;
            // A hole with no parent course gives null rather than throwing.
            CourseData c = all[g].ParentCourse;
            return c != null ? c.name : null;
        }

        /// <summary>
        /// Gives the sharedProfile of the game's private base Volume. It gives null if there is no
        /// manager instance, the field is not found, or the field holds no Volume.
        /// </summary>
        public static VolumeProfile Base()
        {
            if (!SingletonBehaviour<PostProcessingManager>.HasInstance) return null;
            if (baseField == null) baseField = typeof(PostProcessingManager).GetField("baseVolume", BindingFlags.NonPublic | BindingFlags.Instance);
            return (baseField?.GetValue(SingletonBehaviour<PostProcessingManager>.Instance) as Volume)?.sharedProfile;
        }

        // The game's own value (course profile first, else the shared baseVolume), else dflt.
        public static float Float<T>(Func<T, VolumeParameter<float>> sel, float dflt) where T : VolumeComponent
        {
            // The course profile comes first so its values win over the base profile. A parameter
            // whose overrideState is false is skipped, so the search falls through to the next
            // profile. For example, if the course does not override contrast but the base sets it
            // to 10, the result is 10.
            foreach (VolumeProfile p in new[] { Course(), Base() })
                if (p != null && p.TryGet(out T c) && sel(c) is { overrideState: true } v) return v.value;
            return dflt;
        }
    }

    static class VolumeParam
    {
        /// <summary>
        /// When on, Override sets both the value and the override flag. When off, only the flag is
        /// cleared, so the mod's volume stops contributing that parameter.
        /// </summary>
        public static void Set(VolumeParameter<float> p, bool on, float v) { if (on) p.Override(v); else p.overrideState = false; }
    }

    // Colour grading: contrast, saturation, exposure, temperature, tint, bloom, vignette, each added on
    // top of the game's own value. The time-of-day exposure bias rides on the user's
    // (never positive) post exposure.
    sealed class GradingFeature : Feature
    {
        public override string Name => "A7 colour grading"; protected override bool Enabled => Cfg.GradeOn.Value;

        /// <summary>
        /// An offset equal to 0 by Pure.Same leaves the parameter un-overridden, so the game's own
        /// value shows through.
        /// </summary>
        static bool Nz(float v) => !Pure.Same(v, 0f);

        protected override void Apply()
        {
            var ca = OwnVolume.Comp<ColorAdjustments>();
            var wb = OwnVolume.Comp<WhiteBalance>();
            var bl = OwnVolume.Comp<Bloom>();
            var vi = OwnVolume.Comp<Vignette>();
            TodState tod = Tod.State;
            // A positive PostExposure is cut to 0 before the time-of-day delta is added. For
            // example, config -0.5 with ExpDelta 0.2 gives -0.3, and config +1 with ExpDelta 0
            // gives 0. Bloom intensity also gains the city bloom, scaled by the current darkening.
            float ct = Cfg.Contrast.Value, sat = Cfg.Saturation.Value,
                  ex = Math.Min(0f, Cfg.PostExposure.Value) + tod.ExpDelta,
                  wbt = Cfg.Temperature.Value, wti = Cfg.Tint.Value,
                  bli = Cfg.BloomIntensity.Value + Tod.CityBloom * Tod.Darkening(),
                  bls = Cfg.BloomScatter.Value, vin = Cfg.VignetteIntensity.Value;
            // Each parameter gets the game's value, the user's offset and that parameter's bounds,
            // passed to Pure.Add: ±100 for contrast, saturation, temperature and tint; ±5 for
            // exposure; 0..10 for bloom intensity; 0..1 for scatter and vignette.
            VolumeParam.Set(ca.contrast, Nz(ct), Pure.Add(CourseProfiles.Float<ColorAdjustments>(x => x.contrast, 0f), ct, -100f, 100f));
            VolumeParam.Set(ca.saturation, Nz(sat), Pure.Add(CourseProfiles.Float<ColorAdjustments>(x => x.saturation, 0f), sat, -100f, 100f));
            VolumeParam.Set(ca.postExposure, Nz(ex), Pure.Add(CourseProfiles.Float<ColorAdjustments>(x => x.postExposure, 0f), ex, -5f, 5f));
            VolumeParam.Set(wb.temperature, Nz(wbt), Pure.Add(CourseProfiles.Float<WhiteBalance>(x => x.temperature, 0f), wbt, -100f, 100f));
            VolumeParam.Set(wb.tint, Nz(wti), Pure.Add(CourseProfiles.Float<WhiteBalance>(x => x.tint, 0f), wti, -100f, 100f));
            VolumeParam.Set(bl.intensity, Nz(bli), Pure.Add(CourseProfiles.Float<Bloom>(x => x.intensity, 0f), bli, 0f, 10f));
            // Scatter falls back to 0.7 when neither profile sets it, while the other parameters
            // fall back to 0.
            VolumeParam.Set(bl.scatter, Nz(bls), Pure.Add(CourseProfiles.Float<Bloom>(x => x.scatter, 0.7f), bls, 0f, 1f));
            VolumeParam.Set(vi.intensity, Nz(vin), Pure.Add(CourseProfiles.Float<Vignette>(x => x.intensity, 0f), vin, 0f, 1f));
            // High-quality bloom filtering is forced on only when BloomHq is set; otherwise the
            // game's setting applies.
            if (Cfg.BloomHq.Value) bl.highQualityFiltering.Override(true); else bl.highQualityFiltering.overrideState = false;
            // All four components are marked active even when every override was cleared. Refresh
            // then pushes the changes.
            ca.active = wb.active = bl.active = vi.active = true; OwnVolume.Refresh();
        }
        protected override void Restore() { OwnVolume.Deactivate<ColorAdjustments>(); OwnVolume.Deactivate<WhiteBalance>(); OwnVolume.Deactivate<Bloom>(); OwnVolume.Deactivate<Vignette>(); }
    }

    // HTrace GTAO, injected after the pipeline's ambient occlusion. Reconstruct Normals
    // is forced on and direct lighting occlusion forced to 0.
    sealed class AoFeature : Feature
    {
        /// <summary>
        /// The shader property ID is computed once, so each per-camera call skips the string
        /// lookup.
        /// </summary>
        static readonly int OcclusionId = Shader.PropertyToID("_ScreenSpaceOcclusionTexture");
        /// <summary>
        /// Tracks whether ClearOcclusion is subscribed, so a repeated Apply does not add it a
        /// second time.
        /// </summary>
        bool hooked;

        // Resets the global occlusion texture to white before every camera, so no earlier
        // camera's occlusion carries over.
        static void ClearOcclusion(ScriptableRenderContext ctx, Camera cam)
        {
            // A failure inside the render callback is reported to the guard under this feature's
            // name instead of escaping into the pipeline.
            try { Shader.SetGlobalTexture(OcclusionId, Texture2D.whiteTexture); } catch (Exception e) { Rt.Guard.Run("A6 ambient occlusion", () => throw e); }
        }

        public override string Name => "A6 ambient occlusion"; protected override bool Enabled => Cfg.AoOn.Value;
        protected override void Apply()
        {
            HTraceAOVolume v = OwnVolume.Comp<HTraceAOVolume>();
            v.Enable.Override(true);
            v.AmbientOcclusionMode.Override(AmbientOcclusionMode.Gtao);
            v.InjectionPoint.Override(URPInjectionPoint.AfterAmbientOcclusion);
            v.ReconstructNormals.Override(true);
            AoQuality q = Cfg.AoQ.Value;
            // Quality sets both resolution and step count: High gives Full and 20 steps, Low gives
            // Quarter and 12, and anything else gives Half and 16.
            v.GTAOResolution.Override(q == AoQuality.High ? GTAOResolutionMode.Full : q == AoQuality.Low ? GTAOResolutionMode.Quarter : GTAOResolutionMode.Half);
            v.GTAOSliceCount.Override(2);
            v.GTAOStepCount.Override(q == AoQuality.High ? 20 : q == AoQuality.Low ? 12 : 16);
            v.GTAOWorldSpaceRadius.Override(1f);
            v.GTAODenoising.Override(GTAODenoisingMode.No);
            v.Intensity.Override(Pure.Clamp(Cfg.AoIntensity.Value, 0f, 1f, 0.35f));
            v.DirectLightingOcclusion.Override(0f);
            v.active = true; OwnVolume.Refresh(); Hook(true);
        }
        /// <summary>
        /// The hook is removed before the volume component is deactivated.
        /// </summary>
        protected override void Restore() { Hook(false); OwnVolume.Deactivate<HTraceAOVolume>(); }

        void Hook(bool on)
        {
            if (on == hooked) return;
            if (on) RenderPipelineManager.beginCameraRendering += ClearOcclusion;
            else RenderPipelineManager.beginCameraRendering -= ClearOcclusion;
            hooked = on;
        }
    }
}
