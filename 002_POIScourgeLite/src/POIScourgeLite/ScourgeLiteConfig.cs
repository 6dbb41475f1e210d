/*
 * Holds the mod's display settings and stores them as flat XML child elements in Settings.xml
 * inside the mod folder. Init builds the file path and calls Load. Load either writes a file of
 * defaults when none exists, or reads each element back and uses the property defaults when an
 * element is absent or a bool fails to parse. Each setting is a get/set property with an
 * initializer, and Load and Save name every one by hand, so adding a setting means touching the
 * property list, Load and Save. Color settings stay strings until ParseColor turns them into Unity
 * colors.
 */
using System;
using System.IO;
using System.Xml.Linq;
using UnityEngine;
using Color = UnityEngine.Color;

namespace POIScourgeLite
{
    public class ScourgeLiteConfig
    {
        /// <summary>
        /// Set only by Init, and Load and Save both read it, so Init must run before either of
        /// them.
        /// </summary>
        private static string ConfigPath;
        /// <summary>
        /// Load replaces this with a new instance every time, so a caller that kept the old
        /// reference will not see reloaded values. The private setter lets other code edit
        /// individual properties but not swap the instance.
        /// </summary>
        public static ScourgeLiteConfig Settings { get; private set; }

        // UI & UX Settings
        public bool ShowMapStatsPanel { get; set; } = true;
        public bool ShowChatMessages { get; set; } = false;

        // Cleared Map Marker Settings
        public bool ShowMapMarkers { get; set; } = true;
        public string MarkerTextPrefix { get; set; } = "T";

        // Cleared Sprite Names (Tiers 0-6)
        public string SpriteTier0 { get; set; } = "ui_game_symbol_check";
        public string SpriteTier1 { get; set; } = "ui_game_symbol_check";
        public string SpriteTier2 { get; set; } = "ui_game_symbol_check";
        public string SpriteTier3 { get; set; } = "ui_game_symbol_check";
        public string SpriteTier4 { get; set; } = "ui_game_symbol_check";
        public string SpriteTier5 { get; set; } = "ui_game_symbol_check";
        public string SpriteTier6 { get; set; } = "ui_game_symbol_check";

        // Cleared Colors (Hex codes)
        public string ColorTier0 { get; set; } = "#2C3539";
        public string ColorTier1 { get; set; } = "#FFFFFF";
        public string ColorTier2 { get; set; } = "#00FF00";
        public string ColorTier3 { get; set; } = "#0080FF";
        public string ColorTier4 { get; set; } = "#B400FF";
        public string ColorTier5 { get; set; } = "#FFA500";
        public string ColorTier6 { get; set; } = "#FF0000";

        // Uncleared Map Marker Settings
        public bool ShowUnclearedMapMarkers { get; set; } = false;
        public bool ShowUnclearedTier0 { get; set; } = false;

        // Uncleared Sprite Names (Defaults to Quest icons)
        public string UnclearedSpriteTier0 { get; set; } = "ui_game_symbol_quest";
        public string UnclearedSpriteTier1 { get; set; } = "ui_game_symbol_quest";
        public string UnclearedSpriteTier2 { get; set; } = "ui_game_symbol_quest";
        public string UnclearedSpriteTier3 { get; set; } = "ui_game_symbol_quest";
        public string UnclearedSpriteTier4 { get; set; } = "ui_game_symbol_quest";
        public string UnclearedSpriteTier5 { get; set; } = "ui_game_symbol_quest";
        public string UnclearedSpriteTier6 { get; set; } = "ui_game_symbol_quest";

        // Uncleared Colors (Default to grey)
        public string UnclearedColorTier0 { get; set; } = "#808080";
        public string UnclearedColorTier1 { get; set; } = "#808080";
        public string UnclearedColorTier2 { get; set; } = "#808080";
        public string UnclearedColorTier3 { get; set; } = "#808080";
        public string UnclearedColorTier4 { get; set; } = "#808080";
        public string UnclearedColorTier5 { get; set; } = "#808080";
        public string UnclearedColorTier6 { get; set; } = "#808080";

        /// <summary>
        /// Settings is non-null once this returns, because every path through Load assigns it,
        /// including the error path.
        /// </summary>
        public static void Init(Mod modInstance)
        {
            ConfigPath = Path.Combine(modInstance.Path, "Settings.xml");
            Load();
        }

        /// <summary>
        /// There are three outcomes. If there is no file, defaults are created and written to disk.
        /// If the file is readable, each element is read with the same default as its initializer.
        /// If the XML is unreadable or malformed, the defaults are kept in memory only and the
        /// error is logged.
        /// </summary>
        public static void Load()
        {
            if (!File.Exists(ConfigPath))
            {
                Settings = new ScourgeLiteConfig();
                // Writing the defaults on first run leaves a file that lists every setting, which
                // the user can then edit.
                Settings.Save();
                return;
            }

            try
            {
                // Lookups below search only the direct children of the root by element name. The
                // root's own name is not checked, and unrecognized elements are ignored.
                var root = XElement.Load(ConfigPath);
                // These default literals repeat the property initializers. If the two drift apart,
                // a file missing an element would load a different value than a freshly written
                // file holds.
                Settings = new ScourgeLiteConfig
                {
                    ShowMapStatsPanel = GetVal("ShowMapStatsPanel", true, root),
                    ShowChatMessages = GetVal("ShowChatMessages", false, root),
                    ShowMapMarkers = GetVal("ShowMapMarkers", true, root),
                    MarkerTextPrefix = GetVal("MarkerTextPrefix", "T", root),

                    SpriteTier0 = GetVal("SpriteTier0", "ui_game_symbol_check", root),
                    SpriteTier1 = GetVal("SpriteTier1", "ui_game_symbol_check", root),
                    SpriteTier2 = GetVal("SpriteTier2", "ui_game_symbol_check", root),
                    SpriteTier3 = GetVal("SpriteTier3", "ui_game_symbol_check", root),
                    SpriteTier4 = GetVal("SpriteTier4", "ui_game_symbol_check", root),
                    SpriteTier5 = GetVal("SpriteTier5", "ui_game_symbol_check", root),
                    SpriteTier6 = GetVal("SpriteTier6", "ui_game_symbol_check", root),

                    ColorTier0 = GetVal("ColorTier0", "#2C3539", root),
                    ColorTier1 = GetVal("ColorTier1", "#FFFFFF", root),
                    ColorTier2 = GetVal("ColorTier2", "#00FF00", root),
                    ColorTier3 = GetVal("ColorTier3", "#0080FF", root),
                    ColorTier4 = GetVal("ColorTier4", "#B400FF", root),
                    ColorTier5 = GetVal("ColorTier5", "#FFA500", root),
                    ColorTier6 = GetVal("ColorTier6", "#FF0000", root),

                    // Load Uncleared Variables
                    ShowUnclearedMapMarkers = GetVal("ShowUnclearedMapMarkers", false, root),
                    ShowUnclearedTier0 = GetVal("ShowUnclearedTier0", false, root),
                    UnclearedSpriteTier0 = GetVal("UnclearedSpriteTier0", "ui_game_symbol_quest", root),
                    UnclearedSpriteTier1 = GetVal("UnclearedSpriteTier1", "ui_game_symbol_quest", root),
                    UnclearedSpriteTier2 = GetVal("UnclearedSpriteTier2", "ui_game_symbol_quest", root),
                    UnclearedSpriteTier3 = GetVal("UnclearedSpriteTier3", "ui_game_symbol_quest", root),
                    UnclearedSpriteTier4 = GetVal("UnclearedSpriteTier4", "ui_game_symbol_quest", root),
                    UnclearedSpriteTier5 = GetVal("UnclearedSpriteTier5", "ui_game_symbol_quest", root),
                    UnclearedSpriteTier6 = GetVal("UnclearedSpriteTier6", "ui_game_symbol_quest", root),
                    UnclearedColorTier0 = GetVal("UnclearedColorTier0", "#808080", root),
                    UnclearedColorTier1 = GetVal("UnclearedColorTier1", "#808080", root),
                    UnclearedColorTier2 = GetVal("UnclearedColorTier2", "#808080", root),
                    UnclearedColorTier3 = GetVal("UnclearedColorTier3", "#808080", root),
                    UnclearedColorTier4 = GetVal("UnclearedColorTier4", "#808080", root),
                    UnclearedColorTier5 = GetVal("UnclearedColorTier5", "#808080", root),
                    UnclearedColorTier6 = GetVal("UnclearedColorTier6", "#808080", root)
                };
            }
            catch (Exception e)
            {
                Debug.LogError($"[ScourgeLite] Config Load Error: {e}");
                // The broken file is not overwritten here, so it stays on disk unchanged until
                // Save next runs.
                Settings = new ScourgeLiteConfig();
            }
        }

        /// <summary>
        /// Rebuilds the whole document from the current values and overwrites the file, so hand
        /// edits made outside these elements are lost. LINQ to XML writes bools as "true" or
        /// "false", which Load's bool.TryParse reads back. Errors are logged and swallowed, so a
        /// caller cannot tell whether the write succeeded.
        /// </summary>
        public void Save()
        {
            try
            {
                var root = new XElement("ScourgeLiteSettings",
                    new XElement("ShowMapStatsPanel", ShowMapStatsPanel),
                    new XElement("ShowChatMessages", ShowChatMessages),
                    new XElement("ShowMapMarkers", ShowMapMarkers),
                    new XElement("MarkerTextPrefix", MarkerTextPrefix),

                    new XElement("SpriteTier0", SpriteTier0),
                    new XElement("SpriteTier1", SpriteTier1),
                    new XElement("SpriteTier2", SpriteTier2),
                    new XElement("SpriteTier3", SpriteTier3),
                    new XElement("SpriteTier4", SpriteTier4),
                    new XElement("SpriteTier5", SpriteTier5),
                    new XElement("SpriteTier6", SpriteTier6),

                    new XElement("ColorTier0", ColorTier0),
                    new XElement("ColorTier1", ColorTier1),
                    new XElement("ColorTier2", ColorTier2),
                    new XElement("ColorTier3", ColorTier3),
                    new XElement("ColorTier4", ColorTier4),
                    new XElement("ColorTier5", ColorTier5),
                    new XElement("ColorTier6", ColorTier6),

                    // Save Uncleared Variables
                    new XElement("ShowUnclearedMapMarkers", ShowUnclearedMapMarkers),
                    new XElement("ShowUnclearedTier0", ShowUnclearedTier0),
                    new XElement("UnclearedSpriteTier0", UnclearedSpriteTier0),
                    new XElement("UnclearedSpriteTier1", UnclearedSpriteTier1),
                    new XElement("UnclearedSpriteTier2", UnclearedSpriteTier2),
                    new XElement("UnclearedSpriteTier3", UnclearedSpriteTier3),
                    new XElement("UnclearedSpriteTier4", UnclearedSpriteTier4),
                    new XElement("UnclearedSpriteTier5", UnclearedSpriteTier5),
                    new XElement("UnclearedSpriteTier6", UnclearedSpriteTier6),
                    new XElement("UnclearedColorTier0", UnclearedColorTier0),
                    new XElement("UnclearedColorTier1", UnclearedColorTier1),
                    new XElement("UnclearedColorTier2", UnclearedColorTier2),
                    new XElement("UnclearedColorTier3", UnclearedColorTier3),
                    new XElement("UnclearedColorTier4", UnclearedColorTier4),
                    new XElement("UnclearedColorTier5", UnclearedColorTier5),
                    new XElement("UnclearedColorTier6", UnclearedColorTier6)
                );
                root.Save(ConfigPath);
            }
            catch (Exception e)
            {
                Debug.LogError($"[ScourgeLite] Config Save Error: {e}");
            }
        }

        /// <summary>
        /// Falls back only when the element is missing. An empty element returns "" instead, so
        /// &lt;MarkerTextPrefix/&gt; yields "" rather than "T", and an empty color element later
        /// parses to white.
        /// </summary>
        private static string GetVal(string n, string d, XElement r) => r.Element(n)?.Value ?? d;
        private static bool GetVal(string n, bool d, XElement r)
        {
            // Falls back when the element is missing or its text is not a bool. bool.TryParse
            // ignores case and surrounding whitespace, so " TRUE " gives true, while "1" or "yes"
            // give the default d.
            if (r.Element(n) != null && bool.TryParse(r.Element(n).Value, out bool v)) return v;
            return d;
        }

        /// <summary>
        /// Never throws. Any string ColorUtility cannot parse, such as "", gives Color.white, while
        /// "#00FF00" gives (0, 1, 0, 1).
        /// </summary>
        public static Color ParseColor(string hex) => ColorUtility.TryParseHtmlString(hex, out Color c) ? c : Color.white;
    }
}
