namespace Transfert_habitat
{
    partial class FormSitesDistants
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        private void InitializeComponent()
        {
            this.buttonannuler = new System.Windows.Forms.Button();
            this.button_enregistrer = new System.Windows.Forms.Button();
            this.button_suppr = new System.Windows.Forms.Button();
            this.button_nouveau = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.cbxActif = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.testcnx = new System.Windows.Forms.DataGridViewButtonColumn();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonannuler
            // 
            this.buttonannuler.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonannuler.Location = new System.Drawing.Point(971, 455);
            this.buttonannuler.Name = "buttonannuler";
            this.buttonannuler.Size = new System.Drawing.Size(99, 31);
            this.buttonannuler.TabIndex = 9;
            this.buttonannuler.Text = "Annuler";
            this.buttonannuler.UseVisualStyleBackColor = true;
            this.buttonannuler.Click += new System.EventHandler(this.Buttonannuler_Click);
            // 
            // button_enregistrer
            // 
            this.button_enregistrer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_enregistrer.Location = new System.Drawing.Point(864, 455);
            this.button_enregistrer.Name = "button_enregistrer";
            this.button_enregistrer.Size = new System.Drawing.Size(98, 31);
            this.button_enregistrer.TabIndex = 8;
            this.button_enregistrer.Text = "Enregistrer";
            this.button_enregistrer.UseVisualStyleBackColor = true;
            this.button_enregistrer.Click += new System.EventHandler(this.Button_enregistrer_Click);
            // 
            // button_suppr
            // 
            this.button_suppr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_suppr.Location = new System.Drawing.Point(154, 455);
            this.button_suppr.Name = "button_suppr";
            this.button_suppr.Size = new System.Drawing.Size(106, 31);
            this.button_suppr.TabIndex = 7;
            this.button_suppr.Text = "Supprimer";
            this.button_suppr.UseVisualStyleBackColor = true;
            this.button_suppr.Click += new System.EventHandler(this.Button_suppr_Click);
            // 
            // button_nouveau
            // 
            this.button_nouveau.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_nouveau.Location = new System.Drawing.Point(12, 455);
            this.button_nouveau.Name = "button_nouveau";
            this.button_nouveau.Size = new System.Drawing.Size(97, 31);
            this.button_nouveau.TabIndex = 6;
            this.button_nouveau.Text = "Nouveau";
            this.button_nouveau.UseVisualStyleBackColor = true;
            this.button_nouveau.Click += new System.EventHandler(this.Button_nouveau_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cbxActif,
            this.testcnx});
            this.dataGridView1.Location = new System.Drawing.Point(12, 43);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(1094, 406);
            this.dataGridView1.TabIndex = 5;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView1_CellClick);
            this.dataGridView1.CurrentCellDirtyStateChanged += new System.EventHandler(this.DataGridView1_CurrentCellDirtyStateChanged);
            // 
            // cbxActif
            // 
            this.cbxActif.FalseValue = "N";
            this.cbxActif.HeaderText = "Actif";
            this.cbxActif.Name = "cbxActif";
            this.cbxActif.TrueValue = "O";
            this.cbxActif.Width = 47;
            // 
            // testcnx
            // 
            this.testcnx.HeaderText = "Test connexion";
            this.testcnx.Name = "testcnx";
            this.testcnx.Text = "Test";
            this.testcnx.Width = 122;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(106, 20);
            this.label1.TabIndex = 10;
            this.label1.Text = "Sociétés filles";
            // 
            // FormSitesDistants
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1118, 491);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonannuler);
            this.Controls.Add(this.button_enregistrer);
            this.Controls.Add(this.button_suppr);
            this.Controls.Add(this.button_nouveau);
            this.Controls.Add(this.dataGridView1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "FormSitesDistants";
            this.Text = "FormSitesDistants";
            this.Load += new System.EventHandler(this.FormSitesDistants_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonannuler;
        private System.Windows.Forms.Button button_enregistrer;
        private System.Windows.Forms.Button button_suppr;
        private System.Windows.Forms.Button button_nouveau;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn cbxActif;
        private System.Windows.Forms.DataGridViewButtonColumn testcnx;
        private System.Windows.Forms.Label label1;
    }
}
