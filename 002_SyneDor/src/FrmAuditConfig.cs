/*
 * Edits the "Audit" settings in a dialog and can start an audit-log cleanup. On Load, values are
 * read from Program.Configuration into two bound lists, two check boxes and two number boxes. Save
 * merges those values into the settings.json under RootDataPath and keeps the file's other keys.
 * The file path is computed during Load and kept for Save. The cleanup button sends the number
 * boxes' current values, saved or not, to AuditCleanupClient.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyneDor.Classes;

namespace SyneDor
{
    public class FrmAuditConfig : Form
    {
        /// <summary>
        /// Each grid's one column binds to the Value property through DataPropertyName, so each
        /// list entry is wrapped in this row type.
        /// </summary>
        private class AuditValueRow
        {
            public string Value { get; set; } = string.Empty;
        }

        /// <summary>
        /// A BindingList makes the rows added and removed by the Agregar and Quitar handlers show
        /// up in the grid at once, with no rebinding.
        /// </summary>
        private readonly BindingList<AuditValueRow> _ignorePaths = new();
        private readonly BindingList<AuditValueRow> _ignoreUserAgents = new();
        /// <summary>
        /// Set by LoadSettings and read by btnSave_Click, so Save writes wherever Load pointed.
        /// </summary>
        private string _settingsFile = string.Empty;

        public FrmAuditConfig()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it configures the grid instances created
            // there.
            SetupGrids();
        }

        private void SetupGrids()
        {
            // Rows are added with the "Agregar" buttons; without the grids' own new-row line, which makes Mono's
            // DataGridView fail as soon as the first bound row is added.
            dgvPaths.AllowUserToAddRows = false;
            dgvUserAgents.AllowUserToAddRows = false;

            // Paths Grid
            dgvPaths.AutoGenerateColumns = false;
            // AutoGenerateColumns is off, so this is the only column shown.
            dgvPaths.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = "Value",
                HeaderText = "Ruta (Path)",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
            // Binding happens after the column exists so that Value maps onto it.
            dgvPaths.DataSource = _ignorePaths;

            // User Agents Grid
            dgvUserAgents.AutoGenerateColumns = false;
            dgvUserAgents.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = "Value",
                HeaderText = "User Agent",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
            dgvUserAgents.DataSource = _ignoreUserAgents;
        }

        private void FrmAuditConfig_Load(object sender, EventArgs e)
        {
            try
            {
                // If loading fails partway, the message box appears and the form stays open with
                // whatever was filled in before the failure.
                LoadSettings();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar configuración: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void LoadSettings()
        {
            // The path is resolved first so the label shows the target file even if a later read
            // throws.
            _settingsFile = GetSettingsFilePath();
            lblPath.Text = _settingsFile;

            var config = Program.Configuration;
            var auditSection = config.GetSection("Audit");

            // Load Paths
            _ignorePaths.Clear();
            var pathsSection = auditSection.GetSection("IgnorePaths");
            // An array in configuration appears as children keyed "0", "1" and so on. A nested
            // object has a null Value and is skipped by the blank check.
            foreach (var path in pathsSection.GetChildren().Select(x => x.Value))
            {
                if (!string.IsNullOrWhiteSpace(path))
                    _ignorePaths.Add(new AuditValueRow { Value = path });
            }

            // Load User Agents
            _ignoreUserAgents.Clear();
            var agentsSection = auditSection.GetSection("IgnoreUserAgents");
            foreach (var agent in agentsSection.GetChildren().Select(x => x.Value))
            {
                if (!string.IsNullOrWhiteSpace(agent))
                    _ignoreUserAgents.Add(new AuditValueRow { Value = agent });
            }

            // Load Flags
            chkIgnoreRoot.Checked = auditSection.GetValue<bool>("IgnoreRootPath", true);
            chkIgnoreHead.Checked = auditSection.GetValue<bool>("IgnoreHead", true);
            // Assigning a NumericUpDown value outside its range throws, so the value is clamped
            // first. With a range of 0 to 3650, a stored 5000 becomes 3650 and -3 becomes 0. A
            // value that doesn't convert to int throws and reaches the Load handler's message box.
            nudDaysToKeep.Value = Math.Min(Math.Max(auditSection.GetValue<int>("DaysToKeep", 1), (int)nudDaysToKeep.Minimum), (int)nudDaysToKeep.Maximum);
            // Same clamp for a range of 1 to 1440: a stored 0 becomes 1 and 2000 becomes 1440.
            nudCleanupTimeoutMinutes.Value = Math.Min(Math.Max(
                auditSection.GetValue<int>("CleanupTimeoutMinutes", 30),
                (int)nudCleanupTimeoutMinutes.Minimum),
                (int)nudCleanupTimeoutMinutes.Maximum);
        }

        private string GetSettingsFilePath()
        {
            // Gives rootDataPath\data\settings.json, using the fixed default root when
            // RootDataPath isn't configured.
            var rootDataPath = Program.Configuration["RootDataPath"] ?? @"C:\SybeDex\WebApi_Cloud_Pdv\";
            var dataPath = Path.Combine(rootDataPath, "data");
            return Path.Combine(dataPath, "settings.json");
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Commits any cell still being edited into its bound row, so the text being typed
                // is included in the save.
                dgvPaths.EndEdit();
                dgvUserAgents.EndEdit();

                // 1. Leer archivo actual
                JObject configObj;
                // A missing file starts from an empty object. Invalid JSON throws in Parse,
                // reaches the message box, and nothing is written.
                if (File.Exists(_settingsFile))
                {
                    var json = File.ReadAllText(_settingsFile);
                    configObj = JObject.Parse(json);
                }
                else
                {
                    configObj = new JObject();
                }

                // 2. Asegurar sección Audit
                if (configObj["Audit"] is not JObject auditObj)
                {
                    // Runs when "Audit" is absent or isn't an object, such as an array or string,
                    // so that older value is replaced.
                    auditObj = new JObject();
                    configObj["Audit"] = auditObj;
                }

                // 3. Actualizar valores
                // Paths
                var pathsList = _ignorePaths.Where(x => !string.IsNullOrWhiteSpace(x.Value)).Select(x => x.Value.Trim()).Distinct().ToList();
                // Blank rows are dropped, values are trimmed, and duplicates are removed after
                // trimming with a case-sensitive match. For example, " /api ", "/api" and ""
                // become ["/api"].
                auditObj["IgnorePaths"] = JArray.FromObject(pathsList);

                // User Agents
                var agentsList = _ignoreUserAgents.Where(x => !string.IsNullOrWhiteSpace(x.Value)).Select(x => x.Value.Trim()).Distinct().ToList();
                auditObj["IgnoreUserAgents"] = JArray.FromObject(agentsList);

                // Flags
                auditObj["IgnoreRootPath"] = chkIgnoreRoot.Checked;
                auditObj["IgnoreHead"] = chkIgnoreHead.Checked;
                // The two numbers are written as strings while the flags stay booleans. GetValue
                // converts both kinds back on the next load.
                auditObj["DaysToKeep"] = ((int)nudDaysToKeep.Value).ToString();
                auditObj["CleanupTimeoutMinutes"] = ((int)nudCleanupTimeoutMinutes.Value).ToString();

                // 4. Guardar
                Directory.CreateDirectory(Path.GetDirectoryName(_settingsFile)!);
                // The whole parsed object is rewritten, so keys outside the fields set above are
                // kept.
                File.WriteAllText(_settingsFile, JsonConvert.SerializeObject(configObj, Formatting.Indented));

                MessageBox.Show("Configuración de auditoría guardada con éxito.", "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Setting OK before closing lets a caller using ShowDialog tell a save from a
                // plain close.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al guardar: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnAddPath_Click(object sender, EventArgs e)
        {
            // New path rows start as "/" and agent rows start empty. Agent rows left blank are
            // dropped at save.
            _ignorePaths.Add(new AuditValueRow { Value = "/" });
        }

        private void btnRemovePath_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid has no rows, and the pattern match skips it.
            if (dgvPaths.CurrentRow?.DataBoundItem is AuditValueRow row)
            {
                // Removing the bound item from the BindingList also removes the grid row.
                _ignorePaths.Remove(row);
            }
        }

        private void btnAddAgent_Click(object sender, EventArgs e)
        {
            _ignoreUserAgents.Add(new AuditValueRow { Value = "" });
        }

        private void btnRemoveAgent_Click(object sender, EventArgs e)
        {
            if (dgvUserAgents.CurrentRow?.DataBoundItem is AuditValueRow row)
            {
                _ignoreUserAgents.Remove(row);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes without setting DialogResult, and unsaved grid edits are discarded.
            Close();
        }

        /// <summary>
        /// The handler is async void, so the outer try keeps exceptions from reaching the message
        /// loop.
        /// </summary>
        private async void btnCleanup_Click(object sender, EventArgs e)
        {
            try
            {
                // Reads the controls rather than the saved file, so edited but unsaved values take
                // effect here.
                int daysToKeep = (int)nudDaysToKeep.Value;
                int cleanupTimeoutMinutes = (int)nudCleanupTimeoutMinutes.Value;

                // A value of 0 days selects the message about deleting all logs that match ignored
                // paths.
                var message = daysToKeep == 0
                    ? $"Se van a eliminar todos los AuditLogs que coincidan con los paths ignorados. Tiempo máximo de espera: {cleanupTimeoutMinutes} minuto(s). ¿Deseas continuar?"
                    : $"Se van a eliminar los AuditLogs con más de {daysToKeep} día(s), según CreatedAtUtc. Tiempo máximo de espera: {cleanupTimeoutMinutes} minuto(s). ¿Deseas continuar?";

                if (MessageBox.Show(message, "Limpiar AuditLogs", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    return;

                try
                {
                    // Disabling the button during the await blocks a second run from starting. The
                    // finally block restores it on success and on failure.
                    btnCleanup.Enabled = false;
                    this.UseWaitCursor = true;
                    Cursor.Current = Cursors.WaitCursor;

                    // The returned text is shown to the user unchanged.
                    var result = await AuditCleanupClient.RunCleanupAsync(daysToKeep, cleanupTimeoutMinutes);

                    MessageBox.Show(result, "Limpieza de AuditLogs", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception apiEx)
                {
                    MessageBox.Show(apiEx.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    this.UseWaitCursor = false;
                    Cursor.Current = Cursors.Default;
                    btnCleanup.Enabled = true;
                }
            }
            catch { }
        }

        #region Designer Generated Code

        /// <summary>
        /// Stays null in this form, so the check in Dispose skips it.
        /// </summary>
        private IContainer components = null;
        private DataGridView dgvPaths;
        private DataGridView dgvUserAgents;
        private CheckBox chkIgnoreRoot;
        private CheckBox chkIgnoreHead;
        private Button btnSave;
        private Button btnCancel;
        private Label lblPath;
        private GroupBox grpPaths;
        private Button btnRemovePath;
        private Button btnAddPath;
        private GroupBox grpAgents;
        private Button btnRemoveAgent;
        private Button btnAddAgent;
        private Label lblDaysToKeep;
        private NumericUpDown nudDaysToKeep;
        private Button btnCleanup;
        private Label lblCleanupTimeoutMinutes;
        private NumericUpDown nudCleanupTimeoutMinutes;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout, sets the day range to 0–3650 with a default of 1, and sets the
        /// timeout range to 1–1440 with a default of 30. The Load handler is hooked here, which is
        /// what triggers LoadSettings.
        /// </summary>
        private void InitializeComponent()
        {
            dgvPaths = new DataGridView();
            dgvUserAgents = new DataGridView();
            chkIgnoreRoot = new CheckBox();
            chkIgnoreHead = new CheckBox();
            btnSave = new Button();
            btnCancel = new Button();
            lblPath = new Label();
            grpPaths = new GroupBox();
            btnRemovePath = new Button();
            btnAddPath = new Button();
            grpAgents = new GroupBox();
            btnRemoveAgent = new Button();
            btnAddAgent = new Button();
            lblDaysToKeep = new Label();
            nudDaysToKeep = new NumericUpDown();
            btnCleanup = new Button();
            lblCleanupTimeoutMinutes = new Label();
            nudCleanupTimeoutMinutes = new NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)dgvPaths).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dgvUserAgents).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nudDaysToKeep).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nudCleanupTimeoutMinutes).BeginInit();
            grpPaths.SuspendLayout();
            grpAgents.SuspendLayout();
            SuspendLayout();
            // 
            // dgvPaths
            // 
            dgvPaths.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(250, 250, 250);
            dgvPaths.BackgroundColor = Color.White;
            dgvPaths.BorderStyle = BorderStyle.FixedSingle;
            dgvPaths.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            dgvPaths.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            dgvPaths.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(240, 240, 240);
            dgvPaths.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            dgvPaths.ColumnHeadersHeight = 30;
            dgvPaths.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgvPaths.DefaultCellStyle.SelectionBackColor = Color.FromArgb(229, 243, 251);
            dgvPaths.DefaultCellStyle.SelectionForeColor = Color.Black;
            dgvPaths.EnableHeadersVisualStyles = false;
            dgvPaths.GridColor = Color.FromArgb(230, 230, 230);
            dgvPaths.Location = new Point(6, 22);
            dgvPaths.Name = "dgvPaths";
            dgvPaths.RowHeadersVisible = false;
            dgvPaths.RowTemplate.Height = 28;
            dgvPaths.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvPaths.Size = new Size(340, 300);
            dgvPaths.TabIndex = 0;
            // 
            // dgvUserAgents
            // 
            dgvUserAgents.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(250, 250, 250);
            dgvUserAgents.BackgroundColor = Color.White;
            dgvUserAgents.BorderStyle = BorderStyle.FixedSingle;
            dgvUserAgents.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            dgvUserAgents.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            dgvUserAgents.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(240, 240, 240);
            dgvUserAgents.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            dgvUserAgents.ColumnHeadersHeight = 30;
            dgvUserAgents.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgvUserAgents.DefaultCellStyle.SelectionBackColor = Color.FromArgb(229, 243, 251);
            dgvUserAgents.DefaultCellStyle.SelectionForeColor = Color.Black;
            dgvUserAgents.EnableHeadersVisualStyles = false;
            dgvUserAgents.GridColor = Color.FromArgb(230, 230, 230);
            dgvUserAgents.Location = new Point(6, 22);
            dgvUserAgents.Name = "dgvUserAgents";
            dgvUserAgents.RowHeadersVisible = false;
            dgvUserAgents.RowTemplate.Height = 28;
            dgvUserAgents.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvUserAgents.Size = new Size(340, 300);
            dgvUserAgents.TabIndex = 0;
            // 
            // chkIgnoreRoot
            // 
            chkIgnoreRoot.AutoSize = true;
            chkIgnoreRoot.Location = new Point(12, 410);
            chkIgnoreRoot.Name = "chkIgnoreRoot";
            chkIgnoreRoot.Size = new Size(121, 19);
            chkIgnoreRoot.TabIndex = 2;
            chkIgnoreRoot.Text = "Ignorar Path Raíz /";
            chkIgnoreRoot.UseVisualStyleBackColor = true;
            // 
            // chkIgnoreHead
            // 
            chkIgnoreHead.AutoSize = true;
            chkIgnoreHead.Location = new Point(140, 410);
            chkIgnoreHead.Name = "chkIgnoreHead";
            chkIgnoreHead.Size = new Size(142, 19);
            chkIgnoreHead.TabIndex = 3;
            chkIgnoreHead.Text = "Ignorar Método HEAD";
            chkIgnoreHead.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            btnSave.BackColor = Color.FromArgb(0, 122, 204);
            btnSave.FlatStyle = FlatStyle.Flat;
            btnSave.ForeColor = Color.White;
            btnSave.Location = new Point(542, 440);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 35);
            btnSave.TabIndex = 4;
            btnSave.Text = "Guardar";
            btnSave.UseVisualStyleBackColor = false;
            btnSave.Click += btnSave_Click;
            // 
            // btnCancel
            // 
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Location = new Point(648, 440);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(100, 35);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Cerrar";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // lblPath
            // 
            lblPath.AutoSize = true;
            lblPath.Font = new Font("Segoe UI", 8.25F, FontStyle.Italic, GraphicsUnit.Point);
            lblPath.ForeColor = Color.Gray;
            lblPath.Location = new Point(12, 9);
            lblPath.Name = "lblPath";
            lblPath.Size = new Size(73, 13);
            lblPath.TabIndex = 6;
            lblPath.Text = "Archivo: [...]";
            // 
            // grpPaths
            // 
            grpPaths.Controls.Add(btnRemovePath);
            grpPaths.Controls.Add(btnAddPath);
            grpPaths.Controls.Add(dgvPaths);
            grpPaths.Location = new Point(12, 35);
            grpPaths.Name = "grpPaths";
            grpPaths.Size = new Size(352, 365);
            grpPaths.TabIndex = 7;
            grpPaths.TabStop = false;
            grpPaths.Text = "Paths Ignorados";
            // 
            // btnRemovePath
            // 
            btnRemovePath.Location = new Point(87, 330);
            btnRemovePath.Name = "btnRemovePath";
            btnRemovePath.Size = new Size(75, 25);
            btnRemovePath.TabIndex = 2;
            btnRemovePath.Text = "Quitar";
            btnRemovePath.UseVisualStyleBackColor = true;
            btnRemovePath.Click += btnRemovePath_Click;
            // 
            // btnAddPath
            // 
            btnAddPath.Location = new Point(6, 330);
            btnAddPath.Name = "btnAddPath";
            btnAddPath.Size = new Size(75, 25);
            btnAddPath.TabIndex = 1;
            btnAddPath.Text = "Agregar";
            btnAddPath.UseVisualStyleBackColor = true;
            btnAddPath.Click += btnAddPath_Click;
            // 
            // grpAgents
            // 
            grpAgents.Controls.Add(btnRemoveAgent);
            grpAgents.Controls.Add(btnAddAgent);
            grpAgents.Controls.Add(dgvUserAgents);
            grpAgents.Location = new Point(396, 35);
            grpAgents.Name = "grpAgents";
            grpAgents.Size = new Size(352, 365);
            grpAgents.TabIndex = 8;
            grpAgents.TabStop = false;
            grpAgents.Text = "User Agents Ignorados";
            // 
            // btnRemoveAgent
            // 
            btnRemoveAgent.Location = new Point(87, 330);
            btnRemoveAgent.Name = "btnRemoveAgent";
            btnRemoveAgent.Size = new Size(75, 25);
            btnRemoveAgent.TabIndex = 2;
            btnRemoveAgent.Text = "Quitar";
            btnRemoveAgent.UseVisualStyleBackColor = true;
            btnRemoveAgent.Click += btnRemoveAgent_Click;
            // 
            // btnAddAgent
            // 
            btnAddAgent.Location = new Point(6, 330);
            btnAddAgent.Name = "btnAddAgent";
            btnAddAgent.Size = new Size(75, 25);
            btnAddAgent.TabIndex = 1;
            btnAddAgent.Text = "Agregar";
            btnAddAgent.UseVisualStyleBackColor = true;
            btnAddAgent.Click += btnAddAgent_Click;
            // 
            // lblDaysToKeep
            // 
            lblDaysToKeep.AutoSize = true;
            lblDaysToKeep.Location = new Point(310, 411);
            lblDaysToKeep.Name = "lblDaysToKeep";
            lblDaysToKeep.Size = new Size(99, 15);
            lblDaysToKeep.TabIndex = 9;
            lblDaysToKeep.Text = "Días a conservar:";
            // 
            // nudDaysToKeep
            // 
            nudDaysToKeep.Location = new Point(415, 407);
            nudDaysToKeep.Maximum = new decimal(new int[] { 3650, 0, 0, 0 });
            nudDaysToKeep.Name = "nudDaysToKeep";
            nudDaysToKeep.Size = new Size(70, 23);
            nudDaysToKeep.TabIndex = 10;
            nudDaysToKeep.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // btnCleanup
            // 
            btnCleanup.FlatStyle = FlatStyle.Flat;
            btnCleanup.Location = new Point(12, 440);
            btnCleanup.Name = "btnCleanup";
            btnCleanup.Size = new Size(150, 35);
            btnCleanup.TabIndex = 11;
            btnCleanup.Text = "Limpiar AuditLogs";
            btnCleanup.UseVisualStyleBackColor = true;
            btnCleanup.Click += btnCleanup_Click;
            // 
            // lblCleanupTimeoutMinutes
            // 
            lblCleanupTimeoutMinutes.AutoSize = true;
            lblCleanupTimeoutMinutes.Location = new Point(500, 411);
            lblCleanupTimeoutMinutes.Name = "lblCleanupTimeoutMinutes";
            lblCleanupTimeoutMinutes.Size = new Size(93, 15);
            lblCleanupTimeoutMinutes.TabIndex = 12;
            lblCleanupTimeoutMinutes.Text = "Timeout (min):";
            // 
            // nudCleanupTimeoutMinutes
            // 
            nudCleanupTimeoutMinutes.Location = new Point(599, 407);
            nudCleanupTimeoutMinutes.Maximum = new decimal(new int[] { 1440, 0, 0, 0 });
            nudCleanupTimeoutMinutes.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudCleanupTimeoutMinutes.Name = "nudCleanupTimeoutMinutes";
            nudCleanupTimeoutMinutes.Size = new Size(70, 23);
            nudCleanupTimeoutMinutes.TabIndex = 13;
            nudCleanupTimeoutMinutes.Value = new decimal(new int[] { 30, 0, 0, 0 });
            // 
            // FrmAuditConfig
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(250, 250, 250);
            ClientSize = new Size(760, 490);
            Controls.Add(nudCleanupTimeoutMinutes);
            Controls.Add(lblCleanupTimeoutMinutes);
            Controls.Add(btnCleanup);
            Controls.Add(nudDaysToKeep);
            Controls.Add(lblDaysToKeep);
            Controls.Add(grpAgents);
            Controls.Add(grpPaths);
            Controls.Add(lblPath);
            Controls.Add(btnCancel);
            Controls.Add(btnSave);
            Controls.Add(chkIgnoreHead);
            Controls.Add(chkIgnoreRoot);
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmAuditConfig";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Configuración de Auditoría";
            Load += FrmAuditConfig_Load;
            ((System.ComponentModel.ISupportInitialize)dgvPaths).EndInit();
            ((System.ComponentModel.ISupportInitialize)dgvUserAgents).EndInit();
            ((System.ComponentModel.ISupportInitialize)nudDaysToKeep).EndInit();
            ((System.ComponentModel.ISupportInitialize)nudCleanupTimeoutMinutes).EndInit();
            grpPaths.ResumeLayout(false);
            grpAgents.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
