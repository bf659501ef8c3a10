/*
 * Fetches local orders from the web API and either shows them in the grid or returns their raw
 * JSON. TestOrd checks the tokens, sends a GET with the API key header, and stores the response
 * text in SubsVars.mStrLstOrdLocJSON. It then turns the text into a DataTable with a derived Prod
 * column, indexes it, and binds it to DgvLocalOrd through bsData. GetLocalOrdersAsync and
 * ShowLocalOrderAsync reset their SubsVars JSON field first and return it, so a failed call hands
 * back an empty string. Progress and errors go to LstAddText rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace TestOrdersAPIv1
{
    public partial class FrmMain : global::System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs as async void, so callers cannot await it or see its exceptions. Every failure is
        /// caught below and reported through LstAddText. Nothing runs unless GetValidationTokens
        /// returns true.
        /// </summary>
        private async void TestOrd()
        {
            try
            {
                if (GetValidationTokens())
                {
                    LstAddText("Leyendo Ordenes Locales");
                    using (HttpClient client = new HttpClient())
                    {
                        // BaseAddress is the full endpoint, and GetAsync(string.Empty) below
                        // requests exactly this URL.
                        client.BaseAddress = new Uri(SubsVars.mStrWebApiSvr + "/orders/localorders");
                        // A timeout surfaces as TaskCanceledException, not HttpRequestException,
                        // so it skips the inner catch and lands in the outer general catch.
                        client.Timeout = System.TimeSpan.FromSeconds(160L);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("x-api-key", SubsVars.mApiKey);

                        // ServicePointManager settings are static and apply to the whole process,
                        // not only this client. They stay in force for later calls such as
                        // GetLocalOrdersAsync, which does not set them itself.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.DefaultConnectionLimit = 9999;
                        // The callback accepts a server certificate only when SslPolicyErrors is
                        // None, and it replaces any callback set earlier in the process.
                        ServicePointManager.ServerCertificateValidationCallback = (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                        try
                        {
                            // -----===== AQUI ES EL INTERCAMBIO DE MENSAJES
                            var response = await client.GetAsync(string.Empty);
                            if (response.IsSuccessStatusCode)
                            {
                                string jsonString = await response.Content.ReadAsStringAsync();

                                // The raw text is stored before deserializing, so it stays
                                // available even if the conversion below throws.
                                SubsVars.mStrLstOrdLocJSON = jsonString;
                                // This is a late-bound call to
                                // JsonConvert.DeserializeObject<List<LocalOrder>>(jsonString,
                                // SubsVars.JSONDecimalSettingsIndented); the type array supplies
                                // the generic argument. A body that does not match a JSON array of
                                // orders throws and is reported by the general catch.
                                System.Collections.Generic.List<LocalOrder> lstLocalOrders = (System.Collections.Generic.List<LocalOrder>)NewLateBinding.LateGet(null, typeof(Newtonsoft.Json.JsonConvert), "DeserializeObject", new object[] { jsonString, SubsVars.JSONDecimalSettingsIndented }, null, new System.Type[] { typeof(System.Collections.Generic.List<LocalOrder>) }, new bool[] { true, true });

                                // Mostramos las ordenes locales
                                dtLocalOrd = SubsVars.ListOf_To_Datatable<LocalOrder>(lstLocalOrders);

                                // Add a new column to the DataTable
                                dtLocalOrd.Columns.Add("Prod", System.Type.GetType("System.Int32"));

                                // Loop through each record in the DataTable and set the value for the new column
                                foreach (DataRow row in dtLocalOrd.Rows)
                                {
                                    // This is a VB-style object comparison with a binary text
                                    // compare. A row whose Production is true gets Prod 1 and
                                    // every other row gets 0; for example, true gives 1 and false
                                    // gives 0.
                                    if (Operators.ConditionalCompareObjectEqual(row["Production"], true, false))
                                    {
                                        row["Prod"] = 1;
                                    }
                                    else
                                    {
                                        row["Prod"] = 0;
                                    }
                                }
                                // The index is rebuilt only after Prod is filled, so it covers the
                                // final table. BuildIndex receives 0 as its second argument.
                                idxLocalOrd = BuildIndex(dtLocalOrd, 0);

                                // These are shared lists, cleared first so names from an earlier
                                // load are not added a second time.
                                SubsVars.listVisible.Clear();
                                SubsVars.listN2.Clear();
                                SubsVars.listRight.Clear();
                                SubsVars.listVisible.Add("order");
                                SubsVars.listVisible.Add("folio");
                                SubsVars.listVisible.Add("total");
                                SubsVars.listVisible.Add("time");
                                SubsVars.listVisible.Add("orderstatus");
                                SubsVars.listVisible.Add("orderstatusdescription");
                                SubsVars.listVisible.Add("server");
                                SubsVars.listVisible.Add("acceptedtime");
                                SubsVars.listVisible.Add("prod");
                                SubsVars.listVisible.Add("OrderData");
                                SubsVars.listN2.Add("total");
                                SubsVars.listRight.Add("total");

                                // Setting the DataSource to null first detaches the old table, so
                                // the grid rebinds to the new table's columns instead of keeping
                                // the previous layout.
                                bsData.DataSource = null;
                                bsData.DataSource = dtLocalOrd;
                                DgvLocalOrd.DataSource = null;
                                // FormatoDgv runs once while the grid is unbound and again after
                                // binding, so its settings are applied to the newly created
                                // columns as well.
                                SubsVars.FormatoDgv(DgvLocalOrd, System.Drawing.Color.GreenYellow, 0, true);
                                DgvLocalOrd.DataSource = bsData;
                                SubsVars.FormatoDgv(DgvLocalOrd, System.Drawing.Color.GreenYellow, 0, true);
                                // The label shows the BindingSource row count. The log line below
                                // uses the deserialized list count instead.
                                LblCount.Text = Conversions.ToString(bsData.Count);
                                LstAddText(string.Format("Se Recibieron {0} Ordenes Locales!!", lstLocalOrders.Count));
                            }
                            else
                            {
                                // On a non-success status the grid and the previous table are left
                                // unchanged.
                                LstAddText(string.Format("Error al leer Ordenes Locales: {0} {1}", response.StatusCode, response.ReasonPhrase));
                            }
                        }

                        catch (HttpRequestException ex)
                        {
                            // Only request-level failures are caught here; other exceptions fall
                            // through to the outer handlers.
                            LstAddText(string.Format("Error en solicitud HTTP: {0}", ex.Message));
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // The response body is read only when the exception carries a response whose
                // ContentLength is not zero.
                if (ex.Response is not null)
                {
                    // Si hay una respuesta, procesarla
                    if (ex.Response.ContentLength != 0L)
                    {
                        using (var responseStream = ex.Response.GetResponseStream())
                        using (var sr = new System.IO.StreamReader(responseStream))
                        {
                            LstAddText(string.Format("WebException: {0}", ex.Message));
                            LstAddText(string.Format("Estado: {0}", ex.Status));
                            LstAddText(sr.ReadToEnd());
                        }
                    }
                }

                // BtnAdd is disabled on every WebException, whether or not a body was read.
                BtnAdd.Enabled = false;
            }
            catch (Exception ex)
            {
                // This catches everything else, including timeouts, token-check failures and JSON
                // conversion errors.
                LstAddText(string.Format("Error General: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns the raw JSON of the local-order list, or an empty string when tokens are not
        /// valid, the request fails, or any exception is caught.
        /// </summary>
        public async Task<string> GetLocalOrdersAsync()
        {
            // Clearing the field first is what makes every failure path return an empty string.
            SubsVars.mStrLstOrdLocJSON = string.Empty;
            try
            {
                if (GetValidationTokens())
                {
                    LstAddText("Leyendo Ordenes Locales");
                    // Unlike TestOrd, this method does not deserialize the body or touch the grid;
                    // it only captures the text.
                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(SubsVars.mStrWebApiSvr + "/orders/localorders");
                        client.Timeout = System.TimeSpan.FromSeconds(160L);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("x-api-key", SubsVars.mApiKey);

                        // An HttpRequestException or a timeout here goes straight to the general
                        // catch, which leaves the field empty.
                        var response = await client.GetAsync(string.Empty);
                        if (response.IsSuccessStatusCode)
                        {
                            // The field is set only on a success status, so the return value below
                            // is either this body or the empty string from the start.
                            SubsVars.mStrLstOrdLocJSON = await response.Content.ReadAsStringAsync();
                        }
                        else
                        {
                            LstAddText(string.Format("Error al leer Ordenes Locales: {0} {1}", response.StatusCode, response.ReasonPhrase));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LstAddText(string.Format("Error General: {0}", ex.Message));
            }

            return SubsVars.mStrLstOrdLocJSON;
        }

        /// <summary>
        /// This async void handler uses the form's uniqueId field as the order id and discards the
        /// returned JSON.
        /// </summary>
        private async void ShowLocalOrder_Click(object sender, EventArgs e)
        {
            // Any failure is already logged inside ShowLocalOrderAsync, so nothing is caught here.
            await ShowLocalOrderAsync(uniqueId);
        }

        public async Task<string> ShowLocalOrderAsync(string orderId)
        {
            try
            {
                // Resetting inside the try means any failure below leaves the returned value
                // empty.
                SubsVars.mStrOrdLocJSON = string.Empty;
                if (GetValidationTokens())
                {
                    LstAddText("Leyendo Orden Local " + orderId);
                    using (HttpClient client = new HttpClient())
                    {
                        // The id is appended as-is. For example, orderId "42" requests
                        // SubsVars.mStrWebApiSvr followed by "/orders/localorders/42".
                        client.BaseAddress = new Uri(SubsVars.mStrWebApiSvr + "/orders/localorders/" + orderId);
                        client.Timeout = System.TimeSpan.FromSeconds(160L);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("x-api-key", SubsVars.mApiKey);

                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.DefaultConnectionLimit = 9999;
                        ServicePointManager.ServerCertificateValidationCallback = (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                        try
                        {
                            // -----===== AQUI ES EL INTERCAMBIO DE MENSAJES
                            var response = await client.GetAsync(string.Empty);
                            if (response.IsSuccessStatusCode)
                            {
                                string jsonString = await response.Content.ReadAsStringAsync();

                                // The field is filled before the form below opens, so the text is
                                // already in place when it appears.
                                SubsVars.mStrOrdLocJSON = jsonString;
                                // The body is deserialized as a list of LocalOrder, and the list
                                // is used only for its count in the log line below.
                                System.Collections.Generic.List<LocalOrder> lstLocalOrders = (System.Collections.Generic.List<LocalOrder>)NewLateBinding.LateGet(null, typeof(Newtonsoft.Json.JsonConvert), "DeserializeObject", new object[] { jsonString, SubsVars.JSONDecimalSettingsIndented }, null, new System.Type[] { typeof(System.Collections.Generic.List<LocalOrder>) }, new bool[] { true, true });

                                // A new FrmTxb window with argument 8 opens on each successful
                                // read, and it is not kept in a field.
                                new FrmTxb(8).Show();
                                LstAddText(string.Format("Se Recibieron {0} Ordenes Locales!!", lstLocalOrders.Count));
                            }
                            else
                            {
                                // On failure the field stays empty from the reset above, and no
                                // window opens.
                                LstAddText(string.Format("Error al leer Orden Local: {0} {1}", response.StatusCode, response.ReasonPhrase));
                            }
                        }

                        catch (HttpRequestException ex)
                        {
                            LstAddText(string.Format("Error en solicitud HTTP: {0}", ex.Message));
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response is not null)
                {
                    // Si hay una respuesta, procesarla
                    if (ex.Response.ContentLength != 0L)
                    {
                        using (var responseStream = ex.Response.GetResponseStream())
                        using (var sr = new System.IO.StreamReader(responseStream))
                        {
                            LstAddText(string.Format("WebException: {0}", ex.Message));
                            LstAddText(string.Format("Estado: {0}", ex.Status));
                            LstAddText(sr.ReadToEnd());
                        }
                    }
                }

                // BtnAdd is disabled here just as in TestOrd, even though this method only reads a
                // single order.
                BtnAdd.Enabled = false;
            }
            catch (Exception ex)
            {
                LstAddText(string.Format("Error General: {0}", ex.Message));
            }

            // The caller receives the response body on success and an empty string on any error or
            // when token validation fails.
            return SubsVars.mStrOrdLocJSON;
        }
    }
}
