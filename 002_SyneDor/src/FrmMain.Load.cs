/*
 * Handles the main form's startup and two long-running operations, creating a SQL user and
 * deleting old BDPdv_Ventas rows. Each one clears the shared messageError field, shows a
 * FrmLoading dialog and a wait cursor, awaits the work, and then tears the dialog down in a
 * finally block. After that it reports messageError. The two operations split it as "message|code"
 * and show code "200" as information and anything else as an error, while the load handler shows
 * the text unchanged. GetOrCreateObject is a separate helper for building nested JSON.
 */
using Microsoft.Data.SqlClient;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyneDor.Classes;
using SyneDor.Sql;
using SyneDor.utils;
using System;
using System.Drawing;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SyneDor
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// One static instance shared by every FrmMain.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Walks path from root and adds an empty JObject for each missing key, so path ("a","b")
        /// on {} leaves {"a":{"b":{}}} and returns the inner object. An empty path returns root,
        /// and a key that already holds a non-object value makes the cast throw.
        /// </summary>
        internal static JObject GetOrCreateObject(JObject root, params string[] path)
        {
            JObject current = root;
            foreach (var p in path)
            {
                if (current[p] == null)
                    current[p] = new JObject();
                current = (JObject)current[p]!;
            }
            return current;
        }

        private async Task CreateSqlUserAsync(string username, string password)
        {
            // Cleared first so that any text found after the await was set during this operation
            // and is not left over from an earlier one.
            messageError = string.Empty;
            UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
            FrmLoading loading = null;
            try
            {
                loading = new FrmLoading("Creando usuario en Instancia SQL, por favor espere...");
                // Update forces the dialog to paint before the await gives control back to the
                // message loop.
                loading.ShowCenteredOn(this);
                loading.Update();
                await CallSqlUserCreationAsync(username, password);
            }
            finally
            {
                // Runs even if the awaited call throws. In that case the exception propagates and
                // the message step below is skipped.
                loading?.Close();
                loading?.Dispose();
                UseWaitCursor = false;
                Cursor.Current = Cursors.Default;
            }

            if (!string.IsNullOrEmpty(messageError))
            {
                // The text must contain '|', or index 1 throws. For example, "Usuario creado|200"
                // shows "Usuario creado" as information.
                string code = messageError.Split('|')[1];
                string message = messageError.Split('|')[0];
                if (code == "200")
                    MessageBox.Show(message, "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    MessageBox.Show(message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// months is passed unchanged to CallDeleteBdPdvVentasDataAsync. Unlike the user creation,
        /// this dialog lets the user cancel.
        /// </summary>
        private async Task DeleteBdPdvVentasDataAsync(int months)
        {
            messageError = string.Empty;
            UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
            FrmLoading loading = null;
            CancellationTokenSource cts = null;
            try
            {
                cts = new CancellationTokenSource();
                loading = new FrmLoading("Eliminando registros en BDPdv_Ventas, por favor espere...", true);
                // Cancel in the dialog cancels cts, whose token goes to the delete call.
                loading.CancelRequested += (s, e) => cts.Cancel();
                loading.ShowCenteredOn(this);
                loading.Update();
                await CallDeleteBdPdvVentasDataAsync(months, cts.Token);
            }
            catch (OperationCanceledException)
            {
                // Code 499 is used only when nothing was recorded before the cancellation, so an
                // earlier message takes precedence.
                if (string.IsNullOrEmpty(messageError))
                    messageError = "Operación cancelada por el usuario.|499";
            }
            finally
            {
                loading?.Close();
                loading?.Dispose();
                cts?.Dispose();
                UseWaitCursor = false;
                Cursor.Current = Cursors.Default;
            }

            if (!string.IsNullOrEmpty(messageError))
            {
                string code = messageError.Split('|')[1];
                string message = messageError.Split('|')[0];
                if (code == "200")
                    MessageBox.Show(message, "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    MessageBox.Show(message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The outer catch is empty, so any exception ends loading with no message to the user.
        /// </summary>
        private async void FrmMain_Load(object sender, EventArgs e)
        {
            try
            {
                ScaleComboBoxes();
                // Reparents chkAssist onto the form at a fixed position and brings it to the
                // front, so it draws above other controls once it is made visible.
                chkAssist.Parent = this;
                chkAssist.Location = new Point(35, 174);
                chkAssist.BringToFront();
                chkAssist.Visible = false;
                chkAssist.BackColor = Color.Transparent;
                tabControl1.SelectedIndexChanged += TabControl1_SelectedIndexChanged;
                dtpOpen.CustomFormat = "HH:mm";
                // CustomFormat "HH:mm" (24-hour time) takes effect only while Format is Custom.
                dtpOpen.Format = DateTimePickerFormat.Custom;
                dtpClose.CustomFormat = "HH:mm";
                dtpClose.Format = DateTimePickerFormat.Custom;
                chkAssist.Checked = false;
                // The assist group starts disabled and its connection values start empty, before
                // the configuration is loaded.
                grpAssist.Enabled = false;
                serverAssistInstance = string.Empty;
                sqlAssistUser = string.Empty;
                sqlAssistPassword = string.Empty;
                sqlAssistDbName = string.Empty;
                UseWaitCursor = true;
                Cursor.Current = Cursors.WaitCursor;
                FrmLoading loading = null;
                try
                {
                    messageError = string.Empty;
                    loading = new FrmLoading("Cargando datos, por favor espere...");
                    loading.ShowCenteredOn(this);
                    loading.Update();
                    // The configuration is loaded synchronously first, then the text boxes are
                    // filled asynchronously.
                    LoadConfiguration();
                    await LoadTextBoxes();
                }
                finally
                {
                    loading?.Close();
                    loading?.Dispose();
                    UseWaitCursor = false;
                    Cursor.Current = Cursors.Default;
                }

                // Unlike the operation results above, this text is shown whole and is not split on
                // '|'.
                if (!string.IsNullOrEmpty(messageError))
                    MessageBox.Show(messageError, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);

                _updateApp = new UpdateApp();
                _serviceManager = new ServiceManager(Microsoft.Extensions.Logging.Abstractions.NullLogger<ServiceManager>.Instance);
                versionData = new BuildVersion().GetBuildVersionData();
                // Only the part of versionData before the first '|' goes into the window title.
                Text = "Configuracion Ordenes en Linea Sierra Pdv v" + versionData.Split('|')[0];
            }
            catch
            {
            }
        }
    }
}
