/*
 * Gives each run a fresh temporary copy of the built mods, writes the world file and any settings
 * beside it, and starts the Host.dll next to the test assembly through dotnet with the mods folder
 * and the world file as its two arguments. It pipes the typed lines in, then returns all the host
 * printed and the settings file as it stood after exit.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    // Runs the stand-in host as its user would: a copy of the built Mods folder, a world file, typed lines
    public static class HostRun
    {
        /// <summary>
        /// Tests must run somewhere below the folder that holds Modlets.slnx, since FindRoot climbs
        /// parent folders until it finds that file.
        /// </summary>
        private static readonly string ModsFolder = Path.Combine(FindRoot(Directory.GetCurrentDirectory()), "Mods");

        private static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "Modlets.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir));

        public static (string Output, string Settings) Run(string world, string lines, string settings = null)
        {
            string dir = Directory.CreateTempSubdirectory("modlets").FullName;
            string mods = Path.Combine(dir, "Mods"), settingsFile = Path.Combine(mods, "POIScourgeLite", "Settings.xml");
            // Every Settings.xml is left out of the copy, so a run starts without one unless a
            // test passes settings.
            foreach (string file in Directory.GetFiles(ModsFolder, "*", SearchOption.AllDirectories).Where(f => Path.GetFileName(f) != "Settings.xml"))
            {
                string copy = Path.Combine(mods, Path.GetRelativePath(ModsFolder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The fragment is wrapped in a ScourgeLiteSettings root and placed in the
            // POIScourgeLite mod folder.
            if (settings != null) File.WriteAllText(settingsFile, $"<ScourgeLiteSettings>{settings}</ScourgeLiteSettings>");
            File.WriteAllText(Path.Combine(dir, "world.xml"), world);

            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (string arg in new[] { Path.Combine(System.AppContext.BaseDirectory, "Host.dll"), mods, Path.Combine(dir, "world.xml") }) start.ArgumentList.Add(arg);
            using var host = Process.Start(start);
            host.StandardInput.Write(lines);
            // Closing stdin makes the host's ReadLine return null and end its loop; without it,
            // ReadToEnd would wait forever.
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            // Read before the temporary folder is deleted.
            string written = File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : null;
            Directory.Delete(dir, true);
            return (output, written);
        }
    }
}
