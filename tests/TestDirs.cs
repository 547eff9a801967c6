using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModsSync.Tests
{
    /// <summary>
    /// Las carpetas del programa. El comando de pruebas del README apunta HOME, XDG_DATA_HOME
    /// y XDG_CONFIG_HOME a una carpeta temporal.
    /// </summary>
    internal static class TestDirs
    {
        /// <summary>
        /// All tests share these folders and the Run value, which is why parallel test runs are
        /// turned off.
        /// </summary>
        public static readonly string Data = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ModsSync");
        public static readonly string MinecraftMods = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".minecraft", "mods");
        /// <summary>
        /// Drop is a sibling of Data, outside every profile and outside .minecraft/mods.
        /// </summary>
        private static readonly string Drop = Path.Combine(Path.GetDirectoryName(Data)!, "drop");

        /// <summary>Borra todo y deja en .minecraft/mods los archivos indicados.</summary>
        public static void Reset(params string[] minecraftFiles)
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Nothing is deleted unless all three folders are under the temp folder, so a plain
            // test run can never wipe a real user's mods or data.
            if (!new[] { Data, MinecraftMods, home }.All(p => p.StartsWith(Path.GetTempPath())))
                throw new InvalidOperationException("Ejecute las pruebas con el comando del README (carpetas temporales)");

            // Drop is emptied too, so jars from an earlier test cannot leak in.
            foreach (var dir in new[] { Data, MinecraftMods, Drop })
                if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true);
            Directory.CreateDirectory(MinecraftMods);
            Directory.CreateDirectory(Drop);
            foreach (var f in minecraftFiles)
                File.WriteAllText(Path.Combine(MinecraftMods, f), f);
        }

        /// <summary>Un .jar fuera de los perfiles, como el que el usuario suelta en la lista.</summary>
        public static string Jar(string name)
        {
            var path = Path.Combine(Drop, name);
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// Sorted by name because Directory.GetFiles gives no fixed order.
        /// </summary>
        public static string[] Files(string dir) =>
            Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray()!;
    }
}
