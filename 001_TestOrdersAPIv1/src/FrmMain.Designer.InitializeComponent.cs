using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace TestOrdersAPIv1
{
    public partial class FrmMain : Form
    {
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.TxbPlus = new System.Windows.Forms.TextBox();
            this.BtnPrepData = new System.Windows.Forms.Button();
            this.BtnAdd = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.TxbCta = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.TxbServidor = new System.Windows.Forms.TextBox();
            this.CboTpoVta = new System.Windows.Forms.ComboBox();
            this.TxbClave = new System.Windows.Forms.TextBox();
            this.Label4 = new System.Windows.Forms.Label();
            this.Label5 = new System.Windows.Forms.Label();
            this.TxbNombre = new System.Windows.Forms.TextBox();
            this.Label8 = new System.Windows.Forms.Label();
            this.TxbDomicilio = new System.Windows.Forms.TextBox();
            this.Label9 = new System.Windows.Forms.Label();
            this.TxbColonia = new System.Windows.Forms.TextBox();
            this.Label10 = new System.Windows.Forms.Label();
            this.TxbCiudad = new System.Windows.Forms.TextBox();
            this.Label11 = new System.Windows.Forms.Label();
            this.TxbCP = new System.Windows.Forms.TextBox();
            this.Label12 = new System.Windows.Forms.Label();
            this.TxbTel = new System.Windows.Forms.TextBox();
            this.Label13 = new System.Windows.Forms.Label();
            this.TxbCel = new System.Windows.Forms.TextBox();
            this.Label14 = new System.Windows.Forms.Label();
            this.TxbMemo4 = new System.Windows.Forms.TextBox();
            this.Label15 = new System.Windows.Forms.Label();
            this.TxbMemo3 = new System.Windows.Forms.TextBox();
            this.Label16 = new System.Windows.Forms.Label();
            this.TxbMemo2 = new System.Windows.Forms.TextBox();
            this.Label17 = new System.Windows.Forms.Label();
            this.TxbMemo1 = new System.Windows.Forms.TextBox();
            this.Label18 = new System.Windows.Forms.Label();
            this.TxbPagos = new System.Windows.Forms.TextBox();
            this.ChkIvaInc = new System.Windows.Forms.CheckBox();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.PnlClients = new System.Windows.Forms.Panel();
            this.Label20 = new System.Windows.Forms.Label();
            this.TxbCorreo = new System.Windows.Forms.TextBox();
            this.ChkClients = new System.Windows.Forms.CheckBox();
            this.Label6 = new System.Windows.Forms.Label();
            this.Label19 = new System.Windows.Forms.Label();
            this.BGWPrep = new System.ComponentModel.BackgroundWorker();
            this.LstResults = new System.Windows.Forms.ListBox();
            this.TxbAbr = new System.Windows.Forms.TextBox();
            this.TxbCaj = new System.Windows.Forms.TextBox();
            this.TxbSubTotal = new System.Windows.Forms.TextBox();
            this.Label21 = new System.Windows.Forms.Label();
            this.TxbIva = new System.Windows.Forms.TextBox();
            this.Label22 = new System.Windows.Forms.Label();
            this.TxbCreditos = new System.Windows.Forms.TextBox();
            this.Label23 = new System.Windows.Forms.Label();
            this.TxbCambio = new System.Windows.Forms.TextBox();
            this.Label24 = new System.Windows.Forms.Label();
            this.TxbFolio = new System.Windows.Forms.TextBox();
            this.Label25 = new System.Windows.Forms.Label();
            this.TxbCuenta = new System.Windows.Forms.TextBox();
            this.Label26 = new System.Windows.Forms.Label();
            this.BtnRequest = new System.Windows.Forms.Button();
            this.BtnSend = new System.Windows.Forms.Button();
            this.TxbDate = new System.Windows.Forms.TextBox();
            this.Label27 = new System.Windows.Forms.Label();
            this.TxbStatus = new System.Windows.Forms.TextBox();
            this.Label28 = new System.Windows.Forms.Label();
            this.GroupBox2 = new System.Windows.Forms.GroupBox();
            this.Button8 = new System.Windows.Forms.Button();
            this.Button7 = new System.Windows.Forms.Button();
            this.NudPlusCount = new System.Windows.Forms.NumericUpDown();
            this.Button6 = new System.Windows.Forms.Button();
            this.ChkStaAbi = new System.Windows.Forms.CheckBox();
            this.ChkProd = new System.Windows.Forms.CheckBox();
            this.ChkCaj = new System.Windows.Forms.CheckBox();
            this.ChkMes = new System.Windows.Forms.CheckBox();
            this.CboOrderType = new System.Windows.Forms.ComboBox();
            this.Label33 = new System.Windows.Forms.Label();
            this.ChkRandomPlus = new System.Windows.Forms.CheckBox();
            this.TxbPref = new System.Windows.Forms.TextBox();
            this.CboCaj = new System.Windows.Forms.ComboBox();
            this.CboAbr = new System.Windows.Forms.ComboBox();
            this.Button5 = new System.Windows.Forms.Button();
            this.Label31 = new System.Windows.Forms.Label();
            this.ChkPagos = new System.Windows.Forms.CheckBox();
            this.GroupBox3 = new System.Windows.Forms.GroupBox();
            this.Label29 = new System.Windows.Forms.Label();
            this.TxbComment = new System.Windows.Forms.TextBox();
            this.BtnCleanPLUs = new System.Windows.Forms.Button();
            this.BtnCatPlus = new System.Windows.Forms.Button();
            this.Button4 = new System.Windows.Forms.Button();
            this.Button3 = new System.Windows.Forms.Button();
            this.Button2 = new System.Windows.Forms.Button();
            this.BtnTest = new System.Windows.Forms.Button();
            this.BtnAuth = new System.Windows.Forms.Button();
            this.Button1 = new System.Windows.Forms.Button();
            this.DgvLocalOrd = new System.Windows.Forms.DataGridView();
            this.BtnGetLocOrd = new System.Windows.Forms.Button();
            this.BtnShowLocalOrd = new System.Windows.Forms.Button();
            this.TxbUuid = new System.Windows.Forms.TextBox();
            this.CboLocalSta = new System.Windows.Forms.ComboBox();
            this.TxbLocalServer = new System.Windows.Forms.TextBox();
            this.CboLocalServer = new System.Windows.Forms.ComboBox();
            this.BtnLocalSta = new System.Windows.Forms.Button();
            this.TxbLocalSvr = new System.Windows.Forms.TextBox();
            this.TxbLocalSta = new System.Windows.Forms.TextBox();
            this.LblCount = new System.Windows.Forms.Label();
            this.ChkRouting = new System.Windows.Forms.CheckBox();
            this.GroupBox1.SuspendLayout();
            this.PnlClients.SuspendLayout();
            this.GroupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.NudPlusCount).BeginInit();
            this.GroupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.DgvLocalOrd).BeginInit();
            this.SuspendLayout();
            // 
            // TxbPlus
            // 
            this.TxbPlus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TxbPlus.Location = new System.Drawing.Point(6, 32);
            this.TxbPlus.Multiline = true;
            this.TxbPlus.Name = "TxbPlus";
            this.TxbPlus.ReadOnly = true;
            this.TxbPlus.Size = new System.Drawing.Size(288, 154);
            this.TxbPlus.TabIndex = 57;
            this.TxbPlus.WordWrap = false;
            // 
            // BtnPrepData
            // 
            this.BtnPrepData.Location = new System.Drawing.Point(373, 6);
            this.BtnPrepData.Name = "BtnPrepData";
            this.BtnPrepData.Size = new System.Drawing.Size(73, 36);
            this.BtnPrepData.TabIndex = 56;
            this.BtnPrepData.Text = "Iniciar";
            this.BtnPrepData.UseVisualStyleBackColor = true;
            // 
            // BtnAdd
            // 
            this.BtnAdd.Location = new System.Drawing.Point(450, 6);
            this.BtnAdd.Name = "BtnAdd";
            this.BtnAdd.Size = new System.Drawing.Size(73, 36);
            this.BtnAdd.TabIndex = 55;
            this.BtnAdd.Text = "Genera Cuenta";
            this.BtnAdd.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(318, 21);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(49, 13);
            this.label7.TabIndex = 54;
            this.label7.Text = "TipoVta";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(94, 22);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(25, 13);
            this.label3.TabIndex = 50;
            this.label3.Text = "Mes";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(25, 13);
            this.label2.TabIndex = 49;
            this.label2.Text = "Cta";
            // 
            // TxbCta
            // 
            this.TxbCta.Location = new System.Drawing.Point(35, 45);
            this.TxbCta.MaxLength = 8;
            this.TxbCta.Name = "TxbCta";
            this.TxbCta.Size = new System.Drawing.Size(55, 20);
            this.TxbCta.TabIndex = 45;
            this.TxbCta.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 44;
            this.label1.Text = "Servidor:";
            // 
            // TxbServidor
            // 
            this.TxbServidor.Location = new System.Drawing.Point(83, 14);
            this.TxbServidor.Name = "TxbServidor";
            this.TxbServidor.Size = new System.Drawing.Size(279, 20);
            this.TxbServidor.TabIndex = 43;
            // 
            // CboTpoVta
            // 
            this.CboTpoVta.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CboTpoVta.FormattingEnabled = true;
            this.CboTpoVta.Location = new System.Drawing.Point(367, 18);
            this.CboTpoVta.Name = "CboTpoVta";
            this.CboTpoVta.Size = new System.Drawing.Size(121, 21);
            this.CboTpoVta.TabIndex = 68;
            // 
            // TxbClave
            // 
            this.TxbClave.Location = new System.Drawing.Point(77, 9);
            this.TxbClave.Name = "TxbClave";
            this.TxbClave.ReadOnly = true;
            this.TxbClave.Size = new System.Drawing.Size(79, 20);
            this.TxbClave.TabIndex = 69;
            // 
            // Label4
            // 
            this.Label4.AutoSize = true;
            this.Label4.Location = new System.Drawing.Point(37, 12);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(37, 13);
            this.Label4.TabIndex = 76;
            this.Label4.Text = "Clave";
            // 
            // Label5
            // 
            this.Label5.AutoSize = true;
            this.Label5.Location = new System.Drawing.Point(31, 34);
            this.Label5.Name = "Label5";
            this.Label5.Size = new System.Drawing.Size(43, 13);
            this.Label5.TabIndex = 78;
            this.Label5.Text = "Nombre";
            // 
            // TxbNombre
            // 
            this.TxbNombre.Location = new System.Drawing.Point(77, 31);
            this.TxbNombre.Name = "TxbNombre";
            this.TxbNombre.Size = new System.Drawing.Size(250, 20);
            this.TxbNombre.TabIndex = 77;
            this.TxbNombre.Text = "Cliente Prueba";
            // 
            // Label8
            // 
            this.Label8.AutoSize = true;
            this.Label8.Location = new System.Drawing.Point(13, 56);
            this.Label8.Name = "Label8";
            this.Label8.Size = new System.Drawing.Size(61, 13);
            this.Label8.TabIndex = 80;
            this.Label8.Text = "Domicilio";
            // 
            // TxbDomicilio
            // 
            this.TxbDomicilio.Location = new System.Drawing.Point(77, 53);
            this.TxbDomicilio.Name = "TxbDomicilio";
            this.TxbDomicilio.Size = new System.Drawing.Size(250, 20);
            this.TxbDomicilio.TabIndex = 79;
            this.TxbDomicilio.Text = "Calle Ejemplo 100";
            // 
            // Label9
            // 
            this.Label9.AutoSize = true;
            this.Label9.Location = new System.Drawing.Point(25, 78);
            this.Label9.Name = "Label9";
            this.Label9.Size = new System.Drawing.Size(49, 13);
            this.Label9.TabIndex = 82;
            this.Label9.Text = "Colonia";
            // 
            // TxbColonia
            // 
            this.TxbColonia.Location = new System.Drawing.Point(77, 75);
            this.TxbColonia.Name = "TxbColonia";
            this.TxbColonia.Size = new System.Drawing.Size(250, 20);
            this.TxbColonia.TabIndex = 81;
            this.TxbColonia.Text = "Colonia Ejemplo";
            // 
            // Label10
            // 
            this.Label10.AutoSize = true;
            this.Label10.Location = new System.Drawing.Point(31, 100);
            this.Label10.Name = "Label10";
            this.Label10.Size = new System.Drawing.Size(43, 13);
            this.Label10.TabIndex = 84;
            this.Label10.Text = "Ciudad";
            // 
            // TxbCiudad
            // 
            this.TxbCiudad.Location = new System.Drawing.Point(77, 97);
            this.TxbCiudad.Name = "TxbCiudad";
            this.TxbCiudad.Size = new System.Drawing.Size(250, 20);
            this.TxbCiudad.TabIndex = 83;
            this.TxbCiudad.Text = "Ciudad Ejemplo, Estado";
            // 
            // Label11
            // 
            this.Label11.AutoSize = true;
            this.Label11.Location = new System.Drawing.Point(43, 122);
            this.Label11.Name = "Label11";
            this.Label11.Size = new System.Drawing.Size(31, 13);
            this.Label11.TabIndex = 86;
            this.Label11.Text = "C.P.";
            // 
            // TxbCP
            // 
            this.TxbCP.Location = new System.Drawing.Point(77, 119);
            this.TxbCP.Name = "TxbCP";
            this.TxbCP.Size = new System.Drawing.Size(58, 20);
            this.TxbCP.TabIndex = 85;
            this.TxbCP.Text = "12345";
            // 
            // Label12
            // 
            this.Label12.AutoSize = true;
            this.Label12.Location = new System.Drawing.Point(220, 12);
            this.Label12.Name = "Label12";
            this.Label12.Size = new System.Drawing.Size(25, 13);
            this.Label12.TabIndex = 88;
            this.Label12.Text = "Tel";
            // 
            // TxbTel
            // 
            this.TxbTel.Location = new System.Drawing.Point(248, 9);
            this.TxbTel.Name = "TxbTel";
            this.TxbTel.Size = new System.Drawing.Size(79, 20);
            this.TxbTel.TabIndex = 87;
            this.TxbTel.Text = "5550000001";
            // 
            // Label13
            // 
            this.Label13.AutoSize = true;
            this.Label13.Location = new System.Drawing.Point(49, 144);
            this.Label13.Name = "Label13";
            this.Label13.Size = new System.Drawing.Size(25, 13);
            this.Label13.TabIndex = 90;
            this.Label13.Text = "Cel";
            // 
            // TxbCel
            // 
            this.TxbCel.Location = new System.Drawing.Point(77, 141);
            this.TxbCel.Name = "TxbCel";
            this.TxbCel.Size = new System.Drawing.Size(79, 20);
            this.TxbCel.TabIndex = 89;
            this.TxbCel.Text = "5550000002";
            // 
            // Label14
            // 
            this.Label14.AutoSize = true;
            this.Label14.Location = new System.Drawing.Point(34, 232);
            this.Label14.Name = "Label14";
            this.Label14.Size = new System.Drawing.Size(37, 13);
            this.Label14.TabIndex = 98;
            this.Label14.Text = "Memo4";
            // 
            // TxbMemo4
            // 
            this.TxbMemo4.Location = new System.Drawing.Point(77, 229);
            this.TxbMemo4.Name = "TxbMemo4";
            this.TxbMemo4.Size = new System.Drawing.Size(190, 20);
            this.TxbMemo4.TabIndex = 97;
            // 
            // Label15
            // 
            this.Label15.AutoSize = true;
            this.Label15.Location = new System.Drawing.Point(34, 210);
            this.Label15.Name = "Label15";
            this.Label15.Size = new System.Drawing.Size(37, 13);
            this.Label15.TabIndex = 96;
            this.Label15.Text = "Memo3";
            // 
            // TxbMemo3
            // 
            this.TxbMemo3.Location = new System.Drawing.Point(77, 207);
            this.TxbMemo3.Name = "TxbMemo3";
            this.TxbMemo3.Size = new System.Drawing.Size(190, 20);
            this.TxbMemo3.TabIndex = 95;
            // 
            // Label16
            // 
            this.Label16.AutoSize = true;
            this.Label16.Location = new System.Drawing.Point(34, 188);
            this.Label16.Name = "Label16";
            this.Label16.Size = new System.Drawing.Size(37, 13);
            this.Label16.TabIndex = 94;
            this.Label16.Text = "Memo2";
            // 
            // TxbMemo2
            // 
            this.TxbMemo2.Location = new System.Drawing.Point(77, 185);
            this.TxbMemo2.Name = "TxbMemo2";
            this.TxbMemo2.Size = new System.Drawing.Size(190, 20);
            this.TxbMemo2.TabIndex = 93;
            // 
            // Label17
            // 
            this.Label17.AutoSize = true;
            this.Label17.Location = new System.Drawing.Point(34, 166);
            this.Label17.Name = "Label17";
            this.Label17.Size = new System.Drawing.Size(37, 13);
            this.Label17.TabIndex = 92;
            this.Label17.Text = "Memo1";
            // 
            // TxbMemo1
            // 
            this.TxbMemo1.Location = new System.Drawing.Point(77, 163);
            this.TxbMemo1.Name = "TxbMemo1";
            this.TxbMemo1.Size = new System.Drawing.Size(190, 20);
            this.TxbMemo1.TabIndex = 91;
            // 
            // Label18
            // 
            this.Label18.AutoSize = true;
            this.Label18.Location = new System.Drawing.Point(94, 48);
            this.Label18.Name = "Label18";
            this.Label18.Size = new System.Drawing.Size(25, 13);
            this.Label18.TabIndex = 99;
            this.Label18.Text = "Caj";
            // 
            // TxbPagos
            // 
            this.TxbPagos.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TxbPagos.Location = new System.Drawing.Point(302, 32);
            this.TxbPagos.Multiline = true;
            this.TxbPagos.Name = "TxbPagos";
            this.TxbPagos.ReadOnly = true;
            this.TxbPagos.Size = new System.Drawing.Size(285, 98);
            this.TxbPagos.TabIndex = 101;
            this.TxbPagos.WordWrap = false;
            // 
            // ChkIvaInc
            // 
            this.ChkIvaInc.AutoSize = true;
            this.ChkIvaInc.Location = new System.Drawing.Point(249, 70);
            this.ChkIvaInc.Name = "ChkIvaInc";
            this.ChkIvaInc.Size = new System.Drawing.Size(158, 17);
            this.ChkIvaInc.TabIndex = 102;
            this.ChkIvaInc.Text = "Iva Incluido en precio";
            this.ChkIvaInc.UseVisualStyleBackColor = true;
            // 
            // GroupBox1
            // 
            this.GroupBox1.Controls.Add(this.PnlClients);
            this.GroupBox1.Controls.Add(this.ChkClients);
            this.GroupBox1.Location = new System.Drawing.Point(632, 48);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(346, 338);
            this.GroupBox1.TabIndex = 103;
            this.GroupBox1.TabStop = false;
            this.GroupBox1.Text = "Cliente";
            // 
            // PnlClients
            // 
            this.PnlClients.Controls.Add(this.Label20);
            this.PnlClients.Controls.Add(this.TxbCel);
            this.PnlClients.Controls.Add(this.Label4);
            this.PnlClients.Controls.Add(this.Label12);
            this.PnlClients.Controls.Add(this.TxbCorreo);
            this.PnlClients.Controls.Add(this.Label13);
            this.PnlClients.Controls.Add(this.TxbClave);
            this.PnlClients.Controls.Add(this.TxbTel);
            this.PnlClients.Controls.Add(this.TxbNombre);
            this.PnlClients.Controls.Add(this.TxbMemo1);
            this.PnlClients.Controls.Add(this.Label5);
            this.PnlClients.Controls.Add(this.Label11);
            this.PnlClients.Controls.Add(this.TxbDomicilio);
            this.PnlClients.Controls.Add(this.Label17);
            this.PnlClients.Controls.Add(this.Label14);
            this.PnlClients.Controls.Add(this.TxbCP);
            this.PnlClients.Controls.Add(this.Label8);
            this.PnlClients.Controls.Add(this.TxbMemo2);
            this.PnlClients.Controls.Add(this.TxbMemo4);
            this.PnlClients.Controls.Add(this.Label10);
            this.PnlClients.Controls.Add(this.TxbColonia);
            this.PnlClients.Controls.Add(this.Label16);
            this.PnlClients.Controls.Add(this.Label15);
            this.PnlClients.Controls.Add(this.TxbCiudad);
            this.PnlClients.Controls.Add(this.Label9);
            this.PnlClients.Controls.Add(this.TxbMemo3);
            this.PnlClients.Location = new System.Drawing.Point(6, 40);
            this.PnlClients.Name = "PnlClients";
            this.PnlClients.Size = new System.Drawing.Size(333, 281);
            this.PnlClients.TabIndex = 136;
            // 
            // Label20
            // 
            this.Label20.AutoSize = true;
            this.Label20.Location = new System.Drawing.Point(31, 254);
            this.Label20.Name = "Label20";
            this.Label20.Size = new System.Drawing.Size(43, 13);
            this.Label20.TabIndex = 100;
            this.Label20.Text = "Correo";
            // 
            // TxbCorreo
            // 
            this.TxbCorreo.Location = new System.Drawing.Point(77, 251);
            this.TxbCorreo.Name = "TxbCorreo";
            this.TxbCorreo.Size = new System.Drawing.Size(190, 20);
            this.TxbCorreo.TabIndex = 99;
            this.TxbCorreo.Text = "cliente@correo.example";
            // 
            // ChkClients
            // 
            this.ChkClients.AutoSize = true;
            this.ChkClients.Location = new System.Drawing.Point(22, 19);
            this.ChkClients.Name = "ChkClients";
            this.ChkClients.Size = new System.Drawing.Size(134, 17);
            this.ChkClients.TabIndex = 101;
            this.ChkClients.Text = "Habilitar Clientes";
            this.ChkClients.UseVisualStyleBackColor = true;
            // 
            // Label6
            // 
            this.Label6.AutoSize = true;
            this.Label6.Location = new System.Drawing.Point(3, 16);
            this.Label6.Name = "Label6";
            this.Label6.Size = new System.Drawing.Size(31, 13);
            this.Label6.TabIndex = 99;
            this.Label6.Text = "PLUS";
            // 
            // Label19
            // 
            this.Label19.AutoSize = true;
            this.Label19.Location = new System.Drawing.Point(299, 16);
            this.Label19.Name = "Label19";
            this.Label19.Size = new System.Drawing.Size(37, 13);
            this.Label19.TabIndex = 104;
            this.Label19.Text = "Pagos";
            // 
            // BGWPrep
            // 
            this.BGWPrep.WorkerReportsProgress = true;
            this.BGWPrep.WorkerSupportsCancellation = true;
            // 
            // LstResults
            // 
            this.LstResults.FormattingEnabled = true;
            this.LstResults.Location = new System.Drawing.Point(15, 352);
            this.LstResults.Name = "LstResults";
            this.LstResults.Size = new System.Drawing.Size(586, 160);
            this.LstResults.TabIndex = 105;
            // 
            // TxbAbr
            // 
            this.TxbAbr.Location = new System.Drawing.Point(119, 19);
            this.TxbAbr.MaxLength = 4;
            this.TxbAbr.Name = "TxbAbr";
            this.TxbAbr.Size = new System.Drawing.Size(30, 20);
            this.TxbAbr.TabIndex = 106;
            this.TxbAbr.Text = "1070";
            this.TxbAbr.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // TxbCaj
            // 
            this.TxbCaj.Location = new System.Drawing.Point(119, 45);
            this.TxbCaj.MaxLength = 4;
            this.TxbCaj.Name = "TxbCaj";
            this.TxbCaj.Size = new System.Drawing.Size(30, 20);
            this.TxbCaj.TabIndex = 107;
            this.TxbCaj.Text = "1070";
            this.TxbCaj.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // TxbSubTotal
            // 
            this.TxbSubTotal.Location = new System.Drawing.Point(369, 166);
            this.TxbSubTotal.Name = "TxbSubTotal";
            this.TxbSubTotal.ReadOnly = true;
            this.TxbSubTotal.Size = new System.Drawing.Size(58, 20);
            this.TxbSubTotal.TabIndex = 108;
            this.TxbSubTotal.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Label21
            // 
            this.Label21.AutoSize = true;
            this.Label21.Location = new System.Drawing.Point(308, 169);
            this.Label21.Name = "Label21";
            this.Label21.Size = new System.Drawing.Size(55, 13);
            this.Label21.TabIndex = 109;
            this.Label21.Text = "SubTotal";
            // 
            // TxbIva
            // 
            this.TxbIva.Location = new System.Drawing.Point(369, 189);
            this.TxbIva.Name = "TxbIva";
            this.TxbIva.ReadOnly = true;
            this.TxbIva.Size = new System.Drawing.Size(58, 20);
            this.TxbIva.TabIndex = 110;
            this.TxbIva.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Label22
            // 
            this.Label22.AutoSize = true;
            this.Label22.Location = new System.Drawing.Point(338, 192);
            this.Label22.Name = "Label22";
            this.Label22.Size = new System.Drawing.Size(25, 13);
            this.Label22.TabIndex = 111;
            this.Label22.Text = "Iva";
            // 
            // TxbCreditos
            // 
            this.TxbCreditos.Location = new System.Drawing.Point(520, 166);
            this.TxbCreditos.Name = "TxbCreditos";
            this.TxbCreditos.ReadOnly = true;
            this.TxbCreditos.Size = new System.Drawing.Size(58, 20);
            this.TxbCreditos.TabIndex = 112;
            this.TxbCreditos.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Label23
            // 
            this.Label23.AutoSize = true;
            this.Label23.Location = new System.Drawing.Point(459, 169);
            this.Label23.Name = "Label23";
            this.Label23.Size = new System.Drawing.Size(55, 13);
            this.Label23.TabIndex = 113;
            this.Label23.Text = "Creditos";
            // 
            // TxbCambio
            // 
            this.TxbCambio.Location = new System.Drawing.Point(520, 189);
            this.TxbCambio.Name = "TxbCambio";
            this.TxbCambio.ReadOnly = true;
            this.TxbCambio.Size = new System.Drawing.Size(58, 20);
            this.TxbCambio.TabIndex = 114;
            this.TxbCambio.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Label24
            // 
            this.Label24.AutoSize = true;
            this.Label24.Location = new System.Drawing.Point(471, 192);
            this.Label24.Name = "Label24";
            this.Label24.Size = new System.Drawing.Size(43, 13);
            this.Label24.TabIndex = 115;
            this.Label24.Text = "Cambio";
            // 
            // TxbFolio
            // 
            this.TxbFolio.Location = new System.Drawing.Point(520, 212);
            this.TxbFolio.Name = "TxbFolio";
            this.TxbFolio.ReadOnly = true;
            this.TxbFolio.Size = new System.Drawing.Size(58, 20);
            this.TxbFolio.TabIndex = 116;
            this.TxbFolio.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Label25
            // 
            this.Label25.AutoSize = true;
            this.Label25.Location = new System.Drawing.Point(477, 215);
            this.Label25.Name = "Label25";
            this.Label25.Size = new System.Drawing.Size(37, 13);
            this.Label25.TabIndex = 117;
            this.Label25.Text = "Folio";
            // 
            // TxbCuenta
            // 
            this.TxbCuenta.Location = new System.Drawing.Point(369, 212);
            this.TxbCuenta.Name = "TxbCuenta";
            this.TxbCuenta.ReadOnly = true;
            this.TxbCuenta.Size = new System.Drawing.Size(58, 20);
            this.TxbCuenta.TabIndex = 118;
            this.TxbCuenta.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Label26
            // 
            this.Label26.AutoSize = true;
            this.Label26.Location = new System.Drawing.Point(320, 215);
            this.Label26.Name = "Label26";
            this.Label26.Size = new System.Drawing.Size(43, 13);
            this.Label26.TabIndex = 119;
            this.Label26.Text = "Cuenta";
            // 
            // BtnRequest
            // 
            this.BtnRequest.Location = new System.Drawing.Point(747, 6);
            this.BtnRequest.Name = "BtnRequest";
            this.BtnRequest.Size = new System.Drawing.Size(73, 36);
            this.BtnRequest.TabIndex = 121;
            this.BtnRequest.Text = "Request json";
            this.BtnRequest.UseVisualStyleBackColor = true;
            // 
            // BtnSend
            // 
            this.BtnSend.Location = new System.Drawing.Point(528, 6);
            this.BtnSend.Name = "BtnSend";
            this.BtnSend.Size = new System.Drawing.Size(73, 36);
            this.BtnSend.TabIndex = 122;
            this.BtnSend.Text = "Envia Cuenta";
            this.BtnSend.UseVisualStyleBackColor = true;
            // 
            // TxbDate
            // 
            this.TxbDate.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.TxbDate.Location = new System.Drawing.Point(369, 235);
            this.TxbDate.Name = "TxbDate";
            this.TxbDate.ReadOnly = true;
            this.TxbDate.Size = new System.Drawing.Size(209, 20);
            this.TxbDate.TabIndex = 123;
            this.TxbDate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Label27
            // 
            this.Label27.AutoSize = true;
            this.Label27.Location = new System.Drawing.Point(326, 238);
            this.Label27.Name = "Label27";
            this.Label27.Size = new System.Drawing.Size(37, 13);
            this.Label27.TabIndex = 124;
            this.Label27.Text = "Fecha";
            // 
            // TxbStatus
            // 
            this.TxbStatus.Location = new System.Drawing.Point(369, 143);
            this.TxbStatus.Name = "TxbStatus";
            this.TxbStatus.ReadOnly = true;
            this.TxbStatus.Size = new System.Drawing.Size(58, 20);
            this.TxbStatus.TabIndex = 125;
            this.TxbStatus.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // Label28
            // 
            this.Label28.AutoSize = true;
            this.Label28.Location = new System.Drawing.Point(320, 146);
            this.Label28.Name = "Label28";
            this.Label28.Size = new System.Drawing.Size(43, 13);
            this.Label28.TabIndex = 126;
            this.Label28.Text = "Status";
            // 
            // GroupBox2
            // 
            this.GroupBox2.Controls.Add(this.ChkRouting);
            this.GroupBox2.Controls.Add(this.Button8);
            this.GroupBox2.Controls.Add(this.Button7);
            this.GroupBox2.Controls.Add(this.NudPlusCount);
            this.GroupBox2.Controls.Add(this.Button6);
            this.GroupBox2.Controls.Add(this.ChkStaAbi);
            this.GroupBox2.Controls.Add(this.ChkProd);
            this.GroupBox2.Controls.Add(this.ChkCaj);
            this.GroupBox2.Controls.Add(this.ChkMes);
            this.GroupBox2.Controls.Add(this.CboOrderType);
            this.GroupBox2.Controls.Add(this.Label33);
            this.GroupBox2.Controls.Add(this.CboTpoVta);
            this.GroupBox2.Controls.Add(this.ChkRandomPlus);
            this.GroupBox2.Controls.Add(this.TxbPref);
            this.GroupBox2.Controls.Add(this.TxbCta);
            this.GroupBox2.Controls.Add(this.TxbAbr);
            this.GroupBox2.Controls.Add(this.TxbCaj);
            this.GroupBox2.Controls.Add(this.CboCaj);
            this.GroupBox2.Controls.Add(this.CboAbr);
            this.GroupBox2.Controls.Add(this.Button5);
            this.GroupBox2.Controls.Add(this.Label31);
            this.GroupBox2.Controls.Add(this.ChkPagos);
            this.GroupBox2.Controls.Add(this.GroupBox3);
            this.GroupBox2.Controls.Add(this.LstResults);
            this.GroupBox2.Controls.Add(this.ChkIvaInc);
            this.GroupBox2.Controls.Add(this.label2);
            this.GroupBox2.Controls.Add(this.label3);
            this.GroupBox2.Controls.Add(this.label7);
            this.GroupBox2.Controls.Add(this.Button4);
            this.GroupBox2.Controls.Add(this.Button3);
            this.GroupBox2.Controls.Add(this.Label18);
            this.GroupBox2.Controls.Add(this.Button2);
            this.GroupBox2.Location = new System.Drawing.Point(15, 48);
            this.GroupBox2.Name = "GroupBox2";
            this.GroupBox2.Size = new System.Drawing.Size(610, 550);
            this.GroupBox2.TabIndex = 131;
            this.GroupBox2.TabStop = false;
            this.GroupBox2.Text = "Datos a Enviar";
            // 
            // Button8
            // 
            this.Button8.Location = new System.Drawing.Point(544, 518);
            this.Button8.Name = "Button8";
            this.Button8.Size = new System.Drawing.Size(54, 23);
            this.Button8.TabIndex = 161;
            this.Button8.Text = "ApiKey";
            this.Button8.UseVisualStyleBackColor = true;
            // 
            // Button7
            // 
            this.Button7.Location = new System.Drawing.Point(424, 518);
            this.Button7.Name = "Button7";
            this.Button7.Size = new System.Drawing.Size(75, 23);
            this.Button7.TabIndex = 155;
            this.Button7.Text = "Horarios";
            this.Button7.UseVisualStyleBackColor = true;
            // 
            // NudPlusCount
            // 
            this.NudPlusCount.Location = new System.Drawing.Point(549, 29);
            this.NudPlusCount.Maximum = new decimal(new int[] {20, 0, 0, 0});
            this.NudPlusCount.Name = "NudPlusCount";
            this.NudPlusCount.Size = new System.Drawing.Size(39, 20);
            this.NudPlusCount.TabIndex = 154;
            // 
            // Button6
            // 
            this.Button6.Location = new System.Drawing.Point(177, 518);
            this.Button6.Name = "Button6";
            this.Button6.Size = new System.Drawing.Size(75, 23);
            this.Button6.TabIndex = 150;
            this.Button6.Text = "Tps Orden";
            this.Button6.UseVisualStyleBackColor = true;
            // 
            // ChkStaAbi
            // 
            this.ChkStaAbi.AutoSize = true;
            this.ChkStaAbi.Location = new System.Drawing.Point(139, 70);
            this.ChkStaAbi.Name = "ChkStaAbi";
            this.ChkStaAbi.Size = new System.Drawing.Size(104, 17);
            this.ChkStaAbi.TabIndex = 149;
            this.ChkStaAbi.Text = "Orden Cerrada";
            this.ChkStaAbi.UseVisualStyleBackColor = true;
            // 
            // ChkProd
            // 
            this.ChkProd.AutoSize = true;
            this.ChkProd.Location = new System.Drawing.Point(413, 70);
            this.ChkProd.Name = "ChkProd";
            this.ChkProd.Size = new System.Drawing.Size(86, 17);
            this.ChkProd.TabIndex = 148;
            this.ChkProd.Text = "Produccion";
            this.ChkProd.UseVisualStyleBackColor = true;
            // 
            // ChkCaj
            // 
            this.ChkCaj.AutoSize = true;
            this.ChkCaj.Location = new System.Drawing.Point(287, 48);
            this.ChkCaj.Name = "ChkCaj";
            this.ChkCaj.Size = new System.Drawing.Size(15, 14);
            this.ChkCaj.TabIndex = 147;
            this.ChkCaj.UseVisualStyleBackColor = true;
            // 
            // ChkMes
            // 
            this.ChkMes.AutoSize = true;
            this.ChkMes.Location = new System.Drawing.Point(287, 21);
            this.ChkMes.Name = "ChkMes";
            this.ChkMes.Size = new System.Drawing.Size(15, 14);
            this.ChkMes.TabIndex = 146;
            this.ChkMes.UseVisualStyleBackColor = true;
            // 
            // CboOrderType
            // 
            this.CboOrderType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CboOrderType.FormattingEnabled = true;
            this.CboOrderType.Location = new System.Drawing.Point(367, 46);
            this.CboOrderType.Name = "CboOrderType";
            this.CboOrderType.Size = new System.Drawing.Size(152, 21);
            this.CboOrderType.TabIndex = 144;
            // 
            // Label33
            // 
            this.Label33.AutoSize = true;
            this.Label33.Location = new System.Drawing.Point(318, 51);
            this.Label33.Name = "Label33";
            this.Label33.Size = new System.Drawing.Size(49, 13);
            this.Label33.TabIndex = 145;
            this.Label33.Text = "TipoOrd";
            // 
            // ChkRandomPlus
            // 
            this.ChkRandomPlus.Location = new System.Drawing.Point(499, 13);
            this.ChkRandomPlus.Name = "ChkRandomPlus";
            this.ChkRandomPlus.Size = new System.Drawing.Size(87, 36);
            this.ChkRandomPlus.TabIndex = 135;
            this.ChkRandomPlus.Text = "Auto añade Plus";
            this.ChkRandomPlus.UseVisualStyleBackColor = true;
            // 
            // TxbPref
            // 
            this.TxbPref.Location = new System.Drawing.Point(35, 21);
            this.TxbPref.MaxLength = 3;
            this.TxbPref.Name = "TxbPref";
            this.TxbPref.Size = new System.Drawing.Size(24, 20);
            this.TxbPref.TabIndex = 138;
            this.TxbPref.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // CboCaj
            // 
            this.CboCaj.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CboCaj.DropDownWidth = 200;
            this.CboCaj.FormattingEnabled = true;
            this.CboCaj.Location = new System.Drawing.Point(154, 45);
            this.CboCaj.Name = "CboCaj";
            this.CboCaj.Size = new System.Drawing.Size(128, 21);
            this.CboCaj.TabIndex = 143;
            // 
            // CboAbr
            // 
            this.CboAbr.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CboAbr.DropDownWidth = 200;
            this.CboAbr.FormattingEnabled = true;
            this.CboAbr.Location = new System.Drawing.Point(154, 18);
            this.CboAbr.Name = "CboAbr";
            this.CboAbr.Size = new System.Drawing.Size(128, 21);
            this.CboAbr.TabIndex = 141;
            // 
            // Button5
            // 
            this.Button5.Location = new System.Drawing.Point(339, 518);
            this.Button5.Name = "Button5";
            this.Button5.Size = new System.Drawing.Size(75, 23);
            this.Button5.TabIndex = 140;
            this.Button5.Text = "Empleados";
            this.Button5.UseVisualStyleBackColor = true;
            // 
            // Label31
            // 
            this.Label31.AutoSize = true;
            this.Label31.Location = new System.Drawing.Point(6, 24);
            this.Label31.Name = "Label31";
            this.Label31.Size = new System.Drawing.Size(31, 13);
            this.Label31.TabIndex = 139;
            this.Label31.Text = "Pref";
            // 
            // ChkPagos
            // 
            this.ChkPagos.AutoSize = true;
            this.ChkPagos.Location = new System.Drawing.Point(35, 70);
            this.ChkPagos.Name = "ChkPagos";
            this.ChkPagos.Size = new System.Drawing.Size(98, 17);
            this.ChkPagos.TabIndex = 132;
            this.ChkPagos.Text = "Enviar pagos";
            this.ChkPagos.UseVisualStyleBackColor = true;
            // 
            // GroupBox3
            // 
            this.GroupBox3.Controls.Add(this.Label29);
            this.GroupBox3.Controls.Add(this.Label6);
            this.GroupBox3.Controls.Add(this.TxbComment);
            this.GroupBox3.Controls.Add(this.BtnCleanPLUs);
            this.GroupBox3.Controls.Add(this.TxbIva);
            this.GroupBox3.Controls.Add(this.BtnCatPlus);
            this.GroupBox3.Controls.Add(this.Label23);
            this.GroupBox3.Controls.Add(this.Label22);
            this.GroupBox3.Controls.Add(this.TxbCreditos);
            this.GroupBox3.Controls.Add(this.TxbSubTotal);
            this.GroupBox3.Controls.Add(this.Label24);
            this.GroupBox3.Controls.Add(this.Label21);
            this.GroupBox3.Controls.Add(this.TxbCambio);
            this.GroupBox3.Controls.Add(this.Label25);
            this.GroupBox3.Controls.Add(this.TxbFolio);
            this.GroupBox3.Controls.Add(this.Label19);
            this.GroupBox3.Controls.Add(this.Label26);
            this.GroupBox3.Controls.Add(this.TxbCuenta);
            this.GroupBox3.Controls.Add(this.TxbStatus);
            this.GroupBox3.Controls.Add(this.TxbPagos);
            this.GroupBox3.Controls.Add(this.TxbPlus);
            this.GroupBox3.Controls.Add(this.TxbDate);
            this.GroupBox3.Controls.Add(this.Label28);
            this.GroupBox3.Controls.Add(this.Label27);
            this.GroupBox3.Location = new System.Drawing.Point(11, 85);
            this.GroupBox3.Name = "GroupBox3";
            this.GroupBox3.Size = new System.Drawing.Size(593, 264);
            this.GroupBox3.TabIndex = 136;
            this.GroupBox3.TabStop = false;
            this.GroupBox3.Text = "Datos";
            // 
            // Label29
            // 
            this.Label29.AutoSize = true;
            this.Label29.Location = new System.Drawing.Point(3, 217);
            this.Label29.Name = "Label29";
            this.Label29.Size = new System.Drawing.Size(127, 13);
            this.Label29.TabIndex = 137;
            this.Label29.Text = "Comentario de Orden:";
            // 
            // TxbComment
            // 
            this.TxbComment.Location = new System.Drawing.Point(6, 233);
            this.TxbComment.Name = "TxbComment";
            this.TxbComment.Size = new System.Drawing.Size(288, 20);
            this.TxbComment.TabIndex = 136;
            // 
            // BtnCleanPLUs
            // 
            this.BtnCleanPLUs.Location = new System.Drawing.Point(207, 192);
            this.BtnCleanPLUs.Name = "BtnCleanPLUs";
            this.BtnCleanPLUs.Size = new System.Drawing.Size(87, 23);
            this.BtnCleanPLUs.TabIndex = 135;
            this.BtnCleanPLUs.Text = "Limpia PLUs";
            this.BtnCleanPLUs.UseVisualStyleBackColor = true;
            // 
            // BtnCatPlus
            // 
            this.BtnCatPlus.Location = new System.Drawing.Point(6, 192);
            this.BtnCatPlus.Name = "BtnCatPlus";
            this.BtnCatPlus.Size = new System.Drawing.Size(87, 23);
            this.BtnCatPlus.TabIndex = 134;
            this.BtnCatPlus.Text = "Añade PLUs";
            this.BtnCatPlus.UseVisualStyleBackColor = true;
            // 
            // Button4
            // 
            this.Button4.Location = new System.Drawing.Point(15, 518);
            this.Button4.Name = "Button4";
            this.Button4.Size = new System.Drawing.Size(75, 23);
            this.Button4.TabIndex = 131;
            this.Button4.Text = "PLUs";
            this.Button4.UseVisualStyleBackColor = true;
            // 
            // Button3
            // 
            this.Button3.Location = new System.Drawing.Point(258, 518);
            this.Button3.Name = "Button3";
            this.Button3.Size = new System.Drawing.Size(75, 23);
            this.Button3.TabIndex = 130;
            this.Button3.Text = "Tablas Iva";
            this.Button3.UseVisualStyleBackColor = true;
            // 
            // Button2
            // 
            this.Button2.Location = new System.Drawing.Point(96, 518);
            this.Button2.Name = "Button2";
            this.Button2.Size = new System.Drawing.Size(75, 23);
            this.Button2.TabIndex = 129;
            this.Button2.Text = "Tps Venta";
            this.Button2.UseVisualStyleBackColor = true;
            // 
            // BtnTest
            // 
            this.BtnTest.Location = new System.Drawing.Point(765, 400);
            this.BtnTest.Name = "BtnTest";
            this.BtnTest.Size = new System.Drawing.Size(72, 24);
            this.BtnTest.TabIndex = 127;
            this.BtnTest.Text = "Test";
            this.BtnTest.UseVisualStyleBackColor = true;
            // 
            // BtnAuth
            // 
            this.BtnAuth.Location = new System.Drawing.Point(905, 6);
            this.BtnAuth.Name = "BtnAuth";
            this.BtnAuth.Size = new System.Drawing.Size(73, 36);
            this.BtnAuth.TabIndex = 133;
            this.BtnAuth.Text = "Auth json";
            this.BtnAuth.UseVisualStyleBackColor = true;
            // 
            // Button1
            // 
            this.Button1.Location = new System.Drawing.Point(826, 6);
            this.Button1.Name = "Button1";
            this.Button1.Size = new System.Drawing.Size(73, 36);
            this.Button1.TabIndex = 128;
            this.Button1.Text = "Response json";
            this.Button1.UseVisualStyleBackColor = true;
            // 
            // DgvLocalOrd
            // 
            this.DgvLocalOrd.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DgvLocalOrd.Location = new System.Drawing.Point(631, 429);
            this.DgvLocalOrd.Name = "DgvLocalOrd";
            this.DgvLocalOrd.Size = new System.Drawing.Size(347, 116);
            this.DgvLocalOrd.TabIndex = 136;
            // 
            // BtnGetLocOrd
            // 
            this.BtnGetLocOrd.Location = new System.Drawing.Point(631, 400);
            this.BtnGetLocOrd.Name = "BtnGetLocOrd";
            this.BtnGetLocOrd.Size = new System.Drawing.Size(93, 23);
            this.BtnGetLocOrd.TabIndex = 152;
            this.BtnGetLocOrd.Text = "Traer Cuentas";
            this.BtnGetLocOrd.UseVisualStyleBackColor = true;
            // 
            // BtnShowLocalOrd
            // 
            this.BtnShowLocalOrd.Location = new System.Drawing.Point(878, 400);
            this.BtnShowLocalOrd.Name = "BtnShowLocalOrd";
            this.BtnShowLocalOrd.Size = new System.Drawing.Size(100, 23);
            this.BtnShowLocalOrd.TabIndex = 153;
            this.BtnShowLocalOrd.Text = "Mostrar Cuenta";
            this.BtnShowLocalOrd.UseVisualStyleBackColor = true;
            // 
            // TxbUuid
            // 
            this.TxbUuid.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.TxbUuid.Location = new System.Drawing.Point(630, 551);
            this.TxbUuid.Name = "TxbUuid";
            this.TxbUuid.ReadOnly = true;
            this.TxbUuid.Size = new System.Drawing.Size(226, 20);
            this.TxbUuid.TabIndex = 138;
            this.TxbUuid.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // CboLocalSta
            // 
            this.CboLocalSta.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CboLocalSta.FormattingEnabled = true;
            this.CboLocalSta.Items.AddRange(new object[] {
            "Pendiente",
            "Aceptada",
            "Rechazada"});
            this.CboLocalSta.Location = new System.Drawing.Point(631, 577);
            this.CboLocalSta.Name = "CboLocalSta";
            this.CboLocalSta.Size = new System.Drawing.Size(77, 21);
            this.CboLocalSta.TabIndex = 155;
            // 
            // TxbLocalServer
            // 
            this.TxbLocalServer.Location = new System.Drawing.Point(714, 577);
            this.TxbLocalServer.MaxLength = 4;
            this.TxbLocalServer.Name = "TxbLocalServer";
            this.TxbLocalServer.Size = new System.Drawing.Size(30, 20);
            this.TxbLocalServer.TabIndex = 156;
            this.TxbLocalServer.Text = "1070";
            this.TxbLocalServer.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // CboLocalServer
            // 
            this.CboLocalServer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CboLocalServer.DropDownWidth = 200;
            this.CboLocalServer.FormattingEnabled = true;
            this.CboLocalServer.Location = new System.Drawing.Point(750, 577);
            this.CboLocalServer.Name = "CboLocalServer";
            this.CboLocalServer.Size = new System.Drawing.Size(121, 21);
            this.CboLocalServer.TabIndex = 157;
            // 
            // BtnLocalSta
            // 
            this.BtnLocalSta.Location = new System.Drawing.Point(877, 578);
            this.BtnLocalSta.Name = "BtnLocalSta";
            this.BtnLocalSta.Size = new System.Drawing.Size(100, 20);
            this.BtnLocalSta.TabIndex = 158;
            this.BtnLocalSta.Text = "Cambiar Estado";
            this.BtnLocalSta.UseVisualStyleBackColor = true;
            // 
            // TxbLocalSvr
            // 
            this.TxbLocalSvr.Location = new System.Drawing.Point(862, 551);
            this.TxbLocalSvr.MaxLength = 4;
            this.TxbLocalSvr.Name = "TxbLocalSvr";
            this.TxbLocalSvr.ReadOnly = true;
            this.TxbLocalSvr.Size = new System.Drawing.Size(30, 20);
            this.TxbLocalSvr.TabIndex = 159;
            this.TxbLocalSvr.Text = "1070";
            this.TxbLocalSvr.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // TxbLocalSta
            // 
            this.TxbLocalSta.Location = new System.Drawing.Point(898, 551);
            this.TxbLocalSta.MaxLength = 4;
            this.TxbLocalSta.Name = "TxbLocalSta";
            this.TxbLocalSta.ReadOnly = true;
            this.TxbLocalSta.Size = new System.Drawing.Size(15, 20);
            this.TxbLocalSta.TabIndex = 160;
            this.TxbLocalSta.Text = "0";
            this.TxbLocalSta.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // LblCount
            // 
            this.LblCount.Location = new System.Drawing.Point(935, 548);
            this.LblCount.Name = "LblCount";
            this.LblCount.Size = new System.Drawing.Size(43, 13);
            this.LblCount.TabIndex = 138;
            this.LblCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ChkRouting
            // 
            this.ChkRouting.AutoSize = true;
            this.ChkRouting.Location = new System.Drawing.Point(512, 70);
            this.ChkRouting.Name = "ChkRouting";
            this.ChkRouting.Size = new System.Drawing.Size(68, 17);
            this.ChkRouting.TabIndex = 162;
            this.ChkRouting.Text = "Enrutar";
            this.ChkRouting.UseVisualStyleBackColor = true;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1003, 607);
            this.Controls.Add(this.LblCount);
            this.Controls.Add(this.TxbLocalSta);
            this.Controls.Add(this.TxbLocalSvr);
            this.Controls.Add(this.BtnLocalSta);
            this.Controls.Add(this.TxbLocalServer);
            this.Controls.Add(this.CboLocalServer);
            this.Controls.Add(this.CboLocalSta);
            this.Controls.Add(this.TxbUuid);
            this.Controls.Add(this.BtnShowLocalOrd);
            this.Controls.Add(this.BtnGetLocOrd);
            this.Controls.Add(this.DgvLocalOrd);
            this.Controls.Add(this.GroupBox2);
            this.Controls.Add(this.Button1);
            this.Controls.Add(this.BtnAuth);
            this.Controls.Add(this.BtnSend);
            this.Controls.Add(this.BtnPrepData);
            this.Controls.Add(this.BtnAdd);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.TxbServidor);
            this.Controls.Add(this.BtnTest);
            this.Controls.Add(this.GroupBox1);
            this.Controls.Add(this.BtnRequest);
            this.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Test PdvAPI";
            this.GroupBox1.ResumeLayout(false);
            this.GroupBox1.PerformLayout();
            this.PnlClients.ResumeLayout(false);
            this.PnlClients.PerformLayout();
            this.GroupBox2.ResumeLayout(false);
            this.GroupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.NudPlusCount).EndInit();
            this.GroupBox3.ResumeLayout(false);
            this.GroupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.DgvLocalOrd).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
