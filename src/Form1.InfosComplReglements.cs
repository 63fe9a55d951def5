/*
 * Copies order info rows and client down payments between one client site database and the Habitat
 * database, in both directions. Each method reads the rows whose ids appear in a journal table
 * with a date later than DernierTransfert_site_distant, or every row when that value is null. It
 * maps site order ids to Habitat order ids through Habitat's client_client_info rows for the
 * current num_cli, then inserts or updates the matching rows on the other side. Both databases go
 * through ClassBD objects whose Cmd and DataAdapter are reused for every query, with parameters
 * added by AjouterParam before each execution. Progress goes to backgroundWorker1 with the site's
 * ct_libelle. A failure sets statut_transfert, is logged through Ecrire_journal and is rethrown as
 * a new Exception carrying that text.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BraleZo.BD;

namespace Transfert_habitat
{
    public partial class Form1 : Form
    {

        #region // SITE CLIENT VERS HABITAT

        //Remonter (du site client VERS habitat) les infos compl des bons de commande
        private void GestionInfosCompl_BonCommande_SF(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            // Wraps the whole upward pass, so an exception on any row stops the remaining rows and
            // reaches the catch at the end, which logs the KO line and rethrows.
            try
            {
                // The start and end journal lines carry the Habitat connection string, so the log
                // shows which Habitat database the pass ran against.
                Ecrire_journal("-------Debut remonter infos compl bons de commandes " + bd_habitat.ConnSql.ConnectionString + " ---------");

                // Called with the site's row before any query is run; of the three methods shown
                // here, only this one makes the call.
                GetSqlConnectionStringBuilder(drSiteDistant);

                //===========================

                DataTable dtInfosComplBc = new DataTable();
                // Holds one of two queries: a filtered one when a previous transfer time is known,
                // or a full table read otherwise.
                string selectInfoComplBdc = "";


                // With a known last transfer, only rows whose icbc_bon is logged in the site's
                // journal table with a later j_date are read. A bon logged several times still
                // comes back once, because the outer query filters with IN on the journal ids.
                if (DernierTransfert_site_distant != null)
                {
                    //On filtre par la date du dertier transfert pour ce poste (table j_transfert_fille) (dt_input)
                    selectInfoComplBdc = "SELECT * FROM info_compl_bon_commande_habitat icbc WHERE icbc_bon in " +
                                        "(SELECT jicbc_bon FROM j_info_compl_bon_commande_habitat j " +
                                        "WHERE j.j_date > @j_date)";
                    // The date is sent as text in the pattern yyyyMMdd HH:mm:ss, eight date
                    // digits, a space and a 24-hour time, and the site database converts it for
                    // the comparison with j_date. This branch runs only when the value is set, so
                    // the null-conditional call yields a string here.
                    bd_site_distant.AjouterParam("@j_date", DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss"));
                }
                else
                {
                    //Sinon pas de filtre et remontée de toutes les lignes
                    selectInfoComplBdc = "SELECT * FROM info_compl_bon_commande_habitat";
                }

                //Récupération des infos_compl_bon_commande du site client
                try
                {
                    // The @j_date parameter was added to this same command above, so only the text
                    // and the adapter's select command still need setting before Fill.
                    bd_site_distant.Cmd.CommandText = selectInfoComplBdc;
                    bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                    bd_site_distant.DataAdapter.Fill(dtInfosComplBc);
                }
                catch (Exception ex)
                {
                    // statut_transfert is filled before rethrowing so that the outer catch keeps
                    // this precise message instead of building a generic one from the exception.
                    statut_transfert = "Une erreur est survenue lors de la récupération des info_compl_bon_commande_habitat dans la BD du site distant n° " + num_cli + ".\n" + ex.ToString();
                    throw ex;
                }

                // Counts the rows seen for the progress bar; the count also goes up for rows
                // skipped further down.
                int index_fin_bar = 0;

                // Each site row goes through the same chain: find its order on the site, skip it
                // if the supplier check says so, map it to the Habitat order, reread the site row,
                // insert or update it in Habitat, then handle cancellation. A missing link at any
                // step throws and stops the whole pass rather than skipping only that row.
                foreach (DataRow drInfosComplBc in dtInfosComplBc.Rows)
                {
                    //Récupération du bon de commande sur le site client pour connaître les infos d'origine
                    index_fin_bar++;
                    DataTable dtBc = new DataTable();
                    DataRow drBc;
                    string selectBc = "SELECT * from bon_commande where bc_id = @bc_id";
                    try
                    {
                        bd_site_distant.Cmd.CommandText = selectBc;
                        // icbc_bon holds the site's order id, so it is used directly as bc_id.
                        bd_site_distant.AjouterParam("@bc_id", drInfosComplBc["icbc_bon"]);
                        bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                        bd_site_distant.DataAdapter.Fill(dtBc);
                    }
                    catch (Exception ex)
                    {
                        statut_transfert = string.Format("Une erreur est survenue lors de la récupération du bon de commande n° {0} dans la BD ", drInfosComplBc["icbc_bon"]) +
                            "du site distant n° " + num_cli + ".\n" + ex.ToString();
                        throw ex;
                    }

                    // Fill on a new DataTable leaves it non-null, so the row count decides; an
                    // info row whose order cannot be found on the site is an error.
                    if (dtBc != null && dtBc.Rows.Count > 0)
                    {
                        drBc = dtBc.Rows[0];
                    }
                    else
                    {
                        statut_transfert = "Impossible de retrouver le bon de commande n° " + drInfosComplBc["icbc_bon"].ToString();
                        throw new Exception(statut_transfert);
                    }

                    // When the helper returns true for this site order, the row is ignored
                    // entirely: nothing is written, no journal line is added and no progress is
                    // reported for it.
                    if (Tous_elems_fournisseur_different_de_habitat(bd_site_distant, drInfosComplBc["icbc_bon"].ToString()))
                    {
                        //Sortir pour passer au suivant
                    }
                    else
                    {
                        //Récupération des informations de client_client_info pour trouver les id correspondant sur Habitat.
                        DataTable dtClientClientInfo = new DataTable();
                        // The Habitat mapping row is found by the site number (cci_client =
                        // num_cli) and the site's order id (cci_bc_origine). From it, cci_bc gives
                        // the Habitat order id and cci_personne a fallback delivery person; when
                        // several rows match, only the first is used.
                        string selectClientClientInfo = "SELECT * from client_client_info where cci_client = @cci_client and cci_bc_origine = @cci_bc_origine";

                        try
                        {
                            bd_habitat.Cmd.CommandText = selectClientClientInfo;
                            bd_habitat.AjouterParam("@cci_client", num_cli);
                            bd_habitat.AjouterParam("@cci_bc_origine", drBc["bc_id"]);
                            bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                            bd_habitat.DataAdapter.Fill(dtClientClientInfo);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = "Une erreur est survenue lors de la récupération des infos client_client_info " +
                                string.Format("du bon de commande d'origine n° {0} du site client {1} dans la BD Habitat.\n", drBc["bc_id"], num_cli) + ex.ToString();
                            throw ex;
                        }

                        DataRow drClientClientInfo;

                        // A site order with no mapping row in Habitat stops the pass with this
                        // message.
                        if (dtClientClientInfo != null && dtClientClientInfo.Rows.Count > 0)
                        {
                            drClientClientInfo = dtClientClientInfo.Rows[0];
                        }
                        else
                        {
                            statut_transfert = "Impossible de retrouver les infos client du bon de commande n° " + drBc["bc_id"].ToString() + " de la société fille n° "
                                + num_cli + ".";
                            throw new Exception(statut_transfert);
                        }

                        //Récupération des infos compl du bon de commande sur le site client pour toutes les colonnes récupérées
                        DataTable dtInfosComplBcOrigine = new DataTable();
                        DataRow drInfosComplBcOrigine = null;
                        // Rereads the site info row by bc_id. Since bc_id was found from icbc_bon
                        // of the current row, it targets the same order, and every value written
                        // to Habitat below comes from this copy.
                        string selectInfosComplBcOrigine = "SELECT * FROM info_compl_bon_commande_habitat WHERE icbc_bon = @icbc_bon_origine";

                        try
                        {
                            bd_site_distant.Cmd.CommandText = selectInfosComplBcOrigine;
                            bd_site_distant.AjouterParam("@icbc_bon_origine", drBc["bc_id"]);
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(dtInfosComplBcOrigine);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = "Une erreur est survenue lors de la récupération des info_compl_bon_commande_habitat " +
                                string.Format("du bon de commande d'origine n° {0} dans la BD du site client {1}.\n", drBc["bc_id"], num_cli) + ex.ToString();
                            throw ex;
                        }

                        if (dtInfosComplBcOrigine != null && dtInfosComplBcOrigine.Rows.Count > 0)
                        {
                            drInfosComplBcOrigine = dtInfosComplBcOrigine.Rows[0];
                        }
                        else
                        {
                            statut_transfert = "Impossible de retrouver la ligne info compl bon commande lié au bon de commande n° " + drBc["bc_id"].ToString();
                            throw new Exception(statut_transfert);
                        }

                        //On regarde si le bon de commande existe dejà sur Habitat
                        bool Existe_deja_bc = false;

                        DataTable dtBonCommande = new DataTable();
                        // Existence is tested on the mapped Habitat id cci_bc, not on the site id,
                        // so both the insert and the update work on the Habitat order.
                        string selectBonCommande = "SELECT * FROM info_compl_bon_commande_habitat WHERE icbc_bon = @icbc_bon_habitat";

                        try
                        {
                            bd_habitat.Cmd.CommandText = selectBonCommande;
                            bd_habitat.AjouterParam("@icbc_bon_habitat", drClientClientInfo["cci_bc"]);
                            bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                            bd_habitat.DataAdapter.Fill(dtBonCommande);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = "Une erreur est survenue pour le site client n° " + num_cli + " lors de la récupération des info_compl_bon_commande_habitat " +
                                string.Format("du bon de commande n° {0} dans la BD Habitat.\n", drClientClientInfo["cci_bc"]) + ex.ToString();
                            throw ex;
                        }

                        DataRow drBonCommande;

                        if (dtBonCommande != null && dtBonCommande.Rows.Count > 0)
                        {
                            Existe_deja_bc = true;
                            drBonCommande = dtBonCommande.Rows[0];
                        }
                        else
                        {
                            Existe_deja_bc = false;
                        }

                        string textJournal = "";

                        string insert;

                        // No Habitat row yet means a full insert of all columns; otherwise a
                        // narrower update is used.
                        if (Existe_deja_bc == false)
                        {
                            #region insert dans info_compl_bon_commande_habitat
                            insert = @"INSERT INTO info_compl_bon_commande_habitat  (icbc_bon,icbc_commercial,icbc_date_validite,icbc_adr_livr,icbc_date_livr,icbc_date_pose,icbc_contact,icbc_devis,icbc_facture,icbc_ref_num_dossier,icbc_prise_cote_ok,icbc_date_cotes,icbc_date_valid_cotes,icbc_date_commande_electro,icbc_etat_pose,icbc_cloture,icbc_prise_cote_termine,icbc_annule,icbc_date_reception_electro,icbc_retrait_livr,icbc_date_retour_pc,icbc_sans_electro) values(@icbc_bon, @icbc_commercial, @icbc_date_validite, @icbc_adr_livr, @icbc_date_livr, @icbc_date_pose, @icbc_contact, @icbc_devis, @icbc_facture, @icbc_ref_num_dossier, @icbc_prise_cote_ok, @icbc_date_cotes, @icbc_date_valid_cotes, @icbc_date_commande_electro, @icbc_etat_pose, @icbc_cloture, @icbc_prise_cote_termine, @icbc_annule, @icbc_date_reception_electro, @icbc_retrait_livr, @icbc_date_retour_pc, @icbc_sans_electro)";

                            textJournal = "- création info compl bon commande => id habitat: " + drClientClientInfo["cci_bc"] + ", id origine: " + drClientClientInfo["cci_bc_origine"];
                            #endregion
                        }
                        else
                        {
                            #region update info_compl_bon_commande_habitat 
                            // The update leaves out icbc_date_livr, icbc_date_pose, icbc_devis,
                            // icbc_facture, icbc_date_cotes, icbc_etat_pose, icbc_cloture,
                            // icbc_prise_cote_termine and icbc_date_retour_pc, so Habitat keeps
                            // its own values for them; this includes the six columns the
                            // descending method copies to the site. For an existing row, a
                            // cancellation therefore sets icbc_annule and clears
                            // icbc_prise_cote_ok and icbc_date_valid_cotes, while icbc_cloture and
                            // icbc_prise_cote_termine keep their Habitat values.
                            insert = @"UPDATE info_compl_bon_commande_habitat SET icbc_bon = @icbc_bon, icbc_commercial = @icbc_commercial, icbc_date_validite = @icbc_date_validite, icbc_adr_livr = @icbc_adr_livr, icbc_contact = @icbc_contact, icbc_ref_num_dossier = @icbc_ref_num_dossier, icbc_prise_cote_ok = @icbc_prise_cote_ok, icbc_date_valid_cotes = @icbc_date_valid_cotes, icbc_date_commande_electro = @icbc_date_commande_electro, icbc_annule = @icbc_annule, icbc_date_reception_electro = @icbc_date_reception_electro, icbc_retrait_livr = @icbc_retrait_livr, icbc_sans_electro = @icbc_sans_electro WHERE icbc_bon = @icbc_bon";

                            textJournal = "- Update info compl bon commande => id habitat: " + drClientClientInfo["cci_bc"] + ", id origine: " + drClientClientInfo["cci_bc_origine"];
                            #endregion
                        }

                        // A site delivery person id is not written as is: the person row is read
                        // on the site and looked up in Habitat by content. When the site row has
                        // no delivery person (NULL gives an empty string), cci_personne from the
                        // mapping row is used instead.
                        if (drInfosComplBcOrigine != null && !string.IsNullOrEmpty(drInfosComplBcOrigine["icbc_adr_livr"].ToString()))
                        {
                            //Il faut trouver la même personne chez Habitat

                            DataTable dtPersonne = new DataTable();
                            DataRow drPersonne = null;
                            string selectPersonne = "SELECT * FROM personne WHERE pers_id = @pers_id";

                            //Récupération de la personne sur la SF
                            try
                            {
                                // This query runs on the site command, using the site's
                                // icbc_adr_livr as pers_id.
                                bd_site_distant.Cmd.CommandText = selectPersonne;
                                bd_site_distant.AjouterParam("@pers_id", drInfosComplBcOrigine["icbc_adr_livr"]);
                                bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                                bd_site_distant.DataAdapter.Fill(dtPersonne);
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = "Une erreur est survenue lors de la récupération de la personne de la SF " +
                                    string.Format("du bon de commande d'origine n° {0} dans la BD du site client {1}.\n", drBc["bc_id"], num_cli) + ex.ToString();
                                throw ex;
                            }

                            // A delivery person id that has no person row on the site stops the
                            // pass.
                            if (dtPersonne != null && dtPersonne.Rows.Count > 0)
                            {
                                drPersonne = dtPersonne.Rows[0];
                            }
                            else
                            {
                                statut_transfert = "Impossible de retrouver la ligne PERSONNE lié au bon de commande n° " + drBc["bc_id"] + " dans la BD du site client " + num_cli;
                                throw new Exception(statut_transfert);
                            }

                            //Récupération de la persone dans Habitat
                            string selectPersonneHabitat;
                            DataTable dtPersonneHabitatTrouvee = new DataTable();
                            DataRow drPersonneHabitatTrouvee;

                            // Each of the five fields matches when the Habitat column is NULL or
                            // equals the site value. Under standard SQL null comparison, a NULL
                            // site value makes the equality unknown, so for that field only
                            // Habitat rows with a NULL column qualify. Example: a site person with
                            // pers_tel NULL matches Habitat rows with the same name, first name,
                            // address and birth date and a NULL phone. There is no ORDER BY, so
                            // with several matches the first row returned is taken.
                            selectPersonneHabitat = "SELECT * FROM personne WHERE (pers_nom IS NULL OR pers_nom = @pers_nom) AND (pers_prenom IS NULL OR pers_prenom = @pers_prenom) AND (pers_tel IS NULL OR pers_tel = @pers_tel) AND (pers_adr1 IS NULL OR pers_adr1 = @pers_adr1) AND (pers_date_naiss IS NULL OR pers_date_naiss = @pers_date_naiss)";

                            // Unlike the other lookups, this one has no inner try; a failure here
                            // reaches the outer catch, which builds the message from the method
                            // name when no earlier step has set statut_transfert.
                            dtPersonneHabitatTrouvee = new DataTable();
                            bd_habitat.Cmd.CommandText = selectPersonneHabitat;
                            bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                            bd_habitat.AjouterParam("@pers_nom", drPersonne["pers_nom"]);
                            bd_habitat.AjouterParam("@pers_prenom", drPersonne["pers_prenom"]);
                            bd_habitat.AjouterParam("@pers_tel", drPersonne["pers_tel"]);
                            bd_habitat.AjouterParam("@pers_adr1", drPersonne["pers_adr1"]);
                            bd_habitat.AjouterParam("@pers_date_naiss", drPersonne["pers_date_naiss"]);
                            bd_habitat.DataAdapter.Fill(dtPersonneHabitatTrouvee);

                            // When no Habitat person matches, the whole pass stops rather than
                            // falling back to cci_personne.
                            if (dtPersonneHabitatTrouvee.Rows.Count > 0)
                            {
                                drPersonneHabitatTrouvee = dtPersonneHabitatTrouvee.Rows[0];
                            }
                            else
                            {
                                statut_transfert = "Impossible de retrouver la ligne PERSONNE lié au bon de commande n° " + drBc["bc_id"] + " dans la BD Habitat";
                                throw new Exception(statut_transfert);
                            }

                            // The Habitat person id found above becomes the delivery address of
                            // the Habitat row.
                            bd_habitat.AjouterParam("@icbc_adr_livr", drPersonneHabitatTrouvee["pers_id"]);
                        }
                        else
                        {
                            bd_habitat.AjouterParam("@icbc_adr_livr", drClientClientInfo["cci_personne"]);
                        }

                        // 'O' in icbc_annule marks a cancelled order on the site. Any other value,
                        // including NULL, whose ToString is empty, takes the copy branch.
                        if (drInfosComplBcOrigine["icbc_annule"].ToString() == "O")
                        {
                            // For a cancelled order the cote validation fields are cleared and the
                            // row is marked both closed and cancelled with 'O', whatever the site
                            // holds for those columns.
                            bd_habitat.AjouterParam("@icbc_date_valid_cotes", DBNull.Value);
                            bd_habitat.AjouterParam("@icbc_prise_cote_ok", DBNull.Value);
                            bd_habitat.AjouterParam("@icbc_prise_cote_termine", DBNull.Value);
                            bd_habitat.AjouterParam("@icbc_cloture", "O");
                            bd_habitat.AjouterParam("@icbc_annule", "O");
                        }
                        else
                        {
                            bd_habitat.AjouterParam("@icbc_date_valid_cotes", drInfosComplBcOrigine["icbc_date_valid_cotes"]);
                            bd_habitat.AjouterParam("@icbc_prise_cote_ok", drInfosComplBcOrigine["icbc_prise_cote_ok"]);
                            bd_habitat.AjouterParam("@icbc_prise_cote_termine", drInfosComplBcOrigine["icbc_prise_cote_termine"]);
                            bd_habitat.AjouterParam("@icbc_cloture", drInfosComplBcOrigine["icbc_cloture"]);
                            bd_habitat.AjouterParam("@icbc_annule", drInfosComplBcOrigine["icbc_annule"]);
                        }


                        // The Habitat order id replaces the site id. It is also the key of the
                        // UPDATE's WHERE clause, so the update writes icbc_bon back with its own
                        // value.
                        bd_habitat.AjouterParam("@icbc_bon", drClientClientInfo["cci_bc"]);
                        // Every row written here gets icbc_commercial set to 1 and, two lines
                        // down, a null icbc_facture, whatever the site row contains.
                        bd_habitat.AjouterParam("@icbc_commercial", 1);
                        bd_habitat.AjouterParam("@icbc_date_validite", drInfosComplBcOrigine["icbc_date_validite"]);
                        bd_habitat.AjouterParam("@icbc_date_livr", drInfosComplBcOrigine["icbc_date_livr"]);
                        bd_habitat.AjouterParam("@icbc_date_pose", drInfosComplBcOrigine["icbc_date_pose"]);
                        bd_habitat.AjouterParam("@icbc_contact", drInfosComplBcOrigine["icbc_contact"]);
                        bd_habitat.AjouterParam("@icbc_devis", drInfosComplBcOrigine["icbc_devis"]);
                        bd_habitat.AjouterParam("@icbc_facture", null);
                        bd_habitat.AjouterParam("@icbc_ref_num_dossier", drInfosComplBcOrigine["icbc_ref_num_dossier"]);
                        bd_habitat.AjouterParam("@icbc_date_cotes", drInfosComplBcOrigine["icbc_date_cotes"]);
                        bd_habitat.AjouterParam("@icbc_date_commande_electro", drInfosComplBcOrigine["icbc_date_commande_electro"]);
                        bd_habitat.AjouterParam("@icbc_etat_pose", drInfosComplBcOrigine["icbc_etat_pose"]);
                        bd_habitat.AjouterParam("@icbc_date_reception_electro", drInfosComplBcOrigine["icbc_date_reception_electro"]);
                        bd_habitat.AjouterParam("@icbc_retrait_livr", drInfosComplBcOrigine["icbc_retrait_livr"]);
                        bd_habitat.AjouterParam("@icbc_date_retour_pc", drInfosComplBcOrigine["icbc_date_retour_pc"]);
                        bd_habitat.AjouterParam("@icbc_sans_electro", drInfosComplBcOrigine["icbc_sans_electro"]);


                        try
                        {
                            // The insert or update text is set only after all parameters are
                            // added, and it runs on the Habitat command that carries them.
                            bd_habitat.Cmd.CommandText = insert;
                            bd_habitat.Cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = "Une erreur est survenue pour le site client n° " + num_cli + " lors de la remontée des info_compl_bon_commande_habitat " +
                                string.Format("du bon de commande n° {0} dans la BD Habitat.\n", drClientClientInfo["cci_bc"]) + ex.ToString();
                            throw ex;
                        }

                        #region Gestion de l'annulation du bon de commande
                        /*
                         * On vérifie maintenant si le bon de commande est annulé pour supprimer le bon de commande et le(s) bon(s) de livraison associé(s) sur Habitat
                         * Suppression du bon de livraison qui viens de se faire annuler sur le site client dans Habitat SI aucun état n'est rempli
                         */

                        try
                        {
                            // Runs after the info row is written, for new and existing Habitat
                            // rows alike, whenever the site marks the order cancelled.
                            if (drInfosComplBcOrigine["icbc_annule"].ToString() == "O")
                            {
                                //Mise à jour de la date de validité du bon de commande sur Habitat
                                bd_habitat.Cmd.CommandText = "UPDATE bon_commande set bc_date_valid = @dateav WHERE bc_id = @bc";
                                // DateTime.Today gives the local date with a zero time, so
                                // bc_date_valid gets no time of day.
                                bd_habitat.AjouterParam("@dateav", DateTime.Today);
                                bd_habitat.AjouterParam("@bc", drClientClientInfo["cci_bc"]);

                                bd_habitat.Cmd.ExecuteNonQuery();

                                //Suppression des bons de préparation associé au bon de commande qui a été annulé sur le site client
                                bd_habitat.Cmd.CommandText = "delete from elem_bon_preparation where ebp_bon in (select bp_id from bon_preparation where bp_bon_commande = @bc)";
                                // The preparation line and remark deletes select their rows
                                // through subqueries on bon_preparation, so they must run before
                                // the bon_preparation rows themselves are deleted; in the reverse
                                // order the subqueries would find no ids and the child rows would
                                // stay.
                                bd_habitat.AjouterParam("@bc", drClientClientInfo["cci_bc"]);

                                bd_habitat.Cmd.ExecuteNonQuery();

                                bd_habitat.Cmd.CommandText = "delete from remarque_bon_preparation where rbp_bon in (select bp_id from bon_preparation where bp_bon_commande = @bc)";
                                bd_habitat.AjouterParam("@bc", drClientClientInfo["cci_bc"]);

                                bd_habitat.Cmd.ExecuteNonQuery();

                                bd_habitat.Cmd.CommandText = "delete from bon_preparation where bp_bon_commande = @bc ";
                                bd_habitat.AjouterParam("@bc", drClientClientInfo["cci_bc"]);

                                bd_habitat.Cmd.ExecuteNonQuery();

                                //Suppression des bons de livraison crée en relation avec le bon de commande
                                DataTable dtBonsLivraison = new DataTable();
                                // The order's delivery notes are read into a table first, so each
                                // one can be checked and either kept or deleted on its own.
                                string sqlBonsLivraison = "SELECT * FROM bon_livraison_commande where blc_bon_commande = @bc";
                                bd_habitat.Cmd.CommandText = sqlBonsLivraison;
                                bd_habitat.AjouterParam("@bc", drClientClientInfo["cci_bc"]);
                                bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                                bd_habitat.DataAdapter.Fill(dtBonsLivraison);

                                for (int i = 0; i < dtBonsLivraison.Rows.Count; i++)
                                {
                                    DataRow drBonLivraison = dtBonsLivraison.Rows[i];

                                    // A note counts as having a state when blc_etat is neither
                                    // NULL (empty ToString) nor the text "NULL". Example: blc_etat
                                    // NULL or "NULL" leads to deletion; any other non-empty value
                                    // keeps the note and raises a warning.
                                    if (!string.IsNullOrEmpty(drBonLivraison["blc_etat"].ToString()) && drBonLivraison["blc_etat"].ToString() != "NULL")
                                    {
                                        //On affiche un message d'alerte si le bon de livraison comporte un état
                                        string message = "Lors de la remontée des informations des bons de commande du site client " + num_cli + " vers Habitat, le bon " +
                                        string.Format("de commande n° {0} du site client semble être annulé. Cela doit automatiquement supprimer les bons ", drBc["bc_id"]) +
                                        "de livraison lié à ce bon de commande dans la BD Habitat SI aucun état n'est spécifié pour ce bon de livraison.\nCependant, " +
                                            "le bon de livraison n° " + drBonLivraison["blc_id"] + " du site client n° " + num_cli + " comporte un état et ne pourra donc pas être supprimé.";

                                        // The box is shown from a thread-pool task, so the loop
                                        // and the transfer go on without waiting for the user.
                                        // Each kept note opens its own box, and each lambda
                                        // captures its own message because the variable is
                                        // declared inside the loop.
                                        Task.Run(() =>
                                        {
                                            MessageBox.Show(message, "Transfert Habitat - ATTENTION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        });
                                    }
                                    else
                                    {
                                        // Only a note without a state is deleted, by its blc_id.
                                        bd_habitat.Cmd.CommandText = "delete from bon_livraison_commande where blc_id = @blc_id";
                                        bd_habitat.AjouterParam("@blc_id", drBonLivraison["blc_id"]);

                                        bd_habitat.Cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure in the cancellation steps is reported with the Habitat
                            // order id and rethrown.
                            statut_transfert =  "Une erreur est survenue pour le site client n° " + num_cli + " lors de la gestion de fin de remontée des info_compl_bon_commande_habitat " +
                                string.Format("du bon de commande n° {0} dans la BD Habitat.\n", drClientClientInfo["cci_bc"]) + ex.ToString();
                            throw ex;
                        }
                        #endregion

                        // The journal line about creation or update is written only after both the
                        // write and the cancellation handling succeed.
                        Ecrire_journal(textJournal);
                        // Integer division gives the percentage: with 8 site rows, the third one
                        // reports 3 * 100 / 8 = 37 and the eighth reports 100. Rows skipped by the
                        // supplier check report nothing, but they still advance the counter.
                        backgroundWorker1.ReportProgress((index_fin_bar * 100) / dtInfosComplBc.Rows.Count, drSiteDistant["ct_libelle"].ToString());
                    }
                }

                // The FIN lines are written only when every row has gone through without an
                // exception.
                Ecrire_journal("-------FIN remonter infos compl bons de commandes OK " + bd_habitat.ConnSql.ConnectionString + " ---------");
                Ecrire_journal("\n");
            }
            catch (Exception ex)
            {
                Ecrire_journal("----- Remonter infos compl bons de commandes KO  " + bd_habitat.ConnSql.ConnectionString + " ---------");
                Ecrire_journal("\n");

                // An inner catch or explicit throw normally fills statut_transfert with a precise
                // message first. Only when it is still empty is a generic one built from the
                // method name and the exception text, and the new Exception carries that text as
                // its message.
                if (string.IsNullOrEmpty(statut_transfert))
                {
                    statut_transfert = "GestionInfosCompl_BonCommande_SF:\n\n" + ex.ToString();
                }
                throw new Exception(statut_transfert);
            }

        }

        #endregion

        #region // HABITAT VERS SITE CLIENT

        //Descendre (d'habitat VERS site client) des infos compl bon commande
        private void GestionInfosCompl_BonCommande_Habitat(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            // Sends down from Habitat to the site only six columns of the info rows:
            // icbc_date_cotes, icbc_prise_cote_termine, icbc_date_retour_pc, icbc_date_livr,
            // icbc_date_pose and icbc_etat_pose. The other site columns are left untouched, and no
            // supplier check is made in this direction.
            try
            {
                Ecrire_journal("-------Debut descendre 'icbc_date_cotes, icbc_prise_cote_termine, icbc_date_retour_pc, icbc_date_livr, icbc_date_pose, icbc_etat_pose' de la table infos compl bons de commandes. " + bd_habitat.ConnSql.ConnectionString + " ---------");

                DataTable dtInfosComplSF = new DataTable();
                string selectInfoCompSF = "";

                // Here both the journal table and the @j_date parameter are on the Habitat side,
                // because the changed rows are read from Habitat.
                if (DernierTransfert_site_distant != null)
                {
                    //On filtre par la date du dertier transfert pour ce poste (table j_transfert_fille) (dt_input)
                    selectInfoCompSF = "SELECT * FROM info_compl_bon_commande_habitat icbc WHERE icbc_bon in " +
                                        "(SELECT jicbc_bon FROM j_info_compl_bon_commande_habitat j " +
                                        "WHERE j.j_date > @j_date)";
                    // Same text date pattern as the upward pass, added to the Habitat command that
                    // runs the filtered query.
                    bd_habitat.AjouterParam("@j_date", DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss"));
                }
                else
                {
                    //Sinon pas de filtre et descente de toutes les lignes
                    selectInfoCompSF = "SELECT * FROM info_compl_bon_commande_habitat";
                }

                //Récupération des infos_compl_bon_commande d'Habitat
                try
                {
                    bd_habitat.Cmd.CommandText = selectInfoCompSF;
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(dtInfosComplSF);
                }
                catch (Exception ex)
                {
                    statut_transfert = "Une erreur est survenue pour le site client n° " + num_cli + " lors de la recupération des info_compl_bon_commande_habitat dans la BD Habitat.\n" + ex.ToString();
                    throw ex;
                }

                int index_fin_bar = 0;

                // With nothing to send down, the method returns from inside the try, so only the
                // start line is journaled and the FIN lines are skipped.
                if (dtInfosComplSF == null || dtInfosComplSF.Rows.Count <= 0)
                {
                    return;
                }

                foreach (DataRow drInfosComplSF in dtInfosComplSF.Rows)
                {
                    //Récupération des informations de client_client_info pour trouver le bon de commande sur la SF.

                    index_fin_bar++;
                    DataTable dtClientClientInfo = new DataTable();
                    DataRow drClientClientInfos;
                    // The reverse mapping: cci_bc is the Habitat order id taken from the info row,
                    // and cci_bc_origine gives the order id on the site.
                    string selectClientClientInfo = "SELECT * from client_client_info where cci_client = @cci_client and cci_bc = @cci_bc";

                    try
                    {
                        bd_habitat.Cmd.CommandText = selectClientClientInfo;
                        bd_habitat.AjouterParam("@cci_client", num_cli);
                        bd_habitat.AjouterParam("@cci_bc", drInfosComplSF["icbc_bon"]);
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        bd_habitat.DataAdapter.Fill(dtClientClientInfo);
                    }
                    catch (Exception ex)
                    {
                        statut_transfert = "Une erreur est survenue lors de la recupération des infos client_client_info " +
                             string.Format("du bon de commande habitat n° {0} ", drInfosComplSF["icbc_bon"]) +
                             "du client n° " + num_cli + " dans la BD Habitat.\n" + ex.ToString();
                        throw ex;
                    }

                    // Info rows with no mapping for this num_cli, such as orders of other client
                    // sites, are skipped silently, with no journal line and no progress report.
                    if (dtClientClientInfo != null && dtClientClientInfo.Rows.Count > 0)
                    {
                        drClientClientInfos = dtClientClientInfo.Rows[0];

                        //Récupération des infos compl du bon de commande sur le site client pour trouver les id chez client.
                        DataTable dtInfosComplBcOrigine = new DataTable();
                        DataRow drInfosComplBcOrigine = null;
                        string selectInfosComplBcOrigine = "SELECT * FROM info_compl_bon_commande_habitat WHERE icbc_bon = @icbc_bon_origine";

                        try
                        {
                            bd_site_distant.Cmd.CommandText = selectInfosComplBcOrigine;
                            // The site info row is looked up by the site's own order id from the
                            // mapping, not by the Habitat id.
                            bd_site_distant.AjouterParam("@icbc_bon_origine", drClientClientInfos["cci_bc_origine"]);
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(dtInfosComplBcOrigine);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = "Une erreur est survenue lors de la recupération des infos client_client_info " +
                                 string.Format("du bon de commande d'origine n° {0} ", drClientClientInfos["cci_bc_origine"]) +
                                 "dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                            throw ex;
                        }

                        // A mapped order whose info row is missing on the site stops the pass.
                        if (dtInfosComplBcOrigine != null && dtInfosComplBcOrigine.Rows.Count > 0)
                        {
                            drInfosComplBcOrigine = dtInfosComplBcOrigine.Rows[0];
                        }
                        else
                        {
                            statut_transfert = "Impossible de retrouver la ligne info compl bon commande de la societe fille " +
                                "liée au bon de commande n° " + drInfosComplSF["icbc_bon"].ToString() + " d'Habitat.\n\n";
                            throw new Exception(statut_transfert);
                        }

                        // Only the six columns listed in the start journal line are overwritten on
                        // the site; all other columns keep their site values.
                        string updateInfoCompl = "UPDATE info_compl_bon_commande_habitat SET " +
                                    "icbc_date_cotes = @icbc_date_cotes, icbc_prise_cote_termine = @icbc_prise_cote_termine, icbc_date_retour_pc = @icbc_date_retour_pc, " +
                                    "icbc_date_livr = @icbc_date_livr, icbc_date_pose = @icbc_date_pose, icbc_etat_pose = @icbc_etat_pose WHERE icbc_bon = @icbc_bon";

                        bd_site_distant.Cmd.CommandText = updateInfoCompl;
                        bd_site_distant.AjouterParam("@icbc_date_cotes", drInfosComplSF["icbc_date_cotes"]);
                        bd_site_distant.AjouterParam("@icbc_prise_cote_termine", drInfosComplSF["icbc_prise_cote_termine"]);
                        bd_site_distant.AjouterParam("@icbc_date_retour_pc", drInfosComplSF["icbc_date_retour_pc"]);
                        bd_site_distant.AjouterParam("@icbc_date_livr", drInfosComplSF["icbc_date_livr"]);
                        bd_site_distant.AjouterParam("@icbc_date_pose", drInfosComplSF["icbc_date_pose"]);
                        bd_site_distant.AjouterParam("@icbc_etat_pose", drInfosComplSF["icbc_etat_pose"]);
                        // The key is the site's icbc_bon read back from the row above, which
                        // equals cci_bc_origine.
                        bd_site_distant.AjouterParam("@icbc_bon", drInfosComplBcOrigine["icbc_bon"]);

                        try
                        {
                            bd_site_distant.Cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = "Une erreur est survenue lors de la mise à jour des infos client_client_info " +
                                 string.Format("du bon de commande d'origine n° {0} ", drInfosComplBcOrigine["icbc_bon"]) +
                                 "dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                            throw ex;
                        }

                        Ecrire_journal("- mise à jour info compl bon commande => id: " + drInfosComplSF["icbc_bon"]
                         + ", id origine: " + drInfosComplBcOrigine["icbc_bon"]);
                        // Progress is reported only for mapped rows, so the bar stays below 100
                        // when the last Habitat rows have no mapping for this site.
                        backgroundWorker1.ReportProgress((index_fin_bar * 100) / dtInfosComplSF.Rows.Count, drSiteDistant["ct_libelle"].ToString());
                    }
                }

                Ecrire_journal("-------FIN descendre infos compl bons de commandes OK " + bd_habitat.ConnSql.ConnectionString + " ---------");
                Ecrire_journal("\n");
            }
            catch (Exception ex)
            {
                Ecrire_journal("----- Descendre infos compl bons de commandes KO  " + bd_habitat.ConnSql.ConnectionString + " ---------");
                Ecrire_journal("\n");

                // Same rule as the upward pass: a precise message set earlier is kept, otherwise
                // one is built from the method name.
                if (string.IsNullOrEmpty(statut_transfert))
                {
                    statut_transfert = "GestionInfosCompl_BonCommande_Habitat:\n\n" + ex.ToString();
                }
                throw new Exception(statut_transfert);
            }

        }
        #endregion

        #region // SITE CLIENT VERS HABITAT
        //Remonter depuis la SF vers Habitat les acomptes/règlements
        private void RemonterReglements(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            // Copies the site's down payments into Habitat's client_client_reglement, only adding
            // new payments and never changing ones already copied.
            try
            {
                Ecrire_journal("-------Debut remonter acomptes/reglements " + bd_habitat.ConnSql.ConnectionString + " ---------");

                DataTable dtAccompte = new DataTable();
                string selectAccompte = "";

                // The filter uses the site's j_accompte_client journal, keyed by jac_id, against
                // the last transfer time.
                if (DernierTransfert_site_distant != null)
                {
                    //On filtre par la date du dertier transfert pour ce poste (table j_transfert_fille) (dt_input)
                    selectAccompte = "SELECT * FROM accompte_client ac WHERE ac_id in " +
                                        "(SELECT jac_id FROM j_accompte_client j " +
                                        "WHERE j.j_date > @j_date)";
                    // The parameter goes on the site command because the payments are read from
                    // the site.
                    bd_site_distant.AjouterParam("@j_date", DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss"));
                }
                else
                {
                    //Sinon pas de filtre et remontée de toutes les lignes
                    selectAccompte = "SELECT * FROM accompte_client";
                }

                try
                {
                    bd_site_distant.Cmd.CommandText = selectAccompte;
                    bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                    bd_site_distant.DataAdapter.Fill(dtAccompte);
                }
                catch (Exception ex)
                {
                    statut_transfert = "Une erreur est survenue lors de la récupération des acomptes client dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                    throw ex;
                }

                int index_fin_bar = 0;

                // Each payment is checked with the supplier helper on its order, mapped to the
                // Habitat order, then inserted unless it is already there.
                foreach (DataRow drAccompte in dtAccompte.Rows)
                {
                    index_fin_bar++;

                    // ac_bc holds the site order id of the payment, which is what the helper and
                    // the mapping lookup expect.
                    if (Tous_elems_fournisseur_different_de_habitat(bd_site_distant, drAccompte["ac_bc"].ToString()))
                    {
                        //Sortir pour passer au suivant
                    }
                    else
                    {
                        DataRow drClientClientInfo = null;
                        // The mapping lookup works as in the info pass: site number and site order
                        // id give the Habitat order id cci_bc.
                        string selectClientClientInfo = "SELECT * FROM client_client_info WHERE cci_client = @cci_client and cci_bc_origine = @cci_bc_origine";
                        DataTable dtClientClientInfo = new DataTable();

                        try
                        {
                            bd_habitat.Cmd.CommandText = selectClientClientInfo;
                            bd_habitat.AjouterParam("@cci_client", num_cli);
                            bd_habitat.AjouterParam("@cci_bc_origine", drAccompte["ac_bc"]);
                            bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                            bd_habitat.DataAdapter.Fill(dtClientClientInfo);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = "Une erreur est survenue lors de la récupération des infos client_client_info du client n° " + num_cli + " pour le bon de commande " +
                                string.Format("d'origine n° {0} dans la BD Habitat.\n", drAccompte["ac_bc"]) + ex.ToString();
                            throw ex;
                        }

                        if (dtClientClientInfo != null && dtClientClientInfo.Rows.Count > 0)
                        {
                            drClientClientInfo = dtClientClientInfo.Rows[0];
                        }

                        // A payment whose order has no mapping row in Habitat stops the pass.
                        if (drClientClientInfo == null)
                        {
                            statut_transfert = "Impossible de récupérer la ligne client_client_info correspondant au bon de commande d'origine " +
                                drAccompte["ac_bc"] + " du client " + num_cli + ".";
                            throw new Exception(statut_transfert);
                        }

                        //Verifier si l'acompte n'existe pas déjà
                        string selectVerifExiste;

                        // A payment is identified in Habitat by the Habitat order id together with
                        // the site's payment id ac_id, which is stored in ccr_id_accompte.
                        selectVerifExiste = "SELECT COUNT(*) FROM client_client_reglement WHERE ccr_bc = @ccr_bc and ccr_id_accompte = @ccr_id_accompte";

                        // This count has no inner try; a failure here goes to the outer catch with
                        // the method-name message when statut_transfert is still empty.
                        bd_habitat.Cmd.CommandText = selectVerifExiste;
                        bd_habitat.AjouterParam("@ccr_bc", drClientClientInfo["cci_bc"]);
                        bd_habitat.AjouterParam("@ccr_id_accompte", drAccompte["ac_id"]);

                        // Only a count of zero leads to an insert. An existing row is left as is,
                        // so a later change on the site to the amount, date or mode is not carried
                        // over, and a full reread with no previous transfer time adds no
                        // duplicates.
                        if (Convert.ToInt32(bd_habitat.Cmd.ExecuteScalar()) == 0)
                        {
                            #region Reglements Habitat
                            string insertReglement;

                            insertReglement = @"INSERT INTO client_client_reglement (ccr_bc, ccr_date, ccr_mode, ccr_montant, ccr_id_accompte) values (@ccr_bc, @ccr_date, @ccr_mode, @ccr_montant, @ccr_id_accompte)";

                            bd_habitat.Cmd.CommandText = insertReglement;

                            // The date, mode and amount are copied unchanged from the site row,
                            // and the site's ac_id is kept to recognise the payment on later
                            // passes.
                            bd_habitat.AjouterParam("@ccr_bc", drClientClientInfo["cci_bc"]);
                            bd_habitat.AjouterParam("@ccr_date", drAccompte["ac_date"]);
                            bd_habitat.AjouterParam("@ccr_mode", drAccompte["ac_mode"]);
                            bd_habitat.AjouterParam("@ccr_montant", drAccompte["ac_montant"]);
                            bd_habitat.AjouterParam("@ccr_id_accompte", drAccompte["ac_id"]);

                            #endregion

                            try
                            {
                                bd_habitat.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = "Une erreur est survenue lors de la création de l'acompte client du client n° " + num_cli + " pour le bon de commande " +
                                string.Format("d'origine n° {0} dans la BD Habitat.\n", drAccompte["ac_bc"]) + ex.ToString();
                                throw ex;
                            }

                            // Journaled only when a payment is actually created; payments already
                            // present produce no line.
                            Ecrire_journal("- création client_client_reglement => bc id: " + drClientClientInfo["cci_bc"] + ", date reglement: " + drAccompte["ac_date"]);
                        }

                        // Progress is reported for every payment that passes the supplier check,
                        // whether it was inserted or already present.
                        backgroundWorker1.ReportProgress((index_fin_bar * 100) / dtAccompte.Rows.Count, drSiteDistant["ct_libelle"].ToString());
                    }
                }

                Ecrire_journal("-------FIN remonter bons de commandes OK " + bd_habitat.ConnSql.ConnectionString + " ---------");
                Ecrire_journal("\n");
            }
            catch (Exception ex)
            {
                Ecrire_journal("----- Remonter acomptes/reglements KO  " + bd_habitat.ConnSql.ConnectionString + " ---------");
                Ecrire_journal("\n");

                // Keeps the precise message of a failed step; otherwise it builds one from the
                // method name and the exception.
                if (string.IsNullOrEmpty(statut_transfert))
                {
                    statut_transfert = "RemonterReglements:\n\n" + ex.ToString();
                }
                throw new Exception(statut_transfert);
            }

        }
        #endregion

    }
}
