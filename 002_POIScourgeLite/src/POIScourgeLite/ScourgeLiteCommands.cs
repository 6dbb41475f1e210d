/*
 * Console commands that act on the POI the sender is standing in: force-clear it, reset its
 * cleared state for every player, or print its volume and zombie counts; a fourth command prints
 * per-biome tier totals. The first three find the sender's player, look up the prefab at that
 * player's position through the dynamic prefab decorator, and pass the prefab to
 * ScourgeLiteHandler. psc_stats needs no player and works only with ScourgeStatistics.
 */
using System.Collections.Generic;
using UnityEngine;

namespace POIScourgeLite
{
    public abstract class ScourgeCmdBase : ConsoleCmdAbstract
    {
        /// <summary>
        /// A remote sender is looked up by its client's entity id in the world's player dictionary,
        /// and a command typed at the local console gets the primary player. Each caller returns
        /// quietly when this gives null.
        /// </summary>
        protected EntityPlayer GetSender(CommandSenderInfo _senderInfo)
        {
            if (_senderInfo.RemoteClientInfo != null) return GameManager.Instance.World.Players.dict[_senderInfo.RemoteClientInfo.entityId];
            return GameManager.Instance.World.GetPrimaryPlayer();
        }
    }

    public class POIScourgeCompleteCmd : ScourgeCmdBase
    {
        public override string[] getCommands() => new string[] { "poiscourgecomplete", "psc" };
        public override string getDescription() => "Force marks the current POI as cleared.";
        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            var player = GetSender(_senderInfo);
            if (player == null) return;
            var decorator = GameManager.Instance.World.ChunkCache.ChunkProvider.GetDynamicPrefabDecorator();
            // A null decorator and a position outside any POI both reach the same "not inside"
            // message.
            var prefab = decorator?.GetPrefabAtPosition(player.GetPosition(), true);
            // Passing force = true skips the already-cleared check, so a POI that is already
            // cleared is announced and marked again.
            if (prefab == null) SdtdConsole.Instance.Output("You are not inside a POI.");
            else ScourgeLiteHandler.HandlePOICompletion(prefab, true);
        }
    }

    public class POIScourgeResetPOICmd : ScourgeCmdBase
    {
        public override string[] getCommands() => new string[] { "psc_resetPOI" };
        public override string getDescription() => "Resets current POI status and removes markers for all players.";
        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            var player = GetSender(_senderInfo);
            if (player == null) return;
            var decorator = GameManager.Instance.World.ChunkCache.ChunkProvider.GetDynamicPrefabDecorator();
            var prefab = decorator?.GetPrefabAtPosition(player.position, true);
            if (prefab == null) 
            {
                SdtdConsole.Instance.Output("Not in a POI.");
                return;
            }

            // The AABB center is the same point the handler uses to build the POI key, so the
            // reset removes the key that completion wrote. BroadcastReset returns at once when
            // this machine is not the server, but the confirmation below is printed anyway.
            Vector3 center = prefab.GetAABB().center;
            ScourgeLiteHandler.BroadcastReset(center);
            
            SdtdConsole.Instance.Output("POI Reset signal sent to all players.");
        }
    }

    public class POIScourgeInfoCmd : ScourgeCmdBase
    {
        public override string[] getCommands() => new string[] { "psc_info" };
        public override string getDescription() => "Shows status of the current POI.";
        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            var player = GetSender(_senderInfo);
            if (player == null) return;
            var decorator = GameManager.Instance.World.ChunkCache.ChunkProvider.GetDynamicPrefabDecorator();
            var prefab = decorator?.GetPrefabAtPosition(player.GetPosition(), true);
            
            if (prefab == null) 
            {
                SdtdConsole.Instance.Output("You are not inside a POI.");
                return;
            }

            // AliveZombies adds real counts for spawned volumes to spawnCountMax for unopened
            // ones, so before the POI is entered it is an upper estimate.
            var stats = ScourgeLiteHandler.GetPOIStats(prefab);
            SdtdConsole.Instance.Output($"[Scourge] POI: {prefab.name} (Tier {prefab.prefab.DifficultyTier})");
            SdtdConsole.Instance.Output($" - Volumes: {stats.ActiveVolumes}/{stats.TotalVolumes} Active");
            SdtdConsole.Instance.Output($" - Living Zombies: {stats.AliveZombies}");
        }
    }

    public class POIScourgeStatsCmd : ConsoleCmdAbstract
    {
        public override string[] getCommands() => new string[] { "psc_stats" };
        public override string getDescription() => "Dumps POI Scourge statistics to log.";
        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            SdtdConsole.Instance.Output("Recalculating World Stats...");
            ScourgeStatistics.ForceRecalculate();
            
            var totals = ScourgeStatistics.GetWorldTotals();
            foreach (var kvp in totals)
            {
                string biomeLine = $"Biome '{kvp.Key}': ";
                // Tiers 0 to 6 are listed and zero counts are left out, so a biome with nothing
                // counted prints only its name.
                for(int i=0; i<=6; i++) if (kvp.Value[i] > 0) biomeLine += $"T{i}={kvp.Value[i]} ";
                SdtdConsole.Instance.Output(biomeLine);
            }
        }
    }
}
