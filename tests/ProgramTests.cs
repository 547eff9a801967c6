/*
 * Drives the real MainForm, tray icon and registry. The first test clicks a profile in the tray
 * menu and checks that the folder, title, tray text, combo box, list and check marks follow. It
 * then checks that a switch failing on an undeletable jar leaves everything on Fabric. The second
 * test covers the Run value.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ModsSync.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void TrayMenu_ListsProfiles_AndSwitchesTheFoldersAndTheWindow()
        {
            TestDirs.Reset("a.jar");
            var mods = new ModsService();
            mods.CreateProfile("Fabric");
            mods.AddMod("Fabric", TestDirs.Jar("sodium.jar"));
            using var tray = new NotifyIcon();
            using var form = new MainForm(mods, tray);
            form.UpdateTrayMenu();

            // OfType drops the separators, so the dictionary maps the text of each item, profiles
            // included, to that item.
            var items = tray.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().ToDictionary(i => i.Text);
            Assert.True(items["Default"].Checked);
            Assert.False(items["Fabric"].Checked);

            items["Fabric"].PerformClick();
            Assert.Equal(new[] { "sodium.jar" }, TestDirs.Files(TestDirs.MinecraftMods));
            Assert.Equal("ModsSync — Fabric", form.Text);
            Assert.Equal("ModsSync — Fabric", tray.Text);
            Assert.Equal("Fabric", Find<ComboBox>(form)!.SelectedItem);
            Assert.Equal("sodium.jar", Find<ListView>(form)!.Items.Cast<ListViewItem>().Single().Text);
            // The menu is queried again instead of through items, so the check holds whether the
            // menu was rebuilt or updated in place.
            Assert.True(tray.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Fabric").Checked);

            // Un .jar que no se puede borrar (como el que el juego tiene abierto) hace fallar el cambio:
            // .minecraft/mods y la ventana siguen en Fabric
            mods.AddMod("Fabric", TestDirs.Jar("iris.jar"));
            var locked = Directory.GetFiles(TestDirs.MinecraftMods).Last();
            Chattr("+i", locked);
            // The finally clears the flag so that a later Reset can delete the folder.
            try
            {
                // A Windows Forms timer ticks on the UI thread even inside a modal loop. It closes
                // the newest open form other than the main window, so an error dialog from the
                // failed switch cannot block the test.
                using var closeError = new Timer { Interval = 100, Enabled = true };
                closeError.Tick += (_, _) => Application.OpenForms.Cast<Form>().LastOrDefault(f => f != form)?.Close();
                Find<ComboBox>(form)!.SelectedItem = "Default";
            }
            finally { Chattr("-i", locked); }
            Assert.Equal(new[] { "iris.jar", "sodium.jar" }, TestDirs.Files(TestDirs.MinecraftMods));
            Assert.Equal("Fabric", Find<ComboBox>(form)!.SelectedItem);
            Assert.Equal("Fabric", mods.ActiveProfile);
        }

        [Fact]
        public void AutoStart_WritesOrRemovesTheRunValue()
        {
            const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            TestDirs.Reset();
            // Right after Reset there is no config.json, and the loaded config is expected to have
            // AutoStart on.
            Program.ApplyAutoStart(Config.Load());
            using (var key = Registry.CurrentUser.OpenSubKey(run))
                Assert.Equal("\"" + Application.ExecutablePath + "\"", key!.GetValue("ModsSync"));

            Directory.CreateDirectory(TestDirs.Data);
            File.WriteAllText(Path.Combine(TestDirs.Data, "config.json"), "{ \"AutoStart\": false }");
            Program.ApplyAutoStart(Config.Load());
            using (var key = Registry.CurrentUser.OpenSubKey(run))
                Assert.Null(key!.GetValue("ModsSync"));
        }

        /// <summary>chattr +i deja un archivo sin poder borrarse, también para root.</summary>
        private static void Chattr(string flag, string path)
        {
            using var chattr = Process.Start("chattr", flag + " \"" + path + "\"");
            chattr.WaitForExit();
            Assert.Equal(0, chattr.ExitCode);
        }

        /// <summary>
        /// Searches depth-first. It returns the control itself if it is a T, otherwise the first
        /// match among its children, or null.
        /// </summary>
        private static T? Find<T>(Control control) where T : Control =>
            control as T ?? control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
    }
}
