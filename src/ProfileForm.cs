/*
 * Modal dialog that creates, renames and deletes profiles through ModsService and updates its list
 * box after each successful call. Names come from a small text prompt; they are trimmed, and blank
 * ones are ignored. An error from the service is shown in a message box and leaves the list
 * unchanged. MainForm rebuilds its own combo and tray menu once the dialog closes.
 */
using System;
using System.Windows.Forms;

namespace ModsSync
{
    public class ProfileForm : Form
    {
        private readonly ModsService _mods;
        private ListBox _profileList = null!;

        public ProfileForm(ModsService mods)
        {
            _mods = mods;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Text = "Administrar perfiles";
            Size = new System.Drawing.Size(380, 320);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;

            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                RowCount = 2,
                ColumnCount = 2
            };
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));

            _profileList = new ListBox
            {
                Dock = DockStyle.Fill
            };
            _profileList.Items.AddRange(_mods.Config.Profiles.ToArray());
            _profileList.SelectedItem = _mods.ActiveProfile;
            layout.Controls.Add(_profileList, 0, 0);

            var buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                Padding = new Padding(6, 0, 0, 0)
            };

            var addBtn = new Button { Text = "Nuevo", Width = 100, Height = 26 };
            addBtn.Click += OnAdd;

            var renameBtn = new Button { Text = "Renombrar", Width = 100, Height = 26 };
            renameBtn.Click += OnRename;

            var deleteBtn = new Button { Text = "Eliminar", Width = 100, Height = 26 };
            deleteBtn.Click += OnDelete;

            buttons.Controls.AddRange(new Control[] { addBtn, renameBtn, deleteBtn });
            layout.Controls.Add(buttons, 1, 0);

            var closePanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft
            };
            var closeBtn = new Button { Text = "Cerrar", Width = 90, Height = 26 };
            closeBtn.Click += (_, _) => DialogResult = DialogResult.OK;
            closePanel.Controls.Add(closeBtn);
            layout.Controls.Add(closePanel, 0, 1);
            layout.SetColumnSpan(closePanel, 2);

            Controls.Add(layout);
        }

        private void OnAdd(object? sender, EventArgs e)
        {
            var name = ShowInputDialog("Nuevo perfil", "Nombre del perfil:");
            if (!string.IsNullOrWhiteSpace(name))
            {
                try
                {
                    _mods.CreateProfile(name.Trim());
                    // The trimmed name is the one CreateProfile stored, so the list entry matches
                    // the config entry.
                    _profileList.Items.Add(name.Trim());
                    _profileList.SelectedItem = name.Trim();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void OnRename(object? sender, EventArgs e)
        {
            if (_profileList.SelectedItem is not string old) return;
            var name = ShowInputDialog("Renombrar perfil", "Nuevo nombre:", old);
            // A name equal to the old one after trimming counts as no change, so " Mods " for
            // "Mods" does nothing.
            if (!string.IsNullOrWhiteSpace(name) && name.Trim() != old)
            {
                try
                {
                    _mods.RenameProfile(old, name.Trim());
                    // Replacing at the same index keeps the list in the same order as
                    // Config.Profiles, which RenameProfile also updates in place.
                    var idx = _profileList.Items.IndexOf(old);
                    _profileList.Items[idx] = name.Trim();
                    _profileList.SelectedItem = name.Trim();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void OnDelete(object? sender, EventArgs e)
        {
            // "Default" is skipped here without a prompt, and ModsService refuses it as well.
            if (_profileList.SelectedItem is not string name || name == "Default") return;
            var result = MessageBox.Show(
                $"¿Eliminar el perfil '{name}'?",
                "Eliminar perfil", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                try
                {
                    _mods.DeleteProfile(name);
                    _profileList.Items.Remove(name);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private static string? ShowInputDialog(string title, string prompt, string? defaultValue = null)
        {
            using var form = new Form
            {
                Text = title,
                Size = new System.Drawing.Size(360, 150),
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false
            };
            var label = new Label { Text = prompt, Left = 12, Top = 12, Width = 320 };
            var textBox = new TextBox { Left = 12, Top = 36, Width = 320, Text = defaultValue ?? "" };
            var okButton = new Button { Text = "OK", Left = 160, Top = 72, Width = 80, DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Cancelar", Left = 250, Top = 72, Width = 80, DialogResult = DialogResult.Cancel };
            form.Controls.AddRange(new Control[] { label, textBox, okButton, cancelButton });
            form.AcceptButton = okButton;
            form.CancelButton = cancelButton;
            // Cancelling or closing the prompt returns null, which the callers treat like a blank
            // name.
            return form.ShowDialog() == DialogResult.OK ? textBox.Text : null;
        }
    }
}
