/*
 * Adds this mod's settings as an extra section on the game's Graphics settings tab, built by
 * copying the tab's own vsync dropdown and FPS-limit slider. Tick is called repeatedly: while
 * armed it scans for SettingsMenu objects and builds one Built per new menu, then flushes delayed
 * slider writes and refreshes open menus every half second. Each row pairs a copied control with a
 * getter and setter over config entries, and every change goes through Write so the config file is
 * saved once per change. Built records each object it creates and each transform it moves, so Undo
 * can restore the menu when building throws. The shared initializing flag keeps setup callbacks
 * from writing config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SBGVisuals
{
    // A section on the Graphics tab, built by copying the tab's own controls.
    internal static class SbgMenu
    {
        /// <summary>
        /// Used to reach the private fields of DropdownOption and SliderOption by reflection in
        /// Build.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Shared by every on/off row: index 0 means on and 1 off, which Toggle and the master
        /// switch rely on.
        /// </summary>
        static readonly string[] OnOff = { "On", "Off" };
        /// <summary>
        /// Instance IDs of menus already tried, built or not, so a menu whose build failed is not
        /// retried on later scans.
        /// </summary>
        static readonly HashSet<int> seen = new HashSet<int>();
        static readonly List<Built> menus = new List<Built>();
        /// <summary>
        /// Built in the same order as PureTools.KeyNames, so an index names the same key in both
        /// arrays.
        /// </summary>
        static readonly string[] KeyLabels = PureTools.KeyNames.Select(Spaced).ToArray();
        /// <summary>
        /// armedUntil ends the scan window, nextScan limits Scan to once a second and nextRefresh
        /// limits refreshing to every half second; all use unscaled time, so they are not affected
        /// by the game's time scale.
        /// </summary>
        static float armedUntil, nextScan, nextRefresh;
        /// <summary>
        /// True while Build creates the rows, so the value set by Initialize is not taken as a user
        /// change.
        /// </summary>
        static bool initializing;

        // Settings menus are looked for once a second during the minute after arming.
        public static void Arm()
        {
            armedUntil = Time.unscaledTime + 60f;
            // Resetting nextScan lets the next Tick scan at once instead of waiting up to a
            // second.
            nextScan = 0f;
        }

        public static void Tick()
        {
            float now = Time.unscaledTime;
            // With no menus built, Tick returns at once outside the scan window or before the next
            // scan time. Example: armed at t=10, scans run on the first Ticks at or after 10, 11,
            // 12 and so on, until t=70.
            if (menus.Count == 0 && (now >= armedUntil || now < nextScan)) return;
            if (now < armedUntil && now >= nextScan) { nextScan = now + 1f; Scan(); }
            // Walking backward lets RemoveAt drop a destroyed menu without skipping the next
            // entry.
            for (int i = menus.Count - 1; i >= 0; i--)
            {
                Built b = menus[i];
                // Unity's overloaded == reports a destroyed SettingsMenu as null.
                if (b.Menu == null)
                {
                    menus.RemoveAt(i);
                    continue;
                }
                bool open = b.Menu.gameObject.activeInHierarchy;
                // A closed menu forces any held slider value to be written at once, so a drag is
                // not lost when the menu is hidden.
                b.Flush(now, force: !open);
                // Only open menus refresh. nextRefresh is advanced after the loop, so every menu
                // in this Tick sees the same decision.
                if (open && now >= nextRefresh) b.Refresh();
            }
            if (now >= nextRefresh) nextRefresh = now + 0.5f;
        }

        static void Scan()
        {
            // Inactive menus are included, so a menu can be prepared before it is first shown.
            foreach (SettingsMenu m in Object.FindObjectsByType<SettingsMenu>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (m == null || seen.Contains(m.GetInstanceID())) continue;
                // Menus whose resolution list is still empty are skipped without being marked
                // seen, so a later scan in the window can still pick them up.
                if (m.resolutions == null || m.resolutions.OptionsCount == 0) continue;
                if (m.graphicsNavigationGroup == null || m.vsync == null || m.fpsLimit == null) continue;
                // Marked before building, so a menu whose build throws is not tried again.
                seen.Add(m.GetInstanceID());
                Built b = new Built(m);
                try
                {
                    b.Build();
                    menus.Add(b);
                    Rt.Log.LogInfo("settings menu: SBG Visuals section added to the Graphics tab (" + b.Rows.Count + " rows)");
                }
                catch (Exception ex)
                {
                    // Undo moves back any reparented children and destroys the copies, leaving the
                    // game's menu as it was.
                    b.Undo();
                    Rt.Log.LogWarning("settings menu: could not add the SBG Visuals section, the menu is untouched: "
                                      + ex.GetType().Name + ": " + ex.Message);
                }
            }
        }

        // Every change is made with saving switched off, and the config file is written out once.
        static void Write(Action a)
        {
            ConfigFile f = Cfg.File;
            // The caller's SaveOnConfigSet value is restored in finally even if the action throws,
            // and several entries set in one action cost a single save rather than one save each.
            bool save = f.SaveOnConfigSet;
            f.SaveOnConfigSet = false;
            try { a(); } finally { f.SaveOnConfigSet = save; }
            Bg.SaveConfig(f);
        }

        /// <summary>
        /// One row drives several bool entries: it shows On (0) only when all of them are true, so
        /// a mixed set reads Off, and either choice sets all of them alike.
        /// </summary>
        static ChoiceRow Toggle(string label, params ConfigEntry<bool>[] e) => new ChoiceRow(label, OnOff,
            () => e.All(x => x.Value) ? 0 : 1,
            i => Write(() => { foreach (ConfigEntry<bool> x in e) x.Value = i == 0; }));

        /// <summary>
        /// Lists every value of the enum in declaration order, with names passed through Spaced,
        /// and maps a chosen index straight back to that value.
        /// </summary>
        static ChoiceRow Pick<T>(string label, ConfigEntry<T> e) where T : struct, Enum
        {
            T[] vals = (T[])Enum.GetValues(typeof(T));
            string[] names = vals.Select(v => Spaced(v.ToString())).ToArray();
            return new ChoiceRow(label, names,
                () => Array.IndexOf(vals, e.Value),
                i => Write(() => e.Value = vals[i]));
        }

        /// <summary>
        /// The current key is found by name in PureTools.KeyNames, and a key not in the list shows
        /// as the first entry. slot is this row's place in the four-key array given to KeyConflict:
        /// 0 toggle, 1 first person, 2 cycle, 3 photo.
        /// </summary>
        static ChoiceRow KeyPick(string label, ConfigEntry<KeyCode> e, int slot) => new ChoiceRow(label, KeyLabels,
            () => Math.Max(0, Array.IndexOf(PureTools.KeyNames, e.Value.ToString())),
            i =>
            {
                KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), PureTools.KeyNames[i]);
                // On a clash, a message is shown and the entry keeps its old key; the Refresh that
                // ChoiceRow.Changed runs after set then moves the dropdown back.
                if (PureTools.KeyConflict(new[] { (int)Cfg.ToggleKey.Value, (int)Cfg.FirstPersonKey.Value, (int)Cfg.CycleKey.Value, (int)Cfg.PhotoKey.Value }, slot, (int)k))
                {
                    Keys.Show("Key already used by another key row");
                    return;
                }
                Write(() => e.Value = k);
            });

        /// <summary>
        /// The getter always returns 0, so after "Start / stop" is picked the next refresh puts the
        /// row back on "-" and the tool can be toggled again.
        /// </summary>
        static ChoiceRow ToolRow(string label, string guard, Action tool) => new ChoiceRow(label, new[] { "-", "Start / stop" },
            () => 0,
            i => { if (i == 1) Rt.Guard.Run(guard, tool); });

        /// <summary>
        /// Adds a space before an uppercase letter that follows a lowercase one, for example
        /// "LowLatency" becomes "Low Latency", while a run of capitals such as "HDR" stays
        /// together.
        /// </summary>
        internal static string Spaced(string s)
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && char.IsUpper(s[i]) && char.IsLower(s[i - 1])) b.Append(' ');
                b.Append(s[i]);
            }
            return b.ToString();
        }

        /// <summary>
        /// Gathers the settings that presets control, with quality enums cast to int, so
        /// Presets.Match can compare them with the stored presets.
        /// </summary>
        static PresetValues CurrentPreset() => new PresetValues(
            Cfg.RenderScale.Value, Cfg.ShadowRes.Value, Cfg.ShadowDist.Value,
            Cfg.AoOn.Value, (int)Cfg.AoQ.Value,
            Cfg.GrassDens.Value, Cfg.GrassDist.Value, Cfg.GrassFadeEnd.Value,
            Cfg.SsrOn.Value, (int)Cfg.SsrQ.Value,
            Cfg.CloudOn.Value, Cfg.WaterFxOn.Value,
            Cfg.RaysOn.Value, (int)Cfg.RaysQ.Value,
            Cfg.AaOn.Value);

        /// <summary>
        /// The reverse of CurrentPreset, casting ints back to their enum types; it is called only
        /// inside Write, so its fifteen assignments end in one save.
        /// </summary>
        static void ApplyPreset(PresetValues v)
        {
            Cfg.RenderScale.Value = v.RenderScale;
            Cfg.ShadowRes.Value = v.ShadowRes;
            Cfg.ShadowDist.Value = v.ShadowDist;
            Cfg.AoOn.Value = v.AoOn;
            Cfg.AoQ.Value = (AoQuality)v.AoQ;
            Cfg.GrassDens.Value = v.GrassDensity;
            Cfg.GrassDist.Value = v.GrassScale;
            Cfg.GrassFadeEnd.Value = v.GrassFade;
            Cfg.SsrOn.Value = v.SsrOn;
            Cfg.SsrQ.Value = (FxQuality)v.SsrQ;
            Cfg.CloudOn.Value = v.CloudsOn;
            Cfg.WaterFxOn.Value = v.WaterFxOn;
            Cfg.RaysOn.Value = v.RaysOn;
            Cfg.RaysQ.Value = (FxQuality)v.RaysQ;
            Cfg.AaOn.Value = v.AaOn;
        }

        static List<Row> MakeRows()
        {
            // "Custom" comes after the named presets and is shown when Presets.Match returns a
            // negative index. Picking it changes nothing, since only indices below the preset
            // count apply a preset. With three presets, Custom is index 3.
            string[] presetNames = Presets.Names.Concat(new[] { "Custom" }).ToArray();
            List<Row> rows = new List<Row>
            {
                new ChoiceRow("Enabled (same as F4)", OnOff, () => Rt.On ? 0 : 1, i => { Rt.On = i == 0; Rt.Mark("menu master switch"); }),
                new ChoiceRow("Quality preset", presetNames,
                    () => { int p = Presets.Match(CurrentPreset()); return p >= 0 ? p : Presets.Names.Length; },
                    i => { if (i < Presets.Names.Length) Write(() => ApplyPreset(Presets.For((QualityPreset)i))); }),
                new SliderRow("Render scale", Cfg.RenderScale),
                Pick("Time of day", Cfg.TodModeCfg), Pick("Fixed time of day", Cfg.TodStart), Pick("Weather", Cfg.WeatherStart),
            };
            // The filter row exists only when LutStore has entries; the saved name is matched
            // ignoring case, and an unknown name shows as the first entry.
            LutEntry[] luts = LutStore.Entries;
            if (luts != null && luts.Length > 0)
            {
                string[] names = luts.Select(x => x.Name).ToArray();
                rows.Add(new ChoiceRow("Filter", names,
                    () => Math.Max(0, Array.FindIndex(names, x => string.Equals(x, Cfg.FilterStart.Value, StringComparison.OrdinalIgnoreCase))),
                    i => Write(() => Cfg.FilterStart.Value = names[i])));
            }
            // The sunset row shows On only when both strengths are above zero and writes 1 or 0 to
            // both. The key rows pass slots 0 to 3 in the order KeyPick's conflict array uses.
            rows.AddRange(new Row[]
            {
                Toggle("Quality features", Cfg.RenderScaleOn, Cfg.AaOn, Cfg.AnisoOn, Cfg.LodOn, Cfg.ShadowOn),
                Pick("Low latency (queued frames)", Cfg.QueuedFrames),
                Toggle("Lighting and sky", Cfg.TodOn, Cfg.SunSkyOn, Cfg.ToonOn),
                Toggle("Ambient occlusion", Cfg.AoOn),
                new SliderRow("Ambient occlusion strength", Cfg.AoIntensity),
                Toggle("Colour grading", Cfg.GradeOn),
                Toggle("Grass quality", Cfg.GrassDensOn, Cfg.GrassDistOn, Cfg.GrassHeightOn),
                Toggle("Haze and water", Cfg.HazeOn, Cfg.WaterOn),
                Toggle("Outlines", Cfg.OutlineOn),
                new SliderRow("Outline strength", Cfg.OutlineStrength),
                Toggle("God rays", Cfg.RaysOn),
                new SliderRow("God ray strength", Cfg.RaysIntensity),
                Toggle("Reflections", Cfg.SsrOn),
                new SliderRow("Reflection strength", Cfg.SsrStrength),
                Toggle("Cloud shadows", Cfg.CloudOn),
                new SliderRow("Cloud shadow strength", Cfg.CloudStrength),
                Toggle("Water effects (glints, foam)", Cfg.WaterFxOn),
                Toggle("Ball trail", Cfg.BallTrailOn),
                Toggle("Wind follow (rain, snow, clouds)", Cfg.WindFollowOn),
                new ChoiceRow("Rich sunset and night stars", OnOff,
                    () => Cfg.RichSunset.Value > 0f && Cfg.NightStars.Value > 0f ? 0 : 1,
                    i => Write(() => { Cfg.RichSunset.Value = i == 0 ? 1f : 0f; Cfg.NightStars.Value = i == 0 ? 1f : 0f; })),
                Toggle("Lens effects", Cfg.FlareOn, Cfg.TiltOn, Cfg.PhotoDofOn),
                Toggle("Effect lights", Cfg.EffLightsOn, Cfg.CityOn, Cfg.BallGlowOn),
                new SliderRow("Effect light strength", Cfg.EffLightsStrength),
                Toggle("HUD tweaks", Cfg.HudOn),
                Toggle("First person", Cfg.FirstPersonOn),
                Toggle("Photo mode (driving range)", Cfg.PhotoModeOn),
                Toggle("Photo mode after my hole (free-for-all)", Cfg.PhotoAfterHole),
                Toggle("First person body, head bob and view angle", Cfg.FpBodyOn, Cfg.FpHeadBob, Cfg.FpFovOn),
                new SliderRow("First person view angle", Cfg.FpFov),
                KeyPick("Toggle key", Cfg.ToggleKey, 0),
                KeyPick("First person key", Cfg.FirstPersonKey, 1),
                KeyPick("Cycle key", Cfg.CycleKey, 2),
                KeyPick("Photo key", Cfg.PhotoKey, 3),
                Toggle("Screenshot (Shift + first person key)", Cfg.ScreenshotOn),
                Toggle("Course looks and status panel", Cfg.CourseLooksOn, Cfg.StatusOn),
                ToolRow("Tools: capture comparison set", "D1 comparison", Compare.Toggle),
                ToolRow("Tools: measure FPS", "D1 bench", Bench.Toggle),
            });
            return rows;
        }

        /// <summary>
        /// Create copies and wires the row's control under a Built, Refresh pulls the config value
        /// into the control, and Flush writes any held-back value; by default it writes nothing.
        /// </summary>
        abstract class Row
        {
            public string Label = "";
            public abstract void Create(Built b);
            public abstract void Refresh();
            public virtual void Flush(float now, bool force) { }
        }

        sealed class ChoiceRow : Row
        {
            readonly string[] names;
            readonly Func<int> get;
            readonly Action<int> set;
            DropdownOption opt;
            /// <summary>
            /// Kept so a change can refresh every row of the section, since one row can change what
            /// others show, as a preset does.
            /// </summary>
            Built owner;
            public ChoiceRow(string label, string[] names, Func<int> get, Action<int> set)
            {
                Label = label;
                this.names = names;
                this.get = get;
                this.set = set;
            }

            public override void Create(Built b)
            {
                owner = b;
                opt = b.CloneDropdown(Label);
                opt.SetOptions(names.ToList());
                // The starting index is clamped, so a getter returning -1, as Pick's IndexOf can,
                // shows the first option.
                opt.Initialize(() => { if (!initializing) Changed(); }, Math.Max(0, Math.Min(names.Length - 1, get())));
            }

            /// <summary>
            /// A selection equal to what the getter already reports writes nothing. After a real
            /// change all rows refresh, so picking a preset also updates the toggles and sliders it
            /// touched.
            /// </summary>
            void Changed()
            {
                int i = opt.value;
                if (i == get()) return;
                set(i);
                owner?.Refresh();
            }

            public override void Refresh()
            {
                if (opt == null) return;
                int want = Math.Max(0, Math.Min(names.Length - 1, get()));
                // valueWithoutNotify changes the shown option without firing the callback, so a
                // refresh never loops back into set.
                if (opt.value != want) opt.valueWithoutNotify = want;
            }
        }

        /// <summary>
        /// Slider over one float entry; its range comes from the entry's AcceptableValueRange, or 0
        /// to 1 when it has none.
        /// </summary>
        sealed class SliderRow : Row
        {
            readonly ConfigEntry<float> e;
            readonly float lo, hi;
            SliderOption opt;
            float pending;
            /// <summary>
            /// Time of the last unwritten slider move, or -1 when nothing waits to be written.
            /// </summary>
            float pendingAt = -1f;

            public SliderRow(string label, ConfigEntry<float> e)
            {
                Label = label;
                this.e = e;
                AcceptableValueRange<float> r = e.Description.AcceptableValues as AcceptableValueRange<float>;
                lo = r != null ? r.MinValue : 0f;
                hi = r != null ? r.MaxValue : 1f;
            }

            public override void Create(Built b)
            {
                opt = b.CloneSlider(Label);
                opt.SetLimits(lo, hi);
                opt.Slider.wholeNumbers = false;
                opt.Initialize(() =>
                {
                    // The label follows every move, even during initialization, while the config
                    // write is only scheduled.
                    opt.SetValueText(opt.value.ToString("0.00"));
                    if (initializing) return;
                    pending = opt.value;
                    pendingAt = Time.unscaledTime;
                }, e.Value);
            }

            // A dragged value is written 0.3 s after the last change, or at once when the menu closes.
            public override void Flush(float now, bool force)
            {
                // Example: moves at t=5.0 and t=5.2 leave pendingAt at 5.2; Ticks before 5.5
                // return, and the first Tick at or after 5.5 writes the 5.2 value.
                if (pendingAt < 0f || (!force && now - pendingAt < 0.3f)) return;
                pendingAt = -1f;
                float v = pending;
                Write(() => e.Value = v);
            }

            public override void Refresh()
            {
                // While a write is pending, the slider is left alone so the older config value
                // does not snap the handle back mid-drag; the small tolerance avoids resetting
                // over float rounding.
                if (opt == null || pendingAt >= 0f) return;
                if (Math.Abs(opt.value - e.Value) > 0.0001f)
                {
                    opt.valueWithoutNotify = e.Value;
                    opt.SetValueText(e.Value.ToString("0.00"));
                }
            }
        }

        /// <summary>
        /// One section on one SettingsMenu. It records every GameObject it creates and every
        /// transform it moves, so Undo can reverse a partial build.
        /// </summary>
        sealed class Built
        {
            public readonly SettingsMenu Menu;
            public readonly List<Row> Rows = new List<Row>();
            readonly List<GameObject> created = new List<GameObject>();
            /// <summary>
            /// Each moved child with its original parent and sibling index.
            /// </summary>
            readonly List<(Transform t, Transform parent, int idx)> moved = new List<(Transform, Transform, int)>();
            /// <summary>
            /// parent is the node rows are copied into and index is the next sibling slot there;
            /// contentRoot is the content that holds the section.
            /// </summary>
            Transform parent, contentRoot;
            int index;
            /// <summary>
            /// Set only when the Graphics tab was given a copied scroll view.
            /// </summary>
            ScrollRect scroll;

            /// <summary>
            /// Resolved again on each Build and shared by all instances; a missing field throws
            /// before anything in the menu is changed.
            /// </summary>
            static FieldInfo ddDropdown;
            static FieldInfo ddLocalized;
            static FieldInfo ddName;
            static FieldInfo slName;

            public Built(SettingsMenu m) { Menu = m; }

            public void Build()
            {
                ddDropdown = typeof(DropdownOption).GetField("dropdown", Any) ?? throw new MissingFieldException("DropdownOption.dropdown");
                ddLocalized = typeof(DropdownOption).GetField("localized", Any) ?? throw new MissingFieldException("DropdownOption.localized");
                ddName = typeof(DropdownOption).GetField("nameLabel", Any) ?? throw new MissingFieldException("DropdownOption.nameLabel");
                slName = typeof(SliderOption).GetField("nameLabel", Any) ?? throw new MissingFieldException("SliderOption.nameLabel");
                BuildSection();
                Rows.AddRange(MakeRows());
                // finally clears the flag even when a row throws; otherwise every later user
                // change would be ignored.
                initializing = true;
                try
                {
                    foreach (Row r in Rows) r.Create(this);
                }
                finally
                {
                    initializing = false;
                }
                // Layouts are rebuilt from the section up to contentRoot, so the new rows have
                // sizes before the scroll position is reset to the top.
                for (Transform t = parent; t != null && t != contentRoot.parent; t = t.parent)
                    if (t is RectTransform rt) LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
                if (scroll != null) scroll.verticalNormalizedPosition = 1f;
                // The navigation group is updated so the copied controls are part of the Graphics
                // tab's navigation.
                Menu.graphicsNavigationGroup.UpdateNavigation();
            }

            // The section holding the vsync row is copied and emptied of its controls. Without a scroll view
            // of its own, the Graphics tab first gets one copied from the General tab.
            void BuildSection()
            {
                Transform row = Menu.vsync.transform;
                ScrollRect existing = row.GetComponentInParent<ScrollRect>(true);
                contentRoot = existing != null && existing.content != null && row.IsChildOf(existing.content)
                    ? existing.content : WrapInScrollView(Menu.graphicsNavigationGroup.transform);
                // Walks up to the direct child of contentRoot that holds the vsync row; that child
                // is the section copied below.
                Transform child = row;
                while (child.parent != null && child.parent != contentRoot) child = child.parent;
                string path = PathOf(contentRoot, row.parent);
                // Fails when the vsync row sits straight under the content, since there is then no
                // section around it to copy.
                if (child.parent != contentRoot || child == row) throw new InvalidOperationException("no section between the content and the vsync row (content " + contentRoot.name + ", path " + path + ")");
                if (!child.IsChildOf(Menu.graphicsNavigationGroup.transform) && child.parent != Menu.graphicsNavigationGroup.transform)
                    throw new InvalidOperationException("the section is outside the Graphics navigation group (" + path + ")");
                bool fit = contentRoot.GetComponent<LayoutGroup>() != null || contentRoot.GetComponent<ContentSizeFitter>() != null;
                Rt.Log.LogInfo("settings menu: section '" + child.name + "' is a child of content '" + contentRoot.name + "' ("
                               + (existing != null ? "ScrollRect " + existing.name : "no ScrollRect") + ", layout on content: " + fit
                               + "), game rows at " + path);
                List<int> indices = new List<int>();
                // Sibling indices from the row's parent up to the section, so the same node can be
                // found inside the copy. Example: if that parent is the section's child 2, indices
                // is [2] and node becomes the copy's child 2.
                for (Transform t = row.parent; t != child; t = t.parent) indices.Add(t.GetSiblingIndex());
                GameObject copy = Object.Instantiate(child.gameObject, contentRoot);
                created.Add(copy);
                copy.name = "SBGVisuals section";
                copy.SetActive(true);
                copy.transform.SetAsLastSibling();
                Transform node = copy.transform;
                for (int i = indices.Count - 1; i >= 0; i--) node = node.GetChild(indices[i]);
                // Children holding a Selectable are destroyed backward and at once, so childCount
                // below counts only the kept children such as headers, and new rows go after them.
                for (int i = node.childCount - 1; i >= 0; i--)
                    if (node.GetChild(i).GetComponentInChildren<Selectable>(true) != null) Object.DestroyImmediate(node.GetChild(i).gameObject);
                StripLocalization(copy);
                // The first text found in the copy is taken as the section title and set to
                // Rt.Name.
                TMP_Text title = copy.GetComponentInChildren<TMP_Text>(true);
                if (title != null) title.text = Rt.Name;
                parent = node;
                index = node.childCount;
            }

            // The General tab's scroll view is copied onto the Graphics page and emptied; the page's other
            // children, tooltips aside, are moved into its content.
            Transform WrapInScrollView(Transform page)
            {
                Transform t = page.parent;
                ScrollRect generic = null;
                // Looks for a ScrollRect whose parent is another page beside this one and carries
                // a SingleAxisNavigationGroup.
                foreach (ScrollRect s in t.GetComponentsInChildren<ScrollRect>(true))
                {
                    if (s.content == null || s.transform.parent == page || s.transform.parent.parent != t) continue;
                    if (s.transform.parent.GetComponent<SingleAxisNavigationGroup>() != null)
                    {
                        generic = s;
                        break;
                    }
                }
                if (generic == null) throw new InvalidOperationException("no scroll view to copy (General tab) under " + t.name);
                GameObject sv = Object.Instantiate(generic.gameObject, page);
                created.Add(sv);
                sv.name = "SBGVisuals Scroll View";
                sv.SetActive(true);
                scroll = sv.GetComponent<ScrollRect>();
                RectTransform content = scroll.content;
                for (int i = content.childCount - 1; i >= 0; i--) Object.DestroyImmediate(content.GetChild(i).gameObject);
                Transform bar = scroll.verticalScrollbar != null ? scroll.verticalScrollbar.transform : null;
                // The copied content is emptied, then every other child of the scroll view is
                // removed except the branch holding the content and the scrollbar.
                for (int i = sv.transform.childCount - 1; i >= 0; i--)
                {
                    Transform c = sv.transform.GetChild(i);
                    if (!content.IsChildOf(c) && c != bar) Object.DestroyImmediate(c.gameObject);
                }
                StripLocalization(sv);
                LayoutElement le = sv.GetComponent<LayoutElement>() ?? sv.AddComponent<LayoutElement>();
                // ignoreLayout keeps the page's own layout group from placing the scroll view.
                le.ignoreLayout = true;
                List<Transform> stock = new List<Transform>();
                // Children are collected first, because reparenting while enumerating the page
                // would change what is enumerated.
                foreach (Transform c in page)
                    if (c != sv.transform && c.GetComponent<UiTooltip>() == null) stock.Add(c);
                foreach (Transform c in stock)
                {
                    moved.Add((c, page, c.GetSiblingIndex()));
                    c.SetParent(content, false);
                }
                // As first sibling the scroll view is drawn before, so beneath, the tooltips left
                // on the page.
                sv.transform.SetAsFirstSibling();
                scroll.verticalNormalizedPosition = 1f;
                Rt.Log.LogInfo("settings menu: Graphics tab given a scroll view (copied from "
                               + generic.transform.parent.name + "), " + stock.Count + " stock children moved in");
                return content;
            }

            /// <summary>
            /// Removes Unity Localization components and LocalizeDropdown from the copies, so their
            /// text is not driven by the game's localization and keeps the labels set here.
            /// </summary>
            static void StripLocalization(GameObject go)
            {
                foreach (Component c in go.GetComponentsInChildren<Component>(true))
                {
                    if (c == null) continue;
                    Type t = c.GetType();
                    if ((t.Namespace ?? "").StartsWith("UnityEngine.Localization", StringComparison.Ordinal)
                        || t == typeof(LocalizeDropdown)) Object.DestroyImmediate(c);
                }
            }

            /// <summary>
            /// Example: root "Content" and t at Section/Rows give "Content/Section/Rows"; used only
            /// in log and error messages.
            /// </summary>
            static string PathOf(Transform root, Transform t)
            {
                List<string> names = new List<string>();
                for (; t != null && t != root; t = t.parent) names.Insert(0, t.name);
                return root.name + "/" + string.Join("/", names);
            }

            // Moved children go back to their places before the copies are removed.
            public void Undo()
            {
                // Destroy is deferred to the end of the frame, and a failing navigation update is
                // swallowed so Undo never throws out of Scan's catch.
                foreach ((Transform t, Transform p, int idx) in moved)
                    if (t != null && p != null) { t.SetParent(p, false); t.SetSiblingIndex(idx); }
                moved.Clear();
                foreach (GameObject go in created)
                    if (go != null) Object.Destroy(go);
                created.Clear();
                try { if (Menu != null && Menu.graphicsNavigationGroup != null) Menu.graphicsNavigationGroup.UpdateNavigation(); }
                catch (Exception) { }
            }

            public void Refresh() { foreach (Row r in Rows) r.Refresh(); }
            public void Flush(float now, bool force) { foreach (Row r in Rows) r.Flush(now, force); }

            /// <summary>
            /// Each copy takes the next slot at index, so rows appear in MakeRows order after the
            /// section's kept children.
            /// </summary>
            GameObject Clone(GameObject template, string label)
            {
                GameObject go = Object.Instantiate(template, parent);
                created.Add(go);
                go.name = "SBGVisuals " + label;
                go.SetActive(true);
                go.transform.SetSiblingIndex(index++);
                StripLocalization(go);
                return go;
            }

            public DropdownOption CloneDropdown(string label)
            {
                DropdownOption d = Clone(Menu.vsync.gameObject, label).GetComponent<DropdownOption>();
                // The copied dropdown's localized field is cleared and its name label given the
                // row label; ChoiceRow.Create fills the options afterwards.
                ddLocalized.SetValue(d, null);
                ((TMP_Text)ddName.GetValue(d)).text = label;
                return d;
            }

            public SliderOption CloneSlider(string label)
            {
                // Copied from the FPS limit row; SliderRow.Create then sets its limits and value.
                SliderOption s = Clone(Menu.fpsLimit.gameObject, label).GetComponent<SliderOption>();
                ((TMP_Text)slName.GetValue(s)).text = label;
                return s;
            }
        }
    }
}
