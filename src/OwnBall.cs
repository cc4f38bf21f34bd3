using System;
using System.Reflection;
using UnityEngine;

namespace SBGVisuals
{
    // The local player's ball, read by reflection: GameManager.LocalPlayerAsGolfer -> OwnBall,
    // and that ball's IsHidden flag. Null when there is no golfer or no ball.
    static class OwnBall
    {
        /// <summary>
        /// Static is included because LocalPlayerAsGolfer is read with a null target.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Each property is cached after the first successful lookup. OwnBall and IsHidden are
        /// looked up on the runtime type of the first object seen.
        /// </summary>
        static PropertyInfo localGolfer, ownBall, isHidden;

        // True for null and for destroyed Unity objects.
        public static bool IsNull(object o) { return o == null || (o is UnityEngine.Object u && u == null); }

        // Throws MissingMemberException when the game build lost a member.
        public static Component Find()
        {
            // The cache is assigned only when the property exists. Otherwise the call throws and
            // the next call retries.
            localGolfer ??= typeof(GameManager).GetProperty("LocalPlayerAsGolfer", Any) ?? throw new MissingMemberException("GameManager.LocalPlayerAsGolfer not found (game update?)");
            object g = localGolfer.GetValue(null);
            if (IsNull(g)) return null;
            ownBall ??= g.GetType().GetProperty("OwnBall", Any) ?? throw new MissingMemberException("PlayerGolfer.OwnBall not found (game update?)");
            Component b = ownBall.GetValue(g) as Component;
            return IsNull(b) ? null : b;
        }

        /// <summary>
        /// ball must be non-null. The property value is unboxed as bool.
        /// </summary>
        public static bool Hidden(Component ball)
        {
            isHidden ??= ball.GetType().GetProperty("IsHidden", Any) ?? throw new MissingMemberException("GolfBall.IsHidden not found (game update?)");
            return (bool)isHidden.GetValue(ball);
        }
    }
}
