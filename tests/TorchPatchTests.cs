/*
 * Host runs on a one-player world must log the torch patch loading.
 */
using Xunit;

namespace Tests
{
    public class TorchPatchTests
    {
        private const string World = "<world height=\"40\"><player name=\"Alice\" local=\"true\" x=\"0\" z=\"0\"/></world>";

        [Fact]
        public void Host_loads_the_patch_and_logs_it()
        {
            Assert.Contains("INF Loading KFLib Torch Patch\n", HostRun.Run(World, "").Output);
        }

        [Fact]
        public void Scope_camera_gets_exactly_one_torch_light_renderer()
        {
            // Matching the whole component list rules out a duplicate renderer.
            Assert.Contains("Scope camera components: Camera, TorchLightRenderer\n", HostRun.Run(World, "scope\n").Output);
        }
    }
}
