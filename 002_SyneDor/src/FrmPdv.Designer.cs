namespace SyneDor
{
   partial class FrmPdv
   {
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPdv));
         dataGridView1 = new System.Windows.Forms.DataGridView();
         btnLoad = new System.Windows.Forms.Button();
         lblCount = new System.Windows.Forms.Label();
         chkSales = new System.Windows.Forms.CheckBox();
         btnCalc = new System.Windows.Forms.Button();
         progressBar1 = new System.Windows.Forms.ProgressBar();
         label1 = new System.Windows.Forms.Label();
         btnFol = new System.Windows.Forms.Button();
         btnValFol = new System.Windows.Forms.Button();
         txbMinFol = new System.Windows.Forms.TextBox();
         label2 = new System.Windows.Forms.Label();
         lblMinFol = new System.Windows.Forms.Label();
         btnDups = new System.Windows.Forms.Button();
         btnDelDups = new System.Windows.Forms.Button();
         ((System.ComponentModel.ISupportInitialize)dataGridView1).BeginInit();
         SuspendLayout();
         // 
         // dataGridView1
         // 
         dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         dataGridView1.Location = new System.Drawing.Point(12, 11);
         dataGridView1.Name = "dataGridView1";
         dataGridView1.Size = new System.Drawing.Size(676, 278);
         dataGridView1.TabIndex = 0;
         // 
         // btnLoad
         // 
         btnLoad.Location = new System.Drawing.Point(12, 301);
         btnLoad.Name = "btnLoad";
         btnLoad.Size = new System.Drawing.Size(75, 36);
         btnLoad.TabIndex = 3;
         btnLoad.Text = "Cargar Datos";
         btnLoad.UseVisualStyleBackColor = true;
         btnLoad.Click += btnLoad_Click;
         // 
         // lblCount
         // 
         lblCount.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         lblCount.Location = new System.Drawing.Point(629, 292);
         lblCount.Name = "lblCount";
         lblCount.Size = new System.Drawing.Size(59, 21);
         lblCount.TabIndex = 4;
         lblCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         // 
         // chkSales
         // 
         chkSales.AutoSize = true;
         chkSales.Location = new System.Drawing.Point(93, 319);
         chkSales.Name = "chkSales";
         chkSales.Size = new System.Drawing.Size(68, 18);
         chkSales.TabIndex = 5;
         chkSales.Text = "Ventas";
         chkSales.UseVisualStyleBackColor = true;
         chkSales.CheckedChanged += chkSales_CheckedChanged;
         // 
         // btnCalc
         // 
         btnCalc.Location = new System.Drawing.Point(557, 301);
         btnCalc.Name = "btnCalc";
         btnCalc.Size = new System.Drawing.Size(66, 36);
         btnCalc.TabIndex = 6;
         btnCalc.Text = "Validar Calcs";
         btnCalc.UseVisualStyleBackColor = true;
         btnCalc.Click += button1_Click;
         // 
         // progressBar1
         // 
         progressBar1.Location = new System.Drawing.Point(12, 357);
         progressBar1.Name = "progressBar1";
         progressBar1.Size = new System.Drawing.Size(676, 5);
         progressBar1.TabIndex = 7;
         // 
         // label1
         // 
         label1.AutoSize = true;
         label1.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
         label1.Location = new System.Drawing.Point(12, 340);
         label1.Name = "label1";
         label1.Size = new System.Drawing.Size(0, 13);
         label1.TabIndex = 8;
         // 
         // btnFol
         // 
         btnFol.Location = new System.Drawing.Point(167, 301);
         btnFol.Name = "btnFol";
         btnFol.Size = new System.Drawing.Size(75, 36);
         btnFol.TabIndex = 9;
         btnFol.Text = "Folios";
         btnFol.UseVisualStyleBackColor = true;
         btnFol.Click += button2_Click;
         // 
         // btnValFol
         // 
         btnValFol.Location = new System.Drawing.Point(381, 300);
         btnValFol.Name = "btnValFol";
         btnValFol.Size = new System.Drawing.Size(79, 36);
         btnValFol.TabIndex = 10;
         btnValFol.Text = "Faltantes";
         btnValFol.UseVisualStyleBackColor = true;
         btnValFol.Click += button3_Click;
         // 
         // txbMinFol
         // 
         txbMinFol.Location = new System.Drawing.Point(248, 317);
         txbMinFol.Name = "txbMinFol";
         txbMinFol.Size = new System.Drawing.Size(54, 22);
         txbMinFol.TabIndex = 11;
         txbMinFol.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
         // 
         // label2
         // 
         label2.AutoSize = true;
         label2.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
         label2.Location = new System.Drawing.Point(249, 300);
         label2.Name = "label2";
         label2.Size = new System.Drawing.Size(85, 13);
         label2.TabIndex = 12;
         label2.Text = "Folio Inicial";
         // 
         // lblMinFol
         // 
         lblMinFol.AutoSize = true;
         lblMinFol.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
         lblMinFol.Location = new System.Drawing.Point(308, 321);
         lblMinFol.Name = "lblMinFol";
         lblMinFol.Size = new System.Drawing.Size(0, 13);
         lblMinFol.TabIndex = 13;
         lblMinFol.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // btnDups
         // 
         btnDups.Location = new System.Drawing.Point(466, 300);
         btnDups.Name = "btnDups";
         btnDups.Size = new System.Drawing.Size(85, 36);
         btnDups.TabIndex = 14;
         btnDups.Text = "Duplicados";
         btnDups.UseVisualStyleBackColor = true;
         btnDups.Click += button1_Click_1;
         // 
         // btnDelDups
         // 
         btnDelDups.Location = new System.Drawing.Point(381, 336);
         btnDelDups.Name = "btnDelDups";
         btnDelDups.Size = new System.Drawing.Size(170, 22);
         btnDelDups.TabIndex = 15;
         btnDelDups.Text = "Eliminar Duplicados";
         btnDelDups.UseVisualStyleBackColor = true;
         btnDelDups.Click += btnDelDups_Click;
         // 
         // FrmPdv
         // 
         AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
         AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
         ClientSize = new System.Drawing.Size(700, 366);
         Controls.Add(btnDelDups);
         Controls.Add(btnDups);
         Controls.Add(lblMinFol);
         Controls.Add(label2);
         Controls.Add(txbMinFol);
         Controls.Add(btnValFol);
         Controls.Add(btnFol);
         Controls.Add(label1);
         Controls.Add(progressBar1);
         Controls.Add(btnCalc);
         Controls.Add(chkSales);
         Controls.Add(lblCount);
         Controls.Add(btnLoad);
         Controls.Add(dataGridView1);
         Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
         Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
         MaximizeBox = false;
         Name = "FrmPdv";
         StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         Text = "Base de Datos Ventas";
         Load += FrmPdv_Load;
         ((System.ComponentModel.ISupportInitialize)dataGridView1).EndInit();
         ResumeLayout(false);
         PerformLayout();
      }

      #endregion

      private System.Windows.Forms.DataGridView dataGridView1;
      private System.Windows.Forms.Button btnLoad;
      private System.Windows.Forms.Label lblCount;
      private System.Windows.Forms.CheckBox chkSales;
      private System.Windows.Forms.Button btnCalc;
      private System.Windows.Forms.ProgressBar progressBar1;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Button btnFol;
      private System.Windows.Forms.Button btnValFol;
      private System.Windows.Forms.TextBox txbMinFol;
      private System.Windows.Forms.Label label2;
      private System.Windows.Forms.Label lblMinFol;
      private System.Windows.Forms.Button btnDups;
      private System.Windows.Forms.Button btnDelDups;
   }
}
