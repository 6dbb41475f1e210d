/*
 * Mod entry point: loads the config first, applies every Harmony patch in this assembly, then
 * registers a player-spawn handler that restores clears and markers, plus a game-update handler.
 */
using System.Reflection;

namespace POIScourgeLite
{
    public class ScourgeLiteMod : IModApi
    {
        public void InitMod(Mod _modInstance)
        {
            ScourgeLiteConfig.Init(_modInstance); // Init Config

            var h = new HarmonyLib.Harmony("com.yourname.poiscourgelite");
            h.PatchAll(Assembly.GetExecutingAssembly());
            
            // Register persistence
            ModEvents.PlayerSpawnedInWorld.RegisterHandler(ScourgeLiteHandler.OnPlayerSpawned);
            ModEvents.GameUpdate.RegisterHandler(ScourgeClientUpdate.ServerAutoSync);
        }
    }
}
