using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace TestOrdersAPIv1
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class FrmMain : global::System.Windows.Forms.Form
    {
        private IContainer components;

        private TextBox _TxbPlus;
        private Button _BtnPrepData;
        private Button _BtnAdd;
        private Label _label7;
        private Label _label3;
        private Label _label2;
        private TextBox _TxbCta;
        private Label _label1;
        private TextBox _TxbServidor;
        private ComboBox _CboTpoVta;
        private TextBox _TxbClave;
        private Label _Label4;
        private Label _Label5;
        private TextBox _TxbNombre;
        private Label _Label8;
        private TextBox _TxbDomicilio;
        private Label _Label9;
        private TextBox _TxbColonia;
        private Label _Label10;
        private TextBox _TxbCiudad;
        private Label _Label11;
        private TextBox _TxbCP;
        private Label _Label12;
        private TextBox _TxbTel;
        private Label _Label13;
        private TextBox _TxbCel;
        private Label _Label14;
        private TextBox _TxbMemo4;
        private Label _Label15;
        private TextBox _TxbMemo3;
        private Label _Label16;
        private TextBox _TxbMemo2;
        private Label _Label17;
        private TextBox _TxbMemo1;
        private Label _Label18;
        private TextBox _TxbPagos;
        private CheckBox _ChkIvaInc;
        private GroupBox _GroupBox1;
        private Label _Label6;
        private Label _Label19;
        private BackgroundWorker _BGWPrep;
        private ListBox _LstResults;
        private TextBox _TxbAbr;
        private TextBox _TxbCaj;
        private Label _Label20;
        private TextBox _TxbCorreo;
        private TextBox _TxbSubTotal;
        private Label _Label21;
        private TextBox _TxbIva;
        private Label _Label22;
        private TextBox _TxbCreditos;
        private Label _Label23;
        private TextBox _TxbCambio;
        private Label _Label24;
        private TextBox _TxbFolio;
        private Label _Label25;
        private TextBox _TxbCuenta;
        private Label _Label26;
        private Button _BtnRequest;
        private Button _BtnSend;
        private TextBox _TxbDate;
        private Label _Label27;
        private TextBox _TxbStatus;
        private Label _Label28;
        private GroupBox _GroupBox2;
        private Button _BtnTest;
        private Button _Button1;
        private Button _Button4;
        private Button _Button3;
        private Button _Button2;
        private CheckBox _ChkPagos;
        private Button _BtnAuth;
        private Button _BtnCatPlus;
        private CheckBox _ChkRandomPlus;
        private Button _BtnCleanPLUs;
        private GroupBox _GroupBox3;
        private Panel _PnlClients;
        private CheckBox _ChkClients;
        private Label _Label31;
        private TextBox _TxbPref;
        private Button _Button5;
        private ComboBox _CboAbr;
        private ComboBox _CboCaj;
        private ComboBox _CboOrderType;
        private Label _Label33;
        private CheckBox _ChkCaj;
        private CheckBox _ChkMes;
        private CheckBox _ChkProd;
        private CheckBox _ChkStaAbi;
        private Button _Button6;
        private Label _Label29;
        private TextBox _TxbComment;
        private DataGridView _DgvLocalOrd;
        private TextBox _TxbUuid;
        private NumericUpDown _NudPlusCount;
        private ComboBox _CboLocalSta;
        private TextBox _TxbLocalServer;
        private ComboBox _CboLocalServer;
        private TextBox _TxbLocalSvr;
        private TextBox _TxbLocalSta;
        private Label _LblCount;
        private Button _Button7;
        private Button _Button8;
        private CheckBox _ChkRouting;

        private readonly BindingSource bsData = new BindingSource();
        private DataTable dtPlus = new DataTable();
        private DataTable dtPagos = new DataTable();
        private DataTable dtCliente = new DataTable();
        private DataTable dtSubPlus = new DataTable();
        private DataTable dtPlusCat = new DataTable();
        private Dictionary<string, DataRow> idxPluCat;
        private DataTable dtPagosCat = new DataTable();
        private Dictionary<string, DataRow> idxPagosCat;
        private DataTable dtTpoVta = new DataTable();
        private Dictionary<string, DataRow> idxTpoVta;
        private DataTable dtIVA = new DataTable();
        private Dictionary<string, DataRow> idxIVA;
        private DataTable dtEmployee = new DataTable();
        private Dictionary<string, DataRow> idxEmployee;
        private DataTable dtTpoOrd = new DataTable();
        private Dictionary<string, DataRow> idxTpoOrd;
        private DataTable dtLocalOrd = new DataTable();
        private Dictionary<string, DataRow> idxLocalOrd;
        private OrdenarNota ord = new OrdenarNota();
        private DataRow rwPlu = null;
        private bool bolIvaInc = false;
        private string strPlus;
        private string strPagos;
        private string strFolioPayment;
        private string strNota;
        private string strCajero;
        private string strAbre;
        private int intTpoVta;
        private int intStaAbi;
        private decimal decTotSub;
        private decimal decTotIva;
        private decimal decCreditos;
        private decimal decCambio;
        private string orderComment = string.Empty;
        private bool bolInit = false;
        private List<PagoOrden> lstPagosOrden = new List<PagoOrden>();
        private List<PluOrden> lstPlusOrden = new List<PluOrden>();
        private List<ClienteOrden> lstCliente = new List<ClienteOrden>();
        private int intCountPlus;
        private FrmTxb fTxb = new FrmTxb(0);
        private string uniqueId;
        private object server;
        private object sta;
        public bool isFrmTxbVisible = false;
        private string[] sustantivos = new string[] { "sal", "pimienta", "crema", "cebolla", "tomate", "lechuga", "queso" };
        private string[] adjetivos = new string[] { "con", "sin", "mucho", "poco", "solo", "mitad" };
        private string[] verbos = new string[] { "corre", "salta", "brilla", "crece", "juega" };
        private EventHandler FlagChangedEvent;
        private static Random rng = new Random();

        public FrmMain()
        {
            Load += new EventHandler(Form1_Load);
            InitializeComponent();
        }

        // Form overrides dispose to clean up the component list.
        [global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is not null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
