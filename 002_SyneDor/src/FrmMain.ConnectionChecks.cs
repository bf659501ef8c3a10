/*
 * Two button handlers each send the stats backend URL and API key from the text boxes to an
 * awaited stats API call: one posts data through PostStatsApiAsync, the other checks the
 * connection through CallStatsApiAsync. Both clear messageError before the call and read it
 * afterwards. While the call runs, they show a wait cursor and a loading form. Afterwards they
 * pass messageError and messageErrorDefault through ValidateErr and show the result in a message
 * box.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace SyneDor
{
    public partial class FrmMain : Form
    {

        private async void BtnPingUrl_ClickAsync(object sender, EventArgs e)
        {
            // Clearing this first keeps a message from an earlier click from being shown again
            // after this call.
            this.messageError = string.Empty;
            this.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
            FrmLoading? fm = null;
            try
            {
                fm = new FrmLoading("Enviando datos a Api de Estadisticas, por favor espere...");
                fm.ShowCenteredOn(this);
                // Update paints the loading form right away, before the awaited call starts.
                fm.Update();
                await this.PostStatsApiAsync(true, this.txbStatsBackendUrl.Text.Trim(), this.txbStatsBackendApikey.Text.Trim());
            }
            finally
            {
                // These steps sit in finally, so the loading form is closed and the cursor
                // restored even when the API call throws.
                fm?.Close();
                fm?.Dispose();
                this.UseWaitCursor = false;
                Cursor.Current = Cursors.Default;
            }
            this.messageError = this.ValidateErr(this.messageError, this.messageErrorDefault);
            if (!String.IsNullOrEmpty(this.messageError))
            {
                // The text before the first '|' is the message and the text after it is the
                // status. For example, "Ok|200" shows "Ok" as information, while "Ok|500" shows it
                // as an error.
                string status = this.messageError.Split('|')[1];
                string message = this.messageError.Split('|')[0];
                if (status == "200")
                {
                    MessageBox.Show(message, "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Follows the same steps as BtnPingUrl_ClickAsync but awaits CallStatsApiAsync and shows a
        /// different loading text.
        /// </summary>
        private async void BtnTestConection_ClickAsync(object? sender, EventArgs e)
        {
            this.messageError = string.Empty;
            this.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;

            FrmLoading? fm = null;
            try
            {
                fm = new FrmLoading("Revisando Conexion a Api de Estadisticas, por favor espere...");
                fm.ShowCenteredOn(this);
                fm.Update();

                await this.CallStatsApiAsync(true, this.txbStatsBackendUrl.Text.Trim(), this.txbStatsBackendApikey.Text.Trim());
            }
            finally
            {
                fm?.Close();
                fm?.Dispose();
                this.UseWaitCursor = false;
                Cursor.Current = Cursors.Default;
            }
            this.messageError = this.ValidateErr(this.messageError, this.messageErrorDefault);
            if (!String.IsNullOrEmpty(this.messageError))
            {
                // As in the handler above, only status "200" gives an information box; any other
                // status gives an error box.
                string status = this.messageError.Split('|')[1];
                string message = this.messageError.Split('|')[0];
                if (status == "200")
                {
                    MessageBox.Show(message, "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
