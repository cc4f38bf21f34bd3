using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace SBGVisuals {
  // Read-only view of the game's stealth render flags for the local and remote players,
  // answered once per frame; the game's members are found by reflection.
  internal static class StealthState {
    // The low three bits of renderFeatureFlags mark a hidden player.
    const int Mask = 7;
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic
      | BindingFlags.Public | BindingFlags.Static;
    static int lastFrame = -1;
    static PropertyInfo remote, local, cosmetics, switcher;
    static FieldInfo flags;
    static bool last;

    /// <summary>
    /// Throws with the member's name, so a changed game member fails loudly.
    /// </summary>
    static T Need<T>(T m, string what) where T : class =>
      m ?? throw new MissingMemberException(what + " not found (game update?)");

    static void Init() {
      if (flags != null) return;
      remote = Need(typeof(GameManager).GetProperty("RemotePlayers", Any), "GameManager.RemotePlayers");
      local = Need(typeof(GameManager).GetProperty("LocalPlayerInfo", Any), "GameManager.LocalPlayerInfo");
      flags = Need(typeof(PlayerCosmeticsSwitcher).GetField("renderFeatureFlags", Any),
        "PlayerCosmeticsSwitcher.renderFeatureFlags");
      switcher = Need(typeof(PlayerCosmetics).GetProperty("Switcher", Any),
        "PlayerCosmetics.Switcher");
    }

    // The local player alone, not cached.
    public static bool LocalHidden() {
      Init();
      return Has(local.GetValue(null));
    }

    public static bool Active() {
      int f = Time.frameCount;
      // Calls within one frame return the first answer.
      if (f == lastFrame) return last;
      lastFrame = f;
      Init();
      bool hit = Has(local.GetValue(null));
      // Remote players are checked only when the local one is not hidden, and the loop stops at
      // the first hit.
      if (!hit && remote.GetValue(null) is IList list)
        for (int i = 0; i < list.Count && !hit; i++) hit = Has(list[i]);
      return last = hit;
    }

    static bool Has(object player) {
      // Unity's == null also treats destroyed objects as missing.
      if (player == null || player is UnityEngine.Object p && p == null) return false;
      // The property is looked up once, on the runtime type of the first player checked.
      cosmetics ??= Need(player.GetType().GetProperty("Cosmetics", Any), "PlayerInfo.Cosmetics");
      object c = cosmetics.GetValue(player);
      if (c == null || c is UnityEngine.Object co && co == null) return false;
      object s = switcher.GetValue(c);
      if (s == null || s is UnityEngine.Object so && so == null) return false;
      return ((int)flags.GetValue(s) & Mask) != 0;
    }
  }
}
