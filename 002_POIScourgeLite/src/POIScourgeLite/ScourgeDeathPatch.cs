/*
 * Server-side hook on entity death. It finds the POI that an enemy died in and, if that POI is now
 * cleared and not already recorded, starts its completion.
 */
using HarmonyLib;
using UnityEngine;

namespace POIScourgeLite
{
    [HarmonyPatch(typeof(EntityAlive), "OnEntityDeath")]
    public class ScourgeDeathPatch
    {
        private static void Postfix(EntityAlive __instance)
        {
            if (!SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer || !(__instance is EntityEnemy)) return;
            var decorator = GameManager.Instance.World.ChunkCache.ChunkProvider.GetDynamicPrefabDecorator();
            if (decorator == null) return;
            var poi = decorator.GetPrefabAtPosition(__instance.GetPosition(), true);
                
            // If the body lies outside any POI, fall back to the POI of the enemy's player target,
            // or else of the nearest player within 50 units.
            if (poi == null)
            {
                EntityPlayer pCheck = null;
                if (__instance.GetAttackTarget() is EntityPlayer) pCheck = __instance.GetAttackTarget() as EntityPlayer;
                else pCheck = GameManager.Instance.World.GetClosestPlayer(__instance.GetPosition(), 50f, false);
                if (pCheck != null) poi = decorator.GetPrefabAtPosition(pCheck.GetPosition(), true);
            }

            if (poi != null)
            {
                var center = poi.GetAABB().center;
                // The key comes from the truncated bounds center, e.g. center (1234.7, 60, -88.2)
                // gives "scourge_1234_-88". A stored value above 0 means the POI was already
                // handled.
                string key = string.Format("scourge_{0}_{1}", (int)center.x, (int)center.z);
                if (ScourgeLiteHandler.MasterClearDictionary.ContainsKey(key) && ScourgeLiteHandler.MasterClearDictionary[key] > 0) return;
                if (ScourgeLiteHandler.IsPOICleared(poi)) ScourgeLiteHandler.HandlePOICompletion(poi, false);
            }
        }
    }
}
