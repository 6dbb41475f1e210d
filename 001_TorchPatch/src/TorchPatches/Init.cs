/*
 * Applies Harmony patches when the mod loads, so a postfix runs after the scope's CreateCamera and
 * adds a TorchLightRenderer to the pipCamera it built.
 */
using HarmonyLib;
using UnityEngine;
using Torch.Lights.ShadowCaching;

namespace TorchPatches
{
    public class Init : IModApi
    {
        public void InitMod(Mod _modInstance)
        {
            Log.Out("Loading KFLib Torch Patch");

            var harmony = new Harmony("com.example.torch.patch");
            // PatchAll finds the [HarmonyPatch] classes in this assembly, so MagnifyScopePatches
            // is applied here without being listed.
            harmony.PatchAll();
        }
    }

    [HarmonyPatch]
    public static class MagnifyScopePatches
    {
		[HarmonyPatch(typeof(KFCommonUtilityLib.KFAttached.Render.MagnifyScope), "CreateCamera")]
		[HarmonyPostfix]
        static void Postfix_MagnifyScope_CreateCamera(KFCommonUtilityLib.KFAttached.Render.MagnifyScope __instance, Camera ___pipCamera)
        {
			// sanity check that CreateCamera created the camera
			if (___pipCamera)
			{
				// add Torch.Lights.ShadowCaching.TorchLightRenderer to pip camera
				___pipCamera.gameObject.GetOrAddComponent<TorchLightRenderer>();
			}
		}
	}
}
