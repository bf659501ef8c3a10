/*
 * Holds process-wide static state and helpers for a Windows Forms client of an orders web API.
 * ReadSettingsDat fills the static fields from a per-assembly .dat file, one value per row, and
 * creates a default file first when none exists; SaveSettingsDat writes the same eleven rows back
 * in the same order, so the reader, the default writer and the saver must change together. The
 * password and API key rows go through AesEncryption's CBC methods. Other helpers convert between
 * DateTime and second-count strings, turn a typed list into a DataTable, and style DataGridViews
 * using header lists that callers fill beforehand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using OtpNet;

namespace TestOrdersAPIv1
{
    internal static class SubsVars
    {
        public static string mStrToken;

        public static string mStrRefresh_Token;

        public static string mStrAPIUser;

        public static string mStrAPIPass;

        /// <summary>
        /// Kept as text exactly as stored in row index 5 of the settings file; nothing here parses
        /// it.
        /// </summary>
        public static string mStrTokenExpire;

        /// <summary>
        /// Typed as object but only ever assigned the raw string from row index 9.
        /// </summary>
        public static object mStrTokenJSONResponse;

        public static string mStrTerminal;

        public static string mStrJsonRequest;

        public static string mStrJsonResponse;

        public static string mStrWebApiSvr;

        public static string mStrAbr;

        public static string mStrCaj;

        public static string mStrTpoVtaJSON;

        public static string mStrTabIvaJSON;

        public static string mStrCatPluJSON;

        public static string mStrCatEmpJSON;

        public static string mStrTpoOrdJSON;

        public static string mStrStoreHoursJSON;

        public static string mStrLstOrdLocJSON;

        public static string mStrOrdLocJSON;

        public static string mStrPluAdd;

        public static string mApiKey;

        /// <summary>
        /// Static initializers run in textual order, so this password and mStrAES_ECBKey must stay
        /// above AesEncryption, which reads both when the class is first used.
        /// </summary>
        public static object mStrReportsPasswordRead = "REPORTS_PASSWORD_PLACEHOLDER";

        public static string mStrAES_ECBKey = "AES_KEY_PLACEHOLDER_32_CHARS_XXX";

        public static AES_Encryption AesEncryption = new AES_Encryption(mStrReportsPasswordRead.ToString(), mStrAES_ECBKey);

        public static TokenData clTokenData = new TokenData();

        public static DataTable dtCatalogoPlus = new DataTable();

        // OTP secret
        public static string mStrOTPSecretKey = "OTPSECRETPLACEHOLDER";

        /// <summary>
        /// Decoded once from Base32 at type initialization; assigning mStrOTPSecretKey later does
        /// not update these bytes.
        /// </summary>
        public static byte[] mOTPSecretKey = Base32Encoding.ToBytes(mStrOTPSecretKey);

        // Mono leaves SystemDirectory empty; the file-system root stands in for the system drive there.
        public static string mPathDocs = Path.GetPathRoot(Environment.SystemDirectory is "" ? "/" : Environment.SystemDirectory) + @"SierraDocs\";

        /// <summary>
        /// mStrDatFile appends the running assembly's name plus ".dat" to this folder, so each
        /// executable keeps its own settings file.
        /// </summary>
        public static string mPathDocsPdv = mPathDocs + @"WebApi_Cloud_Pdv\Data";

        private static readonly string mStrDatFile = mPathDocsPdv + @"\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".dat";

        /// <summary>
        /// Both settings make Json.NET read floating-point numbers as decimal instead of double;
        /// they are typed as object, so callers must cast them back to JsonSerializerSettings.
        /// </summary>
        public static object JSONDecimalSettings = new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal };

        public static object JSONDecimalSettingsIndented = new JsonSerializerSettings
        {
            FloatParseHandling = FloatParseHandling.Decimal,
            Formatting = Formatting.Indented
        };

        /// <summary>
        /// Header texts read by ColumnsVisible; FormatoDgv hides every column whose header is
        /// absent, so an empty list hides all columns.
        /// </summary>
        public static List<string> listVisible = new();

        public static List<string> listN2 = new();

        public static List<string> listRight = new();

        /// <summary>
        /// Returns true only when all eleven rows were read and both encrypted rows decrypted. A
        /// file with fewer rows throws an index error, which, like any other failure, is shown in a
        /// modal message box and turns into false.
        /// </summary>
        public static bool ReadSettingsDat()
        {
            bool ReadSettingsDatRet = default;
            if (File.Exists(mStrDatFile))
            {
                try
                {
                    // Read the data
                    var strRows = File.ReadAllLines(mStrDatFile);
                    // Row order is fixed: server, user, encrypted password, terminal, token,
                    // expiry, refresh token, mStrAbr, mStrCaj, token JSON, encrypted API key.
                    mStrWebApiSvr = strRows[0];
                    mStrAPIUser = strRows[1];
                    mStrAPIPass = AesEncryption.Decrypt_CBC(strRows[2]);
                    mStrTerminal = strRows[3];
                    mStrToken = strRows[4];
                    mStrTokenExpire = strRows[5];
                    mStrRefresh_Token = strRows[6];
                    mStrAbr = strRows[7];
                    mStrCaj = strRows[8];
                    mStrTokenJSONResponse = strRows[9];
                    mApiKey = AesEncryption.Decrypt_CBC(strRows[10]);
                    ReadSettingsDatRet = true;

                }
                catch (Exception ex)
                {
                    Interaction.MsgBox(ex.Message, MsgBoxStyle.ApplicationModal);
                    ReadSettingsDatRet = false;
                }
            }
            else
            {
                try
                {
                    // First time
                    var strFitstTime = new StreamWriter(mStrDatFile, false);
                    strFitstTime.WriteLine("https://orders-test.example/api/v1");
                    strFitstTime.WriteLine("1070");
                    strFitstTime.WriteLine(AesEncryption.Encrypt_CBC(""));
                    strFitstTime.WriteLine("05");
                    strFitstTime.WriteLine("");
                    strFitstTime.WriteLine("");
                    strFitstTime.WriteLine("");
                    strFitstTime.WriteLine("1072");
                    strFitstTime.WriteLine("1071");
                    strFitstTime.WriteLine("");
                    strFitstTime.WriteLine(AesEncryption.Encrypt_CBC("API_KEY_PLACEHOLDER"));
                    strFitstTime.Close();
                }
                catch (Exception ex)
                {
                    Interaction.MsgBox(ex.Message, MsgBoxStyle.ApplicationModal);
                    ReadSettingsDatRet = false;
                    // If the default file cannot be written, the method returns false without
                    // trying to read it.
                    return ReadSettingsDatRet;
                }

                // Read the data
                try
                {
                    var strRows = File.ReadAllLines(mStrDatFile);

                    // An empty server row is replaced by the machine's host name in memory only;
                    // the file keeps the empty row until SaveSettingsDat runs.
                    if (strRows[0] == string.Empty)
                    {
                        strRows[0] = Dns.GetHostName().ToString();
                    }

                    mStrWebApiSvr = strRows[0];
                    mStrAPIUser = strRows[1];
                    mStrAPIPass = AesEncryption.Decrypt_CBC(strRows[2]);
                    mStrTerminal = strRows[3];
                    mStrToken = strRows[4];
                    mStrTokenExpire = strRows[5];
                    mStrRefresh_Token = strRows[6];
                    mStrAbr = strRows[7];
                    mStrCaj = strRows[8];
                    mStrTokenJSONResponse = strRows[9];
                    mApiKey = AesEncryption.Decrypt_CBC(strRows[10]);
                    ReadSettingsDatRet = true;
                }
                catch (Exception ex)
                {
                    Interaction.MsgBox(ex.Message, MsgBoxStyle.ApplicationModal);
                    ReadSettingsDatRet = false;
                }
            }
            return ReadSettingsDatRet;
        }

        /// <summary>
        /// Overwrites the whole file from the current static values, re-encrypting the password and
        /// API key. Failures only show a message box; the caller gets no result.
        /// </summary>
        public static void SaveSettingsDat()
        {
            try
            {
                var strRows = new StreamWriter(mStrDatFile, false);
                strRows.WriteLine(mStrWebApiSvr);
                strRows.WriteLine(mStrAPIUser);
                strRows.WriteLine(AesEncryption.Encrypt_CBC(mStrAPIPass));
                strRows.WriteLine(mStrTerminal);
                strRows.WriteLine(mStrToken);
                strRows.WriteLine(mStrTokenExpire);
                strRows.WriteLine(mStrRefresh_Token);
                strRows.WriteLine(mStrAbr);
                strRows.WriteLine(mStrCaj);
                strRows.WriteLine(mStrTokenJSONResponse);
                strRows.WriteLine(AesEncryption.Encrypt_CBC(mApiKey));
                strRows.Close();
            }
            catch (Exception ex)
            {
                Interaction.MsgBox(ex.Message, MsgBoxStyle.ApplicationModal);
            }
        }

        /// <summary>
        /// Counts whole seconds from the fixed DateTime built from the tick constant up to dteDate
        /// and returns them as text. A date the local time zone reports as daylight saving time is
        /// moved back one hour first: a date 7200 seconds after the base gives "7200", or "3600" if
        /// it falls in DST.
        /// </summary>
        public static string TimeToUnix(DateTime dteDate)
        {
            string TimeToUnixRet = default;
            // DST
            if (dteDate.IsDaylightSavingTime())
                dteDate = DateAndTime.DateAdd(DateInterval.Hour, -1d, dteDate);
            // convert
            TimeToUnixRet = Conversions.ToString(DateAndTime.DateDiff(DateInterval.Second, new DateTime(621355968000000000L), dteDate, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1));
            // return
            return TimeToUnixRet;
        }

        /// <summary>
        /// Reverses TimeToUnix: Conversion.Val reads only the leading numeric part, so "90abc"
        /// counts as 90 seconds and a non-numeric string yields the base date itself. One hour is
        /// added when the result falls in daylight saving time.
        /// </summary>
        public static DateTime UnixToTime(string strUnixTime)
        {
            DateTime UnixToTimeRet = default;
            UnixToTimeRet = DateAndTime.DateAdd(DateInterval.Second, Conversion.Val(strUnixTime), new DateTime(621355968000000000L));
            // DST
            if (UnixToTimeRet.IsDaylightSavingTime())
                UnixToTimeRet = DateAndTime.DateAdd(DateInterval.Hour, 1d, UnixToTimeRet);
            // return
            return UnixToTimeRet;
        }

        /// <summary>
        /// Builds one column per property in TypeDescriptor order and one row per item; an empty
        /// list still yields a table with all columns and no rows.
        /// </summary>
        public static DataTable ListOf_To_Datatable<T>(IList<T> list)
        {
            var props = TypeDescriptor.GetProperties(typeof(T));
            DataTable ListOf_To_DatatableRet = new DataTable();
            int i;
            int loopTo;
            PropertyDescriptor prop;
            {
                var withBlock = props;
                loopTo = withBlock.Count - 1;
                for (i = 0; i <= loopTo; i++)
                {
                    prop = props[i];
                    // Nullable property types are unwrapped because DataColumn does not accept
                    // Nullable<T>; missing values are stored as DBNull instead.
                    ListOf_To_DatatableRet.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }
            }

            // One buffer sized to the property count is refilled for every item before its row is
            // added.
            object[] values = new object[props.Count - 1 + 1];
            foreach (var item in list)
            {
                int loopTo1;
                for (i = 0, loopTo1 = values.Length - 1; i <= loopTo1; i++)
                    values[i] = props[i].GetValue(item) ?? DBNull.Value;
                ListOf_To_DatatableRet.Rows.Add(values);
            }

            return ListOf_To_DatatableRet;
        }

        /// <summary>
        /// Applies one look to a grid whose columns already exist, so call it after binding data.
        /// font 1 selects Courier New and any other value Consolas; colColor only colours
        /// alternating rows. Any exception is caught and not passed on.
        /// </summary>
        public static void FormatoDgv(DataGridView dgv1, Color colColor, int font = 0, bool bolReadOnly = true)
        {
            try
            {
                switch (font)
                {
                    case 1:
                        {
                            dgv1.Font = new Font("Courier New", 8.0f, FontStyle.Regular);
                            break;
                        }

                    default:
                        {
                            dgv1.Font = new Font("Consolas", 8.0f, FontStyle.Regular);
                            break;
                        }
                }

                // The grid starts fully read-only; only a false bolReadOnly opens it up below.
                dgv1.ReadOnly = true;
                dgv1.AllowUserToAddRows = false;
                dgv1.AllowUserToDeleteRows = false;

                // Editar columnas
                if (!bolReadOnly)
                {
                    dgv1.ReadOnly = false;
                    var loopTo = dgv1.Columns.Count - 1;
                    // Only columns at indexes 10, 11 and 20 become editable. With 12 columns,
                    // indexes 10 and 11 open and the rest lock; index 20 is never reached.
                    for (int col = 0; col <= loopTo; col++)
                    {
                        switch (col)
                        {
                            case 10:
                            case 11:
                            case 20:
                                {
                                    // Columnas editables
                                    if (dgv1.Columns.Count > col)
                                        dgv1.Columns[col].ReadOnly = false;
                                    break;
                                }

                            default:
                                {
                                    // Si no, bloquear las celdas
                                    if (dgv1.Columns.Count > col)
                                        dgv1.Columns[col].ReadOnly = true;
                                    break;
                                }
                        }
                    }
                }

                dgv1.MultiSelect = false;
                dgv1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dgv1.AllowUserToResizeColumns = true;
                dgv1.AllowUserToResizeRows = false;
                dgv1.AdvancedCellBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
                dgv1.AdvancedCellBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Single;
                dgv1.AdvancedCellBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.None;
                dgv1.AdvancedCellBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None;
                // Rows themselves stay editable so the per-column ReadOnly flags above decide what
                // can be edited.
                dgv1.RowTemplate.ReadOnly = false;
                // Mono draws the substitute font taller, and 16 pixels then hide the text.
                dgv1.RowTemplate.Height = Type.GetType("Mono.Runtime") == null ? 16 : 22;
                dgv1.RowTemplate.Resizable = DataGridViewTriState.False;
                dgv1.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                dgv1.ColumnHeadersHeight = 20;
                dgv1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dgv1.ColumnHeadersVisible = true;
                dgv1.RowHeadersVisible = false;
                var dgvCellStyle = new DataGridViewCellStyle { BackColor = colColor };

                // Apply the alternating row style.
                dgv1.AlternatingRowsDefaultCellStyle = dgvCellStyle;

                // Estableces las columnas visibles y con formato
                foreach (DataGridViewColumn col in dgv1.Columns)
                {
                    // Visibility, N2 number format and right alignment are chosen by header text,
                    // while the widths below are looked up by column name.
                    if (!ColumnsVisible(col.HeaderText))
                        col.Visible = false;

                    if (ColumnsN2(col.HeaderText))
                        col.DefaultCellStyle.Format = "N2";
                    if (ColumnsRight(col.HeaderText))
                        col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                }

                // Formato
                if (dgv1.Columns.Contains("id"))
                {
                    // Each fixed width applies only when a column with that name exists, so grids
                    // without it are left unchanged.
                    dgv1.Columns["id"].Width = 40;
                }

                if (dgv1.Columns.Contains("nombre_largo"))
                {
                    dgv1.Columns["nombre_largo"].Width = 225;
                }

                if (dgv1.Columns.Contains("precio1"))
                {
                    dgv1.Columns["precio1"].Width = 68;
                }

                if (dgv1.Columns.Contains("mod"))
                {
                    dgv1.Columns["mod"].Width = 16;
                }

                if (dgv1.Columns.Contains("total"))
                {
                    dgv1.Columns["total"].Width = 68;
                }

                // Leaves no row selected after formatting.
                dgv1.ClearSelection();
            }
            catch (Exception ex)
            {
                var er = ex;
            }
        }

        /// <summary>
        /// True when the header appears in listVisible, ignoring case under the current culture.
        /// </summary>
        public static bool ColumnsVisible(string col)
        {
            bool ColumnsVisibleRet = default;

            if (listVisible.Contains(col, StringComparer.CurrentCultureIgnoreCase))
            {
                ColumnsVisibleRet = true;
            }
            else
            {
                ColumnsVisibleRet = false;
            }

            return ColumnsVisibleRet;
        }

        /// <summary>
        /// Same case-insensitive lookup against listN2; a match gives the column two-decimal number
        /// formatting.
        /// </summary>
        public static bool ColumnsN2(string col)
        {
            bool ColumnsN2Ret;
            if (listN2.Contains(col, StringComparer.CurrentCultureIgnoreCase))
            {
                ColumnsN2Ret = true;
            }
            else
            {
                ColumnsN2Ret = false;
            }

            return ColumnsN2Ret;
        }

        /// <summary>
        /// Same case-insensitive lookup against listRight; a match right-aligns the column's cells.
        /// </summary>
        public static bool ColumnsRight(string col)
        {
            bool ColumnsRightRet;
            if (listRight.Contains(col, StringComparer.CurrentCultureIgnoreCase))
            {
                ColumnsRightRet = true;
            }
            else
            {
                ColumnsRightRet = false;
            }

            return ColumnsRightRet;
        }
    }
}
