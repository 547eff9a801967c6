/*
 * Manages named mod profiles, each a folder of .jar files under local app data, and mirrors the
 * active profile into the Minecraft mods folder under roaming app data. The constructor creates
 * the profiles folder and loads Config. On first run it seeds Default from the .jar files already
 * in the game folder. SwitchProfile empties the game folder's .jar files and copies in the
 * target's. AddMod and RemoveMod also touch the game folder when the profile is active. Create,
 * delete and rename keep Config.Profiles and the folders in step and save the config.
 */
using System;
using System.IO;
using System.Linq;

namespace ModsSync
{
    public class ModsService
    {
        private static readonly string AppDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ModsSync");

        private static readonly string ProfilesPath = Path.Combine(AppDataPath, "profiles");
        private static readonly string MinecraftModsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            ".minecraft", "mods");

        public Config Config { get; private set; }
        public string ActiveProfile => Config.ActiveProfile;

        public ModsService()
        {
            Directory.CreateDirectory(ProfilesPath);
            Config = Config.Load();
            MigrateFirstRun();
        }

        private void MigrateFirstRun()
        {
            // A missing Default folder counts as a first run; once that folder exists, later
            // starts never copy from the game folder again.
            var defaultProfileDir = ProfileModsPath("Default");
            if (!Directory.Exists(defaultProfileDir) && Directory.Exists(MinecraftModsPath))
            {
                Directory.CreateDirectory(defaultProfileDir);
                foreach (var f in Directory.GetFiles(MinecraftModsPath, "*.jar"))
                    File.Copy(f, Path.Combine(defaultProfileDir, Path.GetFileName(f)), overwrite: true);
            }
        }

        /// <summary>
        /// The profile name is used as a folder name, so "Vanilla" maps to profiles\Vanilla\mods
        /// under the app data folder.
        /// </summary>
        public string ProfileModsPath(string profile) => Path.Combine(ProfilesPath, profile, "mods");

        public string[] GetMods(string profile)
        {
            var p = ProfileModsPath(profile);
            // A profile without a folder simply has no mods.
            if (!Directory.Exists(p)) return Array.Empty<string>();
            // Returns bare file names in sorted order, which RefreshModList joins back onto the
            // profile path.
            return Directory.GetFiles(p, "*.jar")
                .Select(Path.GetFileName)
                .OrderBy(f => f)
                .ToArray()!;
        }

        /// <summary>
        /// Cambia al perfil indicado. Elimina todos los .jar de .minecraft/mods
        /// y copia los del perfil destino.
        /// </summary>
        public void SwitchProfile(string profile)
        {
            // An unknown name fails here, before any file in the game folder is touched.
            if (!Config.Profiles.Contains(profile))
                throw new ArgumentException($"El perfil '{profile}' no existe");

            try
            {
                // Limpiar mods actuales
                if (Directory.Exists(MinecraftModsPath))
                {
                    // Only .jar files are removed; other files in the game mods folder stay.
                    foreach (var f in Directory.GetFiles(MinecraftModsPath, "*.jar"))
                        File.Delete(f);
                }
                else
                {
                    Directory.CreateDirectory(MinecraftModsPath);
                }
            }
            catch
            {
                // Si falla a medias (p. ej. un .jar bloqueado por el juego), devolver
                // a .minecraft/mods los mods del perfil activo que ya se borraron
                foreach (var mod in GetMods(ActiveProfile))
                {
                    // ActiveProfile is still the old profile at this point, so its mods are
                    // restored, and files that survived the delete are left alone by the existence
                    // check.
                    var dest = Path.Combine(MinecraftModsPath, mod);
                    if (!File.Exists(dest)) File.Copy(Path.Combine(ProfileModsPath(ActiveProfile), mod), dest);
                }
                // Rethrowing lets MainForm show the message and refresh with the unchanged
                // profile.
                throw;
            }

            // Copiar mods del perfil
            var src = ProfileModsPath(profile);
            if (Directory.Exists(src))
            {
                // These copies do not overwrite, and the game folder has just been emptied of .jar
                // files.
                foreach (var f in Directory.GetFiles(src, "*.jar"))
                    File.Copy(f, Path.Combine(MinecraftModsPath, Path.GetFileName(f)));
            }

            // The profile becomes active and is saved only after every copy succeeds, so a failure
            // above leaves the config on the old profile.
            Config.ActiveProfile = profile;
            Config.Save();
        }

        /// <summary>
        /// Copia un mod al perfil. Si el perfil es el activo, también lo copia a .minecraft/mods.
        /// </summary>
        public void AddMod(string profile, string filePath)
        {
            var dir = ProfileModsPath(profile);
            // Creating the folder covers a profile whose folder is missing, and overwrite replaces
            // any mod with the same file name.
            Directory.CreateDirectory(dir);
            var dest = Path.Combine(dir, Path.GetFileName(filePath));
            File.Copy(filePath, dest, overwrite: true);

            if (profile == ActiveProfile)
            {
                var dest2 = Path.Combine(MinecraftModsPath, Path.GetFileName(filePath));
                File.Copy(filePath, dest2, overwrite: true);
            }
        }

        public void RemoveMod(string profile, string fileName)
        {
            var path = Path.Combine(ProfileModsPath(profile), fileName);
            // Missing files are ignored, so removing the same name twice has no effect.
            if (File.Exists(path)) File.Delete(path);

            if (profile == ActiveProfile)
            {
                var path2 = Path.Combine(MinecraftModsPath, fileName);
                if (File.Exists(path2)) File.Delete(path2);
            }
        }

        public void CreateProfile(string name)
        {
            if (Config.Profiles.Contains(name))
                throw new ArgumentException($"El perfil '{name}' ya existe");
            Directory.CreateDirectory(ProfileModsPath(name));
            Config.Profiles.Add(name);
            Config.Save();
        }

        public void DeleteProfile(string name)
        {
            // Only the name "Default" is refused; removing an unknown name leaves the list as it
            // was.
            if (name == "Default")
                throw new InvalidOperationException("No se puede eliminar el perfil Default");
            Config.Profiles.Remove(name);
            var path = ProfileModsPath(name);
            if (Directory.Exists(path)) Directory.Delete(path, recursive: true);

            // If the deleted profile was active, SwitchProfile refills the game folder from the
            // first remaining profile and saves, and the final save covers the other case.
            if (Config.ActiveProfile == name && Config.Profiles.Count > 0)
                SwitchProfile(Config.Profiles[0]);

            Config.Save();
        }

        public void RenameProfile(string oldName, string newName)
        {
            if (!Config.Profiles.Contains(oldName))
                throw new ArgumentException($"El perfil '{oldName}' no existe");
            if (Config.Profiles.Contains(newName))
                throw new ArgumentException($"El nombre '{newName}' ya existe");

            var oldPath = ProfileModsPath(oldName);
            var newPath = ProfileModsPath(newName);
            if (Directory.Exists(oldPath))
            {
                // newPath ends in mods, so its parent, the new profile folder, must exist before
                // the old mods folder is moved into it.
                Directory.CreateDirectory(Path.GetDirectoryName(newPath)!);
                Directory.Move(oldPath, newPath);
            }

            // Replacing the entry in place keeps the profile's position in the list.
            var idx = Config.Profiles.IndexOf(oldName);
            Config.Profiles[idx] = newName;

            if (Config.ActiveProfile == oldName)
                Config.ActiveProfile = newName;

            Config.Save();
        }
    }
}
