/*
 * Map-screen controller for a collapsible panel. The panel shows cleared versus total POI counts
 * by tier for the player's current biome and for the whole world. It also has buttons that flip
 * the cleared and uncleared marker settings. Init looks up children by id and wires handlers, and
 * OnOpen and a once-per-second Update refresh the text while the panel is expanded. Each setting
 * has a hide button and a show button sharing one toggle, and only the one matching the current
 * value is shown.
 */
using UnityEngine;

namespace POIScourgeLite
{
    public class XUiC_ScourgeStats : XUiController
    {
        private XUiV_Label lblStats;
        private XUiC_SimpleButton btnOpen;
        private XUiC_SimpleButton btnClose;
        private XUiC_SimpleButton btnHideCleared;
        private XUiC_SimpleButton btnShowCleared;
        private XUiC_SimpleButton btnHideUncleared;
        private XUiC_SimpleButton btnShowUncleared;
        private XUiV_Panel contentPanel;

        /// <summary>
        /// Starts at 0, so the first Update after opening refreshes at once; after that it
        /// refreshes once per second of accumulated frame time.
        /// </summary>
        private float updateCooldown = 0f;
        /// <summary>
        /// Instance field, so the collapsed or expanded state carries over between openings of the
        /// same controller.
        /// </summary>
        private bool isExpanded = true;

        public override void Init()
        {
            base.Init();
            lblStats = GetChildById("lblStats")?.ViewComponent as XUiV_Label;
            contentPanel = GetChildById("contentPanel")?.ViewComponent as XUiV_Panel;

            btnOpen = GetChildById("btnOpen") as XUiC_SimpleButton;
            btnClose = GetChildById("btnClose") as XUiC_SimpleButton;

            // Every child lookup is null-checked, so an id missing from the layout just disables
            // that part of the panel.
            if (btnOpen != null) btnOpen.OnPressed += (s, e) => SetExpanded(true);
            if (btnClose != null) btnClose.OnPressed += (s, e) => SetExpanded(false);

            btnHideCleared = GetChildById("btnHideCleared") as XUiC_SimpleButton;
            btnShowCleared = GetChildById("btnShowCleared") as XUiC_SimpleButton;
            btnHideUncleared = GetChildById("btnHideUncleared") as XUiC_SimpleButton;
            btnShowUncleared = GetChildById("btnShowUncleared") as XUiC_SimpleButton;

            if (btnHideCleared != null) btnHideCleared.OnPressed += ToggleCleared;
            if (btnShowCleared != null) btnShowCleared.OnPressed += ToggleCleared;
            if (btnHideUncleared != null) btnHideUncleared.OnPressed += ToggleUncleared;
            if (btnShowUncleared != null) btnShowUncleared.OnPressed += ToggleUncleared;
        }

        public override void OnOpen()
        {
            base.OnOpen();

            // Instantly hide the panel if the config is false
            if (!ScourgeLiteConfig.Settings.ShowMapStatsPanel)
            {
                // Returns before expanding or refreshing, so the panel stays hidden, and Update
                // also skips its work while the setting is off.
                viewComponent.IsVisible = false;
                return;
            }

            SetExpanded(isExpanded);
            RefreshStats();
            UpdateButtonVisibility();
        }

        public override void Update(float _dt)
        {
            base.Update(_dt);

            if (!ScourgeLiteConfig.Settings.ShowMapStatsPanel || !isExpanded) return;

            updateCooldown -= _dt;
            if (updateCooldown <= 0f)
            {
                updateCooldown = 1.0f;
                RefreshStats();
            }
        }

        private void SetExpanded(bool open)
        {
            isExpanded = open;
            // The open and close buttons are mutually exclusive: a collapsed panel shows only
            // open, an expanded one only close.
            if (contentPanel != null) contentPanel.IsVisible = isExpanded;

            if (btnOpen != null) btnOpen.ViewComponent.IsVisible = !isExpanded;
            if (btnClose != null) btnClose.ViewComponent.IsVisible = isExpanded;

            // Expanding refreshes at once instead of waiting up to a second for Update.
            if (isExpanded) RefreshStats();
        }

        private void ToggleCleared(XUiController _sender, int _mouseButton)
        {
            // Flips the shared static setting, then redraws the markers and swaps which of the two
            // buttons is visible.
            ScourgeLiteConfig.Settings.ShowMapMarkers = !ScourgeLiteConfig.Settings.ShowMapMarkers;
            ScourgeLiteHandler.RefreshClearedMarkers(xui.playerUI.entityPlayer);
            UpdateButtonVisibility();
        }

        private void ToggleUncleared(XUiController _sender, int _mouseButton)
        {
            ScourgeLiteConfig.Settings.ShowUnclearedMapMarkers = !ScourgeLiteConfig.Settings.ShowUnclearedMapMarkers;
            ScourgeLiteHandler.RefreshUnclearedMarkers(xui.playerUI.entityPlayer);
            UpdateButtonVisibility();
        }

        private void UpdateButtonVisibility()
        {
            if (btnHideCleared != null) btnHideCleared.ViewComponent.IsVisible = ScourgeLiteConfig.Settings.ShowMapMarkers;
            if (btnShowCleared != null) btnShowCleared.ViewComponent.IsVisible = !ScourgeLiteConfig.Settings.ShowMapMarkers;
            if (btnHideUncleared != null) btnHideUncleared.ViewComponent.IsVisible = ScourgeLiteConfig.Settings.ShowUnclearedMapMarkers;
            if (btnShowUncleared != null) btnShowUncleared.ViewComponent.IsVisible = !ScourgeLiteConfig.Settings.ShowUnclearedMapMarkers;
        }

        private void RefreshStats()
        {
            if (lblStats == null) return;
            EntityPlayerLocal player = xui.playerUI.entityPlayer;
            if (player == null) return;

            string currentBiome = ScourgeStatistics.GetBiomeNameAt((int)player.position.x, (int)player.position.z);
            
            var worldTotals = ScourgeStatistics.GetWorldTotals();
            // Rebuilding progress scans all of the player's CVars on every refresh.
            var playerProgress = ScourgeStatistics.GetPlayerProgress(player);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(Localization.Get("scourge_stats_current", false));
            string localizedBiome = Localization.Get(currentBiome, false);
            // Falls back to the raw biome name when localization returns nothing.
            sb.AppendLine(string.IsNullOrEmpty(localizedBiome) ? currentBiome : localizedBiome);
            sb.AppendLine("");

            if (worldTotals.ContainsKey(currentBiome))
            {
                // Only tiers 1–6 are listed here and in the totals below; tier 0 is counted in the
                // statistics but never shown.
                for (int i = 1; i <= 6; i++)
                {
                    int total = worldTotals[currentBiome][i];
                    if (total > 0)
                    {
                        int cleared = playerProgress.ContainsKey(currentBiome) ? playerProgress[currentBiome][i] : 0;
                        // The line turns green once clears reach the total, e.g. 4 / 4. "[-]" ends
                        // the color so the total is drawn in the default color.
                        string color = (cleared >= total) ? "[00FF00]" : "[FFFFFF]";

                        sb.AppendLine($"{string.Format(Localization.Get("scourge_stats_tier_label", false), i)}  {color}{cleared}[-] / {total}");
                    }
                }
            }
            else
            {
                sb.AppendLine(Localization.Get("scourge_stats_no_data", false));
            }

            sb.AppendLine("");
            sb.AppendLine("[DECEA3]--- " + Localization.Get("scourge_stats_world_total", false) + " ---[-]");

            int totalCleared = 0;
            int totalAll = 0;
            // The two sums use different key sets. The denominator uses world biomes, while the
            // numerator uses player biomes, which can include biomes absent from the world totals.
            foreach (var biome in worldTotals.Keys)
                for (int i = 1; i <= 6; i++) totalAll += worldTotals[biome][i];
            foreach (var biome in playerProgress.Keys)
                for (int i = 1; i <= 6; i++) totalCleared += playerProgress[biome][i];

            sb.AppendLine($"{Localization.Get("scourge_stats_cleared", false)}: {totalCleared} / {totalAll}");

            lblStats.Text = sb.ToString();
        }
    }
}
