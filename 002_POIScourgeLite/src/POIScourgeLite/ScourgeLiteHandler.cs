/*
 * Tracks which POIs have been cleared and shows them as map markers. Each POI is keyed as
 * scourge_{x}_{z} from the truncated center of its bounding box. That key is stored as a player
 * cvar whose value is the difficulty tier plus 10, or 0 after a reset, and on the server
 * MasterClearDictionary holds the same pairs so that joining players can be synced. Completion,
 * reset and spawn sync write these cvars on every player: a local player gets a marker directly,
 * and a remote player gets a set of scourge_signal_* cvars. A second marker kind shows uncleared
 * POIs, which wait in PendingUnclearedMarkers until their chunk appears in the local map database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace POIScourgeLite
{
    /// <summary>
    /// All state is static and shared by the server and client paths; which path runs depends on
    /// ConnectionManager.IsServer and on whether a player is local.
    /// </summary>
    public static class ScourgeLiteHandler
    {
        // --- SHARED DATA (Server Side Master Record) ---
        // Stores Completed POIs (Val >= 10)
        public static Dictionary<string, float> MasterClearDictionary = new Dictionary<string, float>();

        // Uncleared POIs waiting for their chunk to be discovered on the map
        public static List<UnclearedPOIData> PendingUnclearedMarkers = new List<UnclearedPOIData>();

        // --- ON PLAYER SPAWN (PERSISTENCE & SYNC) ---
        public static void OnPlayerSpawned(ref ModEvents.SPlayerSpawnedInWorldData data)
        {
            // On a listen server both parts can run. The server first matches the player's cvars
            // against the master record. Then, on the machine that owns the player, the nav class
            // sprites are refreshed and both marker kinds are rebuilt.
            EntityPlayer player = GameManager.Instance.World.GetEntity(data.EntityId) as EntityPlayer;
            if (player == null) return;

            // 1. Sync logic
            if (SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer)
            {
                ServerCheckPlayerSync(player);
            }

            // 2. Restore Markers (only for the local player on their machine)
            if (!player.isEntityRemote)
            {
                UpdateNavClasses(); // Ensure config is applied to NavClasses on reconnect/spawn
                // Cleared markers need a positive cvar, and RestoreUnclearedMarkers only accepts a
                // cvar of exactly 0 that is also absent from the master record. So this pass never
                // queues a POI for both kinds of marker.
                RestoreMarkers(player);
                if (player is EntityPlayerLocal epl) RestoreUnclearedMarkers(epl);
            }
        }

        // Update dynamically created NavClasses with current config settings
        private static void UpdateNavClasses()
        {
            try
            {
                // Class names are matched against scourge_marker_0..6 and
                // scourge_uncleared_marker_0..6, and each match gets the configured sprite for its
                // tier. The default switch arm is reached only for i = 0.
                foreach (var nav in NavObjectClass.NavObjectClassList)
                {
                    string name = nav.NavObjectClassName;
                    if (string.IsNullOrEmpty(name)) continue;

                    // Update Standard Markers
                    for (int i = 0; i <= 6; i++)
                    {
                        if (name == $"scourge_marker_{i}")
                        {
                            string sprite = i switch {
                                6 => ScourgeLiteConfig.Settings.SpriteTier6,
                                5 => ScourgeLiteConfig.Settings.SpriteTier5,
                                4 => ScourgeLiteConfig.Settings.SpriteTier4,
                                3 => ScourgeLiteConfig.Settings.SpriteTier3,
                                2 => ScourgeLiteConfig.Settings.SpriteTier2,
                                1 => ScourgeLiteConfig.Settings.SpriteTier1,
                                _ => ScourgeLiteConfig.Settings.SpriteTier0
                            };
                            UpdateSprite(nav, sprite);
                        }
                        // Update Uncleared Markers
                        else if (name == $"scourge_uncleared_marker_{i}")
                        {
                            string sprite = i switch {
                                6 => ScourgeLiteConfig.Settings.UnclearedSpriteTier6,
                                5 => ScourgeLiteConfig.Settings.UnclearedSpriteTier5,
                                4 => ScourgeLiteConfig.Settings.UnclearedSpriteTier4,
                                3 => ScourgeLiteConfig.Settings.UnclearedSpriteTier3,
                                2 => ScourgeLiteConfig.Settings.UnclearedSpriteTier2,
                                1 => ScourgeLiteConfig.Settings.UnclearedSpriteTier1,
                                _ => ScourgeLiteConfig.Settings.UnclearedSpriteTier0
                            };
                            UpdateSprite(nav, sprite);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An error ends the sprite update, but spawn handling after the call still runs.
                Debug.LogError($"[ScourgeLite] Error Updating NavClasses: {e}");
            }
        }

        private static void UpdateSprite(NavObjectClass navClass, string spriteName)
        {
            if (navClass == null || navClass.MapSettings == null) return;
            // SpriteName is set by reflection on the runtime type of MapSettings. If that type has
            // no such field, the sprite is left as it was.
            var field = AccessTools.Field(navClass.MapSettings.GetType(), "SpriteName");
            if (field != null) field.SetValue(navClass.MapSettings, spriteName);
        }

        private static void RestoreUnclearedMarkers(EntityPlayerLocal player)
        {
            // The list is rebuilt from scratch on each call. Its entries hold no marker yet;
            // UpdateUnclearedMarkersVisibility creates the marker later.
            PendingUnclearedMarkers.Clear();
            if (!ScourgeLiteConfig.Settings.ShowUnclearedMapMarkers) return;

            var decorator = GameManager.Instance.World.ChunkCache?.ChunkProvider?.GetDynamicPrefabDecorator();
            if (decorator == null) return;

            // Iterate through POI prefabs
            foreach (var prefab in decorator.GetPOIPrefabs())
            {
                int tier = prefab.prefab.DifficultyTier;
                // Tier 0 POIs are left out unless ShowUnclearedTier0 is set, and prefabs with no
                // sleeper volumes are skipped.
                if (tier == 0 && !ScourgeLiteConfig.Settings.ShowUnclearedTier0) continue;
                if (prefab.prefab.SleeperVolumes == null || prefab.prefab.SleeperVolumes.Count == 0) continue;

                Vector3 center = prefab.GetAABB().center;
                // (int) truncates toward zero, so a center of (1234.7, 40.0, -56.9) gives
                // scourge_1234_-56. Every method here builds the key with this formula, so they
                // all agree for the same prefab.
                string poiKey = $"scourge_{(int)center.x}_{(int)center.z}";
                
                // If not cleared locally and not known as cleared globally, it's a candidate for an uncleared marker
                if (player.Buffs.GetCustomVar(poiKey) == 0f && !MasterClearDictionary.ContainsKey(poiKey))
                {
                    // The chunk key comes from the same center, so the marker becomes eligible
                    // once the chunk holding the POI center has been mapped.
                    long chunkKey = WorldChunkCache.MakeChunkKey(World.toChunkXZ((int)center.x), World.toChunkXZ((int)center.z));
                    PendingUnclearedMarkers.Add(new UnclearedPOIData { pos = center, tier = tier, key = poiKey, nav = null, chunkKey = chunkKey });
                }
            }
        }

        public static void UpdateUnclearedMarkersVisibility(EntityPlayerLocal player)
        {
            // An entry keeps nav null until its chunk is in the local player's map database. An
            // entry whose registration returned null is tried again on the next call. Entries that
            // already have a nav are skipped, so repeated calls create each marker at most once.
            if (PendingUnclearedMarkers.Count == 0 || !ScourgeLiteConfig.Settings.ShowUnclearedMapMarkers) return;

            var mapDb = player.ChunkObserver?.mapDatabase;
            if (mapDb == null) return;

            foreach (var poi in PendingUnclearedMarkers)
            {
                if (poi.nav == null && mapDb.Contains(poi.chunkKey))
                {
                    poi.nav = CreateUnclearedNavObject(poi.pos, poi.tier);
                }
            }
        }

        public static NavObject CreateUnclearedNavObject(Vector3 pos, int tier)
        {
            // Tiers outside 0..6 are clamped, so a tier 8 POI uses class
            // scourge_uncleared_marker_6 and the tier 6 colour. The label is the configured prefix
            // followed by the clamped tier, or empty when no prefix is set.
            int t = Mathf.Clamp(tier, 0, 6);
            string label = string.IsNullOrEmpty(ScourgeLiteConfig.Settings.MarkerTextPrefix) ? "" : $"{ScourgeLiteConfig.Settings.MarkerTextPrefix}{t}";
            NavObject nav = NavObjectManager.Instance.RegisterNavObject($"scourge_uncleared_marker_{t}", pos, label, false, -1, null);
            if (nav != null) { 
                nav.name = label; 
                nav.UseOverrideColor = true; 
                string c = t switch {
                    6 => ScourgeLiteConfig.Settings.UnclearedColorTier6,
                    5 => ScourgeLiteConfig.Settings.UnclearedColorTier5,
                    4 => ScourgeLiteConfig.Settings.UnclearedColorTier4,
                    3 => ScourgeLiteConfig.Settings.UnclearedColorTier3,
                    2 => ScourgeLiteConfig.Settings.UnclearedColorTier2,
                    1 => ScourgeLiteConfig.Settings.UnclearedColorTier1,
                    _ => ScourgeLiteConfig.Settings.UnclearedColorTier0
                };
                // Unlike CreateNavObject, this does not remove an existing marker first and does
                // not set ExtraData.
                nav.OverrideColor = ScourgeLiteConfig.ParseColor(c); 
            }
            return nav;
        }

        public static void ServerCheckPlayerSync(EntityPlayer player)
        {
            // Server only. It first takes in any cleared keys the player carries that the master
            // record lacks, then pushes the whole master record down to the player.
            if (!SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer) return;

            // Find local stats not in master
            List<string> newFindings = new List<string>();
            // Signal cvars share the scourge_ prefix, so any key containing "signal" is excluded.
            // Keys are collected into a list first because HandleBroadcast below writes cvars on
            // every player, this one included; without the list, those writes would happen while
            // this player's CVars are being enumerated.
            foreach (var cvar in player.Buffs.CVars)
            {
                if (cvar.Key.StartsWith("scourge_") && cvar.Value > 0 && !cvar.Key.Contains("signal"))
                {
                    if (!MasterClearDictionary.ContainsKey(cvar.Key)) newFindings.Add(cvar.Key);
                }
            }

            if (newFindings.Count > 0)
            {
                foreach (string key in newFindings) {
                    float val = player.Buffs.GetCustomVar(key);
                    MasterClearDictionary[key] = val;

                    // Parsing example: scourge_1234_-56 splits into scourge, 1234 and -56. A key
                    // that does not yield two integers is still stored in the master record but is
                    // not broadcast.
                    string[] parts = key.Split('_');
                    if (parts.Length >= 3 && int.TryParse(parts[1], out int x) && int.TryParse(parts[2], out int z))
                        HandleBroadcast(key, val, x, z, player.entityId);
                }
            }
            
            // Sync Master to Player
            bool changed = false;
            foreach (var kvp in MasterClearDictionary)
            {
                // Only values that differ are written. A change triggers a marker rebuild only for
                // a player owned by this machine, such as the host on a listen server.
                if (player.Buffs.GetCustomVar(kvp.Key) != kvp.Value)
                {
                    player.Buffs.SetCustomVar(kvp.Key, kvp.Value, true, CVarOperation.set);
                    changed = true;
                }
            }
            if (changed && !player.isEntityRemote) RestoreMarkers(player);
        }

        public static void RefreshClearedMarkers(EntityPlayerLocal player)
        {
            if (ScourgeLiteConfig.Settings.ShowMapMarkers)
            {
                RestoreMarkers(player);
            }
            else
            {
                // The loop runs backwards so that unregistering an entry does not shift the
                // indices still to be visited. The prefix scourge_marker_ does not match
                // scourge_uncleared_marker_ classes, so uncleared markers stay.
                for (int i = NavObjectManager.Instance.NavObjectList.Count - 1; i >= 0; i--) {
                    NavObject nav = NavObjectManager.Instance.NavObjectList[i];
                    if (nav != null && nav.NavObjectClass?.NavObjectClassName != null && nav.NavObjectClass.NavObjectClassName.StartsWith("scourge_marker_"))
                        NavObjectManager.Instance.UnRegisterNavObject(nav);
                }
            }
        }

        public static void RefreshUnclearedMarkers(EntityPlayerLocal player)
        {
            if (ScourgeLiteConfig.Settings.ShowUnclearedMapMarkers)
            {
                // Enabling rebuilds the pending list and at once shows the entries whose chunks
                // are already mapped.
                RestoreUnclearedMarkers(player);
                UpdateUnclearedMarkersVisibility(player);
            }
            else
            {
                PendingUnclearedMarkers.Clear();
                for (int i = NavObjectManager.Instance.NavObjectList.Count - 1; i >= 0; i--) {
                    NavObject nav = NavObjectManager.Instance.NavObjectList[i];
                    if (nav != null && nav.NavObjectClass?.NavObjectClassName != null && nav.NavObjectClass.NavObjectClassName.StartsWith("scourge_uncleared_marker_"))
                        NavObjectManager.Instance.UnRegisterNavObject(nav);
                }
            }
        }

        private static void HandleBroadcast(string poiKey, float val, int x, int z, int excludeEntityId = -1)
        {
            // Decodes the stored value back to a tier: 13 gives 3, 23 gives 3, and a value below
            // 10 is used as the tier itself. The marker height comes from the terrain at the key's
            // x and z, not from the POI center.
            int rawTier = (int)val;
            int tier = rawTier >= 20 ? rawTier - 20 : (rawTier >= 10 ? rawTier - 10 : rawTier);
            float y = GameManager.Instance.World.GetHeightAt(x, z);
            Vector3 pos = new Vector3(x, y, z);

            foreach (var p in GameManager.Instance.World.Players.list)
            {
                 // Every player gets the cvar, the excluded one included. The exclusion only skips
                 // the marker or signal for the player who reported the key.
                 p.Buffs.SetCustomVar(poiKey, val, true, CVarOperation.set);
                 if (p.entityId == excludeEntityId) continue;

                 // Players owned by this machine get a marker at once. All others get the
                 // position, the decoded tier and a cleared flag as signal cvars.
                 if (!p.isEntityRemote && p is EntityPlayerLocal lp) ClientSideCompletion(lp, pos, tier);
                 else
                 {
                      p.Buffs.SetCustomVar("scourge_signal_x", x, true, CVarOperation.set);
                      p.Buffs.SetCustomVar("scourge_signal_y", y, true, CVarOperation.set);
                      p.Buffs.SetCustomVar("scourge_signal_z", z, true, CVarOperation.set);
                      p.Buffs.SetCustomVar("scourge_signal_tier", tier, true, CVarOperation.set);
                      p.Buffs.SetCustomVar("scourge_signal_poi_cleared", 1f, true, CVarOperation.set);
                 }
            }
        }

        public static void BroadcastReset(Vector3 center)
        {
            // Server only. Removing the key from the master record stops ServerCheckPlayerSync
            // from restoring it. Each player's cvar is set to 0, which RestoreMarkers and the
            // cleared checks treat as not cleared.
            if (!SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer) return;
            string poiKey = $"scourge_{(int)center.x}_{(int)center.z}";
            
            if (MasterClearDictionary.ContainsKey(poiKey)) MasterClearDictionary.Remove(poiKey);

            // Attempt to capture tier
            var decorator = GameManager.Instance.World.ChunkCache?.ChunkProvider?.GetDynamicPrefabDecorator();
            PrefabInstance cur = decorator?.GetPrefabAtPosition(center, true);
            // If no prefab is found at the center, the reset signal carries tier 1.
            var tier = cur != null ? cur.prefab.DifficultyTier : 1;

            foreach (var p in GameManager.Instance.World.Players.list) {
                p.Buffs.SetCustomVar(poiKey, 0, true, CVarOperation.set);
                p.Buffs.SetCustomVar("scourge_signal_reset_x", center.x, true, CVarOperation.set);
                p.Buffs.SetCustomVar("scourge_signal_reset_y", center.y, true, CVarOperation.set);
                p.Buffs.SetCustomVar("scourge_signal_reset_z", center.z, true, CVarOperation.set);
                p.Buffs.SetCustomVar("scourge_signal_reset_tier", tier, true, CVarOperation.set);
                p.Buffs.SetCustomVar("scourge_signal_do_reset", 1f, true, CVarOperation.set);
            }
        }

        /// <summary>
        /// force skips the early exits, so an already cleared POI is completed again. The stored
        /// value is tier + 10: tier 4 becomes 14, which every decoder here maps back to 4.
        /// </summary>
        public static void HandlePOICompletion(PrefabInstance prefab, bool force = false)
        {
            if (prefab == null) return;
            Vector3 center = prefab.GetAABB().center;
            string poiKey = $"scourge_{(int)center.x}_{(int)center.z}";
            EntityPlayerLocal localPlayer = GameManager.Instance.World.GetPrimaryPlayer();

            // Early exit if we already believe it cleared (unless forced)
            if (!force) {
                // On the server a positive master entry counts as already cleared. On any machine,
                // a positive cvar on the primary player also counts.
                if (SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer && MasterClearDictionary.ContainsKey(poiKey) && MasterClearDictionary[poiKey] > 0) return;
                if (localPlayer != null && localPlayer.Buffs.GetCustomVar(poiKey) > 0f) return;
            }

            int rawTier = prefab.prefab.DifficultyTier;
            float val = rawTier + 10;
            
            // Clean name for chat (cut off everything from the first '.')
            string rawName = prefab.name;
            // Everything from the first dot on is cut off, so a name of abc_01.x becomes abc_01. A
            // name without a dot is used unchanged.
            string cleanName = rawName.Contains(".") ? rawName.Substring(0, rawName.IndexOf(".")) : rawName;

            if (SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer)
            {
                MasterClearDictionary[poiKey] = val;
                // Find closest player to the POI for attribution
                EntityPlayer closestPlayer = null;
                float minDist = float.MaxValue;
                foreach (var p in GameManager.Instance.World.Players.list) {
                    float d = Vector3.Distance(p.position, center);
                    if (d < minDist) { minDist = d; closestPlayer = p; }
                }
                string heroName = closestPlayer != null ? closestPlayer.EntityName : "Unknown";

                foreach (var p in GameManager.Instance.World.Players.list) {
                    // Unlike HandleBroadcast, no player is excluded. The signal carries the raw
                    // tier and the height of the AABB center instead of the terrain height.
                    p.Buffs.SetCustomVar(poiKey, val, true, CVarOperation.set);
                    if (p is EntityPlayerLocal lp) ClientSideCompletion(lp, center, rawTier);
                    else {
                        p.Buffs.SetCustomVar("scourge_signal_x", center.x, true, CVarOperation.set);
                        p.Buffs.SetCustomVar("scourge_signal_y", center.y, true, CVarOperation.set);
                        p.Buffs.SetCustomVar("scourge_signal_z", center.z, true, CVarOperation.set);
                        p.Buffs.SetCustomVar("scourge_signal_tier", rawTier, true, CVarOperation.set);
                        p.Buffs.SetCustomVar("scourge_signal_poi_cleared", 1f, true, CVarOperation.set);
                    }
                }
                BroadcastClearChat(cleanName, heroName);
            }
            else
            {
                // When this machine is not the server, the clear is recorded only on its own
                // primary player with a marker. No master entry, broadcast or chat message is
                // produced.
                if (localPlayer != null) {
                     localPlayer.Buffs.SetCustomVar(poiKey, val, true, CVarOperation.set);
                     ClientSideCompletion(localPlayer, center, rawTier);
                }
            }
        }

        public static void ClientSideCompletion(EntityPlayerLocal player, Vector3 centerPos, int tier)
        {
            if (player == null) return;
            
            // This only places a marker; the callers write the cvar.
            if (ScourgeLiteConfig.Settings.ShowMapMarkers) CreateNavObject(centerPos, tier);
        }

        public static void CreateNavObject(Vector3 pos, int tier)
        {
            // Ensure no duplicates/old marker/uncleared marker at this location
            RemoveMapMarker(pos);

            // Clamping and labelling match CreateUnclearedNavObject. ExtraData keeps the clamped
            // tier on the nav object.
            int t = Mathf.Clamp(tier, 0, 6);
            string label = string.IsNullOrEmpty(ScourgeLiteConfig.Settings.MarkerTextPrefix) ? "" : $"{ScourgeLiteConfig.Settings.MarkerTextPrefix}{t}";
            NavObject nav = NavObjectManager.Instance.RegisterNavObject($"scourge_marker_{t}", pos, label, false, -1, null);
            if (nav != null) { 
                nav.name = label; 
                nav.UseOverrideColor = true; 
                string c = t switch {
                    6 => ScourgeLiteConfig.Settings.ColorTier6,
                    5 => ScourgeLiteConfig.Settings.ColorTier5,
                    4 => ScourgeLiteConfig.Settings.ColorTier4,
                    3 => ScourgeLiteConfig.Settings.ColorTier3,
                    2 => ScourgeLiteConfig.Settings.ColorTier2,
                    1 => ScourgeLiteConfig.Settings.ColorTier1,
                    _ => ScourgeLiteConfig.Settings.ColorTier0
                };
                nav.OverrideColor = ScourgeLiteConfig.ParseColor(c); nav.ExtraData = t; 
            }
        }

        public static void RemoveMapMarker(Vector3 pos)
        {
            // Pending uncleared entries within 1.5 units of the point, measured in 3D, are dropped
            // so they can no longer get a marker.
            PendingUnclearedMarkers.RemoveAll(p => Vector3.Distance(p.pos, pos) < 1.5f);
            RemoveAtLocation(pos);
            // Also try Y+2 in case the vanilla NavObject height transform is involved
            int x = (int)pos.x;
            int z = (int)pos.z;
            float y = GameManager.Instance.World.GetHeightAt(x, z);
            // The second attempt uses terrain height + 2 at the truncated x and z. It is skipped
            // when the terrain height is 0 or less, or when that point lies within 0.1 of the
            // first.
            if (y > 0)
            {
                Vector3 posProj = new Vector3(x, y + 2.0f, z);
                if (Vector3.Distance(pos, posProj) > 0.1f) RemoveAtLocation(posProj);
            }
        }

        // Helper to try removing by class name at specific pos
        private static void RemoveAtLocation(Vector3 p)
        {
            // Each call tries the bare class name plus seven cleared and seven uncleared tier
            // classes, which is 15 removals per point.
            NavObjectManager.Instance.UnRegisterNavObjectByPosition(p, "scourge_marker"); // Legacy cleanup
            for (int i = 0; i <= 6; i++)
            {
                NavObjectManager.Instance.UnRegisterNavObjectByPosition(p, $"scourge_marker_{i}");
                NavObjectManager.Instance.UnRegisterNavObjectByPosition(p, $"scourge_uncleared_marker_{i}");
            }
        }

        public static void RestoreMarkers(EntityPlayer player)
        {
            // Rebuilds cleared markers from the player's cvars alone. Each scourge_ key with a
            // positive value and no "signal" in its name becomes a marker at terrain height; for
            // example scourge_1234_-56 = 13 gives a tier 3 marker at (1234, height, -56).
            if (!ScourgeLiteConfig.Settings.ShowMapMarkers) return;
            foreach (var cvar in player.Buffs.CVars)
            {
                if (cvar.Key.StartsWith("scourge_") && cvar.Value > 0 && !cvar.Key.Contains("signal")) 
                {
                     try {
                         string[] parts = cvar.Key.Split('_'); 
                         if (parts.Length < 3) continue;
                         int t = (int)cvar.Value;
                         // Values decode as in HandleBroadcast, and a decoded tier outside 0..6 is
                         // skipped.
                         if (t >= 20) t -= 20;
                         else if (t >= 10) t -= 10;
                         if (t < 0 || t > 6) continue;
                         // A key whose parts are not integers throws here, and the empty catch
                         // passes over it.
                         int x = int.Parse(parts[1]); int z = int.Parse(parts[2]);
                         float y = GameManager.Instance.World.GetHeightAt(x, z);
                         CreateNavObject(new Vector3(x, y, z), t);
                     } catch {}
                }
            }
        }

        // Helper utility for field cache
        private static FieldInfo isSpawnedField = typeof(SleeperVolume).GetField("isSpawned", BindingFlags.Instance | BindingFlags.NonPublic);
        
        /// <summary>
        /// TotalVolumes counts every volume, but only volumes that are neither quest-excluded nor
        /// cleared are examined. An unspawned volume counts as active and adds its spawnCountMax. A
        /// spawned volume counts the living enemies in its box and is active only if any remain.
        /// For example, one cleared volume, one unspawned volume with spawnCountMax 5 and one
        /// spawned volume with 2 living enemies give 3 total, 2 active and 7 zombies.
        /// </summary>
        public static LitePOIStats GetPOIStats(PrefabInstance prefab)
        {
            LitePOIStats stats = new LitePOIStats();
            if (prefab.sleeperVolumes == null) return stats;

            stats.TotalVolumes = prefab.sleeperVolumes.Count;
            
            foreach (var v in prefab.sleeperVolumes)
            {
                if (v.isQuestExclude || v.wasCleared) continue;
                
                // isSpawned is read through the cached reflection field. If that field was not
                // found, every volume is treated as unspawned.
                bool isSpawned = (isSpawnedField != null) ? (bool)isSpawnedField.GetValue(v) : false;
                
                if (!isSpawned)
                {
                    // Closed volume
                    stats.ActiveVolumes++;
                    stats.AliveZombies += v.spawnCountMax; // Optimistic
                }
                else {
                    int z = 0;
                    // Entities are gathered by the volume's box bounds, so any living enemy inside
                    // the box counts, whether or not this volume spawned it.
                    List<Entity> ents = GameManager.Instance.World.GetEntitiesInBounds(null, BoundsUtils.BoundsForMinMax(v.BoxMin.x, v.BoxMin.y, v.BoxMin.z, v.BoxMax.x, v.BoxMax.y, v.BoxMax.z));
                    foreach (var e in ents) {
                        if (e is EntityEnemy enemy && enemy.IsAlive()) z++;
                    }
                    if (z > 0) {
                        stats.ActiveVolumes++;
                        stats.AliveZombies += z;
                    }
                }
            }
            return stats;
        }

        public static bool IsPOICleared(PrefabInstance prefab)
        {
             var stats = GetPOIStats(prefab);
             // A POI with no sleeper volumes is never reported cleared. Otherwise it needs no
             // active volumes and no living zombies.
             return stats.TotalVolumes > 0 && stats.ActiveVolumes == 0 && stats.AliveZombies <= 0;
        }

        public static void CheckPOIStatus(EntityPlayer player, PrefabInstance prefab)
        {
             if (player == null || prefab == null) return;
             Vector3 center = prefab.GetAABB().center;
             string poiKey = $"scourge_{(int)center.x}_{(int)center.z}";
             
             // A positive cvar means this player already knows about the clear. Otherwise a master
             // entry is copied to the player. Only when neither exists is the live volume check
             // run, and that check may complete the POI.
             if (player.Buffs.GetCustomVar(poiKey) > 0) return;

             if (MasterClearDictionary.ContainsKey(poiKey)) {
                  float val = MasterClearDictionary[poiKey];
                  player.Buffs.SetCustomVar(poiKey, val, true, CVarOperation.set);
                  int rawTier = (int)val;
                  int tier = rawTier >= 20 ? rawTier - 20 : (rawTier >= 10 ? rawTier - 10 : rawTier);
                  // Only a local player gets a marker here; a remote player receives only the
                  // cvar.
                  if (player is EntityPlayerLocal lp) ClientSideCompletion(lp, center, tier);
             } 
             else if (IsPOICleared(prefab)) HandlePOICompletion(prefab);
        }

        private static void BroadcastClearChat(string cleanName, string heroName)
        {
            // Check Settings
            if (!ScourgeLiteConfig.Settings.ShowChatMessages) return;

            // Localization: Allow xml override, fallback to clean name
            string locName = Localization.Exists(cleanName, false) ? Localization.Get(cleanName, false) : cleanName;
            
            string formatStr = Localization.Get("scourge_msg_clear_with_name", false);
            // Safety Check in case Localization returns empty string or missing key behavior
            if (string.IsNullOrEmpty(formatStr)) formatStr = "{0} cleared {1}!";
            
            // {0} is the player name and {1} the POI name. The empty third argument lets a
            // localized format use {2} without string.Format throwing for a missing argument.
            string msg = string.Format(formatStr, heroName, locName, "");
            
            // Sent from the server as a global chat line.
            GameManager.Instance.ChatMessageServer(null, EChatType.Global, -1, msg, null, EMessageSender.Server, GeneratedTextManager.BbCodeSupportMode.Supported);
        }
    }
}
