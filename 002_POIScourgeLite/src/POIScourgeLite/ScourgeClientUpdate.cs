/*
 * Hooks the local player's update and turns custom variables set for the player into map marker
 * changes. Every three seconds it also refreshes marker visibility and checks the POI the player
 * is standing in. In one frame the reset signal is handled before the clear signal. ServerAutoSync
 * walks all players on the server on its own separate three-second timer.
 */
using HarmonyLib;
using UnityEngine;

namespace POIScourgeLite
{
    [HarmonyPatch(typeof(EntityPlayerLocal), "OnUpdateEntity")]
    public class ScourgeClientUpdate
    {
        /// <summary>
        /// Static, so this three-second throttle is shared by every local player instance rather
        /// than kept per player.
        /// </summary>
        private static float cooldown = 0f;
        private static float syncCooldown = 0f;

        private static void Postfix(EntityPlayerLocal __instance)
        {
            if (__instance == null || GameManager.Instance.World == null || __instance.IsDead()) return;

            // [1] CLIENT-SIDE: REMOVE SPECIFIC MARKER ON RESET
            if (__instance.Buffs.GetCustomVar("scourge_signal_do_reset") == 1f)
            {
                // Clearing the flag first makes each signal act once; the coordinates are then
                // read from their own variables.
                __instance.Buffs.SetCustomVar("scourge_signal_do_reset", 0f, true);
                float rx = __instance.Buffs.GetCustomVar("scourge_signal_reset_x");
                float ry = __instance.Buffs.GetCustomVar("scourge_signal_reset_y");
                float rz = __instance.Buffs.GetCustomVar("scourge_signal_reset_z");
                float rt = __instance.Buffs.GetCustomVar("scourge_signal_reset_tier");

                // A y of exactly 0 is treated as unset and replaced by terrain height at the
                // truncated x and z, e.g. (512.6, 0, -40.2) samples height at (512, -40).
                if (ry == 0f) ry = GameManager.Instance.World.GetHeightAt((int)rx, (int)rz);
                Vector3 pos = new Vector3(rx, ry, rz);

                ScourgeLiteHandler.RemoveMapMarker(pos);

                // USE STATIC CONFIG
                if (ScourgeLiteConfig.Settings.ShowUnclearedMapMarkers)
                {
                    // Negative tiers never get an uncleared marker, and tier 0 gets one only when
                    // its own setting is on.
                    if (rt > 0f || (rt == 0f && ScourgeLiteConfig.Settings.ShowUnclearedTier0))
                        ScourgeLiteHandler.CreateUnclearedNavObject(pos, (int)rt);
                }
            }

            // [2] CLIENT-SIDE: CREATE NEW MARKER
            if (__instance.Buffs.GetCustomVar("scourge_signal_poi_cleared") == 1f)
            {
                __instance.Buffs.SetCustomVar("scourge_signal_poi_cleared", 0f, true);
                float px = __instance.Buffs.GetCustomVar("scourge_signal_x");
                float py = __instance.Buffs.GetCustomVar("scourge_signal_y");
                float pz = __instance.Buffs.GetCustomVar("scourge_signal_z");
                float tier = __instance.Buffs.GetCustomVar("scourge_signal_tier");

                // An x or z of exactly 0 counts as no position, so the signal is dropped even
                // though its flag was already cleared above.
                if (px != 0f && pz != 0f)
                {
                    if (py == 0f) py = GameManager.Instance.World.GetHeightAt((int)px, (int)pz);
                    Vector3 m = new Vector3(px, py, pz);
                    ScourgeLiteHandler.ClientSideCompletion(__instance, m, (int)tier);
                }
            }

            // The signal handling above runs every frame; only the work below is limited to once
            // per three seconds of Time.time.
            if (Time.time < cooldown) return;
            cooldown = Time.time + 3.0f;

            // Update State
            ScourgeLiteHandler.UpdateUnclearedMarkersVisibility(__instance);

            var decorator = GameManager.Instance.World.ChunkCache.ChunkProvider.GetDynamicPrefabDecorator();
            var poi = decorator?.GetPrefabAtPosition(__instance.position, true);
            if (poi != null) ScourgeLiteHandler.CheckPOIStatus(__instance, poi);
        }

        // [3] SERVER-SIDE: AUTO-SYNC (on the game's update, so it runs without a living local player too)
        public static void ServerAutoSync(ref ModEvents.SGameUpdateData _data)
        {
            // This runs only on the server with a loaded world. syncCooldown is separate from
            // cooldown, so the client checks and server checks do not throttle each other.
            if (GameManager.Instance.World != null && SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer && Time.time > syncCooldown)
            {
                syncCooldown = Time.time + 3.0f;
                foreach (var p in GameManager.Instance.World.Players.list)
                    ScourgeLiteHandler.ServerCheckPlayerSync(p);
            }
        }
    }
}
