/*
 * Builds test orders for an orders web API from a Windows form and sends them. AddPlu adds one
 * item, parsed from a comma-separated string, to the dtPlus table and the running totals. AddCta
 * rebuilds the whole order. It can fill dtPlus and dtPagos with random items, extras and payments,
 * then reads those tables back into order lists and serializes one OrdenarNota to JSON in
 * SubsVars.mStrJsonRequest. SendData saves that JSON, zips it, posts it and logs the response.
 * Form fields, the dtPlus, dtPagos and dtSubPlus tables and the decTotSub, decTotIva, decCambio
 * and decCreditos totals are shared between these methods.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TestOrdersAPIv1;

public partial class FrmMain : System.Windows.Forms.Form
{
    /// <summary>
    /// Holds the last outcome message that SendData built from the POST response, which it then
    /// writes to the results list.
    /// </summary>
    private string strError;

    /// <summary>
    /// Appends one timestamped line to LstResults and can be called from any thread.
    /// </summary>
    public void LstAddText(string str)
    {
        // Off the UI thread, the call is queued through BeginInvoke and returns at once, so the
        // line may appear after the caller has moved on.
        if (LstResults.InvokeRequired)
        {
            LstResults.BeginInvoke(new lstAddInvoker(LstAddText), str);
            return;
        }

        // The timestamp has microsecond-style fractions, so lines logged close together stay in
        // order, for example 14:05:09.123456.
        string text = DateTime.Now.ToString("HH:mm:ss.ffffff");
        LstResults.Items.Add(text + " //> " + str);
        // Setting TopIndex to the last index keeps the newest line in view.
        LstResults.TopIndex = LstResults.Items.Count - 1;
    }

    /// <summary>
    /// Logs a multi-line text, such as a JSON body, as one timestamp header line followed by one
    /// list item per CRLF-separated line.
    /// </summary>
    public void LstAddRangeText(string str)
    {
        if (LstResults.InvokeRequired)
        {
            LstResults.BeginInvoke(new lstAddRangeInvoker(LstAddRangeText), str);
            return;
        }

        string text = DateTime.Now.ToString("HH:mm:ss.ffffff");
        LstResults.Items.Add(text + " //>");
        try
        {
            // Splitting on CRLF only means text with bare LF line breaks lands as a single item.
            LstResults.Items.AddRange(str.Split("\r\n"));
            LstResults.TopIndex = LstResults.Items.Count - 1;
        }
        catch (Exception ex)
        {
            // If adding the range fails, the whole text is added as one item with an " Error"
            // suffix instead.
            ProjectData.SetProjectError(ex);
            LstResults.Items.Add(str + " Error");
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Adds one item, described by SubsVars.mStrPluAdd as "plu,price,quantity,mod", to dtPlus, adds
    /// it to the totals and refreshes the summary boxes. For example, "1001,25.50,2,0" gives
    /// subtotal 51.00. Any parse or lookup failure is swallowed silently. In that case mStrPluAdd
    /// is not cleared and nothing is added.
    /// </summary>
    public void AddPlu()
    {
        try
        {
            // The string is split once for each field; fewer than four comma parts throws and
            // lands in the silent catch.
            string strPlu = SubsVars.mStrPluAdd.Split(",")[0];
            decimal decPrecio = Conversions.ToDecimal(SubsVars.mStrPluAdd.Split(",")[1]);
            int intCant = Conversions.ToInteger(SubsVars.mStrPluAdd.Split(",")[2]);
            string strMod = SubsVars.mStrPluAdd.Split(",")[3];
            decimal decSubTotal = decimal.Multiply(intCant, decPrecio);
            // rwPlu is a shared field used as the out target of both dictionary lookups, so after
            // this method it holds the last row found. An item missing from idxPluCat falls back
            // to tax table "0".
            string strTablaIva = idxPluCat.TryGetValue(strPlu, out rwPlu) ? rwPlu["tabla_iva"].ToString() : Conversions.ToString(0);
            int intTablaIva;
            // A blank or null tax table value is treated as table 0 rather than passed to
            // ToInteger, which would throw.
            if (Operators.CompareString(strTablaIva, "", TextCompare: false) == 0 || Operators.CompareString(strTablaIva, null, TextCompare: false) == 0 || Operators.CompareString(strTablaIva, string.Empty, TextCompare: false) == 0)
            {
                intTablaIva = 0;
            }
            else
            {
                intTablaIva = Conversions.ToInteger(strTablaIva);
            }

            // The rate is read from the second column of the idxIVA row. A table with no entry
            // gives a rate of 0.
            decimal decTasaIva = (idxIVA.TryGetValue(Conversions.ToString(intTablaIva), out rwPlu) ? Conversions.ToDecimal(rwPlu[1]) : 0m);
            decimal decIva;
            // With tax-inclusive pricing the item carries no separate tax. Otherwise tax is the
            // subtotal times rate/100, for example 51.00 × 16/100 = 8.16.
            if (bolIvaInc)
            {
                decIva = 0m;
            }
            else
            {
                decIva = decimal.Multiply(decSubTotal, decimal.Divide(decTasaIva, 100m));
            }

            // For a mod item (mod "1") the stored quantity becomes 0. The subtotal was already
            // computed from the parsed quantity and still counts toward the totals.
            if (Operators.CompareString(strMod, "1", TextCompare: false) == 0)
            {
                intCant = 0;
            }

            DataRow dataRow = dtPlus.NewRow();
            dataRow["plu"] = strPlu;
            dataRow["quantity"] = intCant;
            dataRow["unitprice"] = decPrecio;
            dataRow["subtotal"] = decSubTotal;
            dataRow["tax"] = decIva;
            dataRow["taxtable"] = intTablaIva;
            dtPlus.Rows.Add(dataRow);
            decTotSub = decimal.Add(decTotSub, decSubTotal);
            decTotIva = decimal.Add(decTotIva, decIva);
            // The column header is written only before the first item, so strPlus keeps growing
            // across calls until AddCta resets intCountPlus.
            if (intCountPlus == 0)
            {
                strPlus = " 0. PLU   Can  Unitario  Subtotal    Iva\r\n";
            }

            intCountPlus++;
            // Each summary line is numbered, with the number padded to 2 characters and the
            // amounts to 8 characters in N2 format, so columns line up under the header.
            strPlus += (intCountPlus.ToString().PadLeft(2, ' ') ?? "") + ". " + Conversions.ToString(dataRow["plu"]) + "  " + intCant.ToString() + "  " + decPrecio.ToString("N2").PadLeft(8, ' ') + "  " + decSubTotal.ToString("N2").PadLeft(8, ' ') + "  " + decIva.ToString("N2").PadLeft(8, ' ') + "\r\n";
            TxbCuenta.Text = TxbPref.Text + TxbCta.Text;
            TxbPlus.Text = strPlus;
            TxbPagos.Text = strPagos;
            TxbSubTotal.Text = decTotSub.ToString("N2");
            TxbIva.Text = decTotIva.ToString("N2");
            TxbCambio.Text = decCambio.ToString("N2");
            TxbCreditos.Text = decCreditos.ToString("N2");
            // Clearing the input only after success prevents the same item string from being added
            // twice by a repeated call.
            SubsVars.mStrPluAdd = string.Empty;
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// The Add button builds a new order request from the form.
    /// </summary>
    private void BtnAdd_Click(object sender, EventArgs e)
    {
        AddCta();
    }

    /// <summary>
    /// Rebuilds the order request. It saves settings, resets the payment, item and client lists and
    /// generates an account number. When random items are on, it regenerates the items, extras,
    /// payments and totals. It then converts dtPagos and dtPlus into order lists, fills OrdenarNota
    /// from the form and stores its indented JSON in SubsVars.mStrJsonRequest. Any exception is
    /// shown in a message box, and the request buttons stay disabled if the random branch disabled
    /// them.
    /// </summary>
    public void AddCta()
    {
        SubsVars.SaveSettingsDat();
        try
        {
            strPagos = string.Empty;
            lstPagosOrden = new List<PagoOrden>();
            lstPlusOrden = new List<PluOrden>();
            lstCliente = new List<ClienteOrden>();
            ClienteOrden clienteOrden = new ClienteOrden();
            // Client data is attached only when the order type is not "ORDEN ASSIST" and the
            // clients box is checked. Otherwise the client list stays empty.
            if (!Operators.CompareString(CboOrderType.Text, "ORDEN ASSIST", TextCompare: false).Equals(0) && ChkClients.Checked)
            {
                clienteOrden = new ClienteOrden
                {
                    ClientId = TxbClave.Text.Trim(),
                    Name = TxbNombre.Text.Trim(),
                    Address = TxbDomicilio.Text.Trim(),
                    Address2 = TxbColonia.Text.Trim(),
                    City = TxbCiudad.Text.Trim(),
                    ZipCode = TxbCP.Text.Trim(),
                    Email = TxbCorreo.Text.Trim(),
                    Telephone = TxbTel.Text.Trim(),
                    MobilPhone = TxbCel.Text.Trim(),
                    Memo1 = TxbMemo1.Text.Trim(),
                    Memo2 = TxbMemo2.Text.Trim(),
                    Memo3 = TxbMemo3.Text.Trim(),
                    Memo4 = TxbMemo4.Text.Trim()
                };
                lstCliente.Add(clienteOrden);
            }

            // The default account number is zero-padded to six digits, for example 4821 becomes
            // "004821".
            VBMath.Randomize();
            int num = RandomNumberSimple(999999);
            TxbCta.Text = num.ToString().PadLeft(6, '0');
            // Both web order types replace it with RandomNumberSimple(100) + 1, unpadded. The
            // non-short-circuit | evaluates both comparisons.
            if (Operators.CompareString(CboOrderType.Text, "ORDEN WEB LOCAL", TextCompare: false).Equals(0) | Operators.CompareString(CboOrderType.Text, "ORDEN WEB EN SITIO", TextCompare: false).Equals(0))
            {
                num = checked(RandomNumberSimple(100) + 1);
                TxbCta.Text = num.ToString();
            }

            // Random mode resets every total, counter and summary string, and disables sending
            // until the new request is ready.
            if (ChkRandomPlus.Checked)
            {
                bolIvaInc = ChkIvaInc.Checked;
                BtnRequest.Enabled = false;
                BtnSend.Enabled = false;
                SubsVars.mStrJsonResponse = string.Empty;
                decTotSub = 0m;
                decTotIva = 0m;
                decCambio = 0m;
                decCreditos = 0m;
                intCountPlus = 0;
                strPlus = string.Empty;
                strPagos = string.Empty;
                // PrepDataTables replaces dtPlus, dtPagos and dtSubPlus with empty tables, so rows
                // from earlier AddPlu calls are discarded here.
                if (PrepDataTables())
                {
                    int maximum = Convert.ToInt32(NudPlusCount.Value);
                    VBMath.Randomize();
                    num = RandomNumberSimple(maximum);
                    strPlus = " 0. PLU   Can  Unitario  Subtotal    Iva\r\n";
                    // The loop runs while i <= num, so it produces num + 1 items. Skipped rows
                    // decrement i before continue, so the slot is retried until a usable item is
                    // drawn.
                    for (int i = 0; i <= num; i = checked(i + 1))
                    {
                        try
                        {
                            string strComentario = string.Empty;
                            List<SubPluOrder> lstSubPlus = new List<SubPluOrder>();
                            // Each item gets a fresh dtSubPlus table, so its extras never mix with
                            // those of another item.
                            dtSubPlus = new DataTable
                            {
                                TableName = "subplus"
                            };
                            dtSubPlus.Columns.Add("description", Type.GetType("System.String"));
                            dtSubPlus.Columns.Add("subtotal", Type.GetType("System.Decimal"));
                            dtSubPlus.Columns.Add("tax", Type.GetType("System.Decimal"));
                            dtSubPlus.Columns.Add("taxtable", Type.GetType("System.String"));
                            int intRenglon = RandomNumberSimple(dtPlusCat.Rows.Count);
                            // Catalog rows flagged Mod "1" are never picked as random items.
                            if (Operators.ConditionalCompareObjectEqual(dtPlusCat.Rows[intRenglon]["Mod"], "1", TextCompare: false))
                            {
                                i = checked(i - 1);
                                continue;
                            }

                            string strPlu = Conversions.ToString(dtPlusCat.Rows[intRenglon]["id"]);
                            decimal decPrecio = (idxPluCat.TryGetValue(strPlu, out rwPlu) ? Conversions.ToDecimal(rwPlu["precio1"]) : 0m);
                            string strTablaIva = (idxPluCat.TryGetValue(strPlu, out rwPlu) ? rwPlu["tabla_iva"].ToString() : Conversions.ToString(0));
                            // Items with a zero or missing price are also skipped and retried.
                            if (decimal.Compare(decPrecio, 0m) == 0)
                            {
                                i = checked(i - 1);
                                continue;
                            }

                            int intTablaIva = ((Operators.CompareString(strTablaIva, "", TextCompare: false).Equals(0) || Operators.CompareString(strTablaIva, null, TextCompare: false).Equals(0) || Operators.CompareString(strTablaIva, string.Empty, TextCompare: false).Equals(0)) ? 0 : Conversions.ToInteger(strTablaIva));
                            decimal decTasaIva = (idxIVA.TryGetValue(Conversions.ToString(intTablaIva), out rwPlu) ? Conversions.ToDecimal(rwPlu[1]) : 0m);
                            // VB Rnd returns a value in [0, 1), so 5·Rnd()+1 truncated gives a
                            // quantity from 1 to 5. For example, Rnd 0.43 gives 3.15, which
                            // truncates to 3.
                            int intCant = checked((int)Math.Round(Conversion.Int(5f * VBMath.Rnd() + 1f)));
                            decimal decSubTotal = decimal.Multiply(intCant, decPrecio);
                            decimal decIva;
                            if (bolIvaInc)
                            {
                                decIva = 0m;
                            }
                            else
                            {
                                decIva = decimal.Multiply(decSubTotal, decimal.Divide(decTasaIva, 100m));
                            }

                            // A random comment phrase is attached only when RandomNumberSimple(3)
                            // returns 1.
                            if (RandomNumberSimple(3) == 1)
                            {
                                strComentario = GenerarFraseRandom(sustantivos, adjetivos, verbos);
                            }

                            if (RandomNumberSimple(4) == 1)
                            {
                                // The loop runs j from 0 to intExtras, giving intExtras + 1
                                // extras. Each extra is priced by RandomDecimal between 0.00 and
                                // 50.01, scale 2, and taxed at the parent item's rate unless
                                // prices include tax.
                                int intExtras = RandomNumberSimple(5);
                                for (int j = 0; j <= intExtras; j = checked(j + 1))
                                {
                                    decimal decExtra = RandomDecimal(new decimal(0, 0, 0, isNegative: false, 2), new decimal(5001, 0, 0, isNegative: false, 2));
                                    decimal decIvaExtra = ((!bolIvaInc) ? decimal.Multiply(decExtra, decimal.Divide(decTasaIva, 100m)) : 0m);
                                    string strExtra = GenerarFraseRandom(sustantivos, adjetivos, verbos);
                                    DataRow dataRow2 = dtSubPlus.NewRow();
                                    dataRow2["description"] = strExtra;
                                    dataRow2["subtotal"] = decExtra;
                                    dataRow2["tax"] = decIvaExtra;
                                    dataRow2["taxtable"] = intTablaIva;
                                    dtSubPlus.Rows.Add(dataRow2);
                                    // Extras add to the order totals but not to the parent item's
                                    // own subtotal or tax.
                                    decTotSub = decimal.Add(decTotSub, decExtra);
                                    decTotIva = decimal.Add(decTotIva, decIvaExtra);
                                }

                                IEnumerator enumerator = null;
                                try
                                {
                                    // The extras are copied into SubPluOrder objects. The list is
                                    // stored on the item row and read back when lstPlusOrden is
                                    // built.
                                    enumerator = dtSubPlus.Rows.GetEnumerator();
                                    while (enumerator.MoveNext())
                                    {
                                        DataRow dataRow2 = (DataRow)enumerator.Current;
                                        SubPluOrder item = new SubPluOrder
                                        {
                                            Tax = dataRow2.Field<decimal>("tax"),
                                            SubTotal = dataRow2.Field<decimal>("subtotal"),
                                            TaxTable = dataRow2.Field<string>("taxtable"),
                                            Description = dataRow2.Field<string>("description")
                                        };
                                        lstSubPlus.Add(item);
                                    }
                                }
                                finally
                                {
                                    if (enumerator is IDisposable)
                                    {
                                        (enumerator as IDisposable).Dispose();
                                    }
                                }
                            }

                            DataRow dataRow3 = dtPlus.NewRow();
                            dataRow3["plu"] = strPlu;
                            dataRow3["quantity"] = intCant;
                            dataRow3["unitprice"] = decPrecio;
                            dataRow3["subtotal"] = decSubTotal;
                            dataRow3["tax"] = decIva;
                            dataRow3["taxtable"] = intTablaIva;
                            // A blank comment is stored as null rather than as whitespace.
                            dataRow3["comments"] = (string.IsNullOrWhiteSpace(strComentario) ? ((string)null) : strComentario);
                            // The subplus column is typed object so it can carry the
                            // List<SubPluOrder> itself.
                            dataRow3["subplus"] = lstSubPlus;
                            dtPlus.Rows.Add(dataRow3);
                            decTotSub = decimal.Add(decTotSub, decSubTotal);
                            decTotIva = decimal.Add(decTotIva, decIva);
                            // Numbering uses i + 1, so the first random item is 1 under the header
                            // written before the loop.
                            strPlus += checked(i + 1).ToString().PadLeft(2, ' ') + ". " + Conversions.ToString(dataRow3["plu"]) + "  " + intCant.ToString() + "  " + decPrecio.ToString("N2").PadLeft(8, ' ') + "  " + decSubTotal.ToString("N2").PadLeft(8, ' ') + "  " + decIva.ToString("N2").PadLeft(8, ' ') + "\r\n";
                        }
                        catch (Exception ex)
                        {
                            ProjectData.SetProjectError(ex);
                            // A failure on one item is shown and that slot is left empty; the loop
                            // goes on with the next i.
                            Interaction.MsgBox("PLUS: " + ex.Message);
                            ProjectData.ClearProjectError();
                        }
                    }

                    strPagos = string.Empty;
                    // Splits the order total across num11 payments, filling array slots 1..num11
                    // (slot 0 unused). The first num11 - 1 slots get a random amount from 0.01 up
                    // to what is left, and the last slot takes the remainder. For example, a total
                    // of 150.00 with two payments gives 40.00 and then 110.00.
                    int num11 = checked(RandomNumberSimple(2) + 1);
                    decimal[] array = new decimal[checked(num11 + 1)];
                    decimal d13 = decimal.Add(decTotSub, decTotIva);
                    int num12 = checked(num11 - 1);
                    for (int k = 1; k <= num12; k = checked(k + 1))
                    {
                        array[k] = RandomDecimal(new decimal(1, 0, 0, isNegative: false, 2), d13);
                        d13 -= array[k];
                    }

                    array[num11] = d13;
                    // Payment rows are added to dtPagos only when the payments box is checked.
                    // Each row gets a random payment type from dtPagosCat.
                    if (ChkPagos.Checked)
                    {
                        for (int l = 1; l <= num11; l = checked(l + 1))
                        {
                            int num15 = RandomNumberSimple(dtPagosCat.Rows.Count);
                            string text3 = Conversions.ToString(dtPagosCat.Rows[num15]["id"]);
                            DataRow dataRow4 = dtPagos.NewRow();
                            dataRow4["plu"] = text3;
                            dataRow4["unitprice"] = array[l];
                            dtPagos.Rows.Add(dataRow4);
                            strPagos += (l.ToString().PadLeft(2, ' ') ?? "") + ". " + Conversions.ToString(dataRow4["plu"]) + "  " + array[l].ToString("N2").PadLeft(8, ' ') + "\r\n";
                        }

                        decCambio = 0m;
                        decCreditos = decimal.Add(decTotSub, decTotIva);
                    }

                    // Credits equal the order total, subtotal plus tax, whether or not payments
                    // were generated.
                    decCreditos = decimal.Add(decTotSub, decTotIva);
                }

                // When RandomNumberSimple(4) returns something other than 1, the comment is
                // cleared. Otherwise it names a random noun from sustantivos.
                orderComment = ((RandomNumberSimple(4) != 1) ? string.Empty : ("Alergia a " + sustantivos[RandomNumber(sustantivos.Length)]));
                TxbComment.Text = orderComment;
            }

            // The comment box is read back, so a comment typed by hand is used when random mode is
            // off.
            orderComment = TxbComment.Text.Trim();
            IEnumerator enumerator2 = null;
            try
            {
                // Whatever rows dtPagos holds at this point become the order's payment list.
                // Outside random mode these are rows left by earlier setup.
                enumerator2 = dtPagos.Rows.GetEnumerator();
                while (enumerator2.MoveNext())
                {
                    DataRow dataRow4 = (DataRow)enumerator2.Current;
                    PagoOrden item2 = new PagoOrden
                    {
                        Plu = dataRow4.Field<string>("plu"),
                        UnitPrice = dataRow4.Field<decimal>("unitprice")
                    };
                    lstPagosOrden.Add(item2);
                }
            }
            finally
            {
                if (enumerator2 is IDisposable)
                {
                    (enumerator2 as IDisposable).Dispose();
                }
            }

            IEnumerator enumerator3 = null;
            try
            {
                enumerator3 = dtPlus.Rows.GetEnumerator();
                while (enumerator3.MoveNext())
                {
                    DataRow dataRow5 = (DataRow)enumerator3.Current;
                    // An item row without a stored extras list, such as one added by AddPlu, gets
                    // an empty list instead of null.
                    List<SubPluOrder> subPlus = dataRow5["subplus"] as List<SubPluOrder>;
                    PluOrden item3 = new PluOrden
                    {
                        plu = dataRow5.Field<string>("plu"),
                        UnitPrice = dataRow5.Field<decimal>("unitprice"),
                        Quantity = dataRow5.Field<decimal>("quantity"),
                        Tax = dataRow5.Field<decimal>("tax"),
                        SubTotal = dataRow5.Field<decimal>("subtotal"),
                        TaxTable = dataRow5.Field<string>("taxtable"),
                        Comments = dataRow5.Field<string>("comments"),
                        SubPlus = subPlus ?? new List<SubPluOrder>()
                    };
                    lstPlusOrden.Add(item3);
                }
            }
            finally
            {
                if (enumerator3 is IDisposable)
                {
                    (enumerator3 as IDisposable).Dispose();
                }
            }

            TxbAbr.Text = Conversions.ToString(CboAbr.SelectedValue);
            TxbCaj.Text = Conversions.ToString(CboCaj.SelectedValue);
            strNota = TxbPref.Text + TxbCta.Text;
            strAbre = TxbAbr.Text;
            strCajero = TxbCaj.Text;
            intTpoVta = Conversions.ToInteger(CboTpoVta.SelectedValue);
            // "ORDEN ASSIST" orders carry no payment transaction id. All other types get a random
            // 17-character id, which is also shown in the payments summary.
            if (Operators.CompareString(CboOrderType.Text, "ORDEN ASSIST", TextCompare: false).Equals(0))
            {
                strFolioPayment = null;
            }
            else
            {
                strFolioPayment = GenerateString(17);
                strPagos += "\r\nfolioPago: " + strFolioPayment;
            }

            // When the open-status box is checked the status is "0"; otherwise it is "1".
            if (ChkStaAbi.Checked)
            {
                intStaAbi = 0;
            }
            else
            {
                intStaAbi = 1;
            }

            ord = new OrdenarNota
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
            // Comments, server and cashier are set on the order only when their box is checked or
            // their text is present, so otherwise they keep OrdenarNota's own defaults.
            if (!string.IsNullOrWhiteSpace(TxbComment.Text))
            {
                ord.OrderComments = orderComment;
            }

            if (ChkMes.Checked && Operators.CompareString(strAbre, string.Empty, TextCompare: false) != 0)
            {
                ord.Server = strAbre;
            }

            if (ChkCaj.Checked && Operators.CompareString(strCajero, string.Empty, TextCompare: false) != 0)
            {
                ord.Cashier = strCajero;
            }

            // Web order types override what was set above: credits and change become 0, and
            // cashier and payment id are cleared.
            if (Operators.CompareString(CboOrderType.Text, "ORDEN WEB LOCAL", TextCompare: false).Equals(0) | Operators.CompareString(CboOrderType.Text, "ORDEN WEB EN SITIO", TextCompare: false).Equals(0))
            {
                ord.Credits = 0m;
                ord.Change = 0m;
                ord.Cashier = null;
                ord.PaymentTransactionId = null;
            }

            // The serialized request is what SendData later saves and posts. BtnRequest and
            // BtnSend are re-enabled only once it exists.
            SubsVars.mStrJsonRequest = JsonConvert.SerializeObject(ord, Formatting.Indented).ToString();
            fTxb.TriggerFlagChange();
            BtnRequest.Enabled = true;
            BtnSend.Enabled = true;
            LstAddText("POST Request Listo !!");
            // The summary boxes are refreshed from the same totals placed in the request, so
            // screen and JSON agree.
            TxbCuenta.Text = TxbPref.Text + TxbCta.Text;
            TxbPlus.Text = strPlus;
            TxbPagos.Text = strPagos;
            TxbSubTotal.Text = decTotSub.ToString("N2");
            TxbIva.Text = decTotIva.ToString("N2");
            TxbCambio.Text = decCambio.ToString("N2");
            TxbCreditos.Text = decCreditos.ToString("N2");
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            Interaction.MsgBox(ex.Message);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Builds a random string of intL characters. For each character a coin flip picks an uppercase
    /// A–Z letter or a digit, so "Q7M2..." style values come out. A length of 0 or less returns an
    /// empty string.
    /// </summary>
    public string GenerateString(int intL)
    {
        char[] array = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        char[] array2 = "0123456789".ToCharArray();
        // A new Random is created on each call. With a time-based seed, two calls very close
        // together can produce the same string.
        Random random = new Random();
        string text = string.Empty;
        while (text.Length < intL)
        {
            text = ((random.Next(0, 2) != 0) ? (text + Conversions.ToString(array2[random.Next(0, array2.Length)])) : (text + Conversions.ToString(array[random.Next(0, array.Length)])));
        }

        return text;
    }

    /// <summary>
    /// Posts orderData as JSON to the server's /orders endpoint and blocks until the body is read.
    /// On any failure it returns the exception message instead, so callers cannot tell an error
    /// text from a response body by type.
    /// </summary>
    public string OrderPOST(string orderData)
    {
        string result;
        try
        {
            GetValidationTokens();
            // The base address already includes "/orders", and PostAsync is given an empty
            // relative path, so the request goes to that address exactly.
            HttpClient httpClient = new HttpClient
            {
                BaseAddress = new Uri(SubsVars.mStrWebApiSvr + "/orders")
            };
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // Requests are allowed up to 160 seconds before timing out.
            httpClient.Timeout = new TimeSpan(0, 0, 160);
            httpClient.DefaultRequestHeaders.Add("x-api-key", SubsVars.mApiKey);
            StringContent stringContent = new StringContent(orderData, System.Text.Encoding.UTF8, "application/json");
            stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            // Blocking on .Result keeps the method synchronous. The response body is returned
            // whatever the HTTP status is.
            result = Conversions.ToString(httpClient.PostAsync("", stringContent).Result.Content.ReadAsStringAsync().Result);
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            result = ex.Message;
            ProjectData.ClearProjectError();
        }

        return result;
    }

    /// <summary>
    /// Creates empty client, item, payment and extras tables with their column schemas and returns
    /// true. If building them throws, it returns false, and AddCta then skips random item
    /// generation.
    /// </summary>
    public bool PrepDataTables()
    {
        bool result;
        try
        {
            dtCliente = new DataTable
            {
                TableName = "client"
            };
            dtCliente.Columns.Add("clientid", Type.GetType("System.String"));
            dtCliente.Columns.Add("name", Type.GetType("System.String"));
            dtCliente.Columns.Add("address", Type.GetType("System.String"));
            dtCliente.Columns.Add("address2", Type.GetType("System.String"));
            dtCliente.Columns.Add("city", Type.GetType("System.String"));
            dtCliente.Columns.Add("cp", Type.GetType("System.String"));
            dtCliente.Columns.Add("zipcode", Type.GetType("System.String"));
            dtCliente.Columns.Add("telephone", Type.GetType("System.String"));
            dtCliente.Columns.Add("mobilphone", Type.GetType("System.String"));
            dtCliente.Columns.Add("memo1", Type.GetType("System.String"));
            dtCliente.Columns.Add("memo2", Type.GetType("System.String"));
            dtCliente.Columns.Add("memo3", Type.GetType("System.String"));
            dtCliente.Columns.Add("memo4", Type.GetType("System.String"));
            dtPlus = new DataTable
            {
                TableName = "plus"
            };
            dtPlus.Columns.Add("plu", Type.GetType("System.String"));
            dtPlus.Columns.Add("quantity", Type.GetType("System.Decimal"));
            dtPlus.Columns.Add("unitprice", Type.GetType("System.Decimal"));
            dtPlus.Columns.Add("subtotal", Type.GetType("System.Decimal"));
            dtPlus.Columns.Add("tax", Type.GetType("System.Decimal"));
            dtPlus.Columns.Add("taxtable", Type.GetType("System.String"));
            dtPlus.Columns.Add("comments", Type.GetType("System.String"));
            // The subplus column holds the per-item List<SubPluOrder> object rather than a scalar
            // value.
            dtPlus.Columns.Add("subplus", typeof(object));
            dtPagos = new DataTable
            {
                TableName = "payments"
            };
            dtPagos.Columns.Add("plu", Type.GetType("System.String"));
            dtPagos.Columns.Add("unitprice", Type.GetType("System.Decimal"));
            dtSubPlus = new DataTable
            {
                TableName = "subplus"
            };
            dtSubPlus.Columns.Add("description", Type.GetType("System.String"));
            dtSubPlus.Columns.Add("subtotal", Type.GetType("System.Decimal"));
            dtSubPlus.Columns.Add("tax", Type.GetType("System.Decimal"));
            dtSubPlus.Columns.Add("taxtable", Type.GetType("System.String"));
            result = true;
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            result = false;
            ProjectData.ClearProjectError();
        }

        return result;
    }

    /// <summary>
    /// Saves the current request JSON next to OrderResponse.json, zips it, posts it asynchronously,
    /// times the round trip and logs an outcome message and the raw response. The response is saved
    /// only when the zip was created. Being async void, it returns to the caller at the first
    /// await, and its own catch is the only error handler.
    /// </summary>
    public async void SendData()
    {
        try
        {
            ResponseOrders respuestaJson = new ResponseOrders();
            // Looks for OrderResponse.json in the working folder, then Historial, then
            // ../../Historial. If none exists, Path.GetDirectoryName("OrderResponse.json") returns
            // "" and the files are written to the working folder.
            string directoryName = Path.GetDirectoryName(File.Exists("OrderResponse.json") ? "OrderResponse.json" : (File.Exists("Historial/OrderResponse.json") ? "Historial/OrderResponse.json" : (File.Exists("../../Historial/OrderResponse.json") ? "../../Historial/OrderResponse.json" : "OrderResponse.json")));
            File.WriteAllText(Path.Combine(directoryName, "OrderRequest.json"), SubsVars.mStrJsonRequest);
            // The POST happens only if the zip file was created; otherwise only an error line is
            // logged.
            if (ordenarNotazip.CreateJsonZipFile(directoryName, SubsVars.mStrJsonRequest))
            {
                LstAddText(SubsVars.mStrJsonRequest);
                LstAddText("Archivo zip creado !!");
                // The start time is taken before the await, so the reported seconds cover the full
                // request and response.
                DateTime now = DateTime.Now;
                string orderData = SubsVars.mStrJsonRequest;
                LstAddText(SubsVars.mStrWebApiSvr + " OrderSend");
                SubsVars.mStrJsonResponse = await OrderPOSTAsync(orderData);
                try
                {
                    // Text that is not valid JSON, such as an error message returned by the POST,
                    // makes deserialization throw and reaches the outer catch's retry message.
                    respuestaJson = JsonConvert.DeserializeObject<ResponseOrders>(SubsVars.mStrJsonResponse);
                    try
                    {
                        // Any order number above 0 counts as created. A zero, negative or
                        // unconvertible value gives the cannot-create message, and the inner catch
                        // appends the exception text.
                        if (Convert.ToInt32(respuestaJson.order) > 0)
                        {
                            TimeSpan timeSpan = DateTime.Now.Subtract(now);
                            strError = "Orden creada en " + timeSpan.TotalSeconds + " segundos";
                        }
                        else
                        {
                            strError = "No se puede crear la orden en el restaurant.";
                        }
                    }
                    catch (Exception ex3)
                    {
                        ProjectData.SetProjectError(ex3);
                        strError = "No se puede crear la orden en el restaurant." + Environment.NewLine + ex3.Message;
                        ProjectData.ClearProjectError();
                    }
                }
                catch (Exception ex5)
                {
                    strError = "No se pudo convertir la respuesta en un objeto. Intente de nuevo";
                    ProjectData.SetProjectError(ex5);
                    ProjectData.ClearProjectError();
                }

                LstAddText("POST Response: " + strError);
                LstAddText("POST String: " + SubsVars.mStrJsonResponse);
                // The raw response is saved even when it could not be parsed or showed a failure.
                ordenarNotazip.SaveJsonResOrder(directoryName, SubsVars.mStrJsonResponse);
            }
            else
            {
                LstAddText("Error al crear archivo zip !!");
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            LstAddText(ex.Message);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Typing a telephone number copies it into the client key field, so the client id follows the
    /// phone.
    /// </summary>
    private void TxbTel_TextChanged(object sender, EventArgs e)
    {
        TxbClave.Text = TxbTel.Text;
    }
}
