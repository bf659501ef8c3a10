/*
 * Sends orders to a web API and reads product data back, showing results in the form's log and
 * text boxes. The send button gathers form state into an order, serializes it, and posts it
 * through OrderPOSTAsync, which returns the body text. The reply is then deserialized and its
 * status controls whether sending stays enabled. The grab button logs a GET from the getplus
 * endpoint. FetchData is a reusable GET helper that hands the body to a callback. Both request
 * paths read the server address and API key from SubsVars and call GetValidationTokens first.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;

namespace TestOrdersAPIv1
{
    public partial class FrmMain
    {
        /// <summary>
        /// Returns the response body whatever the HTTP status, so error bodies come back as text
        /// too. Exceptions become "HTTP Request Error: ..." or "Error: ..." strings, so callers
        /// always get a string and never an exception.
        /// </summary>
        private async Task<string> OrderPOSTAsync(string Data)
        {
            string result;

            try
            {
                GetValidationTokens();

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(string.Format("{0}{1}", SubsVars.mStrWebApiSvr, "/orders"));
                    client.Timeout = TimeSpan.FromSeconds(160);
                    client.DefaultRequestHeaders.Accept.Clear();

                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("x-api-key", SubsVars.mApiKey);

                    var content = new StringContent(Data, System.Text.Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(string.Empty, content);

                    result = await response.Content.ReadAsStringAsync();
                }
            }
            catch (HttpRequestException ex)
            {
                result = string.Format("HTTP Request Error: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                result = string.Format("Error: {0}", ex.Message);
            }

            return result;
        }

        private async void ButtonSendClick(object sender, EventArgs e)
        {
            SubsVars.SaveSettingsDat();

            ord = new OrdenarNota()
            {
                Change = decCambio,
                Client = lstCliente,
                Credits = decCreditos,
                Tax = decTotIva,
                Order = strNota,
                Payments = lstPagosOrden,
                Plus = lstPlusOrden,
                OpenStatus = Conversions.ToString(intStaAbi),
                SubTotal = decTotSub,
                SalesType = intTpoVta.ToString(),
                PaymentTransactionId = strFolioPayment,
                Production = ChkProd.Checked,
                RouteProducts = ChkRouting.Checked,
                OrderType = CboOrderType.Text
            };

            if (!string.IsNullOrWhiteSpace(TxbComment.Text))
            {
                // Only the presence of text in TxbComment is checked here; the value sent is the
                // orderComment field, not the text box contents.
                ord.OrderComments = orderComment;
            }

            if (ChkMes.Checked && Operators.CompareString(strAbre, string.Empty, false) != 0)
            {
                ord.Server = strAbre;
            }

            if (ChkCaj.Checked && Operators.CompareString(strCajero, string.Empty, false) != 0)
            {
                ord.Cashier = strCajero;
            }

            // Web order types run after the server and cashier steps above, so they override them:
            // credits and change become 0 and cashier and payment id become null, even when ChkCaj
            // is checked.
            if (Operators.CompareString(CboOrderType.Text, "ORDEN WEB LOCAL", false) == 0 | Operators.CompareString(CboOrderType.Text, "ORDEN WEB EN SITIO", false) == 0)
            {
                ord.Credits = 0;
                ord.Change = 0;
                ord.Cashier = null;
                ord.PaymentTransactionId = null;
            }

            // The serialized request is kept in SubsVars so it stays available after the send.
            SubsVars.mStrJsonRequest = JsonConvert.SerializeObject(ord, Newtonsoft.Json.Formatting.Indented).ToString();

            // If the POST fails, the error string is logged and then fails to deserialize, so the
            // catch below logs "Error in POST" as well.
            string response = await OrderPOSTAsync(SubsVars.mStrJsonRequest);
            SubsVars.mStrJsonResponse = response.ToString();
            LstAddText("POST Resultado: ");
            LstAddRangeText(SubsVars.mStrJsonResponse);

            try
            {
                // Deserializa a tipo 'current' un JSON
                OrdenarResponse current;
                object[] args = new object[] { SubsVars.mStrJsonResponse, SubsVars.JSONDecimalSettings };
                object[] array = args;
                bool[] array2 = new bool[] { true, true };
                bool[] array3 = array2;
                // This late-bound call is JsonConvert.DeserializeObject<OrdenarResponse>(json,
                // settings). The copy-back flags let the runtime write the arguments back into
                // args. Because array is args and array3 is array2, the two ifs below copy those
                // values back into the SubsVars fields.
                var obj = NewLateBinding.LateGet(null, typeof(JsonConvert), "DeserializeObject", args, null, new Type[] { typeof(OrdenarResponse) }, array2);
                if (array3[0])
                {
                    SubsVars.mStrJsonResponse = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(array[0]), typeof(string));
                }

                if (array3[1])
                {
                    SubsVars.JSONDecimalSettings = RuntimeHelpers.GetObjectValue(array[1]);
                }

                current = (OrdenarResponse)obj;

                // A status of 200 disables sending so the same order cannot be posted twice. Any
                // other status re-enables it for a retry.
                if (current.Status == Conversions.ToDouble("200"))
                {
                    BtnSend.Enabled = false;
                }
                else
                {
                    BtnSend.Enabled = true;
                }

                TxbCuenta.Text = current.Order;
                TxbFolio.Text = current.Folio;
                // The "r" format gives RFC 1123 text, such as "Tue, 05 Mar 2024 14:30:00 GMT".
                TxbDate.Text = current.Time.ToString("r");
                TxbStatus.Text = Conversions.ToString(current.Status);
            }
            catch (Exception ec)
            {
                LstAddText("Error in POST: " + ec.Message);
            }
        }

        /// <summary>
        /// Errors from the GET are caught here and logged, so the async void handler does not let
        /// them escape to the UI thread.
        /// </summary>
        private async void ButtonGrabClick(object sender, EventArgs e)
        {
            SubsVars.SaveSettingsDat();

            try
            {
                await PostAsync("123");
            }
            catch (Exception ex)
            {
                LstAddText("Error in GET: " + ex.Message);
            }
        }

        private async Task PostAsync(string data)
        {
            GetValidationTokens();

            var client = new HttpClient { BaseAddress = new Uri(SubsVars.mStrWebApiSvr + "/getplus") };

            client.DefaultRequestHeaders.Accept.Clear();

            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            client.Timeout = new TimeSpan(0, 0, 160);

            client.DefaultRequestHeaders.Add("x-api-key", SubsVars.mApiKey);

            string req = "";
            HttpResponseMessage response = await client.GetAsync(req);

            if (response.IsSuccessStatusCode)
            {
                string result = await response.Content.ReadAsStringAsync();

                LstAddRangeText(result);
            }
            else
            {
                // Shows the numeric and named status together, for example "404 NotFound", in a
                // modal box instead of the log.
                Interaction.MsgBox(Conversions.ToString((int)response.StatusCode) + " " + response.StatusCode.ToString(), MsgBoxStyle.ApplicationModal, null);
            }
        }

        /// <summary>
        /// The caller supplies the client, so base address and headers come from it. The body
        /// reaches processAction only on a success status. Failures and exceptions are logged and
        /// never rethrown.
        /// </summary>
        private async Task FetchData(HttpClient client, string address, Action<string> processAction)
        {
            try
            {
                LstAddText($"Leyendo {address}");

                var response = await client.GetAsync(address);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    processAction(content);
                }
                else
                {
                    LstAddText($"Error al leer {address}: {response.StatusCode} {response.ReasonPhrase}");
                }
            }
            catch (Exception ex)
            {
                LstAddText($"Error en {address}: {ex.Message}");
            }
        }
    }
}
