/*
 * Drives the POIScourgeLite mod through the host as a player would. Each test builds a world from
 * the shared POI layout, types host and console commands, and compares the block each command
 * printed. Settings go in as XML fragments, and the records the mod keeps show up as cvars named
 * scourge_x_z.
 */
using Xunit;

namespace Tests
{
    public class POIScourgeLiteTests
    {
        // The house: 2 sleepers, 1 sleeper, a quest-excluded and a cleared volume; the store and the sign: empty volumes
        private const string Pois = @"
  <biome name=""pine_forest"" x1=""-4096"" z1=""-4096"" x2=""0"" z2=""4096""/>
  <biome name=""desert"" x1=""0"" z1=""-4096"" x2=""4096"" z2=""4096""/>
  <poi name=""house_old_01.prefab"" tier=""2"" x=""100"" y=""40"" z=""100"" sizex=""20"" sizey=""10"" sizez=""20"">
    <sleepervolume x1=""102"" y1=""40"" z1=""102"" x2=""110"" y2=""45"" z2=""110"" count=""2""/>
    <sleepervolume x1=""111"" y1=""40"" z1=""111"" x2=""118"" y2=""45"" z2=""118"" count=""1""/>
    <sleepervolume x1=""102"" y1=""40"" z1=""111"" x2=""110"" y2=""45"" z2=""118"" count=""1"" questexclude=""true""/>
    <sleepervolume x1=""111"" y1=""40"" z1=""102"" x2=""118"" y2=""45"" z2=""110"" count=""1"" cleared=""true""/>
  </poi>
  <poi name=""store_gun_01.prefab"" tier=""3"" x=""-200"" y=""40"" z=""50"" sizex=""30"" sizey=""12"" sizez=""30"">
    <sleepervolume x1=""-195"" y1=""40"" z1=""55"" x2=""-185"" y2=""46"" z2=""65"" count=""0""/>
  </poi>
  <poi name=""sign_01.prefab"" tier=""0"" x=""140"" y=""40"" z=""100"" sizex=""10"" sizey=""4"" sizez=""10"">
    <sleepervolume x1=""140"" y1=""40"" z1=""100"" x2=""150"" y2=""44"" z2=""110"" count=""0""/>
  </poi>";

        /// <summary>
        /// Enters both live volumes, spawning 2 and then 1 sleeper, and kills all three; the
        /// quest-excluded and cleared volumes are never entered.
        /// </summary>
        public const string ClearHouse = "tp 105 105\ntp 115 115\nkillall\n";
        /// <summary>
        /// A marker line reads class, tracked position, quoted text, override color or '-', and
        /// sprite; (110, 45, 110) is the upper corner of the house's first volume.
        /// </summary>
        private const string HouseMarker = "scourge_marker_2 (110.0, 45.0, 110.0) \"T2\" #00FF00 ui_game_symbol_check";
        private const string HouseUncleared = "scourge_uncleared_marker_2 (110.0, 45.0, 110.0) \"T2\" #808080 ui_game_symbol_quest";

        /// <summary>
        /// Height 40 gives every player and teleport y = 40; Alice, added first, gets entity id 1
        /// and Bob id 2.
        /// </summary>
        public static string World(string aliceCvars = "", string server = "true") =>
            $"<world server=\"{server}\" height=\"40\">{Pois}<player name=\"Alice\" local=\"true\" x=\"0\" z=\"0\">{aliceCvars}</player><player name=\"Bob\" x=\"300\" z=\"300\"/></world>";

        public static string Cvar(string name, float value) => $"<cvar name=\"{name}\" value=\"{value}\"/>";

        // What each typed line printed: [0] is the start, [i] the i-th line with its output
        public static string[] Run(string world, string lines, string settings = null) => HostRun.Run(world, lines, settings).Output.Replace("\r", "").TrimEnd().Split("\n> ");

        [Fact]
        public void First_start_writes_the_default_settings()
        {
            string settings = HostRun.Run(World(), "").Settings;
            Assert.Contains("<ShowChatMessages>false</ShowChatMessages>", settings);
            Assert.Contains("<MarkerTextPrefix>T</MarkerTextPrefix>", settings);
            Assert.Contains("<ColorTier2>#00FF00</ColorTier2>", settings);
            Assert.Contains("<ShowUnclearedMapMarkers>false</ShowUnclearedMapMarkers>", settings);
        }

        [Fact]
        public void Edited_settings_take_effect_on_the_next_start()
        {
            // Blocks: [3] markers after the first volume spawned, [5] killall, [6] markers; the
            // uncleared marker takes the new prefix but keeps grey and the quest sprite.
            var s = Run(World(), "tp 105 105\nwait 1\nmarkers\ntp 115 115\nkillall\nmarkers\n",
                "<MarkerTextPrefix>Lv</MarkerTextPrefix><ColorTier2>#112233</ColorTier2><SpriteTier2>ui_game_symbol_skull</SpriteTier2>"
                + "<ShowChatMessages>true</ShowChatMessages><ShowUnclearedMapMarkers>true</ShowUnclearedMapMarkers>");
            Assert.Equal("markers\nscourge_uncleared_marker_2 (110.0, 45.0, 110.0) \"Lv2\" #808080 ui_game_symbol_quest\n1 markers", s[3]);
            Assert.Equal("killall\nChat (Global): Alice cleared house_old_01!", s[5]);
            Assert.Equal("markers\nscourge_marker_2 (110.0, 45.0, 110.0) \"Lv2\" #112233 ui_game_symbol_skull\n1 markers", s[6]);
        }

        [Fact]
        public void Values_that_are_not_valid_fall_back_to_their_defaults()
        {
            // No chat line follows killall, the marker is still drawn, and its expected color is
            // #FFFFFF.
            var s = Run(World(), ClearHouse + "markers\n", "<ShowChatMessages>yes</ShowChatMessages><ShowMapMarkers>maybe</ShowMapMarkers><ColorTier2>green</ColorTier2>");
            Assert.Equal("killall", s[3]);
            Assert.Equal("markers\nscourge_marker_2 (110.0, 45.0, 110.0) \"T2\" #FFFFFF ui_game_symbol_check\n1 markers", s[4]);
        }

        [Fact]
        public void Spawn_restores_markers_and_shares_clears_between_players()
        {
            // Carol precedes Bob as the first remote player; Alice holds the store's record 13 and
            // Bob the house's 22, and both markers appear at the players' height, y = 40.
            string world = "<world height=\"40\"><player name=\"Alice\" local=\"true\" x=\"0\" z=\"0\">" + Cvar("scourge_-185_65", 13) + "</player>"
                + "<player name=\"Carol\" x=\"300\" z=\"300\"/><player name=\"Bob\" x=\"300\" z=\"300\">" + Cvar("scourge_110_110", 22) + "</player></world>";
            var s = Run(world, "markers\ncvars Carol\ncvars Bob\n", "<SpriteTier3>ui_game_symbol_skull</SpriteTier3>");
            Assert.Equal("markers\nscourge_marker_3 (-185.0, 40.0, 65.0) \"T3\" #0080FF ui_game_symbol_skull\n"
                + "scourge_marker_2 (110.0, 40.0, 110.0) \"T2\" #00FF00 ui_game_symbol_check\n2 markers", s[1]);
            Assert.StartsWith("cvars Carol\nscourge_-185_65 = 13\nscourge_110_110 = 22\nscourge_signal_poi_cleared = 1\nscourge_signal_tier = 2\nscourge_signal_x = 110\n", s[2]);
            Assert.Equal("cvars Bob\nscourge_-185_65 = 13\nscourge_110_110 = 22", s[3]);
            Assert.Equal("markers\n0 markers", Run(world, "markers\n", "<ShowMapMarkers>false</ShowMapMarkers>")[1]);
        }

        [Fact]
        public void Tier_is_read_from_plain_elder_and_apex_values_and_a_reset_draws_no_marker()
        {
            // Stored 2, 12 and 25 give tiers 2, 2 and 5; 0 and 17 are expected to draw no marker.
            string cvars = Cvar("scourge_10_10", 2) + Cvar("scourge_20_20", 12) + Cvar("scourge_30_30", 25) + Cvar("scourge_40_40", 0) + Cvar("scourge_50_50", 17);
            var s = Run(World(cvars), "markers\n");
            Assert.Equal("markers\nscourge_marker_2 (10.0, 40.0, 10.0) \"T2\" #00FF00 ui_game_symbol_check\n"
                + "scourge_marker_2 (20.0, 40.0, 20.0) \"T2\" #00FF00 ui_game_symbol_check\n"
                + "scourge_marker_5 (30.0, 40.0, 30.0) \"T5\" #FFA500 ui_game_symbol_check\n3 markers", s[1]);
        }

        [Fact]
        public void POI_counts_cleared_only_when_every_live_volume_has_spawned_and_no_sleeper_is_left()
        {
            // No marker at [3] or [5], while the second volume has not spawned; the marker shows
            // only at [8], after its sleeper dies.
            var s = Run(World(), "tp 105 105\nwait 1\nmarkers\nkillall\nmarkers\ntp 115 115\nkillall\nmarkers\n");
            Assert.Equal("markers\n0 markers", s[3]);
            Assert.Equal("markers\n0 markers", s[5]);
            Assert.Equal($"markers\n{HouseMarker}\n1 markers", s[8]);
        }

        [Fact]
        public void Clear_by_kill_records_the_POI_for_every_player()
        {
            // Local Alice gets only the record 12, while Bob also gets the signal cvars: tier, and
            // the first volume's upper corner.
            var s = Run(World(), ClearHouse + "markers\ncvars\ncvars Bob\n", "<ShowChatMessages>true</ShowChatMessages>");
            Assert.Equal("killall\nChat (Global): Alice cleared house_old_01!", s[3]);
            Assert.Equal($"markers\n{HouseMarker}\n1 markers", s[4]);
            Assert.Equal("cvars\nscourge_110_110 = 12", s[5]);
            Assert.Equal("cvars Bob\nscourge_110_110 = 12\nscourge_signal_poi_cleared = 1\nscourge_signal_tier = 2\nscourge_signal_x = 110\nscourge_signal_y = 45\nscourge_signal_z = 110", s[6]);
        }

        [Fact]
        public void Player_update_marks_discovered_uncleared_POIs_and_clears_an_empty_one_on_the_spot()
        {
            // At the origin, discovery covers chunks -4 to 4 (x and z -64 to 79), so the house, in
            // chunk 6, is unmarked until 'tp 105 105'; the store's volume holds 0 sleepers, so it
            // clears on arrival.
            var s = Run(World(), "wait 1\nmarkers\ntp 105 105\nwait 3\nmarkers\ntp -190 60\nwait 3\nmarkers\n", "<ShowUnclearedMapMarkers>true</ShowUnclearedMapMarkers>");
            Assert.Equal("markers\n0 markers", s[2]);
            Assert.Equal($"markers\n{HouseUncleared}\n1 markers", s[5]);
            Assert.Equal($"markers\n{HouseUncleared}\nscourge_marker_3 (-185.0, 46.0, 65.0) \"T3\" #0080FF ui_game_symbol_check\n2 markers", s[8]);
        }

        [Fact]
        public void Rally_resets_a_cleared_POI_for_every_player()
        {
            // The rally at (115, 115) is still inside the house, so the house turns back to
            // uncleared and Bob's record becomes 0.
            var s = Run(World(), ClearHouse + "rally\nwait 1\nmarkers\ncvars Bob\n", "<ShowUnclearedMapMarkers>true</ShowUnclearedMapMarkers>");
            Assert.Equal($"markers\n{HouseUncleared}\n1 markers", s[6]);
            Assert.StartsWith("cvars Bob\nscourge_110_110 = 0\n", s[7]);
        }

        [Fact]
        public void Client_applies_the_server_signals_and_records_its_own_clear_on_its_player_alone()
        {
            // Before any update, only the record 14 shows, as tier 4; after one, the reset removes
            // it and the store's clear signal adds its tier 3 marker.
            string signals = Cvar("scourge_signal_poi_cleared", 1) + Cvar("scourge_signal_x", -185) + Cvar("scourge_signal_z", 65) + Cvar("scourge_signal_tier", 3)
                + Cvar("scourge_500_500", 14) + Cvar("scourge_signal_do_reset", 1) + Cvar("scourge_signal_reset_x", 500) + Cvar("scourge_signal_reset_z", 500);
            var s = Run(World(signals, "false"), "markers\nwait 1\nmarkers\n" + ClearHouse + "wait 3\nmarkers\ncvars Bob\n");
            Assert.Equal("markers\nscourge_marker_4 (500.0, 40.0, 500.0) \"T4\" #B400FF ui_game_symbol_check\n1 markers", s[1]);
            Assert.Equal("markers\nscourge_marker_3 (-185.0, 40.0, 65.0) \"T3\" #0080FF ui_game_symbol_check\n1 markers", s[3]);
            Assert.Contains(HouseMarker, s[8]);
            Assert.Equal("cvars Bob", s[9]);
        }

        [Fact]
        public void Console_psc_and_psc_resetPOI_work_on_the_POI_the_player_is_in()
        {
            // Both commands refuse outside every POI; inside the house, poiscourgecomplete marks
            // it cleared.
            var s = Run(World(), "psc\npsc_resetPOI\ntp 105 105\npoiscourgecomplete\nmarkers\npsc_resetPOI\ncvars Bob\n");
            Assert.Equal("psc\nYou are not inside a POI.", s[1]);
            Assert.Equal("psc_resetPOI\nNot in a POI.", s[2]);
            Assert.Equal($"markers\n{HouseMarker}\n1 markers", s[5]);
            Assert.Equal("psc_resetPOI\nPOI Reset signal sent to all players.", s[6]);
            Assert.StartsWith("cvars Bob\nscourge_110_110 = 0\n", s[7]);
        }

        [Fact]
        public void Console_psc_info_and_psc_stats_report_the_POI_and_the_biomes()
        {
            var s = Run(World(), "tp 105 105\npsc_info\npsc_stats\n");
            // The desert line's trailing space is part of the expected text.
            Assert.Equal("psc_info\n[Scourge] POI: house_old_01.prefab (Tier 2)\n - Volumes: 2/4 Active\n - Living Zombies: 3", s[2]);
            Assert.Equal("psc_stats\nRecalculating World Stats...\nBiome 'desert': T0=1 T2=1 \nBiome 'pine_forest': T3=1", s[3]);
        }
    }
}
