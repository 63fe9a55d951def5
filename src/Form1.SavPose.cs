/*
 * Copies after-sales installation (sav_pose) records between a remote site database and the
 * Habitat database for client num_cli. RemonterSavPose reads remote rows changed since
 * DernierTransfert_site_distant, or all rows when that is unset. It maps each remote order to a
 * Habitat order through client_client_info and inserts a Habitat row only when none yet carries
 * the remote sp_id in sp_bon_commande_ancien. RedescendreSavPose works the other way: it writes
 * the sp_date and sp_etat_dossier of the client's Habitat rows back onto the remote row whose
 * sp_id equals sp_bon_commande_ancien. Both methods use the bd_habitat connection, the
 * statut_transfert message, the journal and backgroundWorker1 progress, and on failure throw an
 * Exception whose message is statut_transfert.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Windows.Forms;
using BraleZo.BD;
using BraleZo.RecupErreur;

namespace Transfert_habitat {
    public partial class Form1 : Form {

        /// <summary>
        /// Pushes remote sav_pose rows up into Habitat, insert-only: a row already present in
        /// Habitat is left untouched, so later remote changes to it are not copied here. A new row
        /// gets NULL for sp_date, the three poseurs and sp_etat_dossier, 0 for sp_util and 1 for
        /// sp_vendeur. Only sp_facture, sp_date_creation and sp_date_pose_initiale come from the
        /// remote row, plus the linking ids.
        /// </summary>
        private void RemonterSavPose(ClassBD bd_site_distant, DataRow drSiteDistant) {
            try {

                Ecrire_journal("-------Debut remonter sav pose " + drSiteDistant["ct_libelle"].ToString() + " ---------");

                DataTable DtSavPoseSiteDistant = new DataTable();
                string cmdSavPoseSiteDistant;
                if (DernierTransfert_site_distant != null) {
                    // Incremental mode keeps only rows with a j_sav_pose journal entry dated after
                    // the last transfer. In both modes, rows with sp_transf = 'N' are excluded,
                    // while NULL or any other value is included; the explicit IS NULL test is
                    // needed because a NULL compared with <> would not pass.
                    cmdSavPoseSiteDistant = "SELECT * FROM sav_pose WHERE sp_id in (SELECT jsp_id FROM j_sav_pose j WHERE j.j_date > @j_date) and (sp_transf is null or sp_transf<>'N') ";
                }
                else {
                    cmdSavPoseSiteDistant = "SELECT * FROM sav_pose where (sp_transf is null or sp_transf<>'N') ";
                }

                try {
                    bd_site_distant.Cmd.CommandText = cmdSavPoseSiteDistant;
                    // @j_date is bound only when the incremental query, which holds that
                    // placeholder, is in use.
                    if (DernierTransfert_site_distant != null)
                        bd_site_distant.AjouterParam("@j_date", DernierTransfert_site_distant.Value);
                    bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                    bd_site_distant.DataAdapter.Fill(DtSavPoseSiteDistant);
                }
                catch (Exception ex) {
                    // The detailed message is stored before rethrowing; the outer catch keeps it
                    // rather than replacing it with generic text.
                    statut_transfert = "Une erreur est survenue lors de la récupération des Sav Pose du site distant n° " + num_cli + ".\n" + ex.ToString();
                    throw ex;
                }
                int i_sav_pose = 0;
                foreach (DataRow drSpSiteDistant in DtSavPoseSiteDistant.Rows) {
                    i_sav_pose++;

                    // Mapping from the remote order number to a Habitat order for this client; it
                    // decides which existence check, order number and delivery source apply below.
                    string cmdClientClientInfo = "SELECT * FROM client_client_info WHERE cci_client = @cci_client and cci_bc_origine = @cci_bc_origine";

                    string bc_new = null;
                    DataTable DtBonCommandeHabitat = new DataTable();
                    DataRow drBonCommande = null;
                    bool b_cci_exists = false;

                    try {
                        bd_habitat.Cmd.CommandText = cmdClientClientInfo;
                        bd_habitat.AjouterParam("@cci_client", num_cli);
                        bd_habitat.AjouterParam("@cci_bc_origine", drSpSiteDistant["sp_bon_commande"]);
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        bd_habitat.DataAdapter.Fill(DtBonCommandeHabitat);
                    }
                    catch (Exception ex) {
                        statut_transfert = "Une erreur est survenue lors de la récupération des client_client_info du bon de commande d'origine " + drSpSiteDistant["sp_bon_commande"] + " du site distant n° " + num_cli + " dans la BD Habitat.\n" + ex.ToString();
                        throw ex;
                    }

                    // If several mappings match the client and original order, only the first row
                    // is used.
                    if (DtBonCommandeHabitat != null && DtBonCommandeHabitat.Rows.Count > 0) {
                        drBonCommande = DtBonCommandeHabitat.Rows[0];
                        b_cci_exists = true;
                    }
                    else {
                        b_cci_exists = false;
                    }

                    // With a mapping, bc_new is the Habitat order number cci_bc. Without one, it
                    // falls back to the remote sp_bon_commande_ancien, which then appears only in
                    // the error message, because the unmapped lookup and the insert do not bind
                    // it.
                    if (b_cci_exists)
                        bc_new = Convert.ToString(drBonCommande["cci_bc"]);
                    else
                        bc_new = Convert.ToString(drSpSiteDistant["sp_bon_commande_ancien"]);

                    // The existence check always keys on client plus the shop sp_id held in
                    // sp_bon_commande_ancien. When a mapping exists, it also requires the central
                    // order number to match, or to be empty: an item copied before its mapping was
                    // added has none, and is not inserted a second time.
                    if (b_cci_exists) {
                        string cmdSavPoseHabitat = "SELECT * FROM sav_pose WHERE sp_client = @sp_client and (sp_bon_commande  = @sp_bon_commande or sp_bon_commande is null) AND sp_bon_commande_ancien = @sp_bon_commande_ancien";
                        bd_habitat.Cmd.CommandText = cmdSavPoseHabitat;
                        bd_habitat.AjouterParam("@sp_client", num_cli);
                        bd_habitat.AjouterParam("@sp_bon_commande", bc_new);
                        // The Habitat copy stores the remote sp_id, not the remote order number,
                        // in sp_bon_commande_ancien; RedescendreSavPose follows this link back
                        // down.
                        bd_habitat.AjouterParam("@sp_bon_commande_ancien", drSpSiteDistant["sp_id"]);
                    }
                    else {
                        string cmdSavPoseHabitat = "SELECT * FROM sav_pose WHERE sp_client = @sp_client AND sp_bon_commande_ancien = @sp_bon_commande_ancien";
                        bd_habitat.Cmd.CommandText = cmdSavPoseHabitat;
                        bd_habitat.AjouterParam("@sp_client", num_cli);
                        bd_habitat.AjouterParam("@sp_bon_commande_ancien", drSpSiteDistant["sp_id"]);
                    }

                    DataTable DtSavPoseHabitat = new DataTable();
                    try {
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        bd_habitat.DataAdapter.Fill(DtSavPoseHabitat);
                    }
                    catch (Exception ex) {
                        statut_transfert = "Une erreur est survenue lors de la récupération de la Sav Pose du bon de commande " + bc_new + " ayant le champ 'sp_bon_commande_ancien' " + string.Format("à {0} du site distant n° {1} dans la BD Habitat.\n", drSpSiteDistant["sp_id"], num_cli) + ex.ToString();
                        throw ex;
                    }

                    //check if Sav Pose already exists in destination
                    bool b_sav_pose_exists = DtSavPoseHabitat != null && DtSavPoseHabitat.Rows.Count > 0;
                    // A remote row already in Habitat gets no work at all, not even a progress
                    // report.
                    if (!b_sav_pose_exists) {

                        // The next id is the current maximum plus one: if the highest sp_id is 41,
                        // the new row gets 42. On an empty table MAX is NULL, ExecuteScalar
                        // returns DBNull, and Convert.ToString turns that into an empty string, so
                        // the id falls back to 1. The id is read by its own statement, separate
                        // from the insert.
                        string cmdMax = "SELECT MAX(sp_id) + 1 from sav_pose";
                        bd_habitat.Cmd.CommandText = cmdMax;
                        string sp_id_new = "";
                        try {
                            sp_id_new = Convert.ToString(bd_habitat.Cmd.ExecuteScalar());
                        }
                        catch (Exception ex) {
                            statut_transfert = "Une erreur est survenue lors de la récupération du nouvel 'sp_id' de la table Sav Pose dans la BD Habitat.\n" + ex.ToString();
                            throw ex;
                        }
                        int sp_id_newint;
                        if (string.IsNullOrEmpty(sp_id_new)) sp_id_newint = 1;
                        else sp_id_newint = Convert.ToInt32(sp_id_new);
                        //create Sav Pose
                        string cmdSavPoseHabitatNew = "INSERT INTO sav_pose (" +
                          "sp_id," +
                          "sp_client," +
                          "sp_date," +
                          "sp_poseur_1," +
                          "sp_poseur_2," +
                          "sp_etat_dossier," +
                          "sp_bon_commande," +
                          "sp_bon_commande_ancien," +
                          "sp_facture," +
                          "sp_util," +
                          "sp_date_creation," +
                          "sp_date_pose_initiale," +
                          "sp_client_livre," +
                          "sp_vendeur," +
                          "sp_poseur_3" +
                          ") values (" +
                          "@sp_id, " +
                          "@sp_client, " +
                          "@sp_date, " +
                          "@sp_poseur_1, " +
                          "@sp_poseur_2, " +
                          "@sp_etat_dossier, " +
                          "@sp_bon_commande, " +
                          "@sp_bon_commande_ancien, " +
                          "@sp_facture, " +
                          "@sp_util, " +
                          "@sp_date_creation, " +
                          "@sp_date_pose_initiale, " +
                          "@sp_client_livre, " +
                          "@sp_vendeur, " +
                          "@sp_poseur_3" +
                          ")";

                        bd_habitat.Cmd.CommandText = cmdSavPoseHabitatNew;
                        // All columns but @sp_client_livre are bound here; that value is only
                        // known after the delivery lookups below, so it is bound last.
                        bd_habitat.AjouterParam("@sp_id", sp_id_newint);
                        bd_habitat.AjouterParam("@sp_client", num_cli);
                        bd_habitat.AjouterParam("@sp_date", DBNull.Value);
                        bd_habitat.AjouterParam("@sp_poseur_1", DBNull.Value);
                        bd_habitat.AjouterParam("@sp_poseur_2", DBNull.Value);
                        bd_habitat.AjouterParam("@sp_etat_dossier", DBNull.Value);
                        // An unmapped row gets a NULL sp_bon_commande, which the mapped existence
                        // check above also accepts as a match.
                        if (b_cci_exists)
                            bd_habitat.AjouterParam("@sp_bon_commande", bc_new);
                        else
                            bd_habitat.AjouterParam("@sp_bon_commande", DBNull.Value);
                        bd_habitat.AjouterParam("@sp_bon_commande_ancien", drSpSiteDistant["sp_id"]);
                        bd_habitat.AjouterParam("@sp_facture", drSpSiteDistant["sp_facture"]);
                        bd_habitat.AjouterParam("@sp_util", 0);
                        bd_habitat.AjouterParam("@sp_date_creation", drSpSiteDistant["sp_date_creation"]);
                        bd_habitat.AjouterParam("@sp_date_pose_initiale", drSpSiteDistant["sp_date_pose_initiale"]);
                        bd_habitat.AjouterParam("@sp_vendeur", 1);
                        bd_habitat.AjouterParam("@sp_poseur_3", DBNull.Value);

                        // The delivery client comes from one of two sources, depending on whether
                        // an order mapping exists. Either source must yield a row, or the
                        // exception stops the transfer for this site.
                        string sp_client_livre_new = "";

                        if (b_cci_exists) {
                            DataTable DtInfoBonCommandeHabitat = new DataTable();
                            DataRow drInfoBonCommande = null;
                            // This query runs on the remote database and is keyed on the remote
                            // order number, not on bc_new.
                            string cmdInfoBonCommande = "SELECT * FROM info_compl_bon_commande_habitat WHERE icbc_bon = @icbc_bon";
                            bd_site_distant.Cmd.CommandText = cmdInfoBonCommande;
                            bd_site_distant.AjouterParam("@icbc_bon", drSpSiteDistant["sp_bon_commande"]);
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(DtInfoBonCommandeHabitat);
                            if (!(DtInfoBonCommandeHabitat != null && DtInfoBonCommandeHabitat.Rows.Count > 0)) {
                                statut_transfert = "Impossible de retrouver la ligne info compl bon commande lié au bon de commande n° " + drSpSiteDistant["sp_bon_commande"] + " pour le client n° " + num_cli + ".";
                                throw new Exception(statut_transfert);
                            }
                            drInfoBonCommande = DtInfoBonCommandeHabitat.Rows[0];
                            // A non-empty icbc_adr_livr wins; otherwise the mapped person
                            // cci_personne is used. Both are read as text.
                            if (drInfoBonCommande != null && !string.IsNullOrEmpty(drInfoBonCommande["icbc_adr_livr"].ToString()))
                                sp_client_livre_new = drInfoBonCommande["icbc_adr_livr"].ToString();
                            else sp_client_livre_new = drBonCommande["cci_personne"].ToString();
                        }
                        else {
                            //CHECK SI ADRESSE LIVRAISON CLIENT IEXITE POUR PERSONNE
                            DataTable DtPersonne = new DataTable();
                            // Finds the person behind the remote row's sp_client through
                            // client_credit; if several rows match, the first is used.
                            string cmdPersonne = "SELECT * FROM personne JOIN client_credit on pers_id = cc_pers where cc_id = @cc_id";
                            bd_site_distant.Cmd.CommandText = cmdPersonne;
                            bd_site_distant.AjouterParam("@cc_id", drSpSiteDistant["sp_client"]);
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(DtPersonne);
                            if (!(DtPersonne != null && DtPersonne.Rows.Count > 0)) {
                                statut_transfert = string.Format("Impossible de récupérer la personne du sav_pose n° {0}", drSpSiteDistant["sp_id"]) + " pour le site client n° " + num_cli + ".";
                                throw new Exception(statut_transfert);
                            }
                            DataRow drPersonne = DtPersonne.Rows[0];

                            DataTable DtPersonneHabitat = new DataTable();
                            // The Habitat person is matched on exact last name, first name and
                            // first address line, because person ids are not shared between the
                            // databases. The first match is taken, and no match aborts the
                            // transfer.
                            string cmdPersonneHabitat = "SELECT * FROM personne WHERE pers_nom = @pers_nom and pers_prenom = @pers_prenom and pers_adr1 = @pers_adr1";
                            bd_habitat.Cmd.CommandText = cmdPersonneHabitat;
                            bd_habitat.AjouterParam("@pers_nom", drPersonne["pers_nom"]);
                            bd_habitat.AjouterParam("@pers_prenom", drPersonne["pers_prenom"]);
                            bd_habitat.AjouterParam("@pers_adr1", drPersonne["pers_adr1"]);
                            bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                            bd_habitat.DataAdapter.Fill(DtPersonneHabitat);
                            if (!(DtPersonneHabitat != null && DtPersonneHabitat.Rows.Count > 0)) {
                                statut_transfert = string.Format("Impossible de récupérer la personne du sav_pose n° {0}", drSpSiteDistant["sp_id"]) + " pour le site client n° " + num_cli + " dans la BD Habitat.";
                                throw new Exception(statut_transfert);
                            }
                            DataRow drPersonneHabitat = DtPersonneHabitat.Rows[0];

                            // The id is parsed from its text form, so a non-numeric pers_id would
                            // throw here.
                            int id_pers_habitat = Convert.ToInt32(drPersonneHabitat["pers_id"].ToString());

                            // The adresse_livraison_client link between num_cli and this person is
                            // created only when absent, so repeated runs do not add duplicates.
                            string cmdAdreLivCli = "SELECT * FROM adresse_livraison_client WHERE adrl_cli = @adrl_cli and adrl_pers = @adrl_pers";
                            DataTable DtAdreLivCli = new DataTable();
                            bd_habitat.Cmd.CommandText = cmdAdreLivCli;
                            bd_habitat.AjouterParam("@adrl_cli", num_cli);
                            bd_habitat.AjouterParam("@adrl_pers", id_pers_habitat);
                            bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                            bd_habitat.DataAdapter.Fill(DtAdreLivCli);
                            bool b_adre_liv_cli_exists = DtAdreLivCli != null && DtAdreLivCli.Rows.Count > 0;
                            if (!b_adre_liv_cli_exists) {
                                string cmdCreateAdreLivCli = "INSERT INTO adresse_livraison_client(adrl_cli, adrl_pers) values (@adrl_cli, @adrl_pers)";
                                bd_habitat.Cmd.CommandText = cmdCreateAdreLivCli;
                                bd_habitat.AjouterParam("@adrl_cli", num_cli);
                                bd_habitat.AjouterParam("@adrl_pers", id_pers_habitat);
                                bd_habitat.Cmd.ExecuteNonQuery();
                                Ecrire_journal("- création adresse livraison client => client: " + num_cli + ", personne: " + id_pers_habitat);
                            }

                            // The central pers_id is the delivery client bound below.
                            sp_client_livre_new = drPersonneHabitat["pers_id"].ToString();
                        }
                        // Bound as a string in both branches: the icbc_adr_livr text,
                        // cci_personne, or the Habitat pers_id.
                        bd_habitat.AjouterParam("@sp_client_livre", sp_client_livre_new);

                        try {
                            // The command text is set again because the unmapped branch reused
                            // bd_habitat.Cmd for its person and address queries.
                            bd_habitat.Cmd.CommandText = cmdSavPoseHabitatNew;
                            bd_habitat.Cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex) {
                            statut_transfert = "Une erreur est survenue lors de la création de la Sav Pose dans la BD Habitat correspondant à la Sav Pose avec 'sp_id' à " + string.Format("{0} du site client n° {1}.\n", drSpSiteDistant["sp_id"], num_cli) + ex.ToString();
                            throw ex;
                        }

                        // The log shows the remote order number and the new Habitat sp_id.
                        Ecrire_journal("- creation sav pose => id bon origine: " + drSpSiteDistant["sp_bon_commande"] + ", id bon habitat: " + sp_id_newint);
                        // Percent done, using integer division: the 3rd of 4 remote rows reports
                        // 75. Rows.Count cannot be zero inside the loop, so there is no division
                        // by zero.
                        backgroundWorker1.ReportProgress(i_sav_pose * 100 / DtSavPoseSiteDistant.Rows.Count, drSiteDistant["ct_libelle"].ToString());
                    }
                }

                // Reached only when every row was handled without an exception.
                Ecrire_journal("-------FIN remonter sav poses OK " + bd_habitat.ConnSql.Database + " ---------");
                Ecrire_journal("\n");
            }
            catch (Exception ex) {
                Ecrire_journal("----- Remonter sav poses KO  " + bd_habitat.ConnSql.Database + " ---------");
                Ecrire_journal("\n");
                // A step-specific message set earlier is kept; otherwise the method name and the
                // exception text are used. The caught exception is kept as the inner exception.
                if (string.IsNullOrEmpty(statut_transfert)) statut_transfert = "RemonterSavPose:\n\n" + ex.ToString();
                throw new Exception(statut_transfert, ex);
            }
        }

        /// <summary>
        /// Pushes scheduling state back down. For each Habitat sav_pose of client num_cli, it
        /// copies sp_date and sp_etat_dossier onto the remote row identified by
        /// sp_bon_commande_ancien. Only updates are run; no remote rows are created and no other
        /// columns change.
        /// </summary>
        private void RedescendreSavPose(ClassBD bd_site_distant, DataRow drSiteDistant) {
            try {

                Ecrire_journal("-------Debut redescendre sav pose " + drSiteDistant["ct_libelle"].ToString() + " ---------");

                DataTable DtSavPoseHabitat = new DataTable();
                string cmdSavPoseHabitat;
                if (DernierTransfert_site_distant != null) {
                    // Incremental filter through the Habitat j_sav_pose journal, with the same
                    // date rule as the upward pass, and limited to this client.
                    cmdSavPoseHabitat = "SELECT * FROM sav_pose WHERE sp_client = @sp_client AND sp_id in (SELECT jsp_id FROM j_sav_pose j WHERE j.j_date > @j_date)";
                }
                else {
                    cmdSavPoseHabitat = "SELECT * FROM sav_pose WHERE sp_client = @sp_client";
                }

                try {
                    bd_habitat.Cmd.CommandText = cmdSavPoseHabitat;
                    // @sp_client is needed in both modes; @j_date only in the incremental one.
                    bd_habitat.AjouterParam("@sp_client", num_cli);
                    if (DernierTransfert_site_distant != null)
                        bd_habitat.AjouterParam("@j_date", DernierTransfert_site_distant.Value);
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(DtSavPoseHabitat);
                }
                catch (Exception ex) {
                    statut_transfert = "Une erreur est survenue lors de la récupération des Sav Pose du client n° " + num_cli + " dans la BD Habitat.\n" + ex.ToString();
                    throw ex;
                }
                int i_sav_pose = 0;
                foreach (DataRow drSpHabitat in DtSavPoseHabitat.Rows) {
                    i_sav_pose++;
                    try {
                        //cherche num_BC_ANCIEN (id sav pose du site distant) sur bd du site distant
                        string cmdSpSiteDistant = "SELECT * FROM sav_pose WHERE sp_id  = @sp_id";
                        DataTable DtSpSiteDistant = new DataTable();
                        bd_site_distant.Cmd.CommandText = cmdSpSiteDistant;
                        // sp_bon_commande_ancien holds the remote sp_id that RemonterSavPose wrote
                        // into the Habitat copy.
                        bd_site_distant.AjouterParam("@sp_id", drSpHabitat["sp_bon_commande_ancien"]);
                        bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                        bd_site_distant.DataAdapter.Fill(DtSpSiteDistant);

                        bool sp_exists_site_distant = DtSpSiteDistant != null && DtSpSiteDistant.Rows.Count > 0;
                        // A Habitat row with no remote counterpart is skipped without logging, and
                        // continue also skips its progress report.
                        if (!sp_exists_site_distant) continue;

                        //Update date et etat du sp du site du client
                        bd_site_distant.Cmd.CommandText = "UPDATE sav_pose set sp_date = @sp_date, sp_etat_dossier = @sp_etat_dossier "
                            + " WHERE sp_id = @sp_id";

                        bd_site_distant.AjouterParam("@sp_date", drSpHabitat["sp_date"]);
                        bd_site_distant.AjouterParam("@sp_etat_dossier", drSpHabitat["sp_etat_dossier"]);
                        // Both columns are overwritten on the remote row, with NULL too when
                        // Habitat has no value yet.
                        bd_site_distant.AjouterParam("@sp_id", drSpHabitat["sp_bon_commande_ancien"]);

                        bd_site_distant.Cmd.ExecuteNonQuery();
                        Ecrire_journal("- Update (redescendre) sav pose site client => id bon: " + drSpHabitat["sp_bon_commande"] + ", sp_id sav pose habitat: " + drSpHabitat["sp_id"]);

                    }
                    catch (Exception ex) {
                        // A failure on any single row ends the whole pass for this site.
                        statut_transfert = "Une erreur est survenue lors de descente des Sav Poses dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                        throw ex;
                    }

                    // Percent done, with the same integer-division rule as the upward pass, over
                    // the Habitat rows read.
                    backgroundWorker1.ReportProgress(i_sav_pose * 100 / DtSavPoseHabitat.Rows.Count, drSiteDistant["ct_libelle"].ToString());
                }

                Ecrire_journal("-------FIN redescendre sav poses OK " + bd_habitat.ConnSql.Database + " ---------");
                Ecrire_journal("\n");
            }
            catch (Exception ex) {
                Ecrire_journal("-----Redescendre sav poses KO  " + bd_habitat.ConnSql.Database + " ---------");
                Ecrire_journal("\n");
                // Same message rule as the upward pass: an existing statut_transfert is kept,
                // otherwise the method name and exception text are used.
                if (string.IsNullOrEmpty(statut_transfert)) statut_transfert = "RedescendreSavPose:\n\n" + ex.ToString();
                throw new Exception(statut_transfert, ex);
            }
        }

    }
}
