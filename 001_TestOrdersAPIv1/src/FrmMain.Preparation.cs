/*
 * Sets up the main form when it loads and resets its order state before each preparation run. Load
 * puts connection and terminal defaults into SubsVars, lets ReadSettingsDat override them, copies
 * the results into text boxes, and disables the order buttons. FinalizePreparation saves settings,
 * clears totals and the payment, item and client lists, draws a random four-digit value and
 * rebuilds tables through PrepDataTables. Small helpers filter a DataTable, bind a combo box and
 * index rows by a key column. Control properties attach their handlers whenever a control is
 * assigned, and TriggerFlagChange calls AddPlu and then raises FlagChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace TestOrdersAPIv1
{
	public partial class FrmMain : Form
	{
		/// <summary>
		/// Runs once when the form loads. The hard-coded values are only defaults: they must be set
		/// before ReadSettingsDat so stored settings can replace them, and the text boxes are
		/// filled after it so they show the final values.
		/// </summary>
		private void Form1_Load(object sender, EventArgs e)
		{
			// CreateDirectory does nothing if the folder already exists, so this is harmless on
			// every start after the first.
			System.IO.Directory.CreateDirectory(SubsVars.mPathDocsPdv);
			SubsVars.mStrWebApiSvr = "https://localhost/api/v1";
			SubsVars.mStrWebApiSvr = "https://orders-server.example/api/v1";
			SubsVars.mStrAPIUser = "1070";
			SubsVars.mStrAPIPass = "";
			SubsVars.mStrAbr = "1072";
			SubsVars.mStrCaj = "1071";
			SubsVars.mStrTerminal = "05";
			SubsVars.ReadSettingsDat();
			// bolInit is still unset here, so the TextChanged raised by this assignment is ignored
			// by TxbServidor_TextChanged and does not write back into SubsVars.
			this.TxbServidor.Text = SubsVars.mStrWebApiSvr;
			this.TxbAbr.Text = SubsVars.mStrAbr;
			this.TxbCaj.Text = SubsVars.mStrCaj;
			// Order actions start disabled. Other handlers enable them once the preparation steps
			// have run.
			this.BtnAdd.Enabled = false;
			this.BtnRequest.Enabled = false;
			this.BtnSend.Enabled = false;
			this.BtnCatPlus.Enabled = false;
			this.BtnTest.Visible = false;
			this.ChkIvaInc.Checked = true;
			this.ChkPagos.Checked = false;
			this.ChkMes.Checked = false;
			this.ChkCaj.Checked = false;
			this.ChkProd.Checked = true;
			this.ChkRouting.Checked = true;
			this.BtnShowLocalOrd.Visible = false;
			// From this point on, edits to the server text box are copied into
			// SubsVars.mStrWebApiSvr.
			this.bolInit = true;
			this.NudPlusCount.Value = 10m;
			// Setting index 1 requires the combo box to already hold at least two items, or
			// WinForms throws ArgumentOutOfRangeException.
			this.CboLocalSta.SelectedIndex = 1;
			this.BtnGetLocOrd.Enabled = false;
			// Mono raises no click for a row header, so there a cell click selects the whole row.
			if (Type.GetType("Mono.Runtime") != null) this.DgvLocalOrd.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			// Passes the client panel's controls to TxbSta with false at startup.
			this.TxbSta(this.PnlClients.Controls, false);
		}

		/// <summary>
		/// Does the same work as Button1_Click_1 by forwarding the sender and arguments unchanged.
		/// </summary>
		private void BtnPrepData_Click(object sender, EventArgs e)
		{
			this.Button1_Click_1(sender, e);
		}

		/// <summary>
		/// Returns a new table holding copies of the rows that match a DataTable.Select filter
		/// expression, such as "Id &gt; 5". The Any check is needed because CopyToDataTable throws
		/// InvalidOperationException when there are no rows. On no match the result is an empty
		/// table with no columns, so callers must not expect the source schema.
		/// </summary>
		private DataTable FilterTable(DataTable table, string filter)
		{
			DataRow[] rows = table.Select(filter);
			if (rows.Any())
			{
				return rows.CopyToDataTable();
			}
			return new DataTable();
		}

		/// <summary>
		/// DisplayMember and ValueMember are set before DataSource so the binding already knows
		/// which columns to show and return when the rows arrive. Setting DataSource first would
		/// bind and select items before those members are known.
		/// </summary>
		private void PopulateComboBox(ComboBox comboBox, string displayMember, string valueMember, DataTable dataSource)
		{
			comboBox.DisplayMember = displayMember;
			comboBox.ValueMember = valueMember;
			comboBox.DataSource = dataSource;
		}

		/// <summary>
		/// Resets the per-order state before a new order is built. It must be called before items
		/// or payments are added, because it replaces the lists and zeroes the totals they
		/// accumulate into.
		/// </summary>
		private void FinalizePreparation()
		{
			// Settings are saved first, so the values in use now are kept even if a later step
			// throws.
			SubsVars.SaveSettingsDat();
			// Records the tax-included check box as it is now, so later changes to the box do not
			// affect this order.
			this.bolIvaInc = this.ChkIvaInc.Checked;
			this.BtnRequest.Enabled = false;
			this.BtnSend.Enabled = false;
			// Randomize with no argument seeds from the system timer, so each run draws a
			// different sequence.
			VBMath.Randomize();
			// Rnd returns a value in [0, 1), so floor(9999 × r) + 1 lies in 1..9999, padded to
			// four digits. For example, r = 0.5 gives 4999.5, floor 4999, plus 1 gives "5000", and
			// r = 0.00005 gives "0001".
			this.TxbCta.Text = checked((int)Math.Floor((double)(9999f * VBMath.Rnd())) + 1).ToString("D4");
			this.decTotSub = 0m;
			this.decTotIva = 0m;
			this.decCambio = 0m;
			this.decCreditos = 0m;
			this.intCountPlus = 0;
			this.lstPagosOrden = new List<PagoOrden>();
			this.lstPlusOrden = new List<PluOrden>();
			this.lstCliente = new List<ClienteOrden>();
			// Rebuilds the data tables only after the lists and totals are reset.
			this.PrepDataTables();
			// Copies the two SubsVars codes back into their text boxes so the form shows the
			// values that were just saved.
			this.TxbAbr.Text = SubsVars.mStrAbr;
			this.TxbCaj.Text = SubsVars.mStrCaj;
		}

		/// <summary>
		/// Copies the trimmed server address into SubsVars on each edit, but only after Load has
		/// finished, so text changes made during start-up are ignored.
		/// </summary>
		private void TxbServidor_TextChanged(object sender, EventArgs e)
		{
			if (this.bolInit)
			{
				SubsVars.mStrWebApiSvr = this.TxbServidor.Text.Trim();
			}
		}

		/// <summary>
		/// Maps the text of one column to its row so later lookups need no repeated Select calls.
		/// The dictionary is pre-sized to the row count. Because the indexer assigns rather than
		/// adds, duplicate keys do not throw: the last row with a key wins. For example, keys "A",
		/// "B", "A" give two entries, with "A" pointing to the third row.
		/// </summary>
		public Dictionary<string, DataRow> BuildIndex(DataTable table, int keyColumnIndex)
		{
			Dictionary<string, DataRow> index = new Dictionary<string, DataRow>(table.Rows.Count);
			foreach (DataRow row in table.Rows)
			{
				index[Conversions.ToString(row[keyColumnIndex])] = row;
			}
			return index;
		}

		/// <summary>
		/// Backing field for the BtnGetLocOrd property. The attribute records that the field is
		/// reached through that property, whose setter moves the click handler.
		/// </summary>
		[AccessedThroughProperty("BtnGetLocOrd")]
		private Button _BtnGetLocOrd;

		[AccessedThroughProperty("BtnShowLocalOrd")]
		private Button _BtnShowLocalOrd;

		[AccessedThroughProperty("BtnLocalSta")]
		private Button _BtnLocalSta;

		/// <summary>
		/// Standard event-wiring property: the setter removes the handler from the old control and
		/// adds it to the new one. A new EventHandler for the same method on the same instance
		/// compares equal to the one added earlier, so the removal works. Without it, a replaced
		/// control would keep firing Button1_Click_2. Synchronized makes the setter lock on the
		/// form instance.
		/// </summary>
		internal virtual Button Button1
		{
			get
			{
				return this._Button1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button1_Click_2);
				Button button = this._Button1;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._Button1 = value;
				button = this._Button1;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		internal virtual Button Button4
		{
			get
			{
				return this._Button4;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button4_Click);
				Button button = this._Button4;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._Button4 = value;
				button = this._Button4;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		internal virtual Button Button3
		{
			get
			{
				return this._Button3;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button3_Click);
				Button button = this._Button3;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._Button3 = value;
				button = this._Button3;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		internal virtual Button Button2
		{
			get
			{
				return this._Button2;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button2_Click);
				Button button = this._Button2;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._Button2 = value;
				button = this._Button2;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		/// <summary>
		/// Plain properties like this one hold a control with no handler wiring, so the setter only
		/// stores the reference.
		/// </summary>
		internal virtual CheckBox ChkPagos
		{
			get
			{
				return this._ChkPagos;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._ChkPagos = value;
			}
		}

		internal virtual Button BtnAuth
		{
			get
			{
				return this._BtnAuth;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.BtnAuth_Click);
				Button button = this._BtnAuth;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._BtnAuth = value;
				button = this._BtnAuth;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		/// <summary>
		/// This button's clicks go to Button5_Click, while the Button5 property below is wired to
		/// Button5_Click_1, so handler names do not follow property names.
		/// </summary>
		internal virtual Button BtnCatPlus
		{
			get
			{
				return this._BtnCatPlus;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button5_Click);
				Button button = this._BtnCatPlus;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._BtnCatPlus = value;
				button = this._BtnCatPlus;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		internal virtual CheckBox ChkRandomPlus
		{
			get
			{
				return this._ChkRandomPlus;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._ChkRandomPlus = value;
			}
		}

		internal virtual Button BtnCleanPLUs
		{
			get
			{
				return this._BtnCleanPLUs;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.BtnCleanPLUs_Click);
				Button button = this._BtnCleanPLUs;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._BtnCleanPLUs = value;
				button = this._BtnCleanPLUs;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		internal virtual GroupBox GroupBox3
		{
			get
			{
				return this._GroupBox3;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._GroupBox3 = value;
			}
		}

		internal virtual Panel PnlClients
		{
			get
			{
				return this._PnlClients;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._PnlClients = value;
			}
		}

		/// <summary>
		/// Uses the same wiring pattern for CheckedChanged instead of Click, so toggling the box
		/// runs ChkClients_CheckedChanged.
		/// </summary>
		internal virtual CheckBox ChkClients
		{
			get
			{
				return this._ChkClients;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler eventHandler = new EventHandler(this.ChkClients_CheckedChanged);
				CheckBox checkBox = this._ChkClients;
				if (checkBox != null)
				{
					checkBox.CheckedChanged -= eventHandler;
				}
				this._ChkClients = value;
				checkBox = this._ChkClients;
				if (checkBox != null)
				{
					checkBox.CheckedChanged += eventHandler;
				}
			}
		}

		private Label Label31
		{
			get
			{
				return this._Label31;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Label31 = value;
			}
		}

		private TextBox TxbPref
		{
			get
			{
				return this._TxbPref;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._TxbPref = value;
			}
		}

		internal virtual Button Button5
		{
			get
			{
				return this._Button5;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button5_Click_1);
				Button button = this._Button5;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._Button5 = value;
				button = this._Button5;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		/// <summary>
		/// Each selection change in this combo box runs CboAbr_SelectedIndexChanged. Assigning
		/// DataSource or SelectedIndex in code also raises it.
		/// </summary>
		internal virtual ComboBox CboAbr
		{
			get
			{
				return this._CboAbr;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.CboAbr_SelectedIndexChanged);
				ComboBox comboBox = this._CboAbr;
				if (comboBox != null)
				{
					comboBox.SelectedIndexChanged -= value2;
				}
				this._CboAbr = value;
				comboBox = this._CboAbr;
				if (comboBox != null)
				{
					comboBox.SelectedIndexChanged += value2;
				}
			}
		}

		internal virtual ComboBox CboCaj
		{
			get
			{
				return this._CboCaj;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.CboCaj_SelectedIndexChanged);
				ComboBox comboBox = this._CboCaj;
				if (comboBox != null)
				{
					comboBox.SelectedIndexChanged -= value2;
				}
				this._CboCaj = value;
				comboBox = this._CboCaj;
				if (comboBox != null)
				{
					comboBox.SelectedIndexChanged += value2;
				}
			}
		}

		/// <summary>
		/// Selection changes are handled by ComboBox1_SelectedIndexChanged.
		/// </summary>
		internal virtual ComboBox CboOrderType
		{
			get
			{
				return this._CboOrderType;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.ComboBox1_SelectedIndexChanged);
				ComboBox comboBox = this._CboOrderType;
				if (comboBox != null)
				{
					comboBox.SelectedIndexChanged -= value2;
				}
				this._CboOrderType = value;
				comboBox = this._CboOrderType;
				if (comboBox != null)
				{
					comboBox.SelectedIndexChanged += value2;
				}
			}
		}

		private Label Label33
		{
			get
			{
				return this._Label33;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Label33 = value;
			}
		}

		internal virtual CheckBox ChkCaj
		{
			get
			{
				return this._ChkCaj;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._ChkCaj = value;
			}
		}

		internal virtual CheckBox ChkMes
		{
			get
			{
				return this._ChkMes;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._ChkMes = value;
			}
		}

		internal virtual CheckBox ChkProd
		{
			get
			{
				return this._ChkProd;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._ChkProd = value;
			}
		}

		internal virtual CheckBox ChkStaAbi
		{
			get
			{
				return this._ChkStaAbi;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._ChkStaAbi = value;
			}
		}

		internal virtual Button Button6
		{
			get
			{
				return this._Button6;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button6_Click);
				Button button = this._Button6;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._Button6 = value;
				button = this._Button6;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		private Label Label29
		{
			get
			{
				return this._Label29;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Label29 = value;
			}
		}

		private TextBox TxbComment
		{
			get
			{
				return this._TxbComment;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._TxbComment = value;
			}
		}

		/// <summary>
		/// Two handlers are moved together here, CellClick and RowEnter, so both follow the grid if
		/// it is replaced.
		/// </summary>
		internal virtual DataGridView DgvLocalOrd
		{
			get
			{
				return this._DgvLocalOrd;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				DataGridViewCellEventHandler value2 = new DataGridViewCellEventHandler(this.DgvLocalOrd_CellClick);
				DataGridViewCellEventHandler value3 = new DataGridViewCellEventHandler(this.DgvLocalOrd_RowEnter);
				DataGridView dataGridView = this._DgvLocalOrd;
				if (dataGridView != null)
				{
					dataGridView.CellClick -= value2;
					dataGridView.RowEnter -= value3;
				}
				this._DgvLocalOrd = value;
				dataGridView = this._DgvLocalOrd;
				if (dataGridView != null)
				{
					dataGridView.CellClick += value2;
					dataGridView.RowEnter += value3;
				}
			}
		}

		/// <summary>
		/// Clicks on this button run Button7_Click. The Button7 property further down uses
		/// Button7_Click_1.
		/// </summary>
		private Button BtnGetLocOrd
		{
			get
			{
				return this._BtnGetLocOrd;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button7_Click);
				Button button = this._BtnGetLocOrd;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._BtnGetLocOrd = value;
				button = this._BtnGetLocOrd;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		internal virtual Button BtnShowLocalOrd
		{
			get
			{
				return this._BtnShowLocalOrd;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.BtnShowOrd_Click);
				Button button = this._BtnShowLocalOrd;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._BtnShowLocalOrd = value;
				button = this._BtnShowLocalOrd;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		private TextBox TxbUuid
		{
			get
			{
				return this._TxbUuid;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._TxbUuid = value;
			}
		}

		internal virtual NumericUpDown NudPlusCount
		{
			get
			{
				return this._NudPlusCount;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._NudPlusCount = value;
			}
		}

		internal virtual ComboBox CboLocalSta
		{
			get
			{
				return this._CboLocalSta;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._CboLocalSta = value;
			}
		}

		/// <summary>
		/// Text edits run TxbLocalServer_TextChanged. TxbLocalSvr below has no handler.
		/// </summary>
		private TextBox TxbLocalServer
		{
			get
			{
				return this._TxbLocalServer;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.TxbLocalServer_TextChanged);
				TextBox textBox = this._TxbLocalServer;
				if (textBox != null)
				{
					textBox.TextChanged -= value2;
				}
				this._TxbLocalServer = value;
				textBox = this._TxbLocalServer;
				if (textBox != null)
				{
					textBox.TextChanged += value2;
				}
			}
		}

		/// <summary>
		/// Selection changes run CboMesLocal_SelectedIndexChanged.
		/// </summary>
		internal virtual ComboBox CboLocalServer
		{
			get
			{
				return this._CboLocalServer;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.CboMesLocal_SelectedIndexChanged);
				ComboBox comboBox = this._CboLocalServer;
				if (comboBox != null)
				{
					comboBox.SelectedIndexChanged -= value2;
				}
				this._CboLocalServer = value;
				comboBox = this._CboLocalServer;
				if (comboBox != null)
				{
					comboBox.SelectedIndexChanged += value2;
				}
			}
		}

		internal virtual Button BtnLocalSta
		{
			get
			{
				return this._BtnLocalSta;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.BtnLocalSta_Click);
				Button button = this._BtnLocalSta;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._BtnLocalSta = value;
				button = this._BtnLocalSta;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		private TextBox TxbLocalSvr
		{
			get
			{
				return this._TxbLocalSvr;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._TxbLocalSvr = value;
			}
		}

		private TextBox TxbLocalSta
		{
			get
			{
				return this._TxbLocalSta;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._TxbLocalSta = value;
			}
		}

		private Label LblCount
		{
			get
			{
				return this._LblCount;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._LblCount = value;
			}
		}

		internal virtual Button Button7
		{
			get
			{
				return this._Button7;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button7_Click_1);
				Button button = this._Button7;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._Button7 = value;
				button = this._Button7;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		internal virtual Button Button8
		{
			get
			{
				return this._Button8;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button8_Click);
				Button button = this._Button8;
				if (button != null)
				{
					button.Click -= value2;
				}
				this._Button8 = value;
				button = this._Button8;
				if (button != null)
				{
					button.Click += value2;
				}
			}
		}

		internal virtual CheckBox ChkRouting
		{
			get
			{
				return this._ChkRouting;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._ChkRouting = value;
			}
		}

		/// <summary>
		/// Custom add and remove that never lock. Each reads the current delegate, builds the
		/// combined or reduced one, and stores it only if the field still holds what was read. If
		/// another thread changed the field in between, CompareExchange returns the newer value and
		/// the loop tries again, so no concurrent subscription is lost.
		/// </summary>
		public event EventHandler FlagChanged
		{
			add
			{
				EventHandler eventHandler = this.FlagChangedEvent;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.FlagChangedEvent, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.FlagChangedEvent;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.FlagChangedEvent, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		/// <summary>
		/// Adds an item through AddPlu first, so subscribers see the updated state when they are
		/// notified.
		/// </summary>
		public void TriggerFlagChange()
		{
			this.AddPlu();
			// Copying the field to a local means a subscriber removed on another thread between
			// the null check and the call cannot cause a NullReferenceException.
			EventHandler flagChangedEvent = this.FlagChangedEvent;
			if (flagChangedEvent == null)
			{
				// With no subscribers the field is null, so the item is still added but no event
				// is raised.
				return;
			}
			flagChangedEvent(this, EventArgs.Empty);
		}
	}
}
