using HarmonyLib;
using UnityEngine;

namespace POIScourgeLite
{
    // Runs after a quest rally point is activated
    [HarmonyPatch(typeof(ObjectiveRallyPoint), "RallyPointActivate")]
    public class ScourgeRallyPointPatch
    {
        /// <summary>
        /// Nothing happens unless the quest reports its rally marker as activated and has an owning
        /// player.
        /// </summary>
        private static void Postfix(ObjectiveRallyPoint __instance)
        {
            if (__instance == null || __instance.OwnerQuest == null) return;

            // Check if the game just activated this rally point
            if (__instance.OwnerQuest.RallyMarkerActivated)
            {
                var p = __instance.OwnerQuest.OwnerJournal?.OwnerPlayer;
                if (p == null) return;

                Vector3 poiPos = default(Vector3);
                Vector3 size = default(Vector3);

                // Extract the bounding box directly from the active rally point
                if (__instance.OwnerQuest.GetPositionData(ref poiPos, Quest.PositionDataTypes.BoundsPosition) && 
                    __instance.OwnerQuest.GetPositionData(ref size, Quest.PositionDataTypes.BoundsSize))
                {
                    Vector3 center = poiPos + size * 0.5f;
                    ScourgeLiteHandler.BroadcastReset(center);
                }
            }
        }
    }
}
