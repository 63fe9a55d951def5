/*
 * Copies catalogue data from a source database to remote sites: bundle lines, accounting families,
 * sub-families and articles. Each step reads the rows whose journal table (j_elem_lot, j_famille,
 * j_sous_famille, j_article) shows a change after the last transfer time, or every eligible row
 * when no such time exists, then inserts or updates them on the site one row at a time. The
 * bundle-line methods open their own site connections from sbServeurHabitat, while the family and
 * article methods read through the shared bd_habitat command and write through the ClassBD passed
 * in. Every step reports progress through backgroundWorker1, and the site-based steps record their
 * first failure in the shared statut_transfert field, then rethrow it wrapped so the exception
 * carries that text to the caller.
 */
using BraleZo.BD;
using BraleZo.RecupErreur;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using BraleZo.VerifUnSeulProc;

namespace Transfert_habitat
{
    public partial class Form1 : Form
    {
        #region Elems lots
        /// <summary>
        /// Sends bundle lines to the site. Every error is caught, logged and handed to ClassErreur,
        /// and the method then returns normally, so a failure here never reaches the caller and the
        /// next step can still run.
        /// </summary>
        void CreerElemsLots(SqlConnection sqlConnexion_Orsa)
        {
            try
            {
                Ecrire_journal("-------Debut Creer Elems lots---------");
                DateTime dateJournal = DernierTransfert_Habitat;
                // The ten-minute overlap re-reads journal entries stamped just before the last
                // transfer time. Those rows are sent again; CreerElemLot inserts only the bundle
                // lines that are not there yet.
                dateJournal = dateJournal.AddMinutes(-10);

                // The subquery selects whole bundles (jel_lot), not single lines, so one journal
                // entry on one line of a bundle brings back every line of that bundle.
                string sqlElemsLots = "SELECT * FROM elem_lot a WHERE el_lot in (SELECT jel_lot FROM j_elem_lot j WHERE j.j_date > @j_date)";
                DataTable dtElemsLots = new DataTable();
                // The adapter's Fill opens sqlConnexion_Orsa if it is closed and returns it to its
                // earlier state afterwards, so the caller may pass the connection open or closed.
                using (SqlDataAdapter da = new SqlDataAdapter(sqlElemsLots, sqlConnexion_Orsa))
                {
                    // The shifted date is sent as a typed DateTime parameter, unlike the family
                    // and article queries below, which place the date in the SQL text.
                    da.SelectCommand.Parameters.AddWithValue("@j_date", dateJournal);
                    da.Fill(dtElemsLots);
                }

                // Progress is the share of rows done: with 4 rows, i = 0 reports (0+1)*100/4 = 25
                // and the last reports 100. Integer division truncates, so 3 rows give 33, 66,
                // 100. An empty table skips the loop, so the division by Count never runs on zero.
                for (int i = 0; i < dtElemsLots.Rows.Count; i++)
                {
                    DataRow drElem = dtElemsLots.Rows[i];

                    // An exception from CreerElemLot leaves the loop at once, so later rows in the
                    // table are not sent during this run.
                    CreerElemLot(drElem);

                    // Mise à jour de la Progression!!
                    backgroundWorker1.ReportProgress((i + 1) * 100 / dtElemsLots.Rows.Count);
                }

                Ecrire_journal("-------FIN Creer Article OK---------");

            }
            catch (Exception ex)
            {
                // The full exception text goes to ClassErreur under a caption naming the step;
                // nothing is rethrown.
                Ecrire_journal("----- Creer Article KO ------");
                ClassErreur.Erreur(ex.ToString(), "Creation article");
            }
        }

        /// <summary>
        /// Each bundle line opens its own connection to the site. A line already there (same lot and
        /// article) is not inserted again. An exception stops CreerElemsLots, which logs it as KO.
        /// </summary>
        void CreerElemLot(DataRow drElem)
        {
            try
            {
                // The using block disposes the connection at its end, including when the INSERT
                // throws and the exception goes back to CreerElemsLots.
                using (SqlConnection habitatConnexion = new SqlConnection(sbServeurHabitat.ConnectionString))
                {
                    habitatConnexion.Open();

                    // ToString turns a DBNull column into an empty string before CheckNull sees
                    // it. Quantity and price also go through FormatDecimal first, so the text it
                    // returns is what reaches the parameters.
                    string el_lot = CheckNull(drElem["el_lot"].ToString());
                    string el_art = CheckNull(drElem["el_art"].ToString());
                    string el_qte = CheckNull(FormatDecimal(drElem["el_qte"].ToString()));
                    string el_prix_ttc = CheckNull(FormatDecimal(drElem["el_prix_ttc"].ToString()));
                    string el_famille = CheckNull(drElem["el_famille"].ToString());
                    string el_affiche_tiket = CheckNull(drElem["el_affiche_tiket"].ToString());

                    // NOT EXISTS on the pair (el_lot, el_art) lets the overlap window resend a
                    // line without adding a second copy. A line already on the site keeps its old
                    // quantity and price here; changes to it only arrive through UpdateElemsLots.
                    using (SqlCommand command = new SqlCommand("INSERT INTO elem_lot (el_lot,el_art,el_qte,el_prix_ttc,el_famille,el_affiche_tiket) "+
                        "SELECT @el_lot, @el_art, @el_qte, @el_prix_ttc, @el_famille, @el_affiche_tiket " +
                        "WHERE NOT EXISTS (SELECT 1 FROM elem_lot WHERE el_lot = @el_lot AND el_art = @el_art)", habitatConnexion))
                    {
                        command.CommandType = CommandType.Text;
                        // Each value is sent as a string or as DBNull, so the server converts the
                        // text to the column's type when the statement runs.
                        command.Parameters.AddWithValue("@el_lot", ValeurParam(el_lot));
                        command.Parameters.AddWithValue("@el_art", ValeurParam(el_art));
                        command.Parameters.AddWithValue("@el_qte", ValeurParam(el_qte));
                        command.Parameters.AddWithValue("@el_prix_ttc", ValeurParam(el_prix_ttc));
                        command.Parameters.AddWithValue("@el_famille", ValeurParam(el_famille));
                        command.Parameters.AddWithValue("@el_affiche_tiket", ValeurParam(el_affiche_tiket));
                        command.ExecuteNonQuery();
                        // This line is logged even when NOT EXISTS found the row and nothing was
                        // inserted, because the ExecuteNonQuery result is not checked.
                        Ecrire_journal("- creation elem lot => lot: " + el_lot + ", article: " + el_art);
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Any text other than "NULL", an empty string included, is passed through unchanged as a
        /// string parameter.
        /// </summary>
        static object ValeurParam(string valeur)
        {
            // CheckNull yields the text "NULL" for a value it treats as empty. That text is turned
            // back into DBNull here, so the column gets a real SQL NULL and not the four-letter
            // string.
            return valeur == "NULL" ? (object)DBNull.Value : valeur;
        }
        
        void CreerReferences(SqlConnection connexionHabitat)
        {

        }
        
        void UpdateArticles(SqlConnection connexionHabitat)
        {
        }

        /// <summary>
        /// Applies journal updates of bundle lines to the site. It reads j_elem_lot through
        /// connexionHabitat and writes over a connection of its own. Like CreerElemsLots, it
        /// catches every error, logs it and reports it to ClassErreur without rethrowing.
        /// </summary>
        void UpdateElemsLots(SqlConnection connexionHabitat)
        {
            try
            {
                Ecrire_journal("------- DEBUT UPDATE Elems Lots --------- ");
                DateTime dateJournal = DernierTransfert_Habitat;
                // This is the same ten-minute overlap as in CreerElemsLots. An update that was
                // already applied is applied again with the same journal values, which leaves the
                // site row as it was.
                dateJournal = dateJournal.AddMinutes(-10);

                // Only journal entries of type 'U' are taken, oldest first so the latest values
                // are applied last, and their column values are sent as they appear in the journal.
                string sqlChecklot = "SELECT * from j_elem_lot "+ "where j_date > @j_date and j_type = 'U' order by j_date";

                DataTable dtJournal = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(sqlChecklot, connexionHabitat))
                {
                    da.SelectCommand.Parameters.AddWithValue("@j_date", dateJournal);
                    da.Fill(dtJournal);
                }

                // When nothing has changed, the method returns before opening the site connection,
                // and no end line is logged.
                if (dtJournal.Rows.Count == 0)
                {
                    return;
                }

                // One site connection serves every journal row and is closed by the using block
                // even if a row fails. No transaction wraps the loop, so rows updated before a
                // failing one stay updated.
                using (SqlConnection connexionSiteDistant = new SqlConnection(sbServeurHabitat.ConnectionString))
                {
                    connexionSiteDistant.Open();
                    foreach (DataRow journalLot in dtJournal.Rows)
                    {
                        // Values go through the same CheckNull, FormatDecimal and ValeurParam
                        // chain as in CreerElemLot, so the insert path and the update path send
                        // the same text for the same value.
                        string el_lot = CheckNull(journalLot["el_lot"].ToString());
                        string el_art = CheckNull(journalLot["el_art"].ToString());
                        string el_qte = CheckNull(FormatDecimal(journalLot["el_qte"].ToString()));
                        string el_prix_ttc = CheckNull(FormatDecimal(journalLot["el_prix_ttc"].ToString()));
                        string el_famille = CheckNull(journalLot["el_famille"].ToString());
                        string el_affiche_tiket = CheckNull(journalLot["el_affiche_tiket"].ToString());

                        // The WHERE uses el_lot and el_art, so those two columns are rewritten
                        // with their own values. Only quantity, price, family and ticket flag
                        // really change. A journal line with no matching site row updates nothing.
                        using (SqlCommand command = new SqlCommand("UPDATE elem_lot SET el_lot = @el_lot, el_art = @el_art, el_qte = @el_qte,"+
                            " el_prix_ttc = @el_prix_ttc, el_famille = @el_famille, el_affiche_tiket = @el_affiche_tiket WHERE el_lot = @el_lot and el_art = @el_art", connexionSiteDistant))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@el_lot", ValeurParam(el_lot));
                            command.Parameters.AddWithValue("@el_art", ValeurParam(el_art));
                            command.Parameters.AddWithValue("@el_qte", ValeurParam(el_qte));
                            command.Parameters.AddWithValue("@el_prix_ttc", ValeurParam(el_prix_ttc));
                            command.Parameters.AddWithValue("@el_famille", ValeurParam(el_famille));
                            command.Parameters.AddWithValue("@el_affiche_tiket", ValeurParam(el_affiche_tiket));
                            command.ExecuteNonQuery();
                            // Logged for every journal row, whether or not a site row matched the
                            // WHERE.
                            Ecrire_journal("- update elem: " + el_lot + " art id:" + el_art);
                        }

                    }
                }

                Ecrire_journal("------- FIN UPDATE elem lot OK --------- ");
            }
            catch (Exception ex)
            {
                Ecrire_journal("------- UPDATE elem lot KO--------- ");
                ClassErreur.Erreur(ex.ToString(), "UPDATE elem lot");
            }
        }
        #endregion

        #region Familles
        /// <summary>
        /// Chooses families from bd_habitat and hands each one to AjoutModifFamille against
        /// bd_site_distant. drSiteDistant only supplies ct_libelle as the progress user state.
        /// Unlike the bundle-line methods, every failure is rethrown to the caller.
        /// </summary>
        void GestionFamilles(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            try
            {
                Ecrire_journal("------- DEBUT GESTION FAMILLES --------- ");
                string sqlFamilles = "SELECT * FROM famille ";
                DataTable dtFamilles = new DataTable();

                try
                {
                    // DernierTransfert_site_distant is a nullable date. Null means no earlier
                    // transfer time is known for this site, so the full list is chosen.
                    if (DernierTransfert_site_distant != null)
                    {
                        // The date is written straight into the SQL as a literal in "yyyyMMdd
                        // HH:mm:ss" form. When no previous transfer exists, the else branch sends
                        // every family with a product account.
                        sqlFamilles = "SELECT * FROM famille WHERE fam_id in (SELECT jfam_id FROM j_famille j WHERE jfam_poste_produit > 0 and j.j_date > '" + DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss") + "') order by fam_id ASC";
                    }
                    else
                    {
                        sqlFamilles = "SELECT * FROM famille WHERE fam_poste_produit > 0 order by fam_id ASC";
                    }
                    // bd_habitat shares one command: its text is replaced and it is set as the
                    // adapter's select command right before each Fill, so every query here must be
                    // set just before its own Fill.
                    bd_habitat.Cmd.CommandText = sqlFamilles;
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(dtFamilles);
                }
                catch (Exception ex)
                {
                    // statut_transfert is set before rethrowing. The outer handler only fills it
                    // when it is empty, so this more precise message is the one that reaches the
                    // caller.
                    statut_transfert = "Une erreur est survenue pour le site client n° " + num_cli + " lors de récupération des famille dans la BD Habitat.\n" + ex.ToString();
                    throw ex;
                }

                // Returning here skips the end log line; the caller sees a normal completion.
                if (dtFamilles.Rows.Count == 0)
                {
                    return;
                }

                // The counter is raised before the report, so the first family reports 1*100/Count
                // and the last reports exactly 100; with 3 families the values are 33, 66, 100.
                int i_famille = 0;
                foreach (DataRow drFamille in dtFamilles.Rows)
                {
                    i_famille++;

                    // pour chaque famille il faut l'ajouter ou modifier
                    AjoutModifFamille(drFamille, bd_site_distant);

                    // Mise à jour de la Progression!!
                    backgroundWorker1.ReportProgress(i_famille * 100 / dtFamilles.Rows.Count, drSiteDistant["ct_libelle"].ToString());
                }
                
                Ecrire_journal("------- FIN GESTION FAMILLE OK --------- ");

            }
            catch (Exception ex)
            {
                Ecrire_journal("------- GESTION FAMILLE KO--------- ");
                // The rule that the first message wins depends on statut_transfert being empty
                // when a transfer starts; this code only sets it and never clears it.
                if (String.IsNullOrEmpty(statut_transfert))
                {
                    statut_transfert = "GestionFamilles:\n\n" + ex.ToString();
                }
                // The status text becomes the message of the new exception, and the original is
                // kept as InnerException.
                throw new Exception(statut_transfert, ex);
            }
        }

        /// <summary>
        /// Writes one family on the site: account entries first, then the INSERT or the UPDATE, all
        /// through the single command of bd_site_distant, whose text is replaced before each
        /// execution. Any error is logged, wrapped with statut_transfert and rethrown, so
        /// GestionFamilles stops at the first family that fails.
        /// </summary>
        void AjoutModifFamille(DataRow drFamille, ClassBD bd_site_distant)
        {
            try
            {
                // The count on the site decides the path: 0 means INSERT, anything else means
                // UPDATE by fam_id.
                string sqlNbFamille = string.Format("SELECT COUNT(*) FROM famille WHERE fam_id = {0}", drFamille["fam_id"]);
                bd_site_distant.Cmd.CommandText = sqlNbFamille;
                // With fam_id 12 the query reads SELECT COUNT(*) FROM famille WHERE fam_id = 12; a
                // result of 0 picks the INSERT branch below, any other count picks the UPDATE.
                int nb_famille = Convert.ToInt32(bd_site_distant.Cmd.ExecuteScalar());
                string journal;

                // Each account number is added to plan_comptable before the family row is written.
                // NOT EXISTS makes a repeat run leave existing accounts alone. Both an empty value
                // and the text "NULL" count as no account.
                if (!String.IsNullOrEmpty(drFamille["fam_poste_charge"].ToString()) && drFamille["fam_poste_charge"].ToString() != "NULL")
                {
                    // Plan Comptable Poste Charge
                    string sqlPlanCPCharge = "INSERT INTO plan_comptable (pc_poste, pc_intitule, pc_actif) SELECT @pc_poste, @pc_intitule, @pc_actif WHERE NOT EXISTS ( SELECT 1 FROM plan_comptable WHERE pc_poste = @pc_poste)";
                    bd_site_distant.Cmd.CommandText = sqlPlanCPCharge;
                    // The family label becomes the account title, and pc_actif is left as NULL.
                    bd_site_distant.AjouterParam("@pc_poste", drFamille["fam_poste_charge"]);
                    bd_site_distant.AjouterParam("@pc_intitule", drFamille["fam_libelle"]);
                    bd_site_distant.AjouterParam("@pc_actif", DBNull.Value);
                    bd_site_distant.Cmd.ExecuteNonQuery();
                }

                // When the charge and product accounts share a number, this second INSERT finds
                // the row the first one added and adds nothing.
                if (!String.IsNullOrEmpty(drFamille["fam_poste_produit"].ToString()) && drFamille["fam_poste_produit"].ToString() != "NULL")
                {
                    string sqlPlanCPProduit = "INSERT INTO plan_comptable (pc_poste, pc_intitule, pc_actif) SELECT @pc_poste, @pc_intitule, @pc_actif WHERE NOT EXISTS( SELECT 1 FROM plan_comptable WHERE pc_poste = @pc_poste)";
                    bd_site_distant.Cmd.CommandText = sqlPlanCPProduit;
                    bd_site_distant.AjouterParam("@pc_poste", drFamille["fam_poste_produit"]);
                    bd_site_distant.AjouterParam("@pc_intitule", drFamille["fam_libelle"]);
                    bd_site_distant.AjouterParam("@pc_actif", DBNull.Value);
                    bd_site_distant.Cmd.ExecuteNonQuery();
                }

                journal = "";
                // nb_famille was read before the account inserts, which touch only plan_comptable,
                // so it still reflects the site's famille table when the branch is chosen.
                if (nb_famille == 0)
                {
                    // création famille
                    string sqlInsertFam = " INSERT INTO famille (fam_id,fam_libelle,fam_groupe,fam_poste_produit,fam_poste_charge,fam_stat,fam_compte_societe,fam_majoration_pourc,fam_majoration_unitaire,fam_commission_vendeur,fam_remise_caisse,fam_commission_pet,fam_releve_pet,fam_remise_possible,fam_actif,fam_tva_defaut)  values (@fam_id, @fam_libelle, @fam_groupe, @fam_poste_produit,@fam_poste_charge,@fam_stat,@fam_compte_societe,@fam_majoration_pourc,@fam_majoration_unitaire,@fam_commission_vendeur,@fam_remise_caisse, @fam_commission_pet,@fam_releve_pet, @fam_remise_possible, @fam_actif, @fam_tva_defaut) ";

                    bd_site_distant.Cmd.CommandText = sqlInsertFam;
                    journal = "- création famille: " + drFamille["fam_libelle"] + ", id fam: " + drFamille["fam_id"];

                }
                else
                {
                    // mise à jour de la famille
                    string sqlUpdateFam = "UPDATE famille SET fam_libelle = @fam_libelle, fam_groupe = @fam_groupe, fam_poste_produit = @fam_poste_produit, fam_poste_charge = @fam_poste_charge, fam_stat = @fam_stat, fam_compte_societe = @fam_compte_societe, fam_majoration_pourc = @fam_majoration_pourc, fam_majoration_unitaire = @fam_majoration_unitaire, fam_commission_vendeur = @fam_commission_vendeur, fam_remise_caisse = @fam_remise_caisse, fam_commission_pet = @fam_commission_pet, fam_releve_pet = @fam_releve_pet, fam_remise_possible = @fam_remise_possible, fam_actif = @fam_actif, fam_tva_defaut = @fam_tva_defaut WHERE fam_id = @fam_id";

                    bd_site_distant.Cmd.CommandText = sqlUpdateFam;
                    journal = "- update famille: " + drFamille["fam_libelle"] + ", id fam: " + drFamille["fam_id"];
                }

                // These parameters are set after the branch, so the INSERT and the UPDATE share
                // them. Every name used in either statement must appear here.
                bd_site_distant.AjouterParam("@fam_id", drFamille["fam_id"]);
                bd_site_distant.AjouterParam("@fam_libelle", drFamille["fam_libelle"]);
                bd_site_distant.AjouterParam("@fam_groupe", drFamille["fam_groupe"]);
                bd_site_distant.AjouterParam("@fam_poste_produit", drFamille["fam_poste_produit"]);
                bd_site_distant.AjouterParam("@fam_poste_charge", drFamille["fam_poste_charge"]);
                bd_site_distant.AjouterParam("@fam_stat", drFamille["fam_stat"]);
                bd_site_distant.AjouterParam("@fam_compte_societe", drFamille["fam_compte_societe"]);
                bd_site_distant.AjouterParam("@fam_majoration_pourc", drFamille["fam_majoration_pourc"]);
                bd_site_distant.AjouterParam("@fam_majoration_unitaire", drFamille["fam_majoration_unitaire"]);
                bd_site_distant.AjouterParam("@fam_commission_vendeur", drFamille["fam_commission_vendeur"]);
                bd_site_distant.AjouterParam("@fam_remise_caisse", drFamille["fam_remise_caisse"]);
                bd_site_distant.AjouterParam("@fam_commission_pet", drFamille["fam_commission_pet"]);
                bd_site_distant.AjouterParam("@fam_releve_pet", drFamille["fam_releve_pet"]);
                bd_site_distant.AjouterParam("@fam_remise_possible", drFamille["fam_remise_possible"]);
                bd_site_distant.AjouterParam("@fam_actif", drFamille["fam_actif"]);
                bd_site_distant.AjouterParam("@fam_tva_defaut", drFamille["fam_tva_defaut"]);

                // A single ExecuteNonQuery runs whichever statement the branch chose. The UPDATE
                // finds its row by fam_id and does not change fam_id itself.
                bd_site_distant.Cmd.ExecuteNonQuery();

                // By this point journal always holds one of the two messages, because both
                // branches set it.
                Ecrire_journal(journal);
            }
            catch (Exception ex)
            {
                Ecrire_journal("------- AJOUT/MODIF FAMILLE KO--------- ");
                if (String.IsNullOrEmpty(statut_transfert))
                {
                    // A message already set by a deeper step is kept, so the first failure is the
                    // one reported.
                    statut_transfert = "AjoutModifFamille: Erreur survenue pour le site client n° " + num_cli + ".\n\n" + ex.ToString();
                }
                throw new Exception(statut_transfert, ex);
            }
        }
        #endregion

        #region Sous Familles
        /// <summary>
        /// Follows the same pattern as GestionFamilles, except that the count, the INSERT or UPDATE
        /// and the progress report all run inline in the loop with no helper. A failure on one
        /// sub-family stops the loop and is rethrown wrapped with statut_transfert.
        /// </summary>
        void GestionSousFamilles(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            try
            {
                Ecrire_journal("------- DEBUT GESTION SOUS FAMILLES --------- ");
                string sqlSousFamilles = "SELECT * FROM sous_famille ";
                DataTable dtSousFamilles = new DataTable();

                try
                {
                    if (DernierTransfert_site_distant != null)
                    {
                        // Sub-families use the same fam_poste_produit > 0 filter as
                        // GestionFamilles. The site then only receives sub-families whose family
                        // is also sent.
                        sqlSousFamilles = "SELECT * FROM sous_famille WHERE soufam_famille IN (SELECT fam_id FROM famille WHERE fam_poste_produit > 0) AND soufam_id IN (SELECT jsoufam_id FROM j_sous_famille WHERE j_date > '" + DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss") + "')";
                    }
                    else
                    {
                        sqlSousFamilles = "SELECT * FROM sous_famille WHERE soufam_famille IN (SELECT fam_id FROM famille WHERE fam_poste_produit > 0)";
                    }
                    bd_habitat.Cmd.CommandText = sqlSousFamilles;
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(dtSousFamilles);
                }
                catch (Exception ex)
                {
                    statut_transfert = "Une erreur est survenue pour le site client n° " + num_cli + " lors de récupération des sous famille dans la BD Habitat.\n" + ex.ToString();
                    throw ex;
                }

                if (dtSousFamilles.Rows.Count == 0)
                {
                    return;
                }

                int i_sous_famille = 0;
                foreach (DataRow drSousFamille in dtSousFamilles.Rows)
                {
                    i_sous_famille++;

                    // Zero rows on the site means the sub-family is created; otherwise it is
                    // updated by soufam_id.
                    string sqlNbSousFamille = string.Format("SELECT COUNT(*) FROM sous_famille WHERE soufam_id = {0}", drSousFamille["soufam_id"]);
                    // With soufam_id 7, the count query reads WHERE soufam_id = 7; 0 rows leads to
                    // the INSERT, any other count to the UPDATE.
                    bd_site_distant.Cmd.CommandText = sqlNbSousFamille;
                    int nb_sous_famille = Convert.ToInt32(bd_site_distant.Cmd.ExecuteScalar());
                    string journal = "";

                    if (nb_sous_famille == 0)
                    {
                        // création sous famille
                        string sqlInsertSousFamille = " INSERT INTO sous_famille (soufam_id,soufam_libelle,soufam_famille)  values (@soufam_id, @soufam_libelle, @soufam_famille) ";

                        bd_site_distant.Cmd.CommandText = sqlInsertSousFamille;
                        journal = "- création sous famille: " + drSousFamille["soufam_libelle"] + ", id sous fam: " + drSousFamille["soufam_id"];

                    }
                    else
                    {
                        // mise à jour de la sous famille
                        string sqlUpdateSousFamille = "UPDATE sous_famille SET soufam_libelle = @soufam_libelle, soufam_famille = @soufam_famille WHERE soufam_id = @soufam_id";

                        bd_site_distant.Cmd.CommandText = sqlUpdateSousFamille;
                        journal = "- update sous famille: " + drSousFamille["soufam_libelle"] + ", id sous fam: " + drSousFamille["soufam_id"];
                    }

                    // The parameters are added after the branch, so the INSERT and the UPDATE use
                    // the same three names and both statements must keep them.
                    bd_site_distant.AjouterParam("@soufam_id", drSousFamille["soufam_id"]);
                    bd_site_distant.AjouterParam("@soufam_libelle", drSousFamille["soufam_libelle"]);
                    bd_site_distant.AjouterParam("@soufam_famille", drSousFamille["soufam_famille"]);

                    bd_site_distant.Cmd.ExecuteNonQuery();

                    Ecrire_journal(journal);

                    // Mise à jour de la Progression!!
                    backgroundWorker1.ReportProgress(i_sous_famille * 100 / dtSousFamilles.Rows.Count, drSiteDistant["ct_libelle"].ToString());

                }

                Ecrire_journal("------- FIN GESTION SOUS FAMILLE OK --------- ");
            }
            catch (Exception ex)
            {
                Ecrire_journal("------- GESTION SOUS FAMILLE KO--------- ");
                if (String.IsNullOrEmpty(statut_transfert))
                {
                    statut_transfert = "GestionFamilles:\n\n" + ex.ToString();
                }
                throw new Exception(statut_transfert, ex);
            }
        }
        #endregion

        #region Articles
        /// <summary>
        /// Chooses articles from bd_habitat, excluding art_famille 28, loads each article's
        /// ref_article rows and passes both to GestionArticle with bd_habitat and bd_site_distant.
        /// There is no early return on an empty selection: the loop simply does not run and the end
        /// lines are still logged.
        /// </summary>
        void RecupArticles(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            // bd_site_distant : BD du site distant...

            try
            {
                Ecrire_journal("-------Debut Creer Article ---------");
                string sqlArticles = "";

                // A non-null date limits the selection to articles with a j_article entry after
                // it, written in the same literal date form as the family queries. Null sends
                // every matching article.
                if (DernierTransfert_site_distant != null)
                {
                    // SELECT * over three joined tables returns the columns of article,
                    // article_vendable and article_sous_famille in one row. With the LEFT JOIN, an
                    // article with no sub-family link still appears with DBNull in the asf
                    // columns, and an article with several links appears once per link.
                    sqlArticles = "SELECT * " +
                        "FROM article a " +
                            "JOIN article_vendable av ON av.av_article = a.art_id " +
                            "LEFT JOIN article_sous_famille asf on asf.asf_art = a.art_id " +
                        "WHERE (av.av_article IS NOT NULL OR a.art_type = 'R') and art_famille<>28 " +
                        "and art_id in (SELECT jart_id FROM j_article j WHERE j.j_date > '" + DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss") + "') order by art_id ASC";
                }
                else
                {
                    sqlArticles = "SELECT * " +
                        "FROM article a " +
                            "JOIN article_vendable av ON av.av_article = a.art_id " +
                            "LEFT JOIN article_sous_famille asf on asf.asf_art = a.art_id " +
                        "WHERE (av.av_article IS NOT NULL OR a.art_type = 'R') and art_famille<>28 order by art_id ASC";
                }

                DataTable dtArticles = new DataTable();

                try
                {
                    bd_habitat.Cmd.CommandText = sqlArticles;
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(dtArticles);
                }
                catch (Exception ex)
                {
                    statut_transfert = "Une erreur est survenue lors de récupération des articles dans la BD Habitat.\n" + ex.ToString();
                    throw ex;
                }

                // The counter is raised before each report. With 200 articles the first reports
                // 1*100/200 = 0 after truncation, the second 1, and the last 100.
                int i_article = 0;
                foreach (DataRow drArticle in dtArticles.Rows)
                {
                    i_article++;

                    DataTable dtRefArticles = new DataTable();

                    // The references are read again for each article, and the table is new each
                    // time, so rows never carry over from the previous article.
                    string sqlRefArticle = "SELECT * FROM ref_article WHERE ra_art = " + drArticle["art_id"].ToString();
                    try
                    {
                        bd_habitat.Cmd.CommandText = sqlRefArticle;
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        bd_habitat.DataAdapter.Fill(dtRefArticles);
                    }
                    catch (Exception ex)
                    {
                        statut_transfert = "Une erreur est survenue lors de la récupération des références articles dans la BD Habitat.\n" + ex.ToString();
                        throw ex;
                    }

                    // An article with no ref_article row stops the whole transfer for this site,
                    // not just this article.
                    if (dtRefArticles == null || dtRefArticles.Rows.Count <= 0)
                    {
                        // The message is set before throwing, so the outer catch keeps it and does
                        // not build a generic one.
                        statut_transfert = String.Format("Aucune référence n'a été trouvée pour l'article Habitat ayant l'ID {0} dans la BD Habitat.", drArticle["art_id"]);
                        throw new Exception(statut_transfert);
                    }

                    GestionArticle(drArticle, dtRefArticles, bd_habitat, bd_site_distant);

                    // Mise à jour de la Progression!!
                    backgroundWorker1.ReportProgress(i_article * 100 / dtArticles.Rows.Count, drSiteDistant["ct_libelle"].ToString());

                }

                Ecrire_journal("------- FIN Creer Article OK ---------");
                // An empty log entry separates the article log of this run from what follows.
                Ecrire_journal("\n");
            }
            catch (Exception ex)
            {

                Ecrire_journal("----- Creer Article KO ---------");

                if (String.IsNullOrEmpty(statut_transfert))
                {
                    statut_transfert = "RecupArticle:\n\n" + ex.ToString();
                }
                throw new Exception(statut_transfert, ex);
            }
        }
        #endregion
    }
}
