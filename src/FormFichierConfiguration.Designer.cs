namespace Transfert_habitat
{
    partial class FormFichierConfiguration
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.Timer_Period_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.Valider_Button = new System.Windows.Forms.Button();
            this.Serveur_Autre_TextBox = new System.Windows.Forms.TextBox();
            this.RB_Serveur_Autres = new System.Windows.Forms.RadioButton();
            this.RB_Serveur_Local = new System.Windows.Forms.RadioButton();
            this.label_catalogue = new System.Windows.Forms.Label();
            this.label_instance = new System.Windows.Forms.Label();
            this.label_serveur = new System.Windows.Forms.Label();
            this.instance_textBox = new System.Windows.Forms.TextBox();
            this.Catalogue_TextBox = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.test_habitat = new System.Windows.Forms.Button();
            this.orsa_num_fourn_textBox1 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.test_orsa = new System.Windows.Forms.Button();
            this.orsa_num_clie_textBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.orsa_catalogue_textBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.orsa_instance_textBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.orsa_rb_local_radioButton1 = new System.Windows.Forms.RadioButton();
            this.orsa_rb_autre_radioButton2 = new System.Windows.Forms.RadioButton();
            this.orsa_serveur_autre_textBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.Timer_Period_numericUpDown)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Timer_Period_numericUpDown
            // 
            this.Timer_Period_numericUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Timer_Period_numericUpDown.Location = new System.Drawing.Point(187, 495);
            this.Timer_Period_numericUpDown.Margin = new System.Windows.Forms.Padding(2);
            this.Timer_Period_numericUpDown.Name = "Timer_Period_numericUpDown";
            this.Timer_Period_numericUpDown.Size = new System.Drawing.Size(274, 26);
            this.Timer_Period_numericUpDown.TabIndex = 24;
            this.Timer_Period_numericUpDown.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(35, 497);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(134, 20);
            this.label1.TabIndex = 23;
            this.label1.Text = "Période Timer : ";
            // 
            // Valider_Button
            // 
            this.Valider_Button.BackColor = System.Drawing.Color.White;
            this.Valider_Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Valider_Button.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.Valider_Button.Location = new System.Drawing.Point(395, 536);
            this.Valider_Button.Margin = new System.Windows.Forms.Padding(2);
            this.Valider_Button.Name = "Valider_Button";
            this.Valider_Button.Size = new System.Drawing.Size(112, 32);
            this.Valider_Button.TabIndex = 22;
            this.Valider_Button.Text = "Valider";
            this.Valider_Button.UseVisualStyleBackColor = false;
            this.Valider_Button.Click += new System.EventHandler(this.Valider_Button_Click);
            // 
            // Serveur_Autre_TextBox
            // 
            this.Serveur_Autre_TextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Serveur_Autre_TextBox.Location = new System.Drawing.Point(287, 29);
            this.Serveur_Autre_TextBox.Margin = new System.Windows.Forms.Padding(2);
            this.Serveur_Autre_TextBox.Name = "Serveur_Autre_TextBox";
            this.Serveur_Autre_TextBox.Size = new System.Drawing.Size(162, 26);
            this.Serveur_Autre_TextBox.TabIndex = 21;
            this.Serveur_Autre_TextBox.Text = "192.168.1.x";
            this.Serveur_Autre_TextBox.Visible = false;
            // 
            // RB_Serveur_Autres
            // 
            this.RB_Serveur_Autres.AutoSize = true;
            this.RB_Serveur_Autres.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RB_Serveur_Autres.Location = new System.Drawing.Point(253, 28);
            this.RB_Serveur_Autres.Margin = new System.Windows.Forms.Padding(2);
            this.RB_Serveur_Autres.Name = "RB_Serveur_Autres";
            this.RB_Serveur_Autres.Size = new System.Drawing.Size(31, 24);
            this.RB_Serveur_Autres.TabIndex = 20;
            this.RB_Serveur_Autres.Text = " ";
            this.RB_Serveur_Autres.UseVisualStyleBackColor = true;
            this.RB_Serveur_Autres.CheckedChanged += new System.EventHandler(this.RB_Serveur_CheckedChanged);
            // 
            // RB_Serveur_Local
            // 
            this.RB_Serveur_Local.AutoSize = true;
            this.RB_Serveur_Local.Checked = true;
            this.RB_Serveur_Local.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RB_Serveur_Local.Location = new System.Drawing.Point(173, 28);
            this.RB_Serveur_Local.Margin = new System.Windows.Forms.Padding(2);
            this.RB_Serveur_Local.Name = "RB_Serveur_Local";
            this.RB_Serveur_Local.Size = new System.Drawing.Size(65, 24);
            this.RB_Serveur_Local.TabIndex = 19;
            this.RB_Serveur_Local.TabStop = true;
            this.RB_Serveur_Local.Text = "Local";
            this.RB_Serveur_Local.UseVisualStyleBackColor = true;
            this.RB_Serveur_Local.CheckedChanged += new System.EventHandler(this.RB_Serveur_CheckedChanged);
            // 
            // label_catalogue
            // 
            this.label_catalogue.AutoSize = true;
            this.label_catalogue.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_catalogue.Location = new System.Drawing.Point(18, 110);
            this.label_catalogue.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label_catalogue.Name = "label_catalogue";
            this.label_catalogue.Size = new System.Drawing.Size(106, 20);
            this.label_catalogue.TabIndex = 18;
            this.label_catalogue.Text = "Catalogue : ";
            // 
            // label_instance
            // 
            this.label_instance.AutoSize = true;
            this.label_instance.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_instance.Location = new System.Drawing.Point(18, 71);
            this.label_instance.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label_instance.Name = "label_instance";
            this.label_instance.Size = new System.Drawing.Size(134, 20);
            this.label_instance.TabIndex = 17;
            this.label_instance.Text = "Instance SQL : ";
            // 
            // label_serveur
            // 
            this.label_serveur.AutoSize = true;
            this.label_serveur.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_serveur.Location = new System.Drawing.Point(18, 32);
            this.label_serveur.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label_serveur.Name = "label_serveur";
            this.label_serveur.Size = new System.Drawing.Size(86, 20);
            this.label_serveur.TabIndex = 16;
            this.label_serveur.Text = "Serveur : ";
            // 
            // instance_textBox
            // 
            this.instance_textBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.instance_textBox.Location = new System.Drawing.Point(175, 68);
            this.instance_textBox.Margin = new System.Windows.Forms.Padding(2);
            this.instance_textBox.Name = "instance_textBox";
            this.instance_textBox.Size = new System.Drawing.Size(274, 26);
            this.instance_textBox.TabIndex = 25;
            this.instance_textBox.Text = "SQLEXPRESS2014";
            // 
            // Catalogue_TextBox
            // 
            this.Catalogue_TextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Catalogue_TextBox.Location = new System.Drawing.Point(175, 107);
            this.Catalogue_TextBox.Margin = new System.Windows.Forms.Padding(2);
            this.Catalogue_TextBox.Name = "Catalogue_TextBox";
            this.Catalogue_TextBox.Size = new System.Drawing.Size(274, 26);
            this.Catalogue_TextBox.TabIndex = 26;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.test_habitat);
            this.groupBox1.Controls.Add(this.label_serveur);
            this.groupBox1.Controls.Add(this.Catalogue_TextBox);
            this.groupBox1.Controls.Add(this.orsa_num_fourn_textBox1);
            this.groupBox1.Controls.Add(this.label_instance);
            this.groupBox1.Controls.Add(this.instance_textBox);
            this.groupBox1.Controls.Add(this.label_catalogue);
            this.groupBox1.Controls.Add(this.RB_Serveur_Local);
            this.groupBox1.Controls.Add(this.RB_Serveur_Autres);
            this.groupBox1.Controls.Add(this.Serveur_Autre_TextBox);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(495, 226);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Serveur habitat";
            // 
            // test_habitat
            // 
            this.test_habitat.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.test_habitat.Location = new System.Drawing.Point(22, 187);
            this.test_habitat.Name = "test_habitat";
            this.test_habitat.Size = new System.Drawing.Size(159, 28);
            this.test_habitat.TabIndex = 28;
            this.test_habitat.Text = "Tester connexion";
            this.test_habitat.UseVisualStyleBackColor = true;
            this.test_habitat.Click += new System.EventHandler(this.test_habitat_Click);
            // 
            // orsa_num_fourn_textBox1
            // 
            this.orsa_num_fourn_textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.orsa_num_fourn_textBox1.Location = new System.Drawing.Point(214, 146);
            this.orsa_num_fourn_textBox1.Margin = new System.Windows.Forms.Padding(2);
            this.orsa_num_fourn_textBox1.Name = "orsa_num_fourn_textBox1";
            this.orsa_num_fourn_textBox1.Size = new System.Drawing.Size(235, 26);
            this.orsa_num_fourn_textBox1.TabIndex = 27;
            this.orsa_num_fourn_textBox1.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(18, 149);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(192, 20);
            this.label5.TabIndex = 23;
            this.label5.Text = "N° fournisseur ORSA : ";
            this.label5.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.test_orsa);
            this.groupBox2.Controls.Add(this.orsa_num_clie_textBox);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.orsa_catalogue_textBox);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.orsa_instance_textBox);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.orsa_rb_local_radioButton1);
            this.groupBox2.Controls.Add(this.orsa_rb_autre_radioButton2);
            this.groupBox2.Controls.Add(this.orsa_serveur_autre_textBox);
            this.groupBox2.Location = new System.Drawing.Point(12, 256);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(495, 222);
            this.groupBox2.TabIndex = 28;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Serveur ORSA";
            this.groupBox2.Visible = false;
            // 
            // test_orsa
            // 
            this.test_orsa.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.test_orsa.Location = new System.Drawing.Point(22, 178);
            this.test_orsa.Name = "test_orsa";
            this.test_orsa.Size = new System.Drawing.Size(159, 28);
            this.test_orsa.TabIndex = 29;
            this.test_orsa.Text = "Tester connexion";
            this.test_orsa.UseVisualStyleBackColor = true;
            this.test_orsa.Click += new System.EventHandler(this.test_orsa_Click);
            // 
            // orsa_num_clie_textBox
            // 
            this.orsa_num_clie_textBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.orsa_num_clie_textBox.Location = new System.Drawing.Point(175, 138);
            this.orsa_num_clie_textBox.Margin = new System.Windows.Forms.Padding(2);
            this.orsa_num_clie_textBox.Name = "orsa_num_clie_textBox";
            this.orsa_num_clie_textBox.Size = new System.Drawing.Size(274, 26);
            this.orsa_num_clie_textBox.TabIndex = 29;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(18, 141);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(151, 20);
            this.label6.TabIndex = 28;
            this.label6.Text = "N° client habitat : ";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(18, 32);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 20);
            this.label2.TabIndex = 16;
            this.label2.Text = "Serveur : ";
            // 
            // orsa_catalogue_textBox
            // 
            this.orsa_catalogue_textBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.orsa_catalogue_textBox.Location = new System.Drawing.Point(175, 101);
            this.orsa_catalogue_textBox.Margin = new System.Windows.Forms.Padding(2);
            this.orsa_catalogue_textBox.Name = "orsa_catalogue_textBox";
            this.orsa_catalogue_textBox.Size = new System.Drawing.Size(274, 26);
            this.orsa_catalogue_textBox.TabIndex = 26;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(18, 67);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(134, 20);
            this.label3.TabIndex = 17;
            this.label3.Text = "Instance SQL : ";
            // 
            // orsa_instance_textBox
            // 
            this.orsa_instance_textBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.orsa_instance_textBox.Location = new System.Drawing.Point(173, 64);
            this.orsa_instance_textBox.Margin = new System.Windows.Forms.Padding(2);
            this.orsa_instance_textBox.Name = "orsa_instance_textBox";
            this.orsa_instance_textBox.Size = new System.Drawing.Size(274, 26);
            this.orsa_instance_textBox.TabIndex = 25;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(18, 104);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(106, 20);
            this.label4.TabIndex = 18;
            this.label4.Text = "Catalogue : ";
            // 
            // orsa_rb_local_radioButton1
            // 
            this.orsa_rb_local_radioButton1.AutoSize = true;
            this.orsa_rb_local_radioButton1.Checked = true;
            this.orsa_rb_local_radioButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.orsa_rb_local_radioButton1.Location = new System.Drawing.Point(173, 28);
            this.orsa_rb_local_radioButton1.Margin = new System.Windows.Forms.Padding(2);
            this.orsa_rb_local_radioButton1.Name = "orsa_rb_local_radioButton1";
            this.orsa_rb_local_radioButton1.Size = new System.Drawing.Size(65, 24);
            this.orsa_rb_local_radioButton1.TabIndex = 19;
            this.orsa_rb_local_radioButton1.TabStop = true;
            this.orsa_rb_local_radioButton1.Text = "Local";
            this.orsa_rb_local_radioButton1.UseVisualStyleBackColor = true;
            this.orsa_rb_local_radioButton1.CheckedChanged += new System.EventHandler(this.Orsa_rb_local_radioButton1_CheckedChanged);
            // 
            // orsa_rb_autre_radioButton2
            // 
            this.orsa_rb_autre_radioButton2.AutoSize = true;
            this.orsa_rb_autre_radioButton2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.orsa_rb_autre_radioButton2.Location = new System.Drawing.Point(253, 28);
            this.orsa_rb_autre_radioButton2.Margin = new System.Windows.Forms.Padding(2);
            this.orsa_rb_autre_radioButton2.Name = "orsa_rb_autre_radioButton2";
            this.orsa_rb_autre_radioButton2.Size = new System.Drawing.Size(31, 24);
            this.orsa_rb_autre_radioButton2.TabIndex = 20;
            this.orsa_rb_autre_radioButton2.Text = " ";
            this.orsa_rb_autre_radioButton2.UseVisualStyleBackColor = true;
            this.orsa_rb_autre_radioButton2.CheckedChanged += new System.EventHandler(this.Orsa_rb_local_radioButton1_CheckedChanged);
            // 
            // orsa_serveur_autre_textBox
            // 
            this.orsa_serveur_autre_textBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.orsa_serveur_autre_textBox.Location = new System.Drawing.Point(285, 27);
            this.orsa_serveur_autre_textBox.Margin = new System.Windows.Forms.Padding(2);
            this.orsa_serveur_autre_textBox.Name = "orsa_serveur_autre_textBox";
            this.orsa_serveur_autre_textBox.Size = new System.Drawing.Size(162, 26);
            this.orsa_serveur_autre_textBox.TabIndex = 21;
            this.orsa_serveur_autre_textBox.Text = "192.168.1.x";
            this.orsa_serveur_autre_textBox.Visible = false;
            // 
            // FormFichierConfiguration
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(536, 580);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.Valider_Button);
            this.Controls.Add(this.Timer_Period_numericUpDown);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "FormFichierConfiguration";
            this.Text = "FormFichierConfiguration";
            this.Load += new System.EventHandler(this.FormFichierConfiguration_Load);
            ((System.ComponentModel.ISupportInitialize)(this.Timer_Period_numericUpDown)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NumericUpDown Timer_Period_numericUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button Valider_Button;
        private System.Windows.Forms.TextBox Serveur_Autre_TextBox;
        private System.Windows.Forms.RadioButton RB_Serveur_Autres;
        private System.Windows.Forms.RadioButton RB_Serveur_Local;
        private System.Windows.Forms.Label label_catalogue;
        private System.Windows.Forms.Label label_instance;
        private System.Windows.Forms.Label label_serveur;
        private System.Windows.Forms.TextBox instance_textBox;
        private System.Windows.Forms.TextBox Catalogue_TextBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox orsa_num_clie_textBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox orsa_num_fourn_textBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox orsa_catalogue_textBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox orsa_instance_textBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton orsa_rb_local_radioButton1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RadioButton orsa_rb_autre_radioButton2;
        private System.Windows.Forms.TextBox orsa_serveur_autre_textBox;
        private System.Windows.Forms.Button test_habitat;
        private System.Windows.Forms.Button test_orsa;
    }
}
