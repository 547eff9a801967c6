/*
 * Runs ModsSync as a tray application. It creates the ModsService, brings the per-user Run
 * registry value in line with the loaded config, then builds the tray icon and main form and runs
 * the form's message loop. BuildTrayMenu makes a context menu whose profile items call back into
 * the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ModsSync
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var mods = new ModsService();
            // Runs at each launch, so the Run value follows the current config and the current
            // executable path.
            ApplyAutoStart(mods.Config);

            using var trayIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Visible = true
            };
            var form = new MainForm(mods, trayIcon);
            trayIcon.DoubleClick += (_, _) => ShowWindow(form);
            form.UpdateTrayMenu();
            Application.Run(form);
        }

        /// <summary>
        /// Registra (o quita) el programa en el inicio de sesión del usuario según Config.AutoStart.
        /// </summary>
        public static void ApplyAutoStart(Config config)
        {
            using var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
            // The path is quoted so that a path with spaces is read as one command. The removal
            // passes throwOnMissingValue false, so turning auto-start off when no value exists
            // does nothing.
            if (config.AutoStart)
                key.SetValue("ModsSync", "\"" + Application.ExecutablePath + "\"");
            else
                key.DeleteValue("ModsSync", throwOnMissingValue: false);
        }

        public static ContextMenuStrip BuildTrayMenu(ModsService mods, MainForm form, NotifyIcon trayIcon)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add(new ToolStripMenuItem("Abrir ModsSync", null, (_, _) => ShowWindow(form)));
            menu.Items.Add(new ToolStripSeparator());

            foreach (var profile in mods.Config.Profiles)
            {
                var item = new ToolStripMenuItem(profile) { Checked = profile == mods.ActiveProfile };
                // Each foreach iteration has its own profile variable, so every item selects its
                // own profile and not the last one.
                item.Click += (_, _) => form.SelectProfile(profile);
                menu.Items.Add(item);
            }

            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem("Salir", null, (_, _) =>
            {
                trayIcon.Visible = false;
                Application.Exit();
            }));
            return menu;
        }

        private static void ShowWindow(MainForm form)
        {
            form.Show();
            // Show alone leaves a minimized window minimized; setting Normal restores it, and
            // Activate brings it to the front.
            form.WindowState = FormWindowState.Normal;
            form.Activate();
        }
    }
}
