/*
 * Replaces the terrain grass LOD rings on the shared settings asset with rings scaled for density
 * and distance, always derived from the game's stock array so repeated refreshes never compound.
 * `Refresh` computes the target and marks a rebuild pending. `TryApply` then swaps the `lodData`
 * array and calls the reflected `UpdateGrassMesh` on each built renderer, but only once no
 * renderer has batches in flight. `Tick` retries that wait for up to 30 frames and calls `Refresh`
 * again when the game replaces the asset or its array. `Shutdown` puts the stock array back and
 * sets `down`, after which `Refresh` and `Tick` do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using static SBGVisuals.Pure;
using UnityEngine;

namespace SBGVisuals;

internal static class GrassRings
{
    /// <summary>
    /// These strings equal the `Name` values of the two features below, so the guard lookups in
    /// `Refresh` check those features.
    /// </summary>
    public const string Owner = "A11 grass distance";
    public const string DensityOwner = "A10 grass density";

    public static object Owned { get { return owned; } }

    const BindingFlags NP = BindingFlags.Instance | BindingFlags.NonPublic;
    static FieldInfo batchesF, meshesF;
    static MethodInfo rebuildM;
    /// <summary>
    /// Set only after all three members are found, so a failed lookup throws again on every later
    /// call.
    /// </summary>
    static bool reflected;

    /// <summary>
    /// The asset whose arrays are tracked. The three arrays below belong to it and are reset when
    /// it changes.
    /// </summary>
    static TerrainGrassRendererSharedSettings owned;
    static TerrainGrassRendererSharedSettings.LodData[] stock;
    /// <summary>
    /// The array this class assigned. It is null while the stock array is in place.
    /// </summary>
    static TerrainGrassRendererSharedSettings.LodData[] installed;
    /// <summary>
    /// The rings that `installed` was built from, compared so an identical rebuild is skipped.
    /// </summary>
    static GrassRing[] installedRings;
    /// <summary>
    /// The rings waiting to be installed. It is null when the pending rebuild restores stock.
    /// </summary>
    static GrassRing[] pendingRings;
    static int deferredFrames;
    // whether the pending rebuild puts the stock array back; decided when the rebuild is requested
    static bool wantStock;
    static bool pending;
    /// <summary>
    /// Set only by `Shutdown`, and never cleared.
    /// </summary>
    static bool down;

    static void Reflect()
    {
        if (reflected) return;
        var t = typeof(TerrainGrassRenderer);
        batchesF = t.GetField("lodBatches", NP);
        meshesF = t.GetField("grassMeshes", NP);
        // `Type.EmptyTypes` selects the parameterless overload.
        rebuildM = t.GetMethod("UpdateGrassMesh", NP, null, Type.EmptyTypes, null);
        if (batchesF == null || meshesF == null || rebuildM == null)
            throw new InvalidOperationException("TerrainGrassRenderer members changed (lodBatches, grassMeshes, UpdateGrassMesh): grass rings stay stock");
        reflected = true;
    }

    static GrassRing[] ToRings(TerrainGrassRendererSharedSettings.LodData[] a)
    {
        var r = new GrassRing[a.Length];
        for (int i = 0; i < a.Length; i++)
            r[i] = new GrassRing(a[i].bladeSegments, a[i].bladeDensity, a[i].thicknessScale, a[i].nearDist, a[i].farDist);
        return r;
    }

    static TerrainGrassRendererSharedSettings.LodData[] ToLod(GrassRing[] r)
    {
        var a = new TerrainGrassRendererSharedSettings.LodData[r.Length];
        for (int i = 0; i < a.Length; i++)
            a[i] = new TerrainGrassRendererSharedSettings.LodData
            {
                bladeSegments = r[i].Segments,
                bladeDensity = r[i].Density,
                thicknessScale = r[i].Thickness,
                nearDist = r[i].Near,
                farDist = r[i].Far
            };
        return a;
    }

    static bool SameRings(GrassRing[] a, GrassRing[] b)
    {
        // A null or a length mismatch counts as different, so a null `installedRings` never
        // matches.
        if (a == null || b == null || a.Length != b.Length) return false;
        for (int i = 0; i < a.Length; i++)
        {
            if (a[i].Segments != b[i].Segments || a[i].Density != b[i].Density
                || a[i].Thickness != b[i].Thickness || a[i].Near != b[i].Near || a[i].Far != b[i].Far)
                return false;
        }
        return true;
    }

    // recompute from the stock rings and rebuild once if they changed
    public static void Refresh()
    {
        if (down) return;
        var g = GameManager.SharedGrassSettings;
        if (g == null || g.lodData == null) return;

        // A new asset means the old stock and installed arrays no longer apply.
        if (!ReferenceEquals(g, owned))
        {
            owned = g;
            stock = null;
            installed = null;
            installedRings = null;
            pendingRings = null;
        }
        if (installed != null && g.lodData != installed)
        {
            // the game put its own array back; it is the new stock
            installed = null;
            installedRings = null;
            stock = null;
        }
        // While none of our arrays is installed, `lodData` is the stock. While one is, `stock`
        // keeps the earlier array, so the scaling always starts from unscaled rings.
        if (installed == null) stock = g.lodData;

        var baseRings = ToRings(stock);
        // Density also needs its own guard owner not switched off. Distance is gated only by
        // `Owner`, through `update`.
        bool update = SBGVisuals.Rt.On && !SBGVisuals.Rt.Guard.IsOff(Owner);
        bool densOn = update && Cfg.GrassDensOn.Value && !SBGVisuals.Rt.Guard.IsOff(DensityOwner);
        bool distOn = update && Cfg.GrassDistOn.Value;
        bool flyover = distOn && SBGVisuals.Rt.Flyover;

        // `FlyoverValue` picks between the config value and the fixed 3 or 160 according to
        // `Rt.Flyover`. Switched-off axes pass 1, 1 and 0.
        var next = Pure.BuildGrassRings(baseRings, g.tileSize,
            densOn ? Cfg.GrassDens.Value : 1f,
            distOn ? Pure.FlyoverValue(flyover, Cfg.GrassDist.Value, 3f) : 1f,
            distOn ? Pure.FlyoverValue(flyover, Cfg.GrassFadeEnd.Value, 160f) : 0f);
        bool sameBase = SameRings(next, baseRings);
        // If the target equals stock, nothing is needed once stock is in place. Otherwise nothing
        // is needed when the same rings are already installed. For example, turning both axes off
        // while custom rings are installed gives `sameBase` true with `installed` set, so a stock
        // restore is requested.
        if (sameBase ? installed == null : SameRings(next, installedRings))
        {
            pending = false;
            pendingRings = null;
            return;
        }

        pending = true;
        wantStock = sameBase;
        pendingRings = sameBase ? null : next;
        // Each request starts its own 30-frame wait.
        deferredFrames = 0;
        TryApply();
    }

    // called each frame: finish a pending rebuild, or notice that the game
    // replaced the shared-settings asset.
    public static void Tick()
    {
        var g = GameManager.SharedGrassSettings;
        if (g == null || down) return;
        if (pending)
        {
            deferredFrames++;
            TryApply();
        }
        else if (!ReferenceEquals(g, owned) || g.lodData != (installed ?? stock))
            Refresh();
    }

    static void TryApply()
    {
        var g = owned;
        Reflect();
        // Inactive renderers are included so they are rebuilt too.
        var rs = UnityEngine.Object.FindObjectsByType<TerrainGrassRenderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        // a renderer with batches still in flight reads the old arrays; wait for it
        bool busy = false;
        foreach (var r in rs)
            if (r != null && ((ICollection)batchesF.GetValue(r))?.Count > 0) { busy = true; break; }
        if (busy)
        {
            // `deferredFrames` counts the `Tick` calls since the request, so the wait lasts about
            // 30 frames.
            if (deferredFrames <= 30) return;
            // the renderers stayed busy past the wait: give up on a custom array; the next Refresh retries
            if (!wantStock)
            {
                pending = false;
                pendingRings = null;
                throw new InvalidOperationException("grass renderers stayed busy for 30 frames: grass rings stay stock");
            }
            // falling back to the stock array goes ahead
        }

        var arr = wantStock ? stock : ToLod(pendingRings);
        var pushed = wantStock ? null : pendingRings;

        try { Assign(g, arr, rs); }
        catch (Exception e)
        {
            // Puts the stock array back before the state below is reset to match it.
            try { Assign(g, stock, rs); }
            catch (Exception e2) { SBGVisuals.Rt.Log.LogWarning("grass rings: restore after a failure also failed: " + e2.Message); }
            installed = null;
            installedRings = null;
            pendingRings = null;
            pending = false;
            // count the failure with the guard, then rethrow
            SBGVisuals.Rt.Guard.Run(DensityOwner, () => { throw new InvalidOperationException("grass rings failed"); });
            throw new InvalidOperationException("grass rings: " + e.GetType().Name + ": " + e.Message + " (stock grass array put back)");
        }
        // A null `installed` makes the next `Refresh` treat `lodData` as stock again.
        installed = wantStock ? null : arr;
        installedRings = pushed;
        pendingRings = null;
        pending = false;
        SBGVisuals.Rt.Log.LogInfo("grass rings: "
            + (wantStock ? "stock (" + stock.Length + ")" : arr.Length + " rings out to " + arr[arr.Length - 1].farDist.ToString("0") + " m")
            + ", " + rs.Length + " renderer(s) rebuilt");
    }

    static void Assign(TerrainGrassRendererSharedSettings g,
        TerrainGrassRendererSharedSettings.LodData[] arr, TerrainGrassRenderer[] rs)
    {
        // the swap and every rebuild run in this one synchronous call
        g.lodData = arr;
        // Only renderers that already hold meshes are rebuilt, so the mesh count check below
        // covers just those.
        foreach (var r in rs) if (Built(r)) rebuildM.Invoke(r, null);
        // a renderer whose mesh count disagrees with the ring count is a failure
        foreach (var r in rs)
        {
            if (!Built(r)) continue;
            int? meshes = ((Array)meshesF.GetValue(r))?.Length;
            if (meshes != arr.Length)
                throw new InvalidOperationException("a grass renderer kept " + meshes + " meshes for " + arr.Length + " rings");
        }
    }

    static bool Built(TerrainGrassRenderer r)
    {
        // A renderer counts as built once its `grassMeshes` array exists.
        return r != null && r.Settings != null && meshesF.GetValue(r) != null;
    }

    public static void Shutdown()
    {
        // `down` is set before the restore, so a failed restore still stops later refreshes.
        down = true;
        pendingRings = null;
        pending = false;
        try
        {
            // If nothing was installed, the game's array is already in place.
            if (installed == null || owned == null || stock == null) return;
            Reflect();
            var rs = UnityEngine.Object.FindObjectsByType<TerrainGrassRenderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            Assign(owned, stock, rs);
            installed = null;
            installedRings = null;
        }
        catch (Exception e) { SBGVisuals.Rt.Log.LogWarning("grass rings: shutdown restore failed: " + e.Message); }
    }

    public static void Probe(System.Text.StringBuilder sb)
    {
        // `owned` and `stock` stay null until the first `Refresh` reads the asset.
        if (owned == null || stock == null) { sb.Append("  rings not read yet\n"); return; }
        Append(sb, "stock", stock);
        if (installed != null) Append(sb, "installed", installed);
    }

    static void Append(System.Text.StringBuilder sb, string label, TerrainGrassRendererSharedSettings.LodData[] a)
    {
        sb.Append("  ").Append(label).Append(" (").Append(a.Length).Append(" rings):\n");
        for (int i = 0; i < a.Length; i++)
        {
            sb.Append("    ring").Append(i)
              .Append(": near=").Append(a[i].nearDist.ToString("0.#"))
              .Append(" far=").Append(a[i].farDist.ToString("0.#"))
              .Append(" density=").Append(a[i].bladeDensity)
              .Append(" thickness=").Append(a[i].thicknessScale.ToString("0.##"))
              .Append(" segments=").Append(a[i].bladeSegments)
              .Append(" worstCaseTiles=").Append(Pure.WorstCaseTiles(a[i].nearDist, a[i].farDist, owned.tileSize).ToString("0"))
              .Append(" (cap ").Append(1000).Append(")\n");
        }
    }
}

// two axes in two features so the guard turns one off without the other. The factor applies
// once to the stock rings, so nothing gets denser on repeats.
internal sealed class GrassDensityFeature : Feature
{
    public override string Name { get { return "A10 grass density"; } }
    protected override bool Enabled { get { return Cfg.GrassDensOn.Value; } }
    /// <summary>
    /// `Refresh` reads the config and guard state itself, so turning on and turning off both just
    /// recompute.
    /// </summary>
    protected override void Apply() { GrassRings.Refresh(); }
    protected override void Restore() { GrassRings.Refresh(); }
}

internal sealed class GrassDistanceFeature : Feature
{
    public override string Name { get { return "A11 grass distance"; } }
    protected override bool Enabled { get { return Cfg.GrassDistOn.Value; } }
    protected override void Apply() { GrassRings.Refresh(); }
    protected override void Restore() { GrassRings.Refresh(); }
}
