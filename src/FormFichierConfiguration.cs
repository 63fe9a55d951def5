/*
 * Keeps the settings of two SQL Server connections, shown as "Serveur habitat" and "Serveur ORSA",
 * plus a timer period, in public static fields, and mirrors them into an XML file and this form's
 * controls. On load, an existing file is parsed into the statics and then copied into the
 * controls; with no file, one is written from the static defaults. Valider checks the fields,
 * rewrites the file from the controls, copies the same values into the statics and returns OK. The
 * test buttons connect using the controls as they stand, so settings can be tried before saving.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Transfert_habitat
{
    public partial class FormFichierConfiguration : Form
    {

        //Constantes globales

        public const string fichier_config_nom  = "conf_transf_habitat.xml";  //nom du fichier de conf

        /// <summary>
        /// Server "." stands for the local machine throughout: RemplirChamps picks the Local radio
        /// button only for this exact value, and saving writes "." whenever Local is checked. These
        /// initial values are what Creer_fichier_configuration writes on first run.
        /// </summary>
        public static string Bdd_Serveur = ".";
        public static string Bdd_Instance = "sqlexpress2014";
        public static string Bdd_Catalogue = "";

        /// <summary>
        /// Same roles as the three fields above, for the ORSA group; the two numbers start at 0,
        /// which is also what a failed parse in Charger_Fichier_Configuration leaves in them.
        /// </summary>
        public static string orsa_Bdd_Serveur = ".";
        public static string orsa_Bdd_Instance = "sqlexpress2014";
        public static string orsa_Bdd_Catalogue = "";
        public static int orsa_num_fourn = 0;
        public static int orsa_num_cli = 0;

        /// <summary>
        /// Reading the file keeps this at 0 or above, and a value saved through Valider is above 0,
        /// since Verifier_Champs_UI rejects zero.
        /// </summary>
        public static int Timer_periode = 10;

        /// <summary>
        /// True when Load found no file and had to create one, false once an existing file was
        /// read; being static, it outlives this form.
        /// </summary>
        public static bool creation_config = true;
        /// <summary>
        /// When true and a file already exists, Load sets DialogResult to OK, so a form opened with
        /// ShowDialog closes at once without showing the settings.
        /// </summary>
        private bool disparait;

        public FormFichierConfiguration(bool disparait)
        {
            InitializeComponent();

            this.disparait = disparait;
        }

        //Événement déclenché par le chargement de la page
        private void FormFichierConfiguration_Load(object sender, EventArgs e)
        {
            // The designer gives both remote radio buttons a blank text; the CheckedChanged
            // handlers blank it again when remote is chosen, leaving room for the address box that
            // appears beside it.
            RB_Serveur_Autres.Text = "Serveur distant";
            orsa_rb_autre_radioButton2.Text = "Serveur distant";

            // The file name is relative, so it is looked up in the process's current directory.
            if (File.Exists(fichier_config_nom))  //fichier de conf déjà crée
            {
                Charger_Fichier_Configuration();

                if(disparait)
                    DialogResult = DialogResult.OK;

                creation_config = false;
            }
            else //pas de fichier de configuration
            {
                creation_config = true;

                // The return value is ignored; if writing fails, the file stays absent and
                // Valider_Button_Click then does nothing, since it requires the file to exist.
                Creer_fichier_configuration();
            }
        }

        //Chargement du fichier de configuration
        public void Charger_Fichier_Configuration()
        {
            try
            {
                if (File.Exists(fichier_config_nom))  //si le fichier existe bien
                {
                    using (XmlTextReader lire_config = new XmlTextReader(fichier_config_nom))
                    {
                        // With no resolver, no external resources such as a DTD are fetched while
                        // reading.
                        lire_config.XmlResolver = null;

                        while (lire_config.Read())
                        {
                            // Elements are matched by name only, in any order; unknown names,
                            // including the root configuration element, fall through the switch,
                            // and a missing element leaves that static field at its current value.
                            if (lire_config.NodeType == XmlNodeType.Element)
                            {
                                //récup serveur
                                switch (lire_config.LocalName)
                                {
                                    case "serveur":
                                        // ReadString takes the element's text content; an empty
                                        // element gives an empty string.
                                        Bdd_Serveur = lire_config.ReadString();
                                        break;

                                    case "instance":
                                        Bdd_Instance = lire_config.ReadString();
                                        break;

                                    case "catalogue":
                                        Bdd_Catalogue = lire_config.ReadString();
                                        break;

                                    case "periode_timer":
                                        int res_periode;
                                        // Worked cases: "30" gives 30, "-5" is clamped to 0, and
                                        // "abc" or an empty element falls back to 10.
                                        if (int.TryParse(lire_config.ReadString(), out res_periode))
                                        {
                                            if (res_periode < 0)
                                                res_periode = 0;

                                            Timer_periode = res_periode;
                                        }
                                        else
                                        {
                                            Timer_periode = 10;
                                        }
                                        break;

                                    case "orsa_serveur":
                                        orsa_Bdd_Serveur = lire_config.ReadString();
                                        break;
                                        
                                    case "orsa_instance":
                                        orsa_Bdd_Instance = lire_config.ReadString();
                                        break;

                                    case "orsa_catalogue":
                                        orsa_Bdd_Catalogue = lire_config.ReadString();
                                        break;

                                    case "orsa_num_fourn":
                                        // On a failed parse TryParse writes 0 into the field, so a
                                        // bad value replaces any earlier one with 0 rather than
                                        // keeping it.
                                        int.TryParse(lire_config.ReadString(), out orsa_num_fourn);
                                        break;


                                    case "orsa_num_cli":
                                        int.TryParse(lire_config.ReadString(), out orsa_num_cli);
                                        break;
                                }
                            }
                        }
                    }

                    // Runs only after the reader is disposed and only when the file existed; an
                    // exception during parsing skips it, leaving the controls at their designer
                    // values.
                    RemplirChamps();  //remplissage des champs du formulaire avec les données du fichier de conf
                }
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Transfert Habitat Fichier Conf");
            }
        }

        //Création du remplissage des composants de l'IHM
        private void RemplirChamps()
        {
            try
            {
                Catalogue_TextBox.Text = Bdd_Catalogue;
                instance_textBox.Text = Bdd_Instance;

                // Setting Checked raises CheckedChanged, whose handler shows or hides the address
                // box, so the controls follow without extra code here. Any value other than ".",
                // an empty string included, is treated as a remote address.
                if (Bdd_Serveur == ".")  //serveur local
                    RB_Serveur_Local.Checked = true;
                else
                {
                    RB_Serveur_Autres.Checked = true;
                    Serveur_Autre_TextBox.Text = Bdd_Serveur;
                }

                orsa_catalogue_textBox.Text = orsa_Bdd_Catalogue;
                orsa_instance_textBox.Text = orsa_Bdd_Instance;

                if (orsa_Bdd_Serveur == ".")  //serveur local
                    orsa_rb_local_radioButton1.Checked = true;
                else
                {
                    orsa_rb_autre_radioButton2.Checked = true;
                    orsa_serveur_autre_textBox.Text = orsa_Bdd_Serveur;
                }

                // The supplier number goes into a text box the designer hides; it is still filled
                // so that Sauvegarder_Fichier_Configuration writes the loaded value back
                // unchanged.
                orsa_num_fourn_textBox1.Text = orsa_num_fourn.ToString();
                orsa_num_clie_textBox.Text = orsa_num_cli.ToString();

                // The designer sets no range on this NumericUpDown, so its default 0 to 100
                // applies; a stored period above 100 throws here and is logged by the catch, after
                // every other field has already been filled.
                Timer_Period_numericUpDown.Value = Timer_periode;

            }
            catch(Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Transfert Habitat Fichier Conf");
            }
            
        }

        //Création du fichier de configuration
        public bool Creer_fichier_configuration()
        {
            try
            {
                // Opening the writer replaces any existing file at this path. Element names must
                // match the cases in Charger_Fichier_Configuration, as that is how the values are
                // read back.
                using (XmlTextWriter ecrire_config = new XmlTextWriter(fichier_config_nom, null))
                {
                    ecrire_config.Formatting = Formatting.Indented;
                    ecrire_config.Indentation = 6;
                    ecrire_config.Namespaces = false;
                    ecrire_config.WriteStartDocument();  //début

                    ecrire_config.WriteComment("Fichier de configuration de l'application de Transfert Habitat");

                    ecrire_config.WriteStartElement("configuration");  //début configuration

                    //serveur
                    ecrire_config.WriteStartElement("", "serveur", "");
                    // On first run these are the field initializers' values, such as "." for the
                    // server.
                    ecrire_config.WriteString(Bdd_Serveur);   //valeur par défaut
                    ecrire_config.WriteEndElement();

                    //instance
                    ecrire_config.WriteStartElement("", "instance", "");
                    ecrire_config.WriteString(Bdd_Instance); //valeur par défaut
                    ecrire_config.WriteEndElement();

                    //catalogue
                    ecrire_config.WriteStartElement("", "catalogue", "");
                    ecrire_config.WriteString(Bdd_Catalogue);  //valeur par défaut
                    ecrire_config.WriteEndElement();


                    //periode timer
                    ecrire_config.WriteStartElement("", "periode_timer", "");
                    ecrire_config.WriteString(Timer_periode.ToString());  
                    ecrire_config.WriteEndElement();

                    //serveur orsa
                    ecrire_config.WriteStartElement("", "orsa_serveur", "");
                    ecrire_config.WriteString(orsa_Bdd_Serveur);   //valeur par défaut
                    ecrire_config.WriteEndElement();

                    //instance orsa
                    ecrire_config.WriteStartElement("", "orsa_instance", "");
                    ecrire_config.WriteString(orsa_Bdd_Instance); //valeur par défaut
                    ecrire_config.WriteEndElement();

                    //catalogue orsa
                    ecrire_config.WriteStartElement("", "orsa_catalogue", "");
                    ecrire_config.WriteString(orsa_Bdd_Catalogue);  //valeur par défaut
                    ecrire_config.WriteEndElement();

                    //num_fourn orsa
                    ecrire_config.WriteStartElement("", "orsa_num_fourn", "");
                    ecrire_config.WriteString(orsa_num_fourn.ToString());
                    ecrire_config.WriteEndElement();

                    //num_clie orsa
                    ecrire_config.WriteStartElement("", "orsa_num_cli", "");
                    ecrire_config.WriteString(orsa_num_cli.ToString());
                    ecrire_config.WriteEndElement();

                    ecrire_config.WriteEndElement(); //fin config

                    ecrire_config.Flush();

                    // Returning inside the using block still disposes the writer, closing the file
                    // after the Flush above.
                    return true;
                }
            }
            catch (Exception err)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(err.ToString(), "Transfert Habitat Fichier Conf");

                return false;
            }
        }

        //Sauvegarder le fichier de configuration
        public void Sauvegarder_Fichier_Configuration()
        {
            try
            {
                // Same layout and element names as Creer_fichier_configuration, but every value
                // comes from the controls rather than the static fields; Valider_Button_Click
                // updates the statics afterwards.
                using (XmlTextWriter ecrire_config = new XmlTextWriter(fichier_config_nom, null))
                {
                    ecrire_config.Formatting = Formatting.Indented;
                    ecrire_config.Indentation = 6;
                    ecrire_config.Namespaces = false;
                    ecrire_config.WriteStartDocument();  //début

                    ecrire_config.WriteComment("Fichier de configuration de l'application de Transfert Habitat");


                    ecrire_config.WriteStartElement("configuration");  //début configuration

                    //serveur
                    ecrire_config.WriteStartElement("", "serveur", "");
                    // Only the radio button decides; the address box keeps its text when Local is
                    // checked, but "." is written instead.
                    if (RB_Serveur_Autres.Checked) //on met la valeur du champ saisi
                        ecrire_config.WriteString(Serveur_Autre_TextBox.Text);
                    else //on met localhost
                        ecrire_config.WriteString(".");

                    ecrire_config.WriteEndElement();

                    //instance
                    ecrire_config.WriteStartElement("", "instance", "");
                    ecrire_config.WriteString(instance_textBox.Text);
                    ecrire_config.WriteEndElement();

                    //catalogue
                    ecrire_config.WriteStartElement("", "catalogue", "");
                    ecrire_config.WriteString(Catalogue_TextBox.Text);
                    ecrire_config.WriteEndElement();

                    //periode timer
                    ecrire_config.WriteStartElement("", "periode_timer", "");
                    // With no decimal places set, the value prints as an integer such as "10",
                    // which int.TryParse accepts on the next load.
                    ecrire_config.WriteString(Timer_Period_numericUpDown.Value.ToString());                   
                    ecrire_config.WriteEndElement();


                    //serveur orsa
                    ecrire_config.WriteStartElement("", "orsa_serveur", "");
                    if (orsa_rb_autre_radioButton2.Checked) //on met la valeur du champ saisi
                        ecrire_config.WriteString(orsa_serveur_autre_textBox.Text);
                    else //on met localhost
                        ecrire_config.WriteString(".");

                    ecrire_config.WriteEndElement();

                    //instance orsa
                    ecrire_config.WriteStartElement("", "orsa_instance", "");
                    ecrire_config.WriteString(orsa_instance_textBox.Text);
                    ecrire_config.WriteEndElement();

                    //catalogue orsa
                    ecrire_config.WriteStartElement("", "orsa_catalogue", "");
                    ecrire_config.WriteString(orsa_catalogue_textBox.Text);
                    ecrire_config.WriteEndElement();

                    //num_fourn orsa
                    ecrire_config.WriteStartElement("", "orsa_num_fourn", "");
                    // Text is written as it stands; if it is not an integer, the next load turns
                    // it into 0.
                    ecrire_config.WriteString(orsa_num_fourn_textBox1.Text);
                    ecrire_config.WriteEndElement();

                    //num_cli orsa
                    ecrire_config.WriteStartElement("", "orsa_num_cli", "");
                    ecrire_config.WriteString(orsa_num_clie_textBox.Text);
                    ecrire_config.WriteEndElement();
                    

                    ecrire_config.WriteEndElement(); //fin config


                    ecrire_config.Flush();
                }
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Transfert Habitat Fichier Conf");
            }
        }

        //Vérification du remplissage des champs
        public bool Verifier_Champs_UI()
        {
            bool valide = true;
            string message= "";

            try
            {
                // Only the habitat group and the period are checked here; ORSA fields are not. The
                // remote address counts as missing only while the remote button is checked.
                if (string.IsNullOrEmpty(Serveur_Autre_TextBox.Text) && RB_Serveur_Autres.Checked)
                    message += "->Adresse serveur distant\n\t";

                if (string.IsNullOrEmpty(instance_textBox.Text))
                    message += "->Instance\n\t";

                if (string.IsNullOrEmpty(Catalogue_TextBox.Text))
                    message += "->Catalogue\n\t";

                if (Timer_Period_numericUpDown.Value <= 0)
                    message += "->La période doit être supérieur à 0\n\t";

                // All missing items go into one message; each entry ends with a newline and a tab
                // so the next one is indented under the heading.
                if (!String.IsNullOrEmpty(message))
                {
                    valide = false;
                    MessageBox.Show("Les champs suivants sont manquants : \n" + message);
                }
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Transfert Habitat Fichier Conf");
            }

            // If an exception occurs before a message is shown, valide is still true and that is
            // what is returned.
            return valide;
        }

        public bool Test_Connexion_Serveur_SQL()
        {
            bool connexion_ok = false;

            try
            {
                
                connexion_ok = true;
            }
            catch(Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Transfert Habitat Fichier Conf");
            }

            return connexion_ok;
        }

        //EVENEMENTS
        //Validation et enregistrement de la configuration
        private void Valider_Button_Click(object sender, EventArgs e)
        {
            // The file check relies on Load having created the file; because of the short-circuit
            // &&, fields are checked and a message shown only when the file exists.
            if (File.Exists(fichier_config_nom) && Verifier_Champs_UI()) //fichier de config bien crée
            {
                // The file is written first, then the statics are set from the same controls, so
                // both agree; a failed write is only logged, and the statics and OK result are
                // still set.
                Sauvegarder_Fichier_Configuration();

                Bdd_Catalogue = Catalogue_TextBox.Text;
                Bdd_Instance = instance_textBox.Text;

                if (RB_Serveur_Autres.Checked) //on met la valeur du champ saisi
                    Bdd_Serveur = Serveur_Autre_TextBox.Text;
                else
                    //on met localhost
                    Bdd_Serveur = ".";

                orsa_Bdd_Catalogue = orsa_catalogue_textBox.Text;
                orsa_Bdd_Instance = orsa_instance_textBox.Text;

                if (orsa_rb_autre_radioButton2.Checked) //on met la valeur du champ saisi
                    orsa_Bdd_Serveur = orsa_serveur_autre_textBox.Text;
                else
                    //on met localhost
                    orsa_Bdd_Serveur = ".";

                // Empty text keeps the previous number. Text that is not an integer gives 0, as
                // when the file is read back.
                if(!string.IsNullOrEmpty(orsa_num_fourn_textBox1.Text))
                    int.TryParse(orsa_num_fourn_textBox1.Text, out orsa_num_fourn);

                if (!String.IsNullOrEmpty(orsa_num_clie_textBox.Text))
                    int.TryParse(orsa_num_clie_textBox.Text, out orsa_num_cli);

                // The cast loses nothing since the control has no decimal places, and validation
                // has already required a value above 0.
                Timer_periode = (int)Timer_Period_numericUpDown.Value;

                // Setting DialogResult closes the form when it was opened with ShowDialog and
                // hands OK to the caller.
                DialogResult = DialogResult.OK;

            }
        }

        //choix de la source de la bdd
        private void RB_Serveur_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this handler, so switching raises it twice, once for the
            // button losing its check and once for the one gaining it; each call reads the current
            // state, so the outcome is the same.
            if(RB_Serveur_Local.Checked)  //serveur local
            {
                Serveur_Autre_TextBox.Hide();
                RB_Serveur_Autres.Text = "Serveur distant";
            }
            else
            {
                if (RB_Serveur_Autres.Checked)  //serveur distant
                {
                    Serveur_Autre_TextBox.Show();
                    // Blanking the label makes room for the address box, which sits where that
                    // text would be.
                    RB_Serveur_Autres.Text = " ";

                }

            }
        }

        //choix de la source de la bdd Orsa
        private void Orsa_rb_local_radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            // Same logic as RB_Serveur_CheckedChanged, for the ORSA group, whose two buttons are
            // both wired to this handler.
            if (orsa_rb_local_radioButton1.Checked)  //serveur local
            {
                orsa_serveur_autre_textBox.Hide();
                orsa_rb_autre_radioButton2.Text = "Serveur distant";
            }
            else
            {
                if (orsa_rb_autre_radioButton2.Checked)  //serveur distant
                {
                    orsa_serveur_autre_textBox.Show();
                    orsa_rb_autre_radioButton2.Text = " ";

                }

            }
        }

        private void test_habitat_Click(object sender, EventArgs e)
        {
            try
            {
                // The value is replaced on both branches below; the tested server comes only from
                // the controls, so unsaved edits can be tried.
                string bdd_serveur = Bdd_Serveur;

                if (RB_Serveur_Autres.Checked)  //serveur distant
                    bdd_serveur = this.Serveur_Autre_TextBox.Text;
                else
                    bdd_serveur = ".";  //on met localhost

                string bdd_instance = this.instance_textBox.Text;
                string bdd_catalogue = Catalogue_TextBox.Text;
        

                // "Habitat" only names the site in the result messages.
                TesterConnexion(bdd_serveur, bdd_instance, bdd_catalogue, "Habitat");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Erreur", MessageBoxButtons.OK);
            }
        }

        private void test_orsa_Click(object sender, EventArgs e)
        {
            try
            {
                string bdd_serveur = orsa_Bdd_Serveur;

                if (orsa_rb_autre_radioButton2.Checked)  //serveur distant
                    bdd_serveur = this.orsa_serveur_autre_textBox.Text;
                else
                    bdd_serveur = ".";  //on met localhost

                string bdd_instance = this.orsa_instance_textBox.Text;
                string bdd_catalogue = orsa_catalogue_textBox.Text;
                

                TesterConnexion(bdd_serveur, bdd_instance, bdd_catalogue, "Orsa");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Erreur", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Empty-field checks run in the order server, instance, catalogue; the first empty one
        /// shows its message and ends the test without touching the network.
        /// </summary>
        private void TesterConnexion(string serveur, string instance, string catalogue, string libelle)
        {
            try
            {
                if (String.IsNullOrEmpty(serveur))
                {
                    MessageBox.Show("Merci de renseigner l'adresse ip du serveur", "Erreur", MessageBoxButtons.OK);
                    return;
                }

                if(String.IsNullOrEmpty(instance))
                {
                    MessageBox.Show("Merci de renseigner l'instance du serveur", "Erreur", MessageBoxButtons.OK);
                    return;
                }

                if(String.IsNullOrEmpty(catalogue))
                {
                    MessageBox.Show("Merci de renseigner le catalogue du serveur", "Erreur", MessageBoxButtons.OK);
                    return;
                }


                // DataSource joins server and instance with a backslash, so "." and
                // "SQLEXPRESS2014" give ".\SQLEXPRESS2014". The login uses SQL Server
                // authentication with the user and password set below, not values from the form.
                System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder();

                builder.UserID = "clients";
                builder.Password = "MOT_DE_PASSE_SQL";
                builder.InitialCatalog = catalogue;
                builder.DataSource = serveur + "\\" + instance;

                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(builder.ConnectionString))
                    {
                        // Opening shows that the server, instance, catalogue and login are
                        // accepted; the query then checks the catalogue can be read, and its count
                        // is discarded.
                        connection.Open();

                        using (System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM sys.tables", connection))
                        {
                            command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure to connect or query lands here; returning skips the success
                    // message, and the finally block still restores the cursor.
                    MessageBox.Show("Erreur de connexion au site client " + libelle + ".\nVeuillez vérifier les informations de connexion.\n" + ex.ToString(), "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }

                MessageBox.Show("Connexion OK au site client " + libelle, "Connexion OK");
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the connection attempt, such as while building
                // the connection string.
                MessageBox.Show(ex.ToString(), "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


        }

    }

}
