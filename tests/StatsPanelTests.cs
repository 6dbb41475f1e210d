/*
 * Runs scripted sessions through the shared Run harness and checks the map stats panel text, its
 * close/open and show/hide buttons, and which markers are listed after each toggle. Entry k of the
 * result holds the output of script command k, numbered from one, and each entry starts with the
 * echoed command.
 */
using Xunit;
using static Tests.POIScourgeLiteTests;

namespace Tests
{
    public class StatsPanelTests
    {
        /// <summary>
        /// Expected panel body: one of two sites cleared in total.
        /// </summary>
        private const string Content = "Current Biome: pine_forest\n\nTier 3:  [00FF00]1[-] / 1\n\n[DECEA3]--- World Total ---[-]\nCleared: 1 / 2\n";

        [Fact]
        public void Map_panel_shows_the_biome_progress_and_toggles_the_markers()
        {
            var s = Run(World(), "tp 105 105\nwait 1\ntp -190 60\nwait 3\nmap\nclick btnClose\nclick btnOpen\nclick btnHideCleared\nmarkers\nclick btnShowCleared\n"
                + "click btnHideUncleared\nmarkers\nclick btnShowUncleared\nmarkers\n", "<ShowUnclearedMapMarkers>true</ShowUnclearedMapMarkers>");
            Assert.Equal($"map\n[btnClose]\n{Content}[btnHideCleared]\n[btnHideUncleared]", s[5]);
            Assert.Equal("click btnClose\n[btnOpen]", s[6]);
            Assert.Equal($"click btnOpen\n[btnClose]\n{Content}[btnHideCleared]\n[btnHideUncleared]", s[7]);
            Assert.EndsWith("[btnShowCleared]\n[btnHideUncleared]", s[8]);
            // Cleared markers are hidden, so only the uncleared marker is listed.
            Assert.Equal("markers\nscourge_uncleared_marker_2 (110.0, 45.0, 110.0) \"T2\" #808080 ui_game_symbol_quest\n1 markers", s[9]);
            Assert.EndsWith("[btnHideCleared]\n[btnShowUncleared]", s[11]);
            // Uncleared markers are hidden and cleared ones shown, so only the check marker is
            // listed.
            Assert.Equal("markers\nscourge_marker_3 (-185.0, 40.0, 65.0) \"T3\" #0080FF ui_game_symbol_check\n1 markers", s[12]);
            Assert.EndsWith("\n2 markers", s[14]);

            // With the panel turned off in the configuration, map outputs only its echo.
            Assert.Equal("map", Run(World(), "map\n", "<ShowMapStatsPanel>false</ShowMapStatsPanel>")[1]);
        }
    }
}
