/*
 * Maps key presses to actions and shows a short status panel. Read turns an IMGUI KeyDown event
 * into a KeyAct from the configured keys. Queue stores one action and Run later invokes its
 * registered handler, so capturing input and running the action happen at separate points. Show
 * sets a message and an expiry, which Draw uses to paint the panel on repaint events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SBGVisuals
{
    internal static class Keys
    {
        /// <summary>
        /// Registering an action again replaces its handler.
        /// </summary>
        private static readonly Dictionary<KeyAct, Action> handlers = new Dictionary<KeyAct, Action>();
        /// <summary>
        /// Holds one action; queuing again before Run replaces the earlier one.
        /// </summary>
        private static KeyAct pending;
        static Keys()
        {
            Register(KeyAct.NextTime, () => { Tod.Next(); Show("Time: " + Tod.Name); CourseLooks.Changed(); });
            Register(KeyAct.NextWeather, () => { WeatherFeature.Next(); CourseLooks.Changed(); });
            Register(KeyAct.NextFilter, () => { FiltersFeature.Next(); CourseLooks.Changed(); });
            Register(KeyAct.FirstPerson, () => { FirstPersonFeature.KeyPressed = true; });
            // A failed or throwing screenshot reports as unavailable instead of failing silently.
            Register(KeyAct.Screenshot, () => { if (!Rt.Guard.Run("D1 screenshot", Shot.Key)) Show("Screenshot: unavailable"); });
            Register(KeyAct.Photo, () => { if (Cfg.PhotoModeOn.Value) PhotoFeature.KeyPressed = true; else Show("Photo mode: off in the config"); });
            Register(KeyAct.Bench, () => Rt.Guard.Run("D1 bench", Bench.Toggle));
        }

        public static void Register(KeyAct a, Action h) { handlers[a] = h; }

        public static KeyAct Read(Event e)
        {
            if (e == null || e.type != EventType.KeyDown) return KeyAct.None;
            return PureLight.KeyAction((int)e.keyCode, e.shift, e.control, e.alt,
                (int)Cfg.ToggleKey.Value, (int)Cfg.CycleKey.Value, (int)Cfg.FirstPersonKey.Value, (int)Cfg.PhotoKey.Value);
        }

        /// <summary>
        /// None and Toggle are never queued, so Run never dispatches them.
        /// </summary>
        public static void Queue(KeyAct a) { if (a != KeyAct.None && a != KeyAct.Toggle) pending = a; }

        public static void Run()
        {
            // Cleared before the handler runs, so an action queued by the handler survives to the
            // next Run.
            KeyAct a = pending; pending = KeyAct.None;
            Action h;
            if (a != KeyAct.None && handlers.TryGetValue(a, out h)) h();
        }

        /// <summary>
        /// Duration is clamped to 1–10 s from config.
        /// </summary>
        public static void Show(string text) { changed = text; until = Time.unscaledTime + Pure.Clamp(Cfg.StatusSeconds.Value, 1f, 10f, 3f); }

        private static float until;
        private static string changed;
        private static GUIStyle style;
        private static string lastTime = "", lastWeather = "", lastFilter = "", lastFp = "", lastChanged = "";
        private static StatusView view;

        public static void Draw()
        {
            if (!Cfg.StatusOn.Value || Time.unscaledTime >= until || Event.current == null || Event.current.type != EventType.Repaint) return;
            string t = Tod.Name, w = WeatherFeature.Current, f = FiltersFeature.Current, fp = FirstPersonFeature.Wanted ? "on" : "off";
            // Lines are rebuilt only when a shown value or the message changes; view.Lines is null
            // before the first build.
            if (view.Lines == null || t != lastTime || w != lastWeather || f != lastFilter || fp != lastFp || changed != lastChanged)
            {
                // Stored as empty when null, so the comparison above stays stable.
                lastTime = t; lastWeather = w; lastFilter = f; lastFp = fp; lastChanged = changed ?? "";
                view = PureTools.StatusLines(changed, t, w, f, fp);
            }
            if (style == null) style = new GUIStyle(GUI.skin.label) { fontSize = 18 };
            Color keep = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.55f);
            // Background height grows per line: three lines give 3 × 26 + 12 = 90.
            GUI.DrawTexture(new Rect(16f, 16f, 340f, view.Lines.Length * 26f + 12f), Texture2D.whiteTexture);
            GUI.color = keep;
            for (int i = 0; i < view.Lines.Length; i++)
            {
                Rect r = new Rect(24f, 22f + i * 26f, 324f, 26f);
                style.normal.textColor = new Color(0f, 0f, 0f, 0.85f);
                // Dark copy offset by one pixel as a drop shadow under the text.
                GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), view.Lines[i], style);
                // The line at view.Highlight is drawn in yellow.
                style.normal.textColor = i == view.Highlight ? new Color(1f, 0.9f, 0.4f) : Color.white;
                GUI.Label(r, view.Lines[i], style);
            }
        }
    }
}
