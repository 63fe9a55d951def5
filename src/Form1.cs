/*
 * Runs a scheduled copy of data between SQL Server databases from a Windows Forms window.
 * Form1_Load calls Configuration, which reads settings from FormFichierConfiguration into the two
 * connection builders and sets the timer period. LancerTraitement starts backgroundWorker1 at most
 * once at a time. ToutTransferer first loads the société row and the tva table, then
 * TransfertHabitat_SocietesFilles walks the active client_transfert rows. For each site it opens
 * one transaction on the site and one on the central database, runs a fixed sequence of step
 * methods, and commits both or rolls both back. Fields such as num_cli, statut_transfert and
 * listeRefArticlesSansRemise are reset for each site and read while it runs, and progress is
 * written to two local text journals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Windows.Forms;
using BraleZo.BD;
using BraleZo.RecupErreur;

namespace Transfert_habitat
{
    public partial class Form1 : Form
    {
        //Chaine de connection à la BD Habitat
        SqlConnectionStringBuilder sbServeurHabitat;
        /// <summary>
        /// Rebuilt at the start of each TransfertHabitat_SocietesFilles run. For each site, its
        /// command gets a fresh transaction and then the client_transfert update, so its state only
        /// belongs to the site currently being processed.
        /// </summary>
        ClassBD bd_habitat;

        //Chaine de connection à la BD MIBENIX
        SqlConnectionStringBuilder sbMibenix;

        //Datatable des clients à trasnfert (table client_transfert de la BD Habitat)
        DataTable dtClientTransfert;

        bool init = true;
        /// <summary>
        /// Starts as an empty table, so code that reads it before the first successful
        /// ChargerParametresHabitat sees no rows. Each load replaces it with a new table holding
        /// every row of tva.
        /// </summary>
        DataTable dt_tva = new DataTable();
        //Societe Habitat
        Societe soc_habitat;
        //Dernier Transfert vers client
        DateTime DernierTransfert_Habitat;
        //Dernière date de transfert de la BD distante
        DateTime? DernierTransfert_site_distant = null;

        //Journal des transferts
        const string file_trace = "journal_transferts";
        /// <summary>
        /// Joined with file_trace to form a relative file name. The name therefore resolves against
        /// the process working directory, not the executable's folder. Ecrire_journal appends to
        /// this file.
        /// </summary>
        const string extension_journal = ".txt";

        //Journal du suivi de création d'articles
        const string nom_journal_suivi_article = "journal_suivi_articles.txt";

        //Marge en minutes du délais de dernier transfert entre les sites
        const int marge_delais_dernier_transfert = 5;

        /// <summary>
        /// Both numbers are copied from the configuration each time the dialog is confirmed. The
        /// journal queries in TransfertMibenixHabitat read FormFichierConfiguration.orsa_num_cli
        /// directly rather than these copies.
        /// </summary>
        int Mibenix_num_fourn;
        int Mibenix_num_cli;
        /// <summary>
        /// The ct_num_cli of the site being processed, set at the start of each loop pass. It is
        /// inserted into the status text that lists articles without a discount.
        /// </summary>
        string num_cli;
        /// <summary>
        /// Per-site result text. It starts as "OK" and is replaced by a connection message from
        /// CheckConnexion or by the exception text from a failed step. The finally block may then
        /// extend it with the discount list before it is copied into the row's statut_transfert
        /// column.
        /// </summary>
        string statut_transfert;
        /// <summary>
        /// Checked together with backgroundWorker1.IsBusy in LancerTraitement and set to true just
        /// before RunWorkerAsync. Once it is true, LancerTraitement returns without starting
        /// anything until something sets it back to false; Form1_Load does this at startup.
        /// </summary>
        bool transfert_en_cours = false;
        const int numero_fournisseur_habitat = 1;
        /// <summary>
        /// Each pair holds an article reference as Key and "INSERT" or "UPDATE" as Value. It is
        /// replaced with a new empty list for each site, and the finally block groups it by Value
        /// to build the status message.
        /// </summary>
        List<KeyValuePair<string, string>> listeRefArticlesSansRemise = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Set to true at the start of every site, so its effect lasts for one site only.
        /// </summary>
        bool afficher_message_plusieurs_majorations;

        /// <summary>
        /// Designer-created components. timer1's interval is set from the minutes in
        /// numericUpDown_timer, and backgroundWorker1 runs the transfer away from the UI thread
        /// while statusStrip1 shows status and progress.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.Button button_creerarticles;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button config_button2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numericUpDown_timer;
        private System.Windows.Forms.Label label1;

        public Form1()
        {
            // Creates the controls, including timer1, numericUpDown_timer and backgroundWorker1,
            // before Load uses them.
            InitializeComponent();

            //Mettre les séparateurs décimaux en format US
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Chargement de l'application
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Any exception from loading or from the first configuration dialog is reported
            // through ClassErreur.Erreur, and the form stays open.
            try
            {
                this.Text = "Transfert de données automatisé sur sites distants v.4";

                // Clears the run guard so the first call to LancerTraitement can start the worker.
                transfert_en_cours = false;
                // With true, the configuration dialog is shown at startup. Until it is confirmed
                // with OK, the connection builders stay null and the timer is not set up.
                Configuration(true);
            }
            catch (Exception er)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(er.ToString(), "Creation article");
            }
        }

        /// <summary>
        /// Accéder à la saisie des paramètres de connexion
        /// </summary>
        private void Configuration(bool disparait)
        {
            // Only an OK result rebuilds both connection builders, copies the client and supplier
            // numbers and re-arms the timer. With any other result, every field keeps its previous
            // value. The settings are read from static members of FormFichierConfiguration after
            // the dialog closes.
            try
            {
                FormFichierConfiguration Form = new FormFichierConfiguration(disparait);
                if (Form.ShowDialog() == DialogResult.OK)
                {
                    //Chaine de connection au serveur HABITAT
                    SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
                    sb.UserID = "clients";
                    sb.Password = "PASSWORD_PLACEHOLDER";
                    sb.InitialCatalog = FormFichierConfiguration.Bdd_Catalogue;
                    // The data source is written as server backslash instance. For example, server
                    // "srv" and instance "SQL1" give "srv\SQL1".
                    sb.DataSource = FormFichierConfiguration.Bdd_Serveur + "\\" + FormFichierConfiguration.Bdd_Instance;
                    // A new builder object replaces the old one. Any change made to the old
                    // builder, such as the ConnectTimeout set in ChargerParametresHabitat, is not
                    // carried over.
                    sbServeurHabitat = sb;

                    //Chaine de connection au serveur MIBENIX
                    SqlConnectionStringBuilder sb2 = new SqlConnectionStringBuilder();
                    sb2.UserID = "clients";
                    sb2.Password = "PASSWORD_PLACEHOLDER";
                    sb2.InitialCatalog = FormFichierConfiguration.orsa_Bdd_Catalogue;
                    sb2.DataSource = FormFichierConfiguration.orsa_Bdd_Serveur + "\\" + FormFichierConfiguration.orsa_Bdd_Instance;
                    sbMibenix = sb2;

                    Mibenix_num_cli = FormFichierConfiguration.orsa_num_cli;
                    Mibenix_num_fourn = FormFichierConfiguration.orsa_num_fourn;

                    // The period is stored in minutes and shown unchanged in numericUpDown_timer.
                    int iTimer = FormFichierConfiguration.Timer_periode;//Timer en minutes
                    numericUpDown_timer.ValueChanged -= NumericUpDown_timer_ValueChanged;
                    numericUpDown_timer.Value = iTimer;

                    // A period of 0 minutes disables the timer. Otherwise the interval is minutes
                    // × 60 × 1000 milliseconds; for example, 15 minutes gives 900000 ms. The
                    // iPeriode check also turns the timer off for negative values.
                    timer1.Enabled = true;
                    if (iTimer == 0)
                    {
                        timer1.Enabled = false;
                    }
                    else
                    {
                        // Convert.ToInt32 on the decimal product throws OverflowException once the
                        // result is above int.MaxValue milliseconds, which is about 35791 minutes.
                        // The outer catch handles that exception.
                        int iPeriode = Convert.ToInt32(numericUpDown_timer.Value * 1000 * 60);
                        if (iPeriode <= 0)
                        {
                            timer1.Enabled = false;
                        }
                        else
                        {
                            timer1.Interval = iPeriode;
                        }
                    }
                    if (timer1.Enabled == true)
                    {
                        timer1.Start();
                    }

                    // The handler is detached while the value is set from the configuration and
                    // attached again here, once, so loading the saved period does not raise
                    // ValueChanged and each change runs it once.
                    numericUpDown_timer.ValueChanged += NumericUpDown_timer_ValueChanged;
                }
            }
            catch (Exception er)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(er.ToString(), "Creation article");
            }
        }

        /// <summary>
        /// Ecrire dans le fichier journal les transferts de création
        /// </summary>
        private void Ecrire_journal(string texte)
        {
            // Each call opens the file in append mode, which creates it if it is missing, writes
            // one line, flushes and closes it in finally. Every line is therefore on disk before
            // the next call, and the file is not held open between calls. A write failure is shown
            // in a message box and does not stop the caller.
            StreamWriter oSW = null;
            try
            {
                // For example, the two constants combine into "journal_transferts.txt" in the
                // working directory.
                string sJournal = file_trace + extension_journal;
                oSW = File.AppendText(sJournal);
                oSW.WriteLine(texte);
                oSW.Flush();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.ToString(), "Erreur lors de l'écriture dans le journal");
            }
            finally
            {
                if (oSW != null)
                    oSW.Close();
            }
        }

        /// <summary>
        /// Ecrire dans le fichier journal le suivi de création d'articles
        /// </summary>
        private void Ecrire_journal_Suivi_article(List<string> liste_lignes_texte)
        {
            // Keeps the newest block at the top of the file. It builds the new block, reads the
            // whole existing file into memory, then rewrites the file with the new block followed
            // by the old lines. For example, a file that holds block A, called with ["X"],
            // becomes: separator, timestamp, heading, X, separator, then block A. An empty list
            // still writes the header and both separators. Each call costs time in proportion to
            // the current file size.
            try
            {
                // The custom format gives day-month-year and a 24-hour clock, for example
                // "05-03-..." followed by "14:07:09".
                string dtm = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                List<string> nouvellesLignes = new List<string>();
                nouvellesLignes.Add("--------------------------------------------------");
                nouvellesLignes.Add(dtm);
                nouvellesLignes.Add("Les articles suivant n'existent pas dans la base de données Habitat");
                for (int i = 0; i < liste_lignes_texte.Count; i++)
                    nouvellesLignes.Add(liste_lignes_texte[i]);
                nouvellesLignes.Add("--------------------------------------------------");

                List<string> lignesExistantes = new List<string>();
                if (File.Exists(nom_journal_suivi_article))
                {
                    lignesExistantes = new List<string>(File.ReadAllLines(nom_journal_suivi_article));
                }

                List<string> lignesMisesAJour = new List<string>();
                lignesMisesAJour.AddRange(nouvellesLignes);
                lignesMisesAJour.AddRange(lignesExistantes);

                // Passing false overwrites the file, which is needed here because the old lines
                // were already read and are written back after the new block.
                using (StreamWriter Writer = new StreamWriter(nom_journal_suivi_article, false))
                {
                    foreach (string ligne in lignesMisesAJour)
                    {
                        Writer.WriteLine(ligne);
                    }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.ToString(), "Erreur");
            }
        }

        /// <summary>
        /// Charge les paramètres Habitat
        /// </summary>
        private Boolean ChargerParametresHabitat()
        {
            // Returns true after reading societe and tva on one connection to sbServeurHabitat. It
            // also returns true when societe is empty; in that case soc_habitat is left unchanged.
            // A SqlException reopens the configuration dialog so the settings can be changed, and
            // this run then stops. If the dialog was never confirmed, sbServeurHabitat is null,
            // and the resulting exception reaches the general catch, which returns false.
            try
            {
                Ecrire_journal("------- Charger Parametres Habitat --------- ");
                ShowCursorWait();

                //Récup de la société d'Habitat
                using (SqlConnection sqlConn = new SqlConnection(sbServeurHabitat.ConnectionString))
                {
                    sqlConn.Open();

                    //test connexion
                    sbServeurHabitat.ConnectTimeout = 10;

                    string sqlSoc = "select * from societe";
                    using (SqlDataAdapter sqlAdapterSteStd = new SqlDataAdapter(sqlSoc, sqlConn))
                    {
                        DataTable dtSteStd = new DataTable();
                        sqlAdapterSteStd.Fill(dtSteStd);
                        if (dtSteStd.Rows.Count > 0)
                        {
                            soc_habitat = new Societe();
                            // The value goes through a string and an int before the cast to Int16.
                            // In the default unchecked context, a value above 32767 wraps; for
                            // example, 40000 becomes -25536.
                            soc_habitat.Soc_Id = (Int16)Convert.ToInt32(dtSteStd.Rows[0]["Soc_Id"].ToString());
                            soc_habitat.Soc_Nom_Courant = dtSteStd.Rows[0]["Soc_Nom_Courant"].ToString();
                        }
                    }

                    // dt_tva is replaced by a new table before Fill runs, so a Fill that throws
                    // leaves an empty table rather than the previous rows.
                    using (SqlDataAdapter sqlAdapter_tva = new SqlDataAdapter("select * from tva", sqlConn))
                    {
                        dt_tva = new DataTable();
                        sqlAdapter_tva.Fill(dt_tva);
                    }
                }
                return true;
            }
            catch (SqlException ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Charger Parametres Habitat");
                // With false, the dialog opens for correction. Settings confirmed here only take
                // effect on the next run, because this call still returns false.
                Configuration(false);
                ShowCursorDefault();
                return false;
            }
            catch (Exception er)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(er.ToString(), "Charger Parametres Habitat");
                return false;
            }
            finally
            {
                // The cursor is restored here on every path; on the SqlException path it is also
                // restored once more inside the catch.
                ShowCursorDefault();
            }
        }
        
        /// <summary>
        /// Démarrer le transfert de données automatisé
        /// </summary>
        private void LancerTraitement()
        {
            // RunWorkerAsync throws InvalidOperationException when the worker is busy, so the two
            // guards return early instead. transfert_en_cours is set before the worker starts, so
            // a later timer tick during the run also returns early.
            try
            {
                //Utilisation d'un thread pour éviter que le traitement ne dépasse la durée du timer
                if (backgroundWorker1.IsBusy)
                    return;

                //si pas de nouveau transfert
                if (transfert_en_cours)
                    return;

                if (!backgroundWorker1.IsBusy)
                {
                    transfert_en_cours = true;
                    backgroundWorker1.RunWorkerAsync();
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.ToString(), "Erreur", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Démarrer le processus de transfert des données Habitat -> Sociétés filles
        /// </summary>
        /// <param name="DepuisDate"></param>
        private void ToutTransferer(Boolean DepuisDate = false)
        {
            // ChargerParametresHabitat reports its own errors and returns false instead of
            // throwing. A failed load therefore ends the run here, before any site is contacted.
            try
            {
                if (!ChargerParametresHabitat())
                    return;

                //(1) Transfert de données Habitat -> Sociétés filles
                //ConnectionString du site distant dans la table habitat: client_transfert.ct_adresse_ip
                TransfertHabitat_SocietesFilles();
            }
            catch (Exception er)
            {
                Ecrire_journal("Transfert KO " + DateTime.Now.ToLongTimeString());
                Ecrire_journal("======================================================");
                BraleZo.RecupErreur.ClassErreur.Erreur(er.ToString(), "Transfert MIBENIX HABITAT");
            }
        }

        /// <summary>
        /// Mise à jour de la date de dernier transfert dans le journal MIBENIX
        /// </summary>
        private void TransfertMibenixHabitat()
        {
            // Reads the latest jtd_date recorded for the configured client number. It then either
            // updates that journal row or inserts a first one with the current time, so the
            // journal_transfert_donnees row for this client ends up holding the time of the latest
            // run. Errors are written to the journal as KO and reported through ClassErreur.Erreur
            // rather than rethrown to the caller.
            try
            {
                DateTime DernierTransfert_Mibenix = System.DateTime.Now;
                
                Ecrire_journal("======================================================");
                Ecrire_journal("MIBENIX HABITAT..." + DateTime.Now.ToLongTimeString());
                Ecrire_journal("======================================================");

                //Connexion au serveur MIBENIX
                using (SqlConnection sqlConnexion_Mibenix = new SqlConnection(sbMibenix.ConnectionString))
                {
                    sqlConnexion_Mibenix.Open();

                    // The client number is joined into the SQL text here, while the later insert
                    // and update pass it as @agence_dest.
                    using (SqlDataAdapter da_dernier = new SqlDataAdapter(" SELECT max(jtd_date) as date from journal_transfert_donnees where jtd_agence_dest=" + FormFichierConfiguration.orsa_num_cli, sqlConnexion_Mibenix))
                    {
                        DataTable dt_dernier = new DataTable();
                        da_dernier.Fill(dt_dernier);

                        // This default is only kept when the MAX query finds no row for the
                        // client.
                        DernierTransfert_Habitat = Convert.ToDateTime("01/01/2000");
                        bool existe = false;
                        // MAX always returns exactly one row. When the client has no journal entry
                        // the value is DBNull, and its ToString is empty, so existe stays false
                        // and the insert branch runs; any stored date selects the update branch.
                        if (dt_dernier.Rows[0]["date"].ToString().Trim().Length > 0)
                        {
                            DernierTransfert_Habitat = Convert.ToDateTime(dt_dernier.Rows[0]["date"]);
                            existe = true;
                        }

                        using (TransactionScope scope = new TransactionScope())
                        {
                            try
                            {
                                Ecrire_journal("---- Debut Transfert vers MIBENIX " + sbMibenix.DataSource);

                                // The value read above is only used to choose between update and
                                // insert. From here on, the field holds the current time, which is
                                // written to jtd_date and later used by CreerFamilles and
                                // CreerArticlesHabitat.
                                DernierTransfert_Habitat = System.DateTime.Now;

                                string sqlDernier = "";
                                if (existe)
                                {
                                    // The row is found by the configured client number, as in
                                    // the SELECT above.
                                    sqlDernier = "UPDATE journal_transfert_donnees SET " +
                                                "jtd_date = @jtd_date " +
                                                "WHERE jtd_agence_dest = @agence_dest";
                                }
                                else
                                {
                                    //1ère fois
                                    sqlDernier = "insert into journal_transfert_donnees (jtd_id,jtd_date,jtd_soc,jtd_agence_origine,jtd_agence_dest,jtd_util,jtd_succes,jtd_tentative) " +
                                            "values (0,@jtd_date,@soc_id,0,@agence_dest,0,1,1)";
                                }
                                //Commande Insert/Update
                                using (SqlCommand cmd = new SqlCommand(sqlDernier, sqlConnexion_Mibenix))
                                {
                                    cmd.CommandType = CommandType.Text;
                                    cmd.Parameters.AddWithValue("@jtd_date", DernierTransfert_Habitat);
                                    // Both parameters are added whichever statement was chosen.
                                    // The update text only uses @jtd_date and @agence_dest, and
                                    // soc_habitat must be set for this line to run.
                                    cmd.Parameters.AddWithValue("@soc_id", soc_habitat.Soc_Id);
                                    cmd.Parameters.AddWithValue("@agence_dest", FormFichierConfiguration.orsa_num_cli);
                                    cmd.ExecuteNonQuery();
                                }

                                scope.Complete();
                                Ecrire_journal("---- FIN Transfert vers MIBENIX");
                            }
                            catch (Exception)
                            {
                                // Disposing the scope without calling Complete rolls the update
                                // back. The later using-dispose then does nothing more, and the
                                // outer handler logs the error and the run as KO.
                                scope.Dispose();
                                throw;
                            }
                        }
                    }

                    sqlConnexion_Mibenix.Close();
                }

                Ecrire_journal("Fin Transfert MIBENIX HABITAT OK " + DateTime.Now.ToLongTimeString());
                Ecrire_journal("======================================================");
            }
            catch (Exception er)
            {
                Ecrire_journal("Transfert KO " + DateTime.Now.ToLongTimeString());
                Ecrire_journal("======================================================");
                BraleZo.RecupErreur.ClassErreur.Erreur(er.ToString(), "Transfert MIBENIX HABITAT");
            }
        }

        /// <summary>
        /// Transfert de données Habitat -> Sociétés filles
        /// </summary>
        private void TransfertHabitat_SocietesFilles()
        {
            // Processes each active site in turn. For a site that cannot be reached, only the
            // journal and the in-memory row are updated. For a reachable site, the steps run
            // inside a site transaction and a central-database transaction, then ct_dern_transf is
            // written and both transactions are committed. An error in one site is caught inside
            // the loop, so the next sites still run. An error outside a site, such as finding no
            // active rows, ends the whole pass and is written to the journal as KO.
            try
            {
                //WaitCursor on
                ShowCursorWait();

                DateTime DernierTransfert = System.DateTime.Now;

                Ecrire_journal("======================================================");
                Ecrire_journal("Début Transfert Habitat vers SFs..." + DateTime.Now.ToLongTimeString());
                Ecrire_journal("======================================================");
                Ecrire_journal("\n");

                //ouverture de connexion sur la base Habitat
                bd_habitat = new ClassBD("sql", FormFichierConfiguration.Bdd_Catalogue, FormFichierConfiguration.Bdd_Serveur, FormFichierConfiguration.Bdd_Instance);
                // Disposing ConnSql at the end of the using block closes the central connection
                // even when an exception leaves the loop.
                using (bd_habitat.ConnSql)
                {
                    bd_habitat.Cmd.Connection.Open();

                    dtClientTransfert = new DataTable();

                    // Rows with ct_actif NULL or 'O' are active. The constant '' column gives each
                    // row a status cell. ct_adresse_ip, ct_catalogue and ct_instance build the
                    // site connection.
                    const string sql = "SELECT ct_id, ct_libelle, ct_num_cli, ct_adresse_ip, ct_instance, ct_catalogue, ct_dern_transf, ct_actif, '' as statut_transfert" +
                                        " FROM client_transfert WHERE ct_actif is null or ct_actif = 'O'";

                    bd_habitat.Cmd.CommandText = sql;
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(dtClientTransfert);

                    // Having no active site counts as a failure: the exception goes to the outer
                    // catch, which writes the KO lines and stores the text in statut_transfert.
                    if (dtClientTransfert == null || dtClientTransfert.Rows.Count <= 0)
                    {
                        throw new Exception("ERREUR.\n\nAucun site client n'a été trouvé.\n\n");
                    }
                    else
                    {
                        foreach (DataRow drClientTransfert in dtClientTransfert.Rows)
                        {
                            // Per-site state is reset before any check, so nothing carries over
                            // from the previous site's status or discount list.
                            statut_transfert = "OK";
                            // Taken before the steps run and stored as the site's ct_dern_transf.
                            // For example, a run at 14:30 stores 14:30, and the next run starts
                            // that site's window at 14:25 because of the 5-minute margin.
                            DateTime DernierTransfert2 = System.DateTime.Now;

                            num_cli = drClientTransfert["ct_num_cli"].ToString();
                            afficher_message_plusieurs_majorations = true;
                            listeRefArticlesSansRemise = new List<KeyValuePair<string, string>>();

                            //(1) Check connexion site distant
                            if (!CheckConnexion(drClientTransfert))
                            {
                                Ecrire_journal("***** PAS DE CONNEXION POSSIBLE VERS " + drClientTransfert["ct_libelle"].ToString() + " " + drClientTransfert["ct_adresse_ip"].ToString() + " *****");
                                Ecrire_journal("***** FIN Transfert vers " + drClientTransfert["ct_libelle"].ToString() + " " + drClientTransfert["ct_adresse_ip"].ToString() + " *****");
                                Ecrire_journal("\n");
                                // The in-memory row gets the current time and the connection
                                // message, but client_transfert in the database is not updated for
                                // this site.
                                drClientTransfert["ct_dern_transf"] = DernierTransfert2;
                                drClientTransfert["statut_transfert"] = statut_transfert;
                            }
                            else
                            {
                                //Ouverture de connexion sur la base de données du site cible
                                ClassBD bd_client = new ClassBD("sql", drClientTransfert["ct_catalogue"].ToString(), drClientTransfert["ct_adresse_ip"].ToString(), drClientTransfert["ct_instance"].ToString());

                                using (bd_client.ConnSql)
                                {
                                    bd_client.Cmd.Connection.Open();
                                    // Both transactions are opened before any step runs, and every
                                    // step receives bd_client. An exception from any step rolls
                                    // back both, so each site's changes are kept or dropped as one
                                    // unit in each database.
                                    bd_client.Trans = bd_client.Cmd.Connection.BeginTransaction(); //Important
                                    //transaction par connexion, la bd_habitat a aussi sa transaction pour ce site
                                    bd_client.Cmd.Transaction = bd_client.Trans;
                                    bd_habitat.Cmd.Transaction = bd_habitat.Trans = bd_habitat.Cmd.Connection.BeginTransaction();

                                    try
                                    {
                                        // ToString of DBNull is empty, so a site that has never
                                        // been transferred gets a null lower bound.
                                        string champDate = drClientTransfert["ct_dern_transf"].ToString();
                                        if (champDate.Trim().Length > 0)
                                        {
                                            DateTime dtTemp = Convert.ToDateTime(champDate);
                                            // For example, a stored 09:00 becomes 08:55.
                                            DernierTransfert_site_distant = dtTemp.AddMinutes(-marge_delais_dernier_transfert);
                                        }
                                        else
                                        {
                                            DernierTransfert_site_distant = null;
                                        }

                                        Ecrire_journal("***** Debut Transfert vers " + drClientTransfert["ct_libelle"].ToString() + " " + drClientTransfert["ct_adresse_ip"].ToString() + " *****");

                                        //(2) Creation famille-------------------------------------------------------------
                                        GestionFamilles(bd_client, drClientTransfert);

                                        //(2.1) Creation sous famille-------------------------------------------------------------
                                        GestionSousFamilles(bd_client, drClientTransfert);

                                        //(3) Creation articles-------------------------------------------------------------
                                        RecupArticles(bd_client, drClientTransfert);

                                        //(3) Creation ref_articles-------------------------------------------------------------
                                        CreerRefs(bd_client, drClientTransfert);

                                        //(5) Remonter Bon commande Habitat
                                        //(6) Remonter Bon commande Sav pose
                                        RemonterBonsCommandes(bd_client, drClientTransfert);
                                        RemonterSavPose(bd_client, drClientTransfert);

                                        //(7) Descendre Bon comm Sav pose

                                        RedescendreSavPose(bd_client, drClientTransfert);

                                        //(8) infos_complementaire_bon_commande
                                        GestionInfosCompl_BonCommande_SF(bd_client, drClientTransfert);

                                        //(8) infos_complementaire_bon_commande
                                        GestionInfosCompl_BonCommande_Habitat(bd_client, drClientTransfert);

                                        //(9) Remonter_reglement_client
                                        RemonterReglements(bd_client, drClientTransfert);

                                        //(10) Creation bon prépa
                                        CreationBonsPreparation(bd_client, drClientTransfert);

                                        //(11) Descendre factures revendeur
                                        DescendreFacturesRevendeur(bd_client, drClientTransfert);

                                        //(12) Update client transfert
                                        string sqlUpdateCliTransfer = "UPDATE client_transfert SET ct_dern_transf = @ct_dern_transf WHERE ct_id = @ct_id";

                                        bd_habitat.Cmd.CommandText = sqlUpdateCliTransfer;
                                        // This uses the Habitat transaction, so the site's new
                                        // date is only kept if the site's commit succeeds.
                                        bd_habitat.AjouterParam("@ct_dern_transf", DernierTransfert2);
                                        bd_habitat.AjouterParam("@ct_id", drClientTransfert["ct_id"]);
                                        bd_habitat.Cmd.ExecuteNonQuery();

                                        //(13) Commit
                                        bd_client.Trans.Commit();
                                        bd_habitat.Trans.Commit();

                                        Ecrire_journal("***** FIN Transfert vers " + drClientTransfert["ct_libelle"].ToString() + " " + drClientTransfert["ct_adresse_ip"].ToString() + " OK *****");
                                        Ecrire_journal("\n");

                                        // A 500 ms pause follows each successful site; a failed
                                        // site moves on without it.
                                        System.Threading.Thread.Sleep(500);
                                    }
                                    catch (Exception er)
                                    {
                                        // Only the exception text is kept; this path writes no
                                        // journal line, so the error appears in the row's status
                                        // column.
                                        statut_transfert = er.ToString();

                                        bd_habitat.Trans.Rollback();
                                        bd_client.Trans.Rollback();
                                    }
                                    finally
                                    {
                                        // The site connection is closed here on success and on
                                        // failure, before the status text is built.
                                        bd_client.Cmd.Connection.Close();
                                        //Ajout au statut de la liste des références n'ayant pas de remise lors des créations
                                        if (listeRefArticlesSansRemise != null && listeRefArticlesSansRemise.Count > 0)
                                        {
                                            // When the discount list is not empty, a plain "OK" is
                                            // dropped and an error is kept with a "2 erreurs:"
                                            // prefix. The INSERT group is listed before the UPDATE
                                            // group. For example, with status "OK", A marked
                                            // INSERT and B marked UPDATE, the text is the list
                                            // heading, the INSERT line, "- A", the UPDATE line and
                                            // "- B".
                                            if (statut_transfert == "OK")
                                                statut_transfert = "";
                                            else
                                                statut_transfert = "2 erreurs: " + statut_transfert + "\n\n";

                                            statut_transfert += "Voici la liste des références des articles n'ayant pas de remise:\n";
                                            var groupedList = listeRefArticlesSansRemise
                                                 .GroupBy(item => item.Value)
                                                 .OrderBy(group => group.Key == "INSERT" ? 0 : 1);
                                            foreach (var group in groupedList)
                                            {
                                                if (group.Key == "INSERT")
                                                {
                                                    statut_transfert += "Les articles suivants n'ont pas été créés dans la BD du site distant n° " + num_cli + " car une remise est obligatoire lors de la création d'article:\n";
                                                }
                                                else if (group.Key == "UPDATE")
                                                {
                                                    statut_transfert += "Les articles suivants ont été mis à jour dans la BD du site client n° " + num_cli + " mais leurs prix d'achat et le prix de revient n'ont pas été modifiés car aucune remise n'a été trouvée:\n";
                                                }
                                                foreach (var item in group)
                                                {
                                                    statut_transfert += "- " + item.Key + "\n";
                                                }
                                            }
                                        }

                                        // The row gets the time and status even after a rollback,
                                        // although the database value of ct_dern_transf only
                                        // changes when the commit succeeds.
                                        drClientTransfert["ct_dern_transf"] = DernierTransfert2;
                                        drClientTransfert["statut_transfert"] = statut_transfert;
                                    }
                                }
                            }
                        }
                    }

                    bd_habitat.Cmd.Connection.Close();
                }

                Ecrire_journal("Fin Transfert Habitat vers SFs OK " + DateTime.Now.ToLongTimeString());
                Ecrire_journal("======================================================");
                Ecrire_journal("\n");
            }
            catch (Exception er)
            {
                Ecrire_journal("Transfert Habitat vers SFs KO " + DateTime.Now.ToLongTimeString());
                Ecrire_journal("======================================================");
                Ecrire_journal("\n");

                // Only a failure outside the per-site handling reaches here. The exception text
                // replaces the status of the last site processed, but it is not written into any
                // row.
                statut_transfert = er.ToString();
            }
            finally
            {
                //WaitCursor off
                ShowCursorDefault();
            }
        }

        /// <summary>
        /// Check connexion
        /// </summary>
        private Boolean CheckConnexion(DataRow drSiteDistant)
        {
            // Opens and disposes one connection built from the row by
            // GetSqlConnectionStringBuilder; success means the site can be reached. On failure it
            // sets statut_transfert and returns false, and the caller then skips the site. The
            // timeout variable is only used in the message text.
            try
            {
                Ecrire_journal("-------Debut Check connexion ---------");

                int timeout = 10; // Durée du timeout en secondes

                // Création de la connexion SQL
                try
                {
                    using (SqlConnection sqlConnexion = new SqlConnection(GetSqlConnectionStringBuilder(drSiteDistant).ConnectionString))
                    {
                        sqlConnexion.Open();
                    }
                }
                catch (SqlException ex)
                {
                    // Vérification si l'exception est une erreur de timeout
                    if (ex.Number == -2 && ex.ToString().Contains("Timeout expired"))
                    {
                        // For example, a site labelled "Nord" gives "Impossible de se connecter au
                        // site client Nord après 10 secondes."
                        statut_transfert = string.Format("Impossible de se connecter au site client {0} après {1} secondes.", drSiteDistant["ct_libelle"], timeout);
                    }
                    else
                    {
                        statut_transfert = string.Format("Impossible de se connecter au site client {0}.", drSiteDistant["ct_libelle"]);
                    }
                    return false;
                }
                Ecrire_journal("-------FIN Check connexion OK---------");
                Ecrire_journal("\n");
                return true;
            }
            catch (Exception er)
            {
                // Exceptions other than SqlException, for example from building the connection
                // string, are written to the journal, and the full exception text goes into
                // statut_transfert.
                Ecrire_journal("----- Check connexion KO ------");
                Ecrire_journal("\n");
                statut_transfert = "CheckConnexion:\n\n" + er.ToString();
                return false;
            }
        }

        /// <summary>
        /// Créer les familles depuis MIBENIX (journal_family)
        /// </summary>
        private void CreerFamilles(SqlConnection sqlConnexion_Mibenix)
        {
            // Copies into the Habitat database every famille row whose id appears in j_famille
            // after the journal window start. For each family it first makes sure plan_comptable
            // holds the charge and produit accounts, then inserts the family or updates it by
            // fam_id. The statements run on their own connection without a transaction, so each
            // one stays committed even if a later row fails and the catch ends the loop.
            try
            {
                Ecrire_journal("-------Debut Creer Familles---------");

                DateTime dtMibenix = DernierTransfert_Habitat;
                // For example, a window based on 08:00 reads journal entries after 07:50, so
                // recent changes near the boundary are read again rather than missed.
                dtMibenix = dtMibenix.AddMinutes(-10);

                //Requête pour sélectionner les familles dont les identifiants figurent dans la table j_famille où j.j_date est postérieur à DernierTransfert_Habitat
                string sqlCreerArt = "SELECT * FROM famille fam WHERE fam_id in " +
                                "(SELECT jfam_id FROM j_famille j WHERE j.j_date > @j_date)";

                DataTable dtFamille = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(sqlCreerArt, sqlConnexion_Mibenix))
                {
                    da.SelectCommand.Parameters.AddWithValue("@j_date", dtMibenix);
                    da.Fill(dtFamille);
                }

                //Récup configuration habitat
                using (SqlConnection sqlConn_Habitat = new SqlConnection(sbServeurHabitat.ConnectionString))
                {
                    sqlConn_Habitat.Open();

                    for (int i = 0; i < dtFamille.Rows.Count; i++)
                    {
                        DataRow drFamille = dtFamille.Rows[i];

                        //plan comptable 
                        //Le test DE1 doit se faire sur SFam_Pcp 
                        //le compte SFam_Poste_Charge doit toujours être renseigné. Lors des inserts de famille MIBENIX par ex. le plan comptable n'est pas généré systématiquement d'où l'erreur DE1, on force donc la création du plan comptable avant de procéder à l'insert des familles
                        if (!string.IsNullOrEmpty(drFamille["fam_poste_charge"].ToString()))
                        {
                            // The account is looked up first and inserted only when absent, with
                            // the family label as its intitule and pc_actif NULL.
                            bool isPlanComptableChargeNotExist = true;
                            String sqlPcCharge = "INSERT INTO plan_comptable(pc_poste, pc_intitule, pc_actif) " +
                                                "values (@pc_poste, @pc_intitule, NULL)";
                            string sqlVerifPcCharge = "SELECT * FROM plan_comptable WHERE pc_poste = @pc_poste";
                            DataTable dtPcCharge = new DataTable();
                            using (SqlDataAdapter da = new SqlDataAdapter(sqlVerifPcCharge, sqlConn_Habitat))
                            {
                                da.SelectCommand.Parameters.AddWithValue("@pc_poste", drFamille["fam_poste_charge"].ToString());
                                da.Fill(dtPcCharge);
                            }
                            if (dtPcCharge.Rows.Count > 0)
                            {
                                isPlanComptableChargeNotExist = false;
                            }
                            if (isPlanComptableChargeNotExist)
                            {
                                using (SqlCommand cmdPcCharge = new SqlCommand(sqlPcCharge, sqlConn_Habitat))
                                {
                                    cmdPcCharge.CommandType = CommandType.Text;
                                    cmdPcCharge.Parameters.AddWithValue("@pc_poste", drFamille["fam_poste_charge"].ToString());
                                    cmdPcCharge.Parameters.AddWithValue("@pc_intitule", drFamille["fam_libelle"].ToString());
                                    cmdPcCharge.ExecuteNonQuery();
                                    Ecrire_journal("- creation plan comptable avec fam_poste_charge: " + drFamille["fam_poste_charge"] + ", famille: " + drFamille["fam_libelle"]);
                                }
                            }
                        }
                        // Same check as for the charge account. When both postes hold the same
                        // value, the first block creates the account and this block finds it and
                        // inserts nothing.
                        if (!string.IsNullOrEmpty(drFamille["fam_poste_produit"].ToString()))
                        {
                            bool isPlanComptableProduitNotExist = true;
                            String sqlPcProduit = "INSERT INTO plan_comptable(pc_poste, pc_intitule, pc_actif) " +
                                                "values (@pc_poste, @pc_intitule, NULL)";
                            string sqlVerifPcProduit = "SELECT * FROM plan_comptable WHERE pc_poste = @pc_poste";
                            DataTable dtPcProduit = new DataTable();
                            using (SqlDataAdapter da = new SqlDataAdapter(sqlVerifPcProduit, sqlConn_Habitat))
                            {
                                da.SelectCommand.Parameters.AddWithValue("@pc_poste", drFamille["fam_poste_produit"].ToString());
                                da.Fill(dtPcProduit);
                            }
                            if (dtPcProduit.Rows.Count > 0)
                            {
                                isPlanComptableProduitNotExist = false;
                            }
                            if (isPlanComptableProduitNotExist)
                            {
                                using (SqlCommand cmdPcProduit = new SqlCommand(sqlPcProduit, sqlConn_Habitat))
                                {
                                    cmdPcProduit.CommandType = CommandType.Text;
                                    cmdPcProduit.Parameters.AddWithValue("@pc_poste", drFamille["fam_poste_produit"].ToString());
                                    cmdPcProduit.Parameters.AddWithValue("@pc_intitule", drFamille["fam_libelle"].ToString());
                                    cmdPcProduit.ExecuteNonQuery();
                                    Ecrire_journal("- creation plan comptable avec fam_poste_produit: " + drFamille["fam_poste_produit"] + ", famille: " + drFamille["fam_libelle"]);
                                }
                            }
                        }

                        // ft2 is only used for the journal line. It is quoted unless CheckNull
                        // returned "NULL".
                        string ft2 = CheckNull(drFamille["fam_libelle"].ToString());
                        if (ft2 != "NULL")
                        {
                            ft2 = "'" + ft2 + "'";
                        }

                        String sqlIF = "INSERT into famille " +
                                        "(fam_id,fam_libelle,fam_groupe,fam_poste_produit,fam_poste_charge,fam_stat,fam_compte_societe,fam_majoration_pourc,fam_majoration_unitaire," +
                                        "fam_commission_vendeur,fam_remise_caisse,fam_commission_pet,fam_releve_pet,fam_remise_possible,fam_actif,fam_tva_defaut)" +
                                        "values(@fam_id, @fam_libelle, @fam_groupe, @fam_poste_produit, @fam_poste_charge, @fam_stat, @fam_compte_societe, @fam_majoration_pourc, @fam_majoration_unitaire, " +
                                        "@fam_commission_vendeur, @fam_remise_caisse, @fam_commission_pet, @fam_releve_pet, @fam_remise_possible, @fam_actif, @fam_tva_defaut)";

                        // Chooses between insert and update by looking up fam_id in the target
                        // database.
                        bool isFamilleNotExist = true;
                        string sqlVerifFamille = "SELECT * FROM famille WHERE fam_id = @fam_id";
                        DataTable dtFamilleExiste = new DataTable();
                        using (SqlDataAdapter da = new SqlDataAdapter(sqlVerifFamille, sqlConn_Habitat))
                        {
                            da.SelectCommand.Parameters.AddWithValue("@fam_id", drFamille["fam_id"].ToString());
                            da.Fill(dtFamilleExiste);
                        }
                        if (dtFamilleExiste.Rows.Count > 0)
                        {
                            isFamilleNotExist = false;
                        }
                        if (isFamilleNotExist)
                        {
                            using (SqlCommand cmd = new SqlCommand(sqlIF, sqlConn_Habitat))
                            {
                                cmd.CommandType = CommandType.Text;
                                AjouterParametresFamille(cmd, drFamille);
                                cmd.ExecuteNonQuery();
                            }

                            Ecrire_journal("- creation famille: " + ft2);
                        }
                        else
                        {
                            //La famille existe déjà, on met à jour les données complémentaires
                            String sqlUFam = "UPDATE famille SET " +
                                "fam_id = @fam_id, " +
                                "fam_libelle = @fam_libelle, " +
                                "fam_groupe = @fam_groupe, " +
                                "fam_poste_produit = @fam_poste_produit, " +
                                "fam_poste_charge = @fam_poste_charge, " +
                                "fam_stat = @fam_stat, " +
                                "fam_compte_societe = @fam_compte_societe, " +
                                "fam_majoration_pourc = @fam_majoration_pourc, " +
                                "fam_majoration_unitaire = @fam_majoration_unitaire, " +
                                "fam_commission_vendeur = @fam_commission_vendeur," +
                                "fam_remise_caisse = @fam_remise_caisse," +
                                "fam_commission_pet = @fam_commission_pet," +
                                "fam_releve_pet = @fam_releve_pet," +
                                "fam_remise_possible = @fam_remise_possible," +
                                "fam_actif = @fam_actif," +
                                "fam_tva_defaut = @fam_tva_defaut WHERE fam_id = @fam_id";


                            using (SqlCommand cmd = new SqlCommand(sqlUFam, sqlConn_Habitat))
                            {
                                cmd.CommandType = CommandType.Text;
                                AjouterParametresFamille(cmd, drFamille);
                                cmd.ExecuteNonQuery();
                            }

                            Ecrire_journal("- mise à jour famille: " + ft2);
                        }
                        // Integer percentage of rows handled: for 3 rows the reported values are
                        // 33, 66 and 100. The division is never by zero, because the loop body
                        // only runs when there is at least one row.
                        backgroundWorker1.ReportProgress((i + 1) * 100 / dtFamille.Rows.Count);
                    }
                }

                Ecrire_journal("-------FIN Creer Famille OK---------");
            }
            catch (Exception er)
            {
                // Families written before the error stay in the target database; the error is
                // logged and the caller is not told.
                Ecrire_journal("----- Creer Famille KO ------");
                BraleZo.RecupErreur.ClassErreur.Erreur(er.ToString(), "Creation Famille");
            }
        }

        /// <summary>
        /// Ajouter les paramètres d'une famille à la commande (valeur vide = NULL)
        /// </summary>
        private void AjouterParametresFamille(SqlCommand cmd, DataRow drFamille)
        {
            // Adds one parameter per column, named "@" plus the column name. The 16 names must
            // match the placeholders in both the INSERT and the UPDATE text, and a name missing
            // from the row's table makes the indexer throw.
            string[] colonnes = { "fam_id", "fam_libelle", "fam_groupe", "fam_poste_produit", "fam_poste_charge", "fam_stat", "fam_compte_societe",
                                  "fam_majoration_pourc", "fam_majoration_unitaire", "fam_commission_vendeur", "fam_remise_caisse", "fam_commission_pet",
                                  "fam_releve_pet", "fam_remise_possible", "fam_actif", "fam_tva_defaut" };
            foreach (string colonne in colonnes)
            {
                object valeur = drFamille[colonne];
                // Blank or whitespace-only text becomes SQL NULL. DBNull's ToString is empty, so
                // DBNull stays NULL; numeric zero prints as "0" and is kept.
                if (valeur == null || valeur.ToString().Trim().Length == 0)
                    valeur = DBNull.Value;
                // AddWithValue takes the SQL type from the value's runtime type, so each value
                // keeps the type it was read with from the source table.
                cmd.Parameters.AddWithValue("@" + colonne, valeur);
            }
        }

        /// <summary>
        /// Créer les articles depuis MIBENIX (journal_article)
        /// </summary>
        private void CreerArticlesHabitat(SqlConnection sqlConnexion_Mibenix)
        {
            // Reads only 'I' journal entries after the same 10-minute-earlier window start used by
            // CreerFamilles. For each matching article it loads that article's ref_article rows
            // and passes both, with the source connection, to CreerArticleHabitat. An error stops
            // the loop, is logged as KO and reported, and is not rethrown.
            try
            {
                Ecrire_journal("-------Debut Creer Article---------");

                DateTime dtMibenix = DernierTransfert_Habitat;
                dtMibenix = dtMibenix.AddMinutes(-10);

                //Requête pour sélectionner les articles dont les identifiants figurent dans la table j_article où j.j_date est postérieur à DernierTransfert_Habitat
                string sqlCreerArt = "SELECT * FROM article a WHERE art_id in " +
                                "(SELECT jart_id FROM j_article j WHERE j.j_type = 'I' and j.j_date > @j_date)";

                DataTable dtArticle = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(sqlCreerArt, sqlConnexion_Mibenix))
                {
                    da.SelectCommand.Parameters.AddWithValue("@j_date", dtMibenix);
                    da.Fill(dtArticle);
                }

                for (int i = 0; i < dtArticle.Rows.Count; i++)
                {
                    DataRow drArticle = dtArticle.Rows[i];

                    // A new table for each article, so references from the previous article never
                    // reach the next call.
                    DataTable dtRefArt = new DataTable();
                    using (SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM ref_article WHERE ra_art = @ra_art",
                        sqlConnexion_Mibenix))
                    {
                        da.SelectCommand.Parameters.AddWithValue("@ra_art", drArticle["art_id"]);
                        da.Fill(dtRefArt);
                    }

                    //Creation article HABITAT---------------------------------------
                    CreerArticleHabitat(drArticle, dtRefArt, sqlConnexion_Mibenix);

                    // Same integer percentage as in CreerFamilles; for example, 4 articles report
                    // 25, 50, 75 and 100.
                    backgroundWorker1.ReportProgress((i + 1) * 100 / dtArticle.Rows.Count);
                }
                Ecrire_journal("-------FIN Creer Article OK---------");
            }
            catch (Exception er)
            {
                Ecrire_journal("----- Creer Article KO ------");
                BraleZo.RecupErreur.ClassErreur.Erreur(er.ToString(), "Creation article");
            }
        }

        private void CreerArticleHabitat(DataRow drArticle, DataTable dtRefArt, SqlConnection sqlConnexion)
        {
        }
    }
}
