using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
namespace TestOrdersAPIv1;

public partial class FrmMain : Form
{
	private async void ChangeLocalOrderStatus(string localOrderId, string server, int status)
	{
		string result = default(string);
		LocalOrderStatus localOrderStatus = default(LocalOrderStatus);
		try
		{
			result = await ShowLocalOrderAsync(localOrderId);
			if (!GetValidationTokens())
			{
				return;
			}
			LstAddText("Cambiando estado a Orden Local " + localOrderId + ", estado " + status);
			using (HttpClient client = new HttpClient())
			{
				client.BaseAddress = new Uri($"{SubsVars.mStrWebApiSvr}/orders/localorders/" + localOrderId + "/status");
				client.Timeout = TimeSpan.FromSeconds(160.0);
				client.DefaultRequestHeaders.Accept.Clear();
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Add("x-api-key", SubsVars.mApiKey);
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
				ServicePointManager.Expect100Continue = true;
				ServicePointManager.DefaultConnectionLimit = 9999;
				localOrderStatus = new LocalOrderStatus();
				localOrderStatus.Server = server;
				localOrderStatus.OrderStatus = status;
				object[] array;
				bool[] array2;
				if (!string.IsNullOrWhiteSpace(result))
				{
					List<LocalOrder> list = new List<LocalOrder>();
					object obj = NewLateBinding.LateGet(null, typeof(JsonConvert), "DeserializeObject", array = new object[2] { result, SubsVars.JSONDecimalSettingsIndented }, null, new Type[1] { typeof(List<LocalOrder>) }, array2 = new bool[2] { true, true });
					if (array2[1])
					{
						SubsVars.JSONDecimalSettingsIndented = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(array[1]);
					}
					list = (List<LocalOrder>)obj;
					if (list.Count > 0)
					{
						localOrderStatus.OrderData = list[0].OrderData;
					}
				}
				try
				{
					SubsVars.mStrJsonRequest = JsonConvert.SerializeObject(localOrderStatus, Formatting.Indented).ToString();
					HttpContent content = new StringContent(SubsVars.mStrJsonRequest, Encoding.UTF8, "application/json");
					HttpResponseMessage response = await client.PatchAsync(string.Empty, content);
					string responseJson = await response.Content.ReadAsStringAsync();
					SubsVars.mStrOrdLocJSON = responseJson;
					object obj5 = NewLateBinding.LateGet(null, typeof(JsonConvert), "DeserializeObject", array = new object[2] { responseJson, SubsVars.JSONDecimalSettingsIndented }, null, new Type[1] { typeof(OrdenarResponse) }, array2 = new bool[2] { true, true });
					if (array2[1])
					{
						SubsVars.JSONDecimalSettingsIndented = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(array[1]);
					}
					_ = (OrdenarResponse)obj5;
					LstAddText("PATCH Resultado: ");
					LstAddRangeText(SubsVars.mStrOrdLocJSON);
					if (response.IsSuccessStatusCode)
					{
						LstAddText("Se Cambio el estado a 1 Ordenes Locales!!");
					}
					else
					{
						LstAddText($"Error al leer Orden Local: {response.StatusCode} {response.ReasonPhrase}");
					}
				}
				catch (HttpRequestException ex2)
				{
					LstAddText($"Error en solicitud HTTP: {ex2.Message}");
				}
			}
		}
		catch (WebException ex5)
		{
			if (ex5.Response != null && ex5.Response.ContentLength != 0)
			{
				using (Stream responseStream = ex5.Response.GetResponseStream())
				using (StreamReader streamReader = new StreamReader(responseStream))
				{
					LstAddText($"WebException: {ex5.Message}");
					LstAddText($"Estado: {ex5.Status}");
					LstAddText(streamReader.ReadToEnd());
				}
			}
			BtnAdd.Enabled = false;
		}
		catch (Exception ex8)
		{
			LstAddText($"Error General: {ex8.Message}");
		}
	}

	private sealed class CatalogResponseHandler
	{
		public int ReceivedCount;

		public FrmMain Owner;

		internal void OnSalesTypesReceived(string result)
		{
			SubsVars.mStrTpoVtaJSON = result;
			object[] array;
			bool[] array2;
			object obj = NewLateBinding.LateGet(null, typeof(JsonConvert), "DeserializeObject", array = new object[2] { result, SubsVars.JSONDecimalSettingsIndented }, null, new Type[1] { typeof(List<TiposDeVenta>) }, array2 = new bool[2] { true, true });
			if (array2[1])
			{
				SubsVars.JSONDecimalSettingsIndented = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(array[1]);
			}
			object obj2 = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(obj);
			Owner.dtTpoVta = SubsVars.ListOf_To_Datatable<TiposDeVenta>((IList<TiposDeVenta>)obj2);
			Owner.idxTpoVta = Owner.BuildIndex(Owner.dtTpoVta, 0);
			Owner.PopulateComboBox(Owner.CboTpoVta, "Description", "Id", Owner.dtTpoVta);
			Owner.LstAddText(string.Format("Se recibieron {0} Tipos Vta.", global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(obj2, null, "Count", new object[0], null, null, null))));
			ReceivedCount = checked(ReceivedCount + 1);
		}

		internal void OnOrderTypesReceived(string result)
		{
			SubsVars.mStrTpoOrdJSON = result;
			object[] array;
			bool[] array2;
			object obj = NewLateBinding.LateGet(null, typeof(JsonConvert), "DeserializeObject", array = new object[2] { result, SubsVars.JSONDecimalSettingsIndented }, null, new Type[1] { typeof(List<OrderType>) }, array2 = new bool[2] { true, true });
			if (array2[1])
			{
				SubsVars.JSONDecimalSettingsIndented = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(array[1]);
			}
			object obj2 = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(obj);
			Owner.dtTpoOrd = SubsVars.ListOf_To_Datatable<OrderType>((IList<OrderType>)obj2);
			Owner.idxTpoOrd = Owner.BuildIndex(Owner.dtTpoOrd, 0);
			Owner.PopulateComboBox(Owner.CboOrderType, "Description", "Description", Owner.dtTpoOrd);
			Owner.LstAddText(string.Format("Se recibieron {0} Tipos Orden.", global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(obj2, null, "Count", new object[0], null, null, null))));
			ReceivedCount = checked(ReceivedCount + 1);
		}

		internal void OnPluCatalogReceived(string result)
		{
			SubsVars.mStrCatPluJSON = result;
			object[] array;
			bool[] array2;
			object obj = NewLateBinding.LateGet(null, typeof(JsonConvert), "DeserializeObject", array = new object[2] { result, SubsVars.JSONDecimalSettingsIndented }, null, new Type[1] { typeof(List<PluV2>) }, array2 = new bool[2] { true, true });
			if (array2[1])
			{
				SubsVars.JSONDecimalSettingsIndented = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(array[1]);
			}
			object obj2 = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(obj);
			DataTable dataTable = SubsVars.ListOf_To_Datatable<PluV2>((IList<PluV2>)obj2);
			SubsVars.dtCatalogoPlus = new DataTable();
			SubsVars.dtCatalogoPlus = SubsVars.ListOf_To_Datatable<PluV2>((IList<PluV2>)obj2);
			Owner.dtPlusCat = Owner.FilterTable(dataTable, "id NOT LIKE '9%' AND id NOT LIKE '88%' AND id NOT LIKE '89%' AND LEN(id) = 5");
			Owner.idxPluCat = Owner.BuildIndex(Owner.dtPlusCat, 0);
			Owner.dtPagosCat = Owner.FilterTable(dataTable, "(id LIKE '91%' OR id LIKE '92%') AND LEN(id) = 5");
			Owner.idxPagosCat = Owner.BuildIndex(Owner.dtPagosCat, 0);
			Owner.LstAddText(string.Format("Se recibieron {0} PLUs.", global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(obj2, null, "Count", new object[0], null, null, null))));
			Owner.BtnCatPlus.Enabled = true;
			ReceivedCount = checked(ReceivedCount + 1);
		}

		internal void OnTaxRatesReceived(string result)
		{
			SubsVars.mStrTabIvaJSON = result;
			object[] array;
			bool[] array2;
			object obj = NewLateBinding.LateGet(null, typeof(JsonConvert), "DeserializeObject", array = new object[2] { result, SubsVars.JSONDecimalSettingsIndented }, null, new Type[1] { typeof(List<Iva>) }, array2 = new bool[2] { true, true });
			if (array2[1])
			{
				SubsVars.JSONDecimalSettingsIndented = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(array[1]);
			}
			object obj2 = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(obj);
			Owner.dtIVA = SubsVars.ListOf_To_Datatable<Iva>((IList<Iva>)obj2);
			Owner.idxIVA = Owner.BuildIndex(Owner.dtIVA, 0);
			Owner.LstAddText(string.Format("Se recibieron {0} Tipos IVA.", global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(obj2, null, "Count", new object[0], null, null, null))));
			ReceivedCount = checked(ReceivedCount + 1);
		}

		internal void OnEmployeesReceived(string result)
		{
			SubsVars.mStrCatEmpJSON = result;
			object[] array;
			bool[] array2;
			object obj = NewLateBinding.LateGet(null, typeof(JsonConvert), "DeserializeObject", array = new object[2] { result, SubsVars.JSONDecimalSettingsIndented }, null, new Type[1] { typeof(List<Server>) }, array2 = new bool[2] { true, true });
			if (array2[1])
			{
				SubsVars.JSONDecimalSettingsIndented = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(array[1]);
			}
			object obj2 = global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(obj);
			Owner.dtEmployee = SubsVars.ListOf_To_Datatable<Server>((IList<Server>)obj2);
			Owner.idxEmployee = Owner.BuildIndex(Owner.dtEmployee, 0);
			Owner.PopulateComboBox(Owner.CboAbr, "Short_Name", "Id", Owner.dtEmployee);
			Owner.PopulateComboBox(Owner.CboCaj, "Short_Name", "Id", Owner.dtEmployee.Copy());
			Owner.PopulateComboBox(Owner.CboLocalServer, "Short_Name", "Id", Owner.dtEmployee.Copy());
			Owner.LstAddText(string.Format("Se recibieron {0} Empleados.", global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(obj2, null, "Count", new object[0], null, null, null))));
			Owner.BtnAdd.Enabled = true;
			ReceivedCount = checked(ReceivedCount + 1);
			Owner.BtnGetLocOrd.Enabled = true;
		}

		internal void OnStoreHoursReceived(string result)
		{
			SubsVars.mStrStoreHoursJSON = result;
			Owner.LstAddText("Se recibieron Horarios de tienda.");
			Owner.BtnAdd.Enabled = true;
			ReceivedCount = checked(ReceivedCount + 1);
			Owner.BtnGetLocOrd.Enabled = true;
		}
	}

	private delegate void lstAddInvoker(string srt);

	private delegate void lstAddRangeInvoker(string srt);
}
