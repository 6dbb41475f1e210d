/*
 * Counts POIs per biome and per tier, both for the whole world and for one player's clears. World
 * totals are computed once from the prefab decorator and cached. Player progress is rebuilt on
 * every call from the player's CVars. Both map a biome name to a seven-slot array indexed by
 * difficulty tier 0–6.
 */
using System.Collections.Generic;
using UnityEngine;

namespace POIScourgeLite
{
    public static class ScourgeStatistics
    {
        /// <summary>
        /// Recalculation clears and refills this same dictionary, so callers holding the returned
        /// reference see the new counts.
        /// </summary>
        private static Dictionary<string, int[]> WorldTotals = new Dictionary<string, int[]>();
        private static bool TotalsCalculated = false;

        public static Dictionary<string, int[]> GetPlayerProgress(EntityPlayerLocal player)
        {
            if (!TotalsCalculated) CalculateWorldTotals();
            var playerProgress = new Dictionary<string, int[]>();
            
            // Initialize buckets for all biomes found in world
            foreach (var biome in WorldTotals.Keys) playerProgress[biome] = new int[7];

            // Count from memory CVars directly
            foreach (var pair in player.Buffs.CVars)
            {
                if (pair.Key.StartsWith("scourge_") && !pair.Key.Contains("signal"))
                {
                    // Value formats: Tier, 10+Tier (Elder), 20+Tier (Apex)
                    try
                    {
                        int val = (int)pair.Value;
                        // E.g. 23 and 13 both give tier 3. Values 7–9, 17–19, 27 and up, and
                        // negative values fall outside 0–6 and are skipped.
                        int tier = val >= 20 ? val - 20 : (val >= 10 ? val - 10 : val);
                        if (tier < 0 || tier > 6) continue;

                        // A key such as "scourge_1234_-88" splits into the coordinates 1234 and
                        // -88. Parts that are not numbers throw, and the catch below swallows the
                        // error.
                        string[] parts = pair.Key.Split('_');
                        if (parts.Length < 3) continue;
                        string biome = GetBiomeNameAt(int.Parse(parts[1]), int.Parse(parts[2]));

                        // Biomes that are not in the world totals, such as "Unknown", get a bucket
                        // on demand.
                        if (!playerProgress.ContainsKey(biome)) playerProgress[biome] = new int[7];
                        playerProgress[biome][tier]++;
                    }
                    catch { /* Ignore malformed keys */ }
                }
            }

            return playerProgress;
        }

        public static Dictionary<string, int[]> GetWorldTotals()
        {
            if (!TotalsCalculated) CalculateWorldTotals();
            return WorldTotals;
        }
        public static void ForceRecalculate() { CalculateWorldTotals(); }

        private static void CalculateWorldTotals()
        {
            WorldTotals.Clear();
            var decorator = GameManager.Instance.World.ChunkCache.ChunkProvider.GetDynamicPrefabDecorator();
            // With no decorator the flag stays false, so the next request retries instead of
            // caching an empty result.
            if (decorator == null) return;

            foreach (var poi in decorator.GetPOIPrefabs())
            {
                int tier = poi.prefab.DifficultyTier;
                if (tier < 0 || tier > 6) continue;

                // The biome is sampled at the center of the bounding box, not at its corner.
                Vector3 pos = poi.boundingBoxPosition.ToVector3() + (poi.boundingBoxSize.ToVector3() * 0.5f);
                string biome = GetBiomeNameAt((int)pos.x, (int)pos.z);

                if (!WorldTotals.ContainsKey(biome)) WorldTotals[biome] = new int[7];
                WorldTotals[biome][tier]++;
            }
            TotalsCalculated = true;
        }

        public static string GetBiomeNameAt(int x, int z)
        {
            // Try existing World method first
            BiomeDefinition bd = GameManager.Instance.World.GetBiome(x, z);
            if (bd != null) return bd.m_sBiomeName;

            // Fallback: Get provider and sample
            IBiomeProvider bp = GameManager.Instance.World.ChunkCache.ChunkProvider.GetBiomeProvider();
            if (bp != null)
            {
                bd = bp.GetBiomeAt(x, z);
                if (bd != null) return bd.m_sBiomeName;
            }

            // World totals and player progress both put unresolved positions under this same name.
            return "Unknown";
        }
    }
}
