/*
 * Shows a catalog in a grid so a user can pick an item and enter an order quantity. On load, when
 * built with type 1, the form binds the grid through a BindingSource to SubsVars.dtCatalogoPlus
 * and applies the combo box's starting filter; the combo box then swaps a row filter on the id
 * column. The digit buttons build the quantity in strCant, capped at 999, and the back button
 * drops its last digit. Clicking or entering a row shows id, description, quantity and line total
 * in four labels and writes a comma-joined entry to SubsVars.mStrPluAdd. The arrow button, or a
 * double-click on a data row, calls FrmMain.TriggerFlagChange and then clears the quantity and the
 * labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using TestOrdersAPIv1.My;

namespace TestOrdersAPIv1
{
    /// <summary>
    /// A fixed-size, centered window whose controls are each held in a private field behind a
    /// property, so event wiring follows whichever control instance is assigned.
    /// </summary>
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated]
    public class FrmDgv : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds components that Dispose releases together with the form; nothing in this class
        /// adds to it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        [AccessedThroughProperty("DGVData")]
        private System.Windows.Forms.DataGridView _DGVData;
        [AccessedThroughProperty("CboFilter")]
        private System.Windows.Forms.ComboBox _CboFilter;
        [AccessedThroughProperty("LblCount")]
        private System.Windows.Forms.Label _LblCount;
        [AccessedThroughProperty("Button1")]
        private System.Windows.Forms.Button _Button1;
        [AccessedThroughProperty("Button2")]
        private System.Windows.Forms.Button _Button2;
        [AccessedThroughProperty("Button3")]
        private System.Windows.Forms.Button _Button3;
        [AccessedThroughProperty("Button4")]
        private System.Windows.Forms.Button _Button4;
        [AccessedThroughProperty("Button5")]
        private System.Windows.Forms.Button _Button5;
        [AccessedThroughProperty("Button6")]
        private System.Windows.Forms.Button _Button6;
        [AccessedThroughProperty("Button7")]
        private System.Windows.Forms.Button _Button7;
        [AccessedThroughProperty("Button8")]
        private System.Windows.Forms.Button _Button8;
        [AccessedThroughProperty("Button9")]
        private System.Windows.Forms.Button _Button9;
        [AccessedThroughProperty("Button10")]
        private System.Windows.Forms.Button _Button10;
        [AccessedThroughProperty("LblCant")]
        private System.Windows.Forms.Label _LblCant;
        [AccessedThroughProperty("Button11")]
        private System.Windows.Forms.Button _Button11;
        [AccessedThroughProperty("Button12")]
        private System.Windows.Forms.Button _Button12;
        [AccessedThroughProperty("Label1")]
        private System.Windows.Forms.Label _Label1;
        [AccessedThroughProperty("Label2")]
        private System.Windows.Forms.Label _Label2;
        [AccessedThroughProperty("Label3")]
        private System.Windows.Forms.Label _Label3;
        [AccessedThroughProperty("Label4")]
        private System.Windows.Forms.Label _Label4;
        /// <summary>
        /// Sits between the grid and the catalog data so that the combo box can filter rows by
        /// setting bsData.Filter instead of rebinding the grid.
        /// </summary>
        private readonly System.Windows.Forms.BindingSource bsData;
        /// <summary>
        /// Read only in FrmDgv_Load: a value of 1 binds the catalog; any other value leaves the
        /// grid with no data source.
        /// </summary>
        private int intType;
        /// <summary>
        /// Starting combo box index applied on load for type 1; it must be 0, 1 or 2, because any
        /// other value makes the SelectedIndex assignment throw, and that exception is swallowed by
        /// the catch in FrmDgv_Load.
        /// </summary>
        private readonly int intCbo;
        /// <summary>
        /// Quantity typed on the digit buttons, kept as text. It starts as null, which C#
        /// concatenation treats like an empty string, and it is reset to empty after an item is
        /// sent.
        /// </summary>
        private string strCant;

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base form is disposed even if disposing the
            // components throws.
            try
            {
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates every control and sets its position, size and tab order. BeginInit/EndInit on
        /// the grid and SuspendLayout/ResumeLayout batch these changes so the layout runs once.
        /// Each assignment goes through a property setter, which is also where the event handlers
        /// get attached.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmDgv));
            DGVData = new System.Windows.Forms.DataGridView();
            CboFilter = new System.Windows.Forms.ComboBox();
            LblCount = new System.Windows.Forms.Label();
            Button1 = new System.Windows.Forms.Button();
            Button2 = new System.Windows.Forms.Button();
            Button3 = new System.Windows.Forms.Button();
            Button4 = new System.Windows.Forms.Button();
            Button5 = new System.Windows.Forms.Button();
            Button6 = new System.Windows.Forms.Button();
            Button7 = new System.Windows.Forms.Button();
            Button8 = new System.Windows.Forms.Button();
            Button9 = new System.Windows.Forms.Button();
            Button10 = new System.Windows.Forms.Button();
            LblCant = new System.Windows.Forms.Label();
            Button11 = new System.Windows.Forms.Button();
            Button12 = new System.Windows.Forms.Button();
            Label1 = new System.Windows.Forms.Label();
            Label2 = new System.Windows.Forms.Label();
            Label3 = new System.Windows.Forms.Label();
            Label4 = new System.Windows.Forms.Label();
            ((ISupportInitialize)DGVData).BeginInit();
            SuspendLayout();
            //
            // DGVData
            //
            DGVData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            DGVData.Location = new Point(12, 9);
            DGVData.Name = "DGVData";
            DGVData.Size = new Size(375, 238);
            DGVData.TabIndex = 0;
            //
            // CboFilter
            //
            CboFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CboFilter.FormattingEnabled = true;
            CboFilter.Items.AddRange(new object[] { "Todos", "Solo Plus", "Solo Pagos" });
            CboFilter.Location = new Point(12, 319);
            CboFilter.Name = "CboFilter";
            CboFilter.Size = new Size(121, 21);
            CboFilter.TabIndex = 1;
            //
            // LblCount
            //
            LblCount.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            LblCount.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            LblCount.Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            LblCount.Location = new Point(348, 250);
            LblCount.Name = "LblCount";
            LblCount.Size = new Size(39, 17);
            LblCount.TabIndex = 102;
            LblCount.TextAlign = ContentAlignment.MiddleRight;
            //
            // Button1
            //
            Button1.Location = new Point(12, 253);
            Button1.Name = "Button1";
            Button1.Size = new Size(24, 23);
            Button1.TabIndex = 103;
            Button1.Text = "1";
            Button1.UseVisualStyleBackColor = true;
            //
            // Button2
            //
            Button2.Location = new Point(39, 253);
            Button2.Name = "Button2";
            Button2.Size = new Size(24, 23);
            Button2.TabIndex = 104;
            Button2.Text = "2";
            Button2.UseVisualStyleBackColor = true;
            //
            // Button3
            //
            Button3.Location = new Point(66, 253);
            Button3.Name = "Button3";
            Button3.Size = new Size(24, 23);
            Button3.TabIndex = 105;
            Button3.Text = "3";
            Button3.UseVisualStyleBackColor = true;
            //
            // Button4
            //
            Button4.Location = new Point(93, 253);
            Button4.Name = "Button4";
            Button4.Size = new Size(24, 23);
            Button4.TabIndex = 106;
            Button4.Text = "4";
            Button4.UseVisualStyleBackColor = true;
            //
            // Button5
            //
            Button5.Location = new Point(120, 253);
            Button5.Name = "Button5";
            Button5.Size = new Size(24, 23);
            Button5.TabIndex = 107;
            Button5.Text = "5";
            Button5.UseVisualStyleBackColor = true;
            //
            // Button6
            //
            Button6.Location = new Point(147, 253);
            Button6.Name = "Button6";
            Button6.Size = new Size(24, 23);
            Button6.TabIndex = 108;
            Button6.Text = "6";
            Button6.UseVisualStyleBackColor = true;
            //
            // Button7
            //
            Button7.Location = new Point(174, 253);
            Button7.Name = "Button7";
            Button7.Size = new Size(24, 23);
            Button7.TabIndex = 109;
            Button7.Text = "7";
            Button7.UseVisualStyleBackColor = true;
            //
            // Button8
            //
            Button8.Location = new Point(201, 253);
            Button8.Name = "Button8";
            Button8.Size = new Size(24, 23);
            Button8.TabIndex = 110;
            Button8.Text = "8";
            Button8.UseVisualStyleBackColor = true;
            //
            // Button9
            //
            Button9.Location = new Point(228, 253);
            Button9.Name = "Button9";
            Button9.Size = new Size(24, 23);
            Button9.TabIndex = 111;
            Button9.Text = "9";
            Button9.UseVisualStyleBackColor = true;
            //
            // Button10
            //
            Button10.Location = new Point(255, 253);
            Button10.Name = "Button10";
            Button10.Size = new Size(24, 23);
            Button10.TabIndex = 112;
            Button10.Text = "0";
            Button10.UseVisualStyleBackColor = true;
            //
            // LblCant
            //
            LblCant.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            LblCant.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            LblCant.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            LblCant.Location = new Point(312, 253);
            LblCant.Name = "LblCant";
            LblCant.Size = new Size(30, 23);
            LblCant.TabIndex = 113;
            LblCant.TextAlign = ContentAlignment.MiddleRight;
            //
            // Button11
            //
            Button11.Font = new Font("Consolas", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Button11.Location = new Point(282, 253);
            Button11.Name = "Button11";
            Button11.Size = new Size(24, 23);
            Button11.TabIndex = 114;
            Button11.Text = "<-";
            Button11.UseVisualStyleBackColor = true;
            //
            // Button12
            //
            Button12.Font = new Font("Consolas", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            Button12.Location = new Point(333, 308);
            Button12.Name = "Button12";
            Button12.Size = new Size(54, 32);
            Button12.TabIndex = 115;
            Button12.Text = "--->";
            Button12.UseVisualStyleBackColor = true;
            //
            // Label1
            //
            Label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            Label1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            Label1.Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Label1.Location = new Point(12, 288);
            Label1.Name = "Label1";
            Label1.Size = new Size(40, 17);
            Label1.TabIndex = 116;
            Label1.Text = " ";
            Label1.TextAlign = ContentAlignment.MiddleRight;
            //
            // Label2
            //
            Label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            Label2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            Label2.Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Label2.Location = new Point(53, 288);
            Label2.Name = "Label2";
            Label2.Size = new Size(250, 17);
            Label2.TabIndex = 117;
            Label2.Text = " ";
            Label2.TextAlign = ContentAlignment.MiddleLeft;
            //
            // Label3
            //
            Label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            Label3.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            Label3.Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Label3.Location = new Point(304, 288);
            Label3.Name = "Label3";
            Label3.Size = new Size(28, 17);
            Label3.TabIndex = 118;
            Label3.Text = " ";
            Label3.TextAlign = ContentAlignment.MiddleRight;
            //
            // Label4
            //
            Label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            Label4.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            Label4.Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Label4.Location = new Point(333, 288);
            Label4.Name = "Label4";
            Label4.Size = new Size(52, 17);
            Label4.TabIndex = 119;
            Label4.Text = " ";
            Label4.TextAlign = ContentAlignment.MiddleRight;
            //
            // FrmDgv
            //
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new Size(399, 354);
            Controls.Add(Label4);
            Controls.Add(Label3);
            Controls.Add(Label2);
            Controls.Add(Label1);
            Controls.Add(Button12);
            Controls.Add(Button11);
            Controls.Add(LblCant);
            Controls.Add(Button10);
            Controls.Add(Button9);
            Controls.Add(Button8);
            Controls.Add(Button7);
            Controls.Add(Button6);
            Controls.Add(Button5);
            Controls.Add(Button4);
            Controls.Add(Button3);
            Controls.Add(Button2);
            Controls.Add(Button1);
            Controls.Add(LblCount);
            Controls.Add(CboFilter);
            Controls.Add(DGVData);
            Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmDgv";
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ((ISupportInitialize)DGVData).EndInit();
            ResumeLayout(false);
        }

        internal virtual System.Windows.Forms.DataGridView DGVData
        {
            get { return _DGVData; }
            // Synchronized locks on the form instance while a control is swapped, so detaching and
            // attaching handlers happen as one step.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Handlers come off the old grid before the field is replaced, so a grid that is
                // no longer shown cannot keep raising events into this form.
                if (_DGVData != null)
                {
                    _DGVData.CellClick -= DGVData_CellClick;
                    _DGVData.RowEnter -= DGVData_RowEnter;
                    _DGVData.CellDoubleClick -= DGVData_CellDoubleClick;
                }
                _DGVData = value;
                if (_DGVData != null)
                {
                    _DGVData.CellClick += DGVData_CellClick;
                    _DGVData.RowEnter += DGVData_RowEnter;
                    _DGVData.CellDoubleClick += DGVData_CellDoubleClick;
                }
            }
        }

        /// <summary>
        /// The combo box is a DropDownList with three fixed items, so SelectedIndex is always -1,
        /// 0, 1 or 2; its change handler turns the index into a row filter.
        /// </summary>
        internal virtual System.Windows.Forms.ComboBox CboFilter
        {
            get { return _CboFilter; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_CboFilter != null)
                    _CboFilter.SelectedIndexChanged -= CboFilter_SelectedIndexChanged;
                _CboFilter = value;
                if (_CboFilter != null)
                    _CboFilter.SelectedIndexChanged += CboFilter_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Shows the number of grid rows in a format with thousands separators; it is refreshed
        /// after load and after every filter change.
        /// </summary>
        internal virtual System.Windows.Forms.Label LblCount
        {
            get { return _LblCount; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _LblCount = value; }
        }

        /// <summary>
        /// Button1 through Button10 follow one pattern: the setter moves the Click handler from the
        /// old button to the new one. The handlers append the digit shown on the button, and
        /// Button10 carries "0".
        /// </summary>
        internal virtual System.Windows.Forms.Button Button1
        {
            get { return _Button1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button1 != null)
                    _Button1.Click -= Button1_Click;
                _Button1 = value;
                if (_Button1 != null)
                    _Button1.Click += Button1_Click;
            }
        }

        internal virtual System.Windows.Forms.Button Button2
        {
            get { return _Button2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button2 != null)
                    _Button2.Click -= Button2_Click;
                _Button2 = value;
                if (_Button2 != null)
                    _Button2.Click += Button2_Click;
            }
        }

        internal virtual System.Windows.Forms.Button Button3
        {
            get { return _Button3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button3 != null)
                    _Button3.Click -= Button3_Click;
                _Button3 = value;
                if (_Button3 != null)
                    _Button3.Click += Button3_Click;
            }
        }

        internal virtual System.Windows.Forms.Button Button4
        {
            get { return _Button4; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button4 != null)
                    _Button4.Click -= Button4_Click;
                _Button4 = value;
                if (_Button4 != null)
                    _Button4.Click += Button4_Click;
            }
        }

        internal virtual System.Windows.Forms.Button Button5
        {
            get { return _Button5; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button5 != null)
                    _Button5.Click -= Button5_Click;
                _Button5 = value;
                if (_Button5 != null)
                    _Button5.Click += Button5_Click;
            }
        }

        internal virtual System.Windows.Forms.Button Button6
        {
            get { return _Button6; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button6 != null)
                    _Button6.Click -= Button6_Click;
                _Button6 = value;
                if (_Button6 != null)
                    _Button6.Click += Button6_Click;
            }
        }

        internal virtual System.Windows.Forms.Button Button7
        {
            get { return _Button7; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button7 != null)
                    _Button7.Click -= Button7_Click;
                _Button7 = value;
                if (_Button7 != null)
                    _Button7.Click += Button7_Click;
            }
        }

        internal virtual System.Windows.Forms.Button Button8
        {
            get { return _Button8; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button8 != null)
                    _Button8.Click -= Button8_Click;
                _Button8 = value;
                if (_Button8 != null)
                    _Button8.Click += Button8_Click;
            }
        }

        internal virtual System.Windows.Forms.Button Button9
        {
            get { return _Button9; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button9 != null)
                    _Button9.Click -= Button9_Click;
                _Button9 = value;
                if (_Button9 != null)
                    _Button9.Click += Button9_Click;
            }
        }

        internal virtual System.Windows.Forms.Button Button10
        {
            get { return _Button10; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button10 != null)
                    _Button10.Click -= Button10_Click;
                _Button10 = value;
                if (_Button10 != null)
                    _Button10.Click += Button10_Click;
            }
        }

        /// <summary>
        /// Displays strCant after each digit or backspace; its setter wires no events.
        /// </summary>
        internal virtual System.Windows.Forms.Label LblCant
        {
            get { return _LblCant; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _LblCant = value; }
        }

        /// <summary>
        /// Back button: it removes the last digit of strCant.
        /// </summary>
        internal virtual System.Windows.Forms.Button Button11
        {
            get { return _Button11; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button11 != null)
                    _Button11.Click -= Button11_Click;
                _Button11 = value;
                if (_Button11 != null)
                    _Button11.Click += Button11_Click;
            }
        }

        /// <summary>
        /// Arrow button that hands the current selection on and clears the entry.
        /// </summary>
        internal virtual System.Windows.Forms.Button Button12
        {
            get { return _Button12; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button12 != null)
                    _Button12.Click -= Button12_Click;
                _Button12 = value;
                if (_Button12 != null)
                    _Button12.Click += Button12_Click;
            }
        }

        /// <summary>
        /// Label1 to Label4 show the id, long name, quantity and line total of the row that was
        /// last clicked or entered.
        /// </summary>
        internal virtual System.Windows.Forms.Label Label1
        {
            get { return _Label1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _Label1 = value; }
        }

        internal virtual System.Windows.Forms.Label Label2
        {
            get { return _Label2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _Label2 = value; }
        }

        internal virtual System.Windows.Forms.Label Label3
        {
            get { return _Label3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _Label3 = value; }
        }

        internal virtual System.Windows.Forms.Label Label4
        {
            get { return _Label4; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _Label4 = value; }
        }

        /// <summary>
        /// The Load handler is subscribed before InitializeComponent runs. type and plus are only
        /// stored here and are not used until the form loads, so they must be passed in before the
        /// form is shown.
        /// </summary>
        public FrmDgv(int type, int plus = 0)
        {
            base.Load += FrmDgv_Load;
            bsData = new System.Windows.Forms.BindingSource();
            InitializeComponent();
            intType = type;
            intCbo = plus;
        }

        private void FrmDgv_Load(object sender, EventArgs e)
        {
            try
            {
                // SubsVars is used through its type name, so these lists are shared beyond this
                // form. Clearing them before adding entries keeps repeated loads from piling up
                // duplicate column names.
                SubsVars.listVisible.Clear();
                SubsVars.listN2.Clear();
                SubsVars.listRight.Clear();
                SubsVars.listVisible.Add("id");
                SubsVars.listVisible.Add("nombre_largo");
                SubsVars.listVisible.Add("precio1");
                SubsVars.listVisible.Add("mod");
                SubsVars.listN2.Add("precio1");
                SubsVars.listRight.Add("precio1");
                base.ShowIcon = false;
                // Setting index 0 raises CboFilter_SelectedIndexChanged before any data is bound,
                // which clears bsData.Filter. The later assignment of intCbo raises the event
                // again only if the index actually changes.
                CboFilter.SelectedIndex = 0;
                if (intType == 1)
                {
                    // The data sources are reset to null before assigning, so that each load fully
                    // rebinds; FormatoDgv is called once with the grid unbound and again after the
                    // binding.
                    bsData.DataSource = null;
                    bsData.DataSource = SubsVars.dtCatalogoPlus;
                    DGVData.DataSource = null;
                    SubsVars.FormatoDgv(DGVData, System.Drawing.Color.GreenYellow, 0, true);
                    DGVData.DataSource = bsData;
                    SubsVars.FormatoDgv(DGVData, System.Drawing.Color.GreenYellow, 0, true);
                    CboFilter.Visible = true;
                    // Applying intCbo here, after the binding, is what makes the starting filter
                    // act on the catalog rows: for example, plus = 2 sets the "Solo Pagos" filter
                    // at once.
                    CboFilter.SelectedIndex = intCbo;
                }
            }
            catch (Exception ex)
            {
                // Any failure during load is recorded and then cleared, which leaves the form open
                // with whatever binding had been reached.
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }

            // This runs outside the try block, so the count is shown even when loading failed; an
            // unbound grid shows 0.
            LblCount.Text = DGVData.Rows.Count.ToString("#,##0");
        }

        private void CboFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection is cleared before the filter changes so that no stale row stays
            // highlighted over the new set of rows.
            DGVData.ClearSelection();
            int selectedIndex = CboFilter.SelectedIndex;
            // Index 0 removes the filter. Index 1 keeps ids that do not start with 9, and index 2
            // keeps ids that do start with 9; both also require the id to be at least 5 characters
            // long. For example, "91234" matches only index 2, "12345" matches only index 1, and
            // "9123" matches neither.
            if (selectedIndex != 0)
            {
                if (selectedIndex != 1)
                {
                    if (selectedIndex == 2)
                        bsData.Filter = "id LIKE '9%' And LEN(id) >= 5";
                }
                else
                {
                    bsData.Filter = "id NOT LIKE '9%' And LEN(id) >= 5";
                }
            }
            else
            {
                bsData.Filter = null;
            }

            // The count is read from the grid after filtering, so it shows how many rows are
            // visible, not how many the catalog holds.
            LblCount.Text = DGVData.Rows.Count.ToString("#,##0");
        }

        /// <summary>
        /// Button1_Click through Button10_Click share one rule: append the digit, turn the text
        /// into a number and back to drop leading zeros ("0" then "5" gives "05", which becomes
        /// "5"), and cap the result at 999.
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            strCant += "1";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            // The cap keeps strCant at no more than three digits, so the next append never builds
            // more than four: "999" plus "1" gives 9991, which is replaced by "999".
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        private void Button2_Click(object sender, EventArgs e)
        {
            strCant += "2";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        private void Button3_Click(object sender, EventArgs e)
        {
            strCant += "3";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        private void Button4_Click(object sender, EventArgs e)
        {
            strCant += "4";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        private void Button5_Click(object sender, EventArgs e)
        {
            strCant += "5";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        private void Button6_Click(object sender, EventArgs e)
        {
            strCant += "6";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        private void Button7_Click(object sender, EventArgs e)
        {
            strCant += "7";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        private void Button8_Click(object sender, EventArgs e)
        {
            strCant += "8";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        private void Button9_Click(object sender, EventArgs e)
        {
            strCant += "9";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        private void Button10_Click(object sender, EventArgs e)
        {
            strCant += "0";
            strCant = Conversions.ToString(Conversions.ToInteger(strCant));
            if (Conversions.ToInteger(strCant) > 999)
                strCant = "999";
            LblCant.Text = strCant;
        }

        /// <summary>
        /// Removes the last character of strCant; for example, "125" becomes "12".
        /// </summary>
        private void Button11_Click(object sender, EventArgs e)
        {
            try
            {
                // When strCant is null or empty, Substring throws, and the catch sets it to an
                // empty string; a single digit such as "7" becomes "" without reaching the catch.
                strCant = strCant.Substring(0, strCant.Length - 1);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                strCant = "";
                ProjectData.ClearProjectError();
            }

            LblCant.Text = strCant;
        }

        /// <summary>
        /// Clicks on the header row (index -1) are ignored. The values are read from the first
        /// selected row, so if no row is selected the indexer throws, the catch swallows it, and
        /// the labels stay as they were.
        /// </summary>
        private void DGVData_CellClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (e.RowIndex != -1 && DGVData.CurrentCell.RowIndex >= 0)
            {
                try
                {
                    string strPlu = Conversions.ToString(DGVData.SelectedRows[0].Cells["id"].Value);
                    string mstrTxDes = Conversions.ToString(DGVData.SelectedRows[0].Cells["nombre_largo"].Value);
                    decimal decPrecio = Conversions.ToDecimal(DGVData.SelectedRows[0].Cells["precio1"].Value);
                    int salesCant;
                    // An empty quantity counts as 1, so clicking a row without typing a number
                    // selects one unit.
                    if (Operators.CompareString(strCant, "", false) == 0)
                        salesCant = 1;
                    else
                        salesCant = Conversions.ToInteger(strCant);
                    // Line total is price times quantity: a precio1 of 12.50 with strCant "3"
                    // gives 37.50, and with strCant "0" the total is 0.
                    decimal mdblTxTot = decimal.Multiply(decPrecio, new decimal(salesCant));
                    string strMod = Conversions.ToString(DGVData.SelectedRows[0].Cells["mod"].Value);
                    Label1.Text = strPlu;
                    Label2.Text = mstrTxDes;
                    Label3.Text = Conversions.ToString(salesCant);
                    Label4.Text = Conversions.ToString(mdblTxTot);
                    // The entry is id, price, quantity and mod joined by commas, and it overwrites
                    // any earlier entry. With id 10025, price 12.50, quantity 3 and mod M, it
                    // reads "10025,12.50,3,M", with the numbers written out by
                    // Conversions.ToString.
                    SubsVars.mStrPluAdd = strPlu + "," + Conversions.ToString(decPrecio) + "," + Conversions.ToString(salesCant) + "," + strMod;
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }
            }
        }

        /// <summary>
        /// Does the same work as DGVData_CellClick, but it reads the row from e.RowIndex, so the
        /// labels follow keyboard movement into a row, not only mouse clicks.
        /// </summary>
        private void DGVData_RowEnter(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // Nothing is shown while no row is selected, for example while the grid is being bound
            // or right after the filter handler clears the selection.
            if (DGVData.SelectedRows.Count != 0)
            {
                try
                {
                    if (e.RowIndex >= 0)
                    {
                        string strPlu = Conversions.ToString(DGVData.Rows[e.RowIndex].Cells["id"].Value);
                        string mstrTxDes = Conversions.ToString(DGVData.Rows[e.RowIndex].Cells["nombre_largo"].Value);
                        decimal decPrecio = Conversions.ToDecimal(DGVData.Rows[e.RowIndex].Cells["precio1"].Value);
                        int salesCant;
                        if (Operators.CompareString(strCant, "", false) == 0)
                            salesCant = 1;
                        else
                            salesCant = Conversions.ToInteger(strCant);
                        decimal mdblTxTot = decimal.Multiply(decPrecio, new decimal(salesCant));
                        string strMod = Conversions.ToString(DGVData.Rows[e.RowIndex].Cells["mod"].Value);
                        Label1.Text = strPlu;
                        Label2.Text = mstrTxDes;
                        Label3.Text = Conversions.ToString(salesCant);
                        Label4.Text = Conversions.ToString(mdblTxTot);
                        SubsVars.mStrPluAdd = strPlu + "," + Conversions.ToString(decPrecio) + "," + Conversions.ToString(salesCant) + "," + strMod;
                    }
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }
            }
        }

        private void Button12_Click(object sender, EventArgs e)
        {
            // The main form is notified first, while SubsVars.mStrPluAdd still holds the last
            // selection. Only the typed quantity and the labels are cleared afterwards; mStrPluAdd
            // is left as it is.
            TestOrdersAPIv1.My.MyProject.Forms.FrmMain.TriggerFlagChange();
            strCant = string.Empty;
            LblCant.Text = string.Empty;
            Label1.Text = string.Empty;
            Label2.Text = string.Empty;
            Label3.Text = string.Empty;
            Label4.Text = string.Empty;
        }

        /// <summary>
        /// Double-clicking a data row does the same as Button12; a double-click on the header row
        /// (index below 0) returns at once.
        /// </summary>
        private void DGVData_CellDoubleClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;
            TestOrdersAPIv1.My.MyProject.Forms.FrmMain.TriggerFlagChange();
            strCant = string.Empty;
            LblCant.Text = string.Empty;
            Label1.Text = string.Empty;
            Label2.Text = string.Empty;
            Label3.Text = string.Empty;
            Label4.Text = string.Empty;
        }
    }
}
