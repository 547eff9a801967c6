/*
 * Main window that lists the active profile's .jar mods with their size and modification time. It
 * lets the user switch profiles, drop .jar files in, delete selected mods and open the profile
 * dialog. Each change goes through ModsService, and RefreshModList then rebuilds the title, tray
 * text, combo selection and list from the service's current state. Closing or minimizing hides the
 * window and shows the tray icon rather than exiting. UpdateTrayMenu rebuilds the tray menu after
 * profile changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ModsSync
{
    public class MainForm : Form
    {
        private readonly ModsService _mods;
        private readonly NotifyIcon _trayIcon;
        private ComboBox _profileCombo = null!;
        private ListView _modList = null!;
        private StatusStrip _statusStrip = null!;
        private ToolStripStatusLabel _statusLabel = null!;

        public MainForm(ModsService mods, NotifyIcon trayIcon)
        {
            _mods = mods;
            _trayIcon = trayIcon;
            // The controls must exist before RefreshModList writes to the combo, the list and the
            // status label.
            InitializeComponent();
            RefreshModList();
        }

        private void InitializeComponent()
        {
            Text = "ModsSync — " + _mods.ActiveProfile;
            Size = new System.Drawing.Size(640, 500);
            MinimumSize = new System.Drawing.Size(450, 350);
            StartPosition = FormStartPosition.CenterScreen;

            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                RowCount = 3,
                ColumnCount = 1
            };

            // --- Fila 0: perfil ---
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));

            var profilePanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                Height = 36
            };

            var profileLabel = new Label
            {
                Text = "Perfil activo:",
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Margin = new Padding(0, 8, 4, 0)
            };

            _profileCombo = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 200,
                Margin = new Padding(0, 4, 4, 0)
            };
            _profileCombo.Items.AddRange(_mods.Config.Profiles.ToArray());
            _profileCombo.SelectedItem = _mods.ActiveProfile;
            _profileCombo.SelectedIndexChanged += OnProfileSelected;

            var manageProfilesBtn = new Button
            {
                Text = "Administrar perfiles",
                AutoSize = true,
                Margin = new Padding(0, 4, 4, 0)
            };
            manageProfilesBtn.Click += OnManageProfiles;

            var deleteBtn = new Button
            {
                Text = "Eliminar mod",
                AutoSize = true,
                Margin = new Padding(0, 4, 4, 0),
                Enabled = false
            };
            deleteBtn.Click += (_, _) => DeleteSelectedMods();

            var refreshBtn = new Button
            {
                Text = "Refrescar",
                AutoSize = true,
                Margin = new Padding(0, 4, 0, 0)
            };
            refreshBtn.Click += (_, _) => RefreshModList();

            profilePanel.Controls.AddRange(new Control[]
            {
                profileLabel, _profileCombo, manageProfilesBtn, deleteBtn, refreshBtn
            });
            layout.Controls.Add(profilePanel, 0, 0);

            // --- Fila 1: lista de mods ---
            _modList = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                AllowDrop = true,
                BorderStyle = BorderStyle.FixedSingle
            };
            _modList.Columns.Add("Mod", 320, HorizontalAlignment.Left);
            _modList.Columns.Add("Tamaño", 90, HorizontalAlignment.Right);
            _modList.Columns.Add("Modificado", 140, HorizontalAlignment.Right);

            _modList.DragEnter += OnDragEnter;
            _modList.DragDrop += OnDragDrop;
            _modList.KeyDown += OnModListKeyDown;
            _modList.SelectedIndexChanged += (_, _) => deleteBtn.Enabled = _modList.SelectedItems.Count > 0;

            var contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add(new ToolStripMenuItem("Eliminar", null, (_, _) => DeleteSelectedMods()));
            _modList.ContextMenuStrip = contextMenu;

            layout.Controls.Add(_modList, 0, 1);

            // --- Fila 2: status ---
            _statusStrip = new StatusStrip();
            _statusLabel = new ToolStripStatusLabel("Listo");
            _statusStrip.Items.Add(_statusLabel);
            layout.Controls.Add(_statusStrip, 0, 2);

            Controls.Add(layout);

            Resize += OnResize;
            FormClosing += OnFormClosing;
        }

        public void RefreshModList()
        {
            // The window title and the tray tooltip both follow the active profile, so each
            // refresh keeps them in step after a switch or a rename.
            Text = _trayIcon.Text = "ModsSync — " + _mods.ActiveProfile;
            _profileCombo.SelectedItem = _mods.ActiveProfile;
            _modList.Items.Clear();
            var mods = _mods.GetMods(_mods.ActiveProfile);
            foreach (var mod in mods)
            {
                var fullPath = Path.Combine(_mods.ProfileModsPath(_mods.ActiveProfile), mod);
                // A missing file still gets a row with a blank size and date, and an exception
                // while building a row drops only that row.
                try
                {
                    var info = new FileInfo(fullPath);
                    var item = new ListViewItem(mod);
                    item.SubItems.Add(info.Exists ? FormatSize(info.Length) : "");
                    item.SubItems.Add(info.Exists ? info.LastWriteTime.ToString("yyyy-MM-dd HH:mm") : "");
                    item.Tag = mod;
                    _modList.Items.Add(item);
                }
                catch { }
            }
            _statusLabel.Text = $"{mods.Length} mods — Perfil: {_mods.ActiveProfile}";
        }

        private void OnProfileSelected(object? sender, EventArgs e)
        {
            if (_profileCombo.SelectedItem is not string name) return;
            SelectProfile(name);
        }

        public void SelectProfile(string name)
        {
            // Choosing the current profile does nothing, so setting the combo selection in
            // RefreshModList never starts a second switch.
            if (name == _mods.ActiveProfile) return;
            try
            {
                _mods.SwitchProfile(name);
                RefreshModList();
                UpdateTrayMenu();
            }
            catch (Exception ex)
            {
                // Refreshing after a failure puts the combo back on the profile that is still
                // active, because SwitchProfile changes ActiveProfile only after its copies
                // succeed.
                RefreshModList();
                MessageBox.Show("Error al cambiar perfil: " + ex.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnDragEnter(object? sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect; any other data leaves the effect unset, so the
            // drop is refused.
            if (e.Data?.GetDataPresent(DataFormats.FileDrop) == true)
                e.Effect = DragDropEffects.Copy;
        }

        private void OnDragDrop(object? sender, DragEventArgs e)
        {
            if (e.Data?.GetData(DataFormats.FileDrop) is string[] files)
            {
                int added = 0;
                // Only .jar files are taken, and any file whose AddMod throws is skipped silently;
                // the list is refreshed only if at least one file was copied.
                foreach (var f in files.Where(f => f.EndsWith(".jar", StringComparison.OrdinalIgnoreCase)))
                {
                    try { _mods.AddMod(_mods.ActiveProfile, f); added++; }
                    catch { }
                }
                if (added > 0) RefreshModList();
            }
        }

        private void OnModListKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && _modList.SelectedItems.Count > 0)
                DeleteSelectedMods();
        }

        private void DeleteSelectedMods()
        {
            // Tags hold the bare file name set in RefreshModList, and items without a string tag
            // are ignored.
            var items = _modList.SelectedItems.Cast<ListViewItem>()
                .Select(i => i.Tag as string)
                .Where(s => s != null)
                .ToArray();
            if (items.Length == 0) return;

            var result = MessageBox.Show(
                items.Length == 1
                    ? "¿Eliminar '" + items[0] + "'?"
                    : $"¿Eliminar {items.Length} mods?",
                "Eliminar mods", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                foreach (var mod in items)
                    _mods.RemoveMod(_mods.ActiveProfile, mod!);
                RefreshModList();
            }
        }

        private void OnManageProfiles(object? sender, EventArgs e)
        {
            using var form = new ProfileForm(_mods);
            form.ShowDialog();
            // The dialog may have added, renamed or removed profiles, so the combo items are
            // rebuilt from the config before the refresh reselects the active profile.
            _profileCombo.Items.Clear();
            _profileCombo.Items.AddRange(_mods.Config.Profiles.ToArray());
            RefreshModList();
            UpdateTrayMenu();
        }

        public void UpdateTrayMenu()
        {
            _trayIcon.ContextMenuStrip = Program.BuildTrayMenu(_mods, this, _trayIcon);
        }

        private void OnResize(object? sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                Hide();
                _trayIcon.Visible = true;
            }
        }

        private void OnFormClosing(object? sender, FormClosingEventArgs e)
        {
            // Only a close by the user is cancelled and turned into hiding to the tray; closes for
            // other reasons go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                _trayIcon.Visible = true;
            }
        }

        /// <summary>
        /// Uses binary units with one decimal, so 1536 bytes gives 1.5 KB and 3145728 bytes gives
        /// 3.0 MB.
        /// </summary>
        private static string FormatSize(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
            return $"{bytes / (1024.0 * 1024.0):F1} MB";
        }
    }
}
