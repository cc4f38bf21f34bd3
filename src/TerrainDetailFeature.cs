using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGVisuals {
  // Copies a sand/snow detail texture into the matching slices of the terrain normal
  // array, keeping a backup of each slice so Restore can put it back.
  sealed class TerrainDetailFeature : Feature {
    public override string Name => "A15 sand/snow detail";

    protected override bool Enabled => Cfg.TerrainDetailOn.Value;

    bool pending;
    bool warned;

    protected override void Apply() => pending = true;

    protected override void Tick() {
      if (!pending) return;
      // A failed host drops the request. A host that is not ready yet keeps it pending for a later
      // Tick.
      if (FxHost.Status == FxHost.State.Failed) { pending = false; return; }
      if (FxHost.Status != FxHost.State.Ready) return;
      pending = false;
      if (SystemInfo.copyTextureSupport == CopyTextureSupport.None) {
        Warn("this GPU cannot copy textures"); return;
      }
      // Patches whose array no longer exists are dropped, and their backups destroyed.
      patches.RemoveAll(p => { if (p.Arr != null) return false; UnityEngine.Object.Destroy(p.Backup); return true; });
      int n = 0;
      foreach (Terrain t in UnityEngine.Object.FindObjectsByType<Terrain>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) {
        Material m = t.materialTemplate;
        if (m == null || t.terrainData == null || !m.HasTexture("_NormalSAO")) continue;
        if (m.GetTexture("_NormalSAO") is not Texture2DArray arr) continue;
        TerrainLayer[] layers = t.terrainData.terrainLayers;
        // Layer i maps to array slice i, and layers past the array depth are ignored.
        for (int i = 0; i < layers.Length && i < arr.depth; i++) {
          DetailKind kind = TerrainDetail.Kind(layers[i] != null ? layers[i].name : null);
          if (kind == DetailKind.None) continue;
          // An already patched slice is skipped, so its backup keeps the original content.
          if (patches.Exists(p => p.Arr == arr && p.Slice == i)) continue;
          Texture2D tex = FxHost.Texture(TerrainDetail.TextureName(kind, arr.format.ToString()));
          // skip offsets the detail texture's mip chain against the array's. A negative value
          // means the two do not fit.
          int skip = tex == null ? -1 : TerrainDetail.MipSkip(tex.width, tex.height, tex.mipmapCount, arr.width, arr.height, arr.mipmapCount);
          if (tex == null || tex.format != arr.format || skip < 0) {
            Warn("no detail texture matches " + arr.name + " (" + arr.format + " " + arr.width +
                 " mips " + arr.mipmapCount + ")");
            continue;
          }
          // Apply with makeNoLongerReadable frees the CPU copy, since the backup is only used by
          // GPU copies.
          var backup = new Texture2D(arr.width, arr.height, arr.format, arr.mipmapCount, true);
          backup.Apply(false, true);
          // The slice is backed up before it is overwritten.
          Graphics.CopyTexture(arr, i, backup, 0);
          for (int mip = 0; mip < arr.mipmapCount; mip++)
            Graphics.CopyTexture(tex, 0, mip + skip, arr, i, mip);
          patches.Add(new Patch { Arr = arr, Slice = i, Backup = backup });
          n++;
        }
      }
      if (n > 0) Rt.Log.LogInfo($"{Name}: detail on {n} terrain layer(s)");
    }

    protected override void Restore() {
      pending = false;
      foreach (Patch p in patches) {
        // Slices of arrays that no longer exist are not copied back, but their backups are still
        // destroyed.
        if (p.Arr != null) Graphics.CopyTexture(p.Backup, 0, p.Arr, p.Slice);
        UnityEngine.Object.Destroy(p.Backup);
      }
      patches.Clear();
    }

    void Warn(string why) {
      // Only the first reason is logged for this feature instance.
      if (warned) return;
      warned = true;
      Rt.Log.LogWarning($"{Name} skipped: {why}");
    }

    sealed class Patch { public Texture2DArray Arr; public int Slice; public Texture2D Backup; }
    readonly List<Patch> patches = new List<Patch>();
  }
}
