/*
 * Builds a Windows Forms window holding a data grid, a read-only centred text box and two buttons,
 * all placed at fixed pixel positions inside a 686 by 390 client area. The constructor attaches
 * the load handler and then creates the controls. Each control is kept in a backing field behind a
 * property whose setter is synchronized. Dispose releases the component container before the base
 * form.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace TestOrdersAPIv1
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class FrmLocalOrders : Form
    {
        private IContainer components;

        public FrmLocalOrders()
        {
            // Attaching the handler before InitializeComponent is harmless because Load is raised
            // only when the form is first shown.
            base.Load += FrmLocalOrders_Load;
            InitializeComponent();
        }

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // InitializeComponent never assigns components, so this null check skips disposing
                // the container here.
                if (disposing && components is object)
                    components.Dispose();
            }
            finally
            {
                // Running in finally means the base form is disposed even if disposing the
                // container throws.
                base.Dispose(disposing);
            }
        }

        // NOTE: El Diseñador de Windows Forms necesita el siguiente procedimiento
        // Se puede modificar utilizando el Diseñador de Windows Forms.
        // No lo modifique con el editor de código.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLocalOrders));
            TxbUuid = new TextBox();
            BtnShowOrd = new Button();
            Button7 = new Button();
            DgvLocalOrd = new DataGridView();
            ((ISupportInitialize)DgvLocalOrd).BeginInit();
            SuspendLayout();
            // 
            // TxbUuid
            // 
            TxbUuid.Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, Conversions.ToByte(0));
            TxbUuid.Location = new Point(91, 173);
            TxbUuid.Name = "TxbUuid";
            TxbUuid.ReadOnly = true;
            TxbUuid.Size = new Size(281, 20);
            TxbUuid.TabIndex = 155;
            TxbUuid.TextAlign = HorizontalAlignment.Center;
            // 
            // BtnShowOrd
            // 
            BtnShowOrd.Location = new Point(599, 164);
            BtnShowOrd.Name = "BtnShowOrd";
            BtnShowOrd.Size = new Size(75, 36);
            BtnShowOrd.TabIndex = 157;
            BtnShowOrd.Text = "Mostrar Cuenta";
            BtnShowOrd.UseVisualStyleBackColor = true;
            // 
            // Button7
            // 
            Button7.Location = new Point(12, 164);
            Button7.Name = "Button7";
            Button7.Size = new Size(73, 36);
            Button7.TabIndex = 156;
            Button7.Text = "Traer Cuentas";
            Button7.UseVisualStyleBackColor = true;
            // 
            // DgvLocalOrd
            // 
            DgvLocalOrd.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            DgvLocalOrd.Location = new Point(12, 12);
            DgvLocalOrd.Name = "DgvLocalOrd";
            DgvLocalOrd.Size = new Size(662, 146);
            DgvLocalOrd.TabIndex = 154;
            // 
            // FrmLocalOrders
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(686, 390);
            Controls.Add(TxbUuid);
            Controls.Add(BtnShowOrd);
            Controls.Add(Button7);
            Controls.Add(DgvLocalOrd);
            Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, Conversions.ToByte(0));
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "FrmLocalOrders";
            Text = "FrmLocalOrders";
            ((ISupportInitialize)DgvLocalOrd).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private TextBox _TxbUuid;

        private TextBox TxbUuid
        {
            get
            {
                return _TxbUuid;
            }
            // A synchronized instance setter locks on the form itself, so concurrent assignments
            // to any of these control properties run one at a time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbUuid = value;
            }
        }

        private Button _BtnShowOrd;

        internal virtual Button BtnShowOrd
        {
            get
            {
                return _BtnShowOrd;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _BtnShowOrd = value;
            }
        }

        private Button _Button7;

        private Button Button7
        {
            get
            {
                return _Button7;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Button7 = value;
            }
        }

        private DataGridView _DgvLocalOrd;

        /// <summary>
        /// Unlike the private text box and Button7, the grid and BtnShowOrd are internal virtual,
        /// so other code in the assembly can reach them.
        /// </summary>
        internal virtual DataGridView DgvLocalOrd
        {
            get
            {
                return _DgvLocalOrd;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _DgvLocalOrd = value;
            }
        }

        private void FrmLocalOrders_Load(object sender, EventArgs e)
        {
        }
    }
}
