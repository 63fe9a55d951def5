/*
 * Copies preparation slips and reseller invoices for one client site from the Habitat database
 * (bd_habitat) into that site's remote database, and holds helpers for article references and for
 * next free IDs. Both copy methods read the rows of client num_cli. When
 * DernierTransfert_site_distant is set, they keep only rows journalled after it. They then insert
 * or update matching rows through the remote ClassBD, writing to the journal and reporting
 * progress through backgroundWorker1. Errors pass through the shared statut_transfert field: an
 * inner catch stores a detailed message, and the outer catch rethrows it as a new Exception, or
 * builds a generic one if nothing was stored. The ID helpers compute the next value as MAX+1 or
 * MIN-1 of a column and reserve nothing, so two calls with no insert between them return the same
 * value.
 */
using BraleZo.BD;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Transfert_habitat
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Upserts on the remote site each preparation slip of client num_cli found in Habitat, and
        /// replaces the slip's order link with the origin order taken from client_client_info. It
        /// also refreshes the remote etat_bon_preparation table. A slip whose order has no
        /// client_client_info row is skipped entirely. Any failure is journalled and surfaces as an
        /// Exception whose message is statut_transfert.
        /// </summary>
        private void CreationBonsPreparation(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            try
            {
                Ecrire_journal("-------Debut bon preparation chez SFs" + drSiteDistant["ct_libelle"] + " ---------");

                DataTable dt = new DataTable();
                // Récupération des bons de préparation du client
                string cmd = "";
                // With a previous transfer date, only slips having a j_bon_preparation journal
                // entry newer than that date are read; without one, every slip of the client is
                // read.
                if (DernierTransfert_site_distant != null)
                {
                    cmd = "SELECT * FROM bon_preparation bp join bon_commande bc on bc.bc_id = bp.bp_bon_commande WHERE bc.bc_cli = @num_cli"
                        + " AND bp_id in (SELECT jbp_id FROM j_bon_preparation j WHERE j.j_date > @j_date)";
                    // The date is passed as text formatted yyyyMMdd HH:mm:ss and compared by the
                    // server against j_date.
                    bd_habitat.AjouterParam("@j_date", DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss"));
                }
                else
                {
                    cmd = "SELECT * FROM bon_preparation JOIN bon_commande bc on bc.bc_id = bp_bon_commande WHERE bc.bc_cli = @num_cli";
                }

                try
                {
                    bd_habitat.Cmd.CommandText = cmd;
                    bd_habitat.AjouterParam("@num_cli", num_cli);
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(dt);
                }
                catch (Exception ex)
                {
                    this.statut_transfert = "Une erreur est survenue pour le site client n° " + num_cli + " lors de la récupération des bons de prépration dans la BD Habitat.\n" + ex.ToString();
                    // Rethrown so the outer catch can raise a new Exception carrying the
                    // statut_transfert just set; every inner catch below follows the same pattern.
                    throw ex;
                }

                // When no slip is read, the method returns early, so neither end-of-step journal
                // line is written.
                if (dt != null && dt.Rows.Count > 0)
                {
                    int ligne_data_table = 0;
                    foreach (DataRow dr in dt.Rows)
                    {
                        // One-based count of slips read, used for the progress percentage; it also
                        // grows for slips that are skipped for lack of client info.
                        ligne_data_table++;
                        // Récupérer infos client
                        DataTable dtClientInfo = new DataTable();
                        string cmdClientInfo = "SELECT * from client_client_info where cci_bc = @cci_bc";
                        try
                        {
                            bd_habitat.Cmd.CommandText = cmdClientInfo;
                            // The Habitat order id of the slip selects its client_client_info
                            // rows; only the first row returned is used.
                            bd_habitat.AjouterParam("@cci_bc", dr["bp_bon_commande"]);
                            bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                            bd_habitat.DataAdapter.Fill(dtClientInfo);
                        }
                        catch (Exception ex)
                        {
                            this.statut_transfert = string.Format("Une erreur est survenue lors de la récupération des infos client_client_info du bon de commande n° {0} ", dr["bp_bon_commande"]) + "du site client n° " + num_cli + " dans la BD Habitat.\n" + ex.ToString();
                            throw ex;
                        }

                        // Without client info, nothing is written for this slip and no progress is
                        // reported for it.
                        if (dtClientInfo != null && dtClientInfo.Rows.Count > 0)
                        {
                            DataRow drClientInfo = dtClientInfo.Rows[0];

                            // Récupérer id etat bon de préparation
                            DataTable dt_etats_bp = new DataTable();
                            // The whole state list is read and pushed to the remote site for every
                            // slip processed, so each state a slip can carry exists remotely
                            // before the slip itself is written.
                            string cmd_bp = "SELECT * from etat_bon_preparation";
                            try
                            {
                                bd_habitat.Cmd.CommandText = cmd_bp;
                                bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                                bd_habitat.DataAdapter.Fill(dt_etats_bp);
                            }
                            catch (Exception ex)
                            {
                                this.statut_transfert = "Une erreur est survenue pour le site client n° " + num_cli + " lors de la récupération des etat des bons de préparation dans la BD Habitat.\n" + ex.ToString();
                                throw ex;
                            }

                            if (dt_etats_bp != null && dt_etats_bp.Rows.Count > 0)
                            {
                                // Upsert by ebp_id: look the id up on the remote side, insert
                                // Habitat's id, label and colour when it is absent, and otherwise
                                // overwrite the label and colour.
                                for (int k = 0; k < dt_etats_bp.Rows.Count; k++)
                                {
                                    DataRow dr_etat_bp = dt_etats_bp.Rows[k];
                                    // récupérér info libellé bon de prépartion
                                    DataTable dt_libelle_etat_bp = new DataTable();
                                    string cmd_libelle_bp = "SELECT * from etat_bon_preparation WHERE ebp_id = @ebp_id";
                                    try
                                    {
                                        bd_site_distant.Cmd.CommandText = cmd_libelle_bp;
                                        bd_site_distant.AjouterParam("@ebp_id", dr_etat_bp["ebp_id"]);
                                        bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                                        bd_site_distant.DataAdapter.Fill(dt_libelle_etat_bp);
                                    }
                                    catch (Exception ex)
                                    {
                                        this.statut_transfert = string.Format("Une erreur est survenue lors de la récupération de l'etat des bons de préparation ayant le libellé '{0}' ", dr_etat_bp["ebp_libelle"]) + "dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                                        throw ex;
                                    }


                                    if (dt_libelle_etat_bp == null || dt_libelle_etat_bp.Rows.Count == 0)
                                    {
                                        // créer etats bon de préparation
                                        string create_etat_bp = "INSERT INTO etat_bon_preparation (ebp_id, ebp_libelle, ebp_couleur) values (@ebp_id, @ebp_libelle, @ebp_couleur)";
                                        bd_site_distant.Cmd.CommandText = create_etat_bp;
                                        bd_site_distant.AjouterParam("@ebp_id", dr_etat_bp["ebp_id"]);
                                        bd_site_distant.AjouterParam("@ebp_libelle", dr_etat_bp["ebp_libelle"]);
                                        bd_site_distant.AjouterParam("@ebp_couleur", dr_etat_bp["ebp_couleur"]);
                                        try
                                        {
                                            bd_site_distant.Cmd.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            this.statut_transfert = string.Format("Une erreur est survenue lors de la création de l'etat des bons de préparation ayant le libellé '{0}' ", dr_etat_bp["ebp_libelle"]) + "dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                                            throw ex;
                                        }

                                        // The journal line names the origin order of the current
                                        // slip, even though the state row is shared by all slips.
                                        this.Ecrire_journal(string.Format("- création de l'etat bon de préparation '{0}' => bon commande origine: ", dr_etat_bp["ebp_libelle"]) + drClientInfo["cci_bc_origine"].ToString());
                                    }
                                    else
                                    {
                                        // mettre à jour etat bon de préparation
                                        string maj_etat_bp = "UPDATE etat_bon_preparation SET ebp_libelle = @ebp_libelle, ebp_couleur = @ebp_couleur WHERE ebp_id = @ebp_id";
                                        bd_site_distant.Cmd.CommandText = maj_etat_bp;
                                        bd_site_distant.AjouterParam("@ebp_id", dr_etat_bp["ebp_id"]);
                                        bd_site_distant.AjouterParam("@ebp_libelle", dr_etat_bp["ebp_libelle"]);
                                        bd_site_distant.AjouterParam("@ebp_couleur", dr_etat_bp["ebp_couleur"]);
                                        try
                                        {
                                            bd_site_distant.Cmd.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            this.statut_transfert = string.Format("Une erreur est survenue lors de la mise à jour de l'etat des bons de préparation ayant le libellé '{0}' ", dr_etat_bp["ebp_libelle"]) + "dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                                            throw ex;
                                        }

                                        this.Ecrire_journal(string.Format("- mise à jour de l'etat bon de préparation '{0}' => bon commande origine: ", dr_etat_bp["ebp_libelle"]) + drClientInfo["cci_bc_origine"].ToString());
                                    }


                                }
                            }



                            // récupérer l'id du bon
                            var bcOrigine = drClientInfo["cci_bc_origine"];
                            // The remote slip is matched by the same bp_id as in Habitat, so slip
                            // ids stay identical in both databases.
                            string cmdCreateBP = "SELECT * FROM bon_preparation WHERE bp_id  = @bp_id";
                            DataTable dtCreateBP = new DataTable();
                            try
                            {
                                bd_site_distant.Cmd.CommandText = cmdCreateBP;
                                bd_site_distant.AjouterParam("@bp_id", dr["bp_id"]);
                                bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                                bd_site_distant.DataAdapter.Fill(dtCreateBP);
                            }
                            catch (Exception ex)
                            {
                                this.statut_transfert = "Une erreur est survenue lors de la récupération du bon de préparation correspondant au bon de commande d'origine " +
                                    string.Format("n° {0} dans la BD du site client n° {1}.\n", bcOrigine, num_cli) + ex.ToString();
                                throw ex;
                            }


                            // vérifier s'il existe déjà le bon de préparation
                            var bp_existe = (dtCreateBP != null && dtCreateBP.Rows.Count > 0);

                            // crée le bon de préparation s'il n'existe pas déjà.
                            if (!bp_existe)
                            {
                                // créer bon de prépration
                                string createBP = "INSERT INTO bon_preparation (bp_bon_commande, bp_id, bp_etat, bp_date, bp_date_valid, bp_reliquat) values (@bp_bon_commande, @bp_id, @bp_etat, @bp_date, @bp_date_valid, @bp_reliquat)";
                                bd_site_distant.Cmd.CommandText = createBP;
                                // The remote slip points at cci_bc_origine, the order id as known
                                // on the client site, rather than at Habitat's bp_bon_commande.
                                bd_site_distant.AjouterParam("@bp_bon_commande", bcOrigine);
                                bd_site_distant.AjouterParam("@bp_id", dr["bp_id"]);
                                bd_site_distant.AjouterParam("@bp_etat", dr["bp_etat"]);
                                bd_site_distant.AjouterParam("@bp_date", dr["bp_date"]);
                                bd_site_distant.AjouterParam("@bp_date_valid", dr["bp_date_valid"]);
                                bd_site_distant.AjouterParam("@bp_reliquat", dr["bp_reliquat"]);
                                try
                                {
                                    bd_site_distant.Cmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    this.statut_transfert = "Une erreur est survenue lors de la création du bon de préparation correspondant au bon de commande d'origine " +
                                        string.Format("n° {0} dans la BD du site client n° {1}.\n", bcOrigine, num_cli) + ex.ToString();
                                    throw ex;
                                }
                                this.Ecrire_journal("- création du bon de préparation => bon commande origine: " + bcOrigine);
                            }
                            else // Mettre à jour le bon de préparation
                            {
                                // An update keeps the remote bp_bon_commande as first written and
                                // refreshes only the state, the dates and the remainder.
                                var upBonPrepa = "UPDATE bon_preparation SET bp_etat = @bp_etat, bp_date = @bp_date, bp_date_valid = @bp_date_valid, bp_reliquat = @bp_reliquat WHERE bp_id = @bp_id";
                                bd_site_distant.Cmd.CommandText = upBonPrepa;
                                bd_site_distant.AjouterParam("@bp_etat", dr["bp_etat"]);
                                bd_site_distant.AjouterParam("@bp_date", dr["bp_date"]);
                                bd_site_distant.AjouterParam("@bp_date_valid", dr["bp_date_valid"]);
                                bd_site_distant.AjouterParam("@bp_reliquat", dr["bp_reliquat"]);
                                bd_site_distant.AjouterParam("@bp_id", dr["bp_id"]);
                                try
                                {
                                    bd_site_distant.Cmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    this.statut_transfert = "Une erreur est survenue lors de la mise à jour du bon de préparation correspondant au bon de commande d'origine " +
                                        string.Format("n° {0} dans la BD du site client n° {1}.\n", bcOrigine, num_cli) + ex.ToString();
                                    throw ex;
                                }
                                this.Ecrire_journal("- mise à jour du bon de préparation => bon commande origine: " + bcOrigine);
                            }

                            // Percentage of slips read so far, using integer division: the 3rd
                            // slip of 4 reports 3*100/4 = 75.
                            backgroundWorker1.ReportProgress(ligne_data_table * 100 / dt.Rows.Count, drSiteDistant["ct_libelle"].ToString());
                        }
                    }
                }
                else
                {
                    return;
                }

                // Reached only when slips were read; the journal line also records the Habitat
                // connection string.
                this.Ecrire_journal("-------FIN descendre infos compl bons de commandes OK " + bd_habitat.ConnSql.ConnectionString + " ---------");
                this.Ecrire_journal("\n");
            }
            catch (Exception ex)
            {
                this.Ecrire_journal("----- Création bons préparation KO chez SF " + drSiteDistant["ct_libelle"].ToString() + " ---------");
                this.Ecrire_journal("\n");

                // Keeps the detailed message from an inner catch. Only an error raised outside
                // those catches, such as a missing column or a failed journal write, gets this
                // generic text.
                if (String.IsNullOrEmpty(this.statut_transfert))
                {
                    this.statut_transfert = "ERREUR création bons préparation chez SF " + drSiteDistant["ct_libelle"].ToString() + " - " + ex.ToString();
                }
                // The new Exception carries only text, so the caller sees statut_transfert as its
                // Message.
                throw new Exception(this.statut_transfert);
            }
        }

        /// <summary>
        /// Creates on the remote site, as purchase invoices (facture_achat) with their lines
        /// (elem_achat), the Habitat sales invoices of reseller num_cli that are not already there.
        /// An invoice counts as present when the remote side has one with the same date and the
        /// same last four characters of its number; present invoices are left unchanged. Lines
        /// whose article cannot be matched remotely are skipped. They are gathered into a warning
        /// list that goes to the article follow-up journal and to a message box after all invoices
        /// are done.
        /// </summary>
        private void DescendreFacturesRevendeur(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            try
            {
                Ecrire_journal("------- Debut descente facture revendeur chez SFs" + drSiteDistant["ct_libelle"] + " ---------");

                DataTable dt = new DataTable();
                // Récupération des factures du revendeur
                string cmd = "";
                // Uses the same journal filter as the preparation slips, here on j_facture_vente.
                if (DernierTransfert_site_distant != null)
                {
                    cmd = "SELECT * FROM facture_vente WHERE fv_cli = @num_cli"
                        + " AND fv_id in (SELECT jfv_id FROM j_facture_vente j WHERE j.j_date > @j_date)";
                    bd_habitat.AjouterParam("@j_date", DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss"));
                }
                else
                {
                    cmd = "SELECT * FROM facture_vente WHERE fv_cli = @num_cli";
                }

                try
                {
                    bd_habitat.Cmd.CommandText = cmd;
                    bd_habitat.AjouterParam("@num_cli", num_cli);
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(dt);
                }
                catch (Exception ex)
                {
                    this.statut_transfert = "Une erreur est survenue lors de la récupération factures du revendeur n° " + num_cli + " dans la BD Habitat.\n" + ex.ToString();
                    throw ex;
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    int ligne_data_table = 0;
                    // show_err_mess marks that the current invoice had at least one unmatched
                    // line; err_mess_0 accumulates that invoice's warning text, starting from the
                    // site label.
                    bool show_err_mess = false;
                    List<string> err_mess = new List<string>();
                    var err_mess_0 = "site client: " + drSiteDistant["ct_libelle"].ToString();
                    // Récupérer le 1er fa_enregistrement disponible en décroissance
                    int? facture_achat_id = GetNewID(bd_site_distant, "facture_achat", "fa_enregistrement", true);
                    // facture_achat_id is read once, before the loop, as one below the current
                    // lowest fa_enregistrement (or -1 on an empty table). Each created invoice
                    // takes facture_achat_id minus the number of invoices already created: a
                    // lowest value of -5 gives -6, -7 and -8 for three new invoices.
                    foreach (DataRow dr in dt.Rows)
                    {
                        //faire correspodre le numéro de facture revendeur que l'on a dans le journal des transferts
                        string fa_ref_fac = dr["fv_fac_num"].ToString().Substring(Math.Max(0, dr["fv_fac_num"].ToString().Length - 4));
                        // chercher dans la facture_achat dans la BD du site distant s'il y a la facture revendeur
                        string cmd_fact_achat = "SELECT * FROM facture_achat WHERE fa_date_facture = @fa_date_facture AND fa_ref_fac = @fa_ref_fac ORDER by fa_id";
                        // fa_ref_fac keeps the last four characters of fv_fac_num, so FV012345
                        // gives 2345, and a number shorter than four characters is kept whole.
                        // Together with fv_date, it is the only key used to find an invoice
                        // already copied.
                        DataTable dt_fact_achat = new DataTable();
                        try
                        {
                            bd_site_distant.Cmd.CommandText = cmd_fact_achat;
                            bd_site_distant.AjouterParam("@fa_date_facture", dr["fv_date"]);
                            bd_site_distant.AjouterParam("@fa_ref_fac", fa_ref_fac);
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(dt_fact_achat);
                        }
                        catch (Exception ex)
                        {
                            this.statut_transfert = "Une erreur est survenue lors de la récupération de la facture_achat exisante ayant pour référence " + fa_ref_fac + " pour le site client n° " + num_cli + ".\n" + ex.ToString();
                            throw ex;
                        }


                        // si la facture revendeur n'existe pas alors la créer
                        var facture_existe = (dt_fact_achat != null && dt_fact_achat.Rows.Count > 0);
                        // An invoice already present is neither updated nor counted in
                        // ligne_data_table, and no progress is reported for it.
                        if (!facture_existe)
                        {
                            // Récupérer le 1er fa_id disponible
                            int fa_id = GetFactureAchatID(bd_site_distant);

                            // Récupérer les éléments de cette facture dans la BD Habitat
                            DataTable dt_elem_achat = new DataTable();
                            // One reference per article, so that each sale line is read once.
                            string cmd_elem = "SELECT * FROM vente join ref_article ref on v_art = ref.ra_art and ref.ra_id = (SELECT MIN(r.ra_id) FROM ref_article r WHERE r.ra_art = v_art) where v_fac = @v_fac ORDER by v_id";
                            try
                            {
                                bd_habitat.Cmd.CommandText = cmd_elem;
                                bd_habitat.AjouterParam("@v_fac", dr["fv_fac_num"]);
                                bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                                bd_habitat.DataAdapter.Fill(dt_elem_achat);
                            }
                            catch (Exception ex)
                            {
                                this.statut_transfert = "Une erreur est survenue lors de la récupération des ventes de la facture n° " + dr["fv_fac_num"].ToString() + " du revendeur n° " + num_cli + " dans la BD Habitat.\n" + ex.ToString();
                                throw ex;
                            }

                            // Totals are recomputed from the sale lines rather than taken from the
                            // invoice row: lines of 10.50/2.10 and 5.00/1.00 give HT 15.50 and TVA
                            // 3.10. Every line counts, including lines whose article is later not
                            // found remotely.
                            var total_ht = 0.00M;
                            var total_tva = 0.00M;
                            foreach (DataRow dr_elem_achat in dt_elem_achat.Rows)
                            {
                                // récupération montant ht et tva d'après les champs de la table vente dans la BD habitat
                                decimal total_ht_aux;
                                decimal total_tva_aux;
                                // Amounts go through ToString and decimal.TryParse with the
                                // current culture. A line that cannot be parsed throws, and the
                                // outer catch ends the whole step before this invoice is inserted.
                                if (decimal.TryParse(dr_elem_achat["v_ht"].ToString(), out total_ht_aux) && decimal.TryParse(dr_elem_achat["v_tva"].ToString(), out total_tva_aux))
                                {
                                    total_ht += total_ht_aux;
                                    total_tva += total_tva_aux;
                                }
                                else
                                {
                                    throw new Exception("Calcul des montants 'total' de la vente (numéro dans Habitat) n° " + dr_elem_achat["v_id"] + ". Impossible de récupérer le montant ht et tva de la vente ayant le libellé: " + dr_elem_achat["v_libelle"]);
                                }
                            }

                            // création de la facture revendeur dans la BD du site client
                            string create_fa_ref_fac = "INSERT INTO facture_achat  (fa_id, fa_fournisseur, fa_date_facture, fa_date_saisie, fa_total_ht, fa_total_tva, fa_doc, fa_util, fa_ref_fac, fa_enregistrement, fa_stock, fa_tva) " +
                                "values(@fa_id, @fa_fournisseur, @fa_date_facture, @fa_date_saisie, @fa_total_ht, @fa_total_tva, @fa_doc, @fa_util, @fa_ref_fac, @fa_enregistrement, @fa_stock, @fa_tva)";
                            // fa_id comes from GetFactureAchatID, the supplier is
                            // numero_fournisseur_habitat, and fa_date_saisie is today's date with
                            // no time part.
                            bd_site_distant.Cmd.CommandText = create_fa_ref_fac;
                            bd_site_distant.AjouterParam("@fa_id", fa_id);
                            bd_site_distant.AjouterParam("@fa_fournisseur", numero_fournisseur_habitat);
                            bd_site_distant.AjouterParam("@fa_date_facture", dr["fv_date"]);
                            bd_site_distant.AjouterParam("@fa_date_saisie", DateTime.Today);
                            bd_site_distant.AjouterParam("@fa_total_ht", total_ht);
                            bd_site_distant.AjouterParam("@fa_total_tva", total_tva);
                            bd_site_distant.AjouterParam("@fa_doc", 'F');
                            bd_site_distant.AjouterParam("@fa_util", 0); // Utilisateur en dur
                            bd_site_distant.AjouterParam("@fa_ref_fac", fa_ref_fac);
                            // récupérer le premier "fa_enregistrement" disponible et sera attribué à la fac en cours
                            bd_site_distant.AjouterParam("@fa_enregistrement", (facture_achat_id - ligne_data_table));
                            bd_site_distant.AjouterParam("@fa_stock", 1); // Stock en dur
                            bd_site_distant.AjouterParam("@fa_tva", DBNull.Value); // TVA champ vide
                            try
                            {
                                bd_site_distant.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                this.statut_transfert = "Une erreur est survenue lors de la création de la facture revendeur n° " + dr["fv_fac_num"].ToString() + " (dans la BD Habitat) dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                                throw ex;
                            }

                            this.Ecrire_journal("- création de la facture revendeur => Numéro de la facture revendeur: " + dr["fv_fac_num"].ToString());

                            for (int i = 0; i < dt_elem_achat.Rows.Count; i++)
                            {
                                DataRow dr_elem_achat = dt_elem_achat.Rows[i];
                                // récupérer l'id de l'article via une fcontion de la reference de l'article
                                int? elem_art = CorrespondanceArtID(dr_elem_achat["v_art"].ToString(), bd_site_distant, bd_habitat);

                                // Création élements de la facture
                                // Créer un nouvel élement facture dans la base de donnée du sfs
                                if (elem_art != null)
                                {
                                    // créer des eléments de la facture_achat
                                    string create_elem_achat = "INSERT INTO elem_achat  (ea_fac, ea_qte, ea_ht, ea_tva, ea_art, ea_ref, ea_ligne, ea_ecotaxe, ea_colis) " +
                                        "values(@ea_fac, @ea_qte, @ea_ht, @ea_tva, @ea_art, @ea_ref, @ea_ligne, @ea_ecotaxe, @ea_colis)";
                                    // elem_art is the remote article id that CorrespondanceArtID
                                    // returns for the Habitat article. The line copies Habitat's
                                    // quantity, HT and TVA as they stand and is attached to the
                                    // new fa_id.
                                    bd_site_distant.Cmd.CommandText = create_elem_achat;
                                    bd_site_distant.AjouterParam("@ea_fac", fa_id);
                                    bd_site_distant.AjouterParam("@ea_qte", dr_elem_achat["v_qte"]);
                                    bd_site_distant.AjouterParam("@ea_ht", dr_elem_achat["v_ht"]);
                                    bd_site_distant.AjouterParam("@ea_tva", dr_elem_achat["v_tva"]);
                                    bd_site_distant.AjouterParam("@ea_art", elem_art);
                                    bd_site_distant.AjouterParam("@ea_ref", DBNull.Value); // Champs vide
                                    bd_site_distant.AjouterParam("@ea_ligne", i + 1);
                                    bd_site_distant.AjouterParam("@ea_ecotaxe", DBNull.Value); // Champs vide
                                    bd_site_distant.AjouterParam("@ea_colis", DBNull.Value); // Champs vide
                                    try
                                    {
                                        bd_site_distant.Cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        this.statut_transfert = "Une erreur est survenue lors de la création des élements de la facture_achat n° " + fa_id +
                                            " du site distant n° "  + num_cli + " correspondant a la facture revendeur n° " + dr["fv_fac_num"].ToString() + " de la BD Habitat.\n" + ex.ToString();
                                        throw ex;
                                    }

                                    this.Ecrire_journal("- création elem achat => facture_achat n°: " + fa_id + ", elem art: " + elem_art);
                                }
                                else
                                {
                                    // The warning repeats the invoice number for each unmatched
                                    // line and adds the line label and the ra_ref joined by the
                                    // sales query.
                                    show_err_mess = true;
                                    err_mess_0 += "\nFacture revendeur n° " + dr["fv_fac_num"].ToString() + "\n- " + dr_elem_achat["v_libelle"].ToString() + "\nref: " + dr_elem_achat["ra_ref"].ToString() + "\n";
                                }
                            }
                            // An invoice with lines whose article is missing on the site adds its
                            // text to the warning list.
                            if(show_err_mess)
                            {
                                err_mess.Add(err_mess_0);
                                // Resets the text to the site label so the next invoice with
                                // unmatched lines starts its own entry.
                                err_mess_0 = "site client: " + drSiteDistant["ct_libelle"].ToString();
                                show_err_mess = false;
                            }

                            // Counts created invoices only. The same counter drives both the
                            // fa_enregistrement offset and the progress percentage, which is taken
                            // over all invoices read.
                            ligne_data_table++;
                            backgroundWorker1.ReportProgress(ligne_data_table * 100 / dt.Rows.Count, drSiteDistant["ct_libelle"].ToString());
                        }
                    }
                    // err_mess holds one entry per invoice with unmatched lines; the whole list is
                    // journalled at once and the user receives a single notice.
                    if(err_mess != null && err_mess.Count > 0)
                    {
                        Ecrire_journal_Suivi_article(err_mess);
                        string message = "Lors du transfert des factures revendeur du site client " + drSiteDistant["ct_libelle"].ToString()
                            + ", le programme a détecté que des articles de ce site n'existent pas dans la base de données.\n"
                            + "\nVous pouvez cliquer sur le bouton 'Ouvrir le journal de suivi des articles' pour consulter la liste des articles concernés.";
                        
                        //pour empêcher le abort de la Thread en tâche de fond
                        Task.Run(() =>
                        {
                            // The box is shown on a thread-pool task that is not awaited, so this
                            // method carries on and finishes without waiting for the user to press
                            // OK.
                            MessageBox.Show(message, "Transfert Habitat - ATTENTION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        });
                    }
                }
                else
                {
                    // When no invoice is read, the method returns without writing the end-of-step
                    // journal lines.
                    return;
                }

                this.Ecrire_journal("-------FIN Descente des factures revendeurs OK " + bd_habitat.ConnSql.ConnectionString + " ---------");
                this.Ecrire_journal("\n");
            }
            catch (Exception ex)
            {
                this.Ecrire_journal("----- Descente des factures du revendeur chez SF " + drSiteDistant["ct_libelle"].ToString() + " ---------");
                this.Ecrire_journal("\n");

                if (String.IsNullOrEmpty(this.statut_transfert))
                {
                    this.statut_transfert = "ERREUR descente des factures du revendeur chez SF " + drSiteDistant["ct_libelle"].ToString() + " - " + ex.ToString();
                }
                // Same error pattern as for the slips: the detailed inner message is kept when one
                // was set, otherwise a generic message is built.
                throw new Exception(this.statut_transfert);
            }
        }

        /// <summary>
        /// regarder si un article a été modifié en comparant les champs choisis avec les articles précédents le transfert
        /// </summary>
        /// <param name="dtArticlesAvantTrf">dt des articles avant le transfert</param>
        private bool IsArticleModifie(DataRow row, DataTable dtArticlesAvantTrf)
        {
            // Finds the snapshot row with the same jart_id and reports true if any of these fields
            // differs as text: label, purchase price, pa2_prix, retail price, capacity, unit or
            // packaging label. An article absent from the snapshot counts as modified. So does any
            // error, which is logged and stored in statut_transfert. Because values are compared
            // through ToString, DBNull and an empty string compare equal.
            try
            {
                var id = row["jart_id"].ToString();
                var libelle = row["jart_libelle"].ToString();
                var jart_puaht = row["jart_puaht"].ToString();
                var pa2_prix = row["pa2_prix"].ToString();
                var jart_puvttc = row["jart_puvttc"].ToString();
                var jart_capacite = row["jart_capacite"].ToString();
                var jart_unite = row["jart_unite"].ToString();
                var cond_libelle = row["cond_libelle"].ToString();
                var jart_tva = row["jart_tva"].ToString();
                foreach (DataRow drArtAvtTrf in dtArticlesAvantTrf.Rows)
                {
                    // Only the first snapshot row carrying this id is compared; the method returns
                    // at that row either way.
                    if (drArtAvtTrf["jart_id"].ToString() == id)
                    {
                        if (libelle == drArtAvtTrf["jart_libelle"].ToString()
                                        && jart_puaht == drArtAvtTrf["jart_puaht"].ToString()
                                        && jart_puvttc == drArtAvtTrf["jart_puvttc"].ToString()
                                        && jart_capacite == drArtAvtTrf["jart_capacite"].ToString()
                                        && jart_unite == drArtAvtTrf["jart_unite"].ToString()
                                        && cond_libelle == drArtAvtTrf["cond_libelle"].ToString()
                                        && pa2_prix == drArtAvtTrf["pa2_prix"].ToString())
                        {
                            return false;
                        }

                        return true;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Modification article");
                this.statut_transfert = ex.ToString();
                return true;
            }
        }

        /// <summary>
        /// Créer des références article dans la base de donnée du site client à transférer
        /// </summary>
        /// <param name="art_ID">ID de l'article</param>
        private void CreerRefsArticle(int art_ID, DataTable dtRefArt, ClassBD bd)
        {
            // Runs one insert per row of dtRefArt against the given database. An art_ID of -1,
            // which is the not-found value of GetArtIDFromRef, makes the method do nothing. A
            // reference already present anywhere in ref_article, under any article, is not
            // inserted because the WHERE clause then yields no row, but the journal line is
            // written anyway. Any failure is rethrown with statut_transfert as its message.
            try
            {
                if (art_ID == -1)
                    return;

                foreach (DataRow row in dtRefArt.Rows)
                {
                    var article_ref = row["ra_ref"].ToString();
                    // ra_id is one more than the article's highest ra_id, or 1 when the article
                    // has none, so article 42 holding ra_id 1 and 2 gets 3. art_ID is an int and
                    // is concatenated into the text, while the reference is passed as a parameter.
                    string cmd = "INSERT INTO ref_article (ra_art, ra_id, ra_ref) " +
                        "SELECT " + art_ID + ", " +
                        "(SELECT CASE WHEN MAX (ra_id) IS NULL THEN 0 ELSE MAX (ra_id) END + 1 FROM ref_article WHERE ra_art = " + art_ID + "), " +
                        "@ra_ref " +
                        "WHERE (SELECT COUNT (*) FROM ref_article WHERE ra_ref = @ra_ref) = 0";
                    bd.Cmd.CommandText = cmd;
                    bd.AjouterParam("@ra_ref", article_ref);
                    bd.Cmd.ExecuteNonQuery();
                    this.Ecrire_journal("- ref article : id art  " + art_ID + " ref : " + article_ref);
                }
            }
            catch (Exception ex)
            {
                this.statut_transfert = ex.ToString();
                throw new Exception(this.statut_transfert);
            }
        }

        /// <summary>
        /// Récupérer l'ID d'un article d'après ses références
        /// </summary>
        private int? GetArtIDFromRef(DataTable dtRefs, ClassBD bd)
        {
            // Returns the id of the article on bd that owns any of the given references, or -1
            // when none of them exists. An empty table or a query error is logged and gives null,
            // with statut_transfert set.
            string refs = "";
            try
            {
                if (dtRefs.Rows.Count == 0)
                {
                    this.statut_transfert = "Aucune référence n'est récupérée";
                    throw new Exception(this.statut_transfert);
                }
                

                string parametres = "";
                int index = 0;
                foreach (DataRow row in dtRefs.Rows)
                {
                    var article_ref = row["ra_ref"].ToString();
                    // refs serves only the error message. parametres lists one placeholder per
                    // row, so two rows give @ra_ref0,@ra_ref1.
                    refs = refs + "'" + article_ref +"',";
                    bd.AjouterParam("@ra_ref" + index, article_ref);
                    parametres = parametres + "@ra_ref" + index + ",";
                    index++;
                }
                // Removes the trailing comma; at least one row is present here because the empty
                // case has already thrown.
                refs = refs.Substring(0,refs.Length - 1);
                parametres = parametres.Substring(0, parametres.Length - 1);

                //récupération de l'id de l'article via les références récupérées    
                // MAX keeps the subquery to one value when several of the references exist.
                string cmd = "SELECT COALESCE((SELECT MAX(ra_art) FROM ref_article WHERE ra_ref in (" + parametres + ")), -1)";

                bd.Cmd.CommandText = cmd;
                // ExecuteScalar returns the COALESCE result, so no match yields -1 rather than
                // null, which CreerRefsArticle treats as nothing to do.
                return Convert.ToInt32(bd.Cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur("Une erreur est survenue lors de la récupération de l'ID d'un article dans la BD "
                    + "'" + bd.Catalog + "'" + " d'après les références suivantes: " + refs + ".\n\n" + ex.ToString(), "Récupération ID article via références");
                this.statut_transfert = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Récupérer les références d'un article d'après son ID
        /// </summary>
        private DataTable GetRefArticle(string art_id, ClassBD bd)
        {
            // Returns the ra_ref column of every ref_article row for art_id, which can be an empty
            // table. Errors are logged and rethrown with statut_transfert as the message.
            try
            {
                string cmd = "SELECT ra_ref FROM ref_article WHERE ra_art = @ra_art";
                DataTable dt = new DataTable();

                bd.Cmd.CommandText = cmd;
                bd.AjouterParam("@ra_art", art_id);
                bd.DataAdapter.SelectCommand = bd.Cmd;
                bd.DataAdapter.Fill(dt);

                return dt;
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur("Une erreur est survenue lors de la récupération des références dans la BD "
                    + "'" + bd.Catalog + "'" + " pour l'article ayant l'ID " + "'" + art_id + "'" + " dans cette même BD.\n\n" + ex.ToString(), "Récupération des références d'après un ID d'article");
                this.statut_transfert = ex.ToString();
                throw new Exception(this.statut_transfert);
            }

        }

        /// <summary>
        /// Récupérer le builder de string de connexion SQL
        /// </summary>
        private SqlConnectionStringBuilder GetSqlConnectionStringBuilder(DataRow drSiteDistant)
        {
            // Builds SQL Server connection settings from a site row: DataSource joins
            // ct_adresse_ip and ct_instance with a backslash, InitialCatalog is ct_catalogue, and
            // the login is a fixed SQL account. Errors are logged under the title Creation article
            // and rethrown.
            try
            {
                // chaine de connexion a la BD distante du site        
                var ip = drSiteDistant["ct_adresse_ip"].ToString();
                var instance = drSiteDistant["ct_instance"].ToString();
                var catalogue = drSiteDistant["ct_catalogue"].ToString();

                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
                {
                    InitialCatalog = catalogue,
                    DataSource = ip + @"\" + instance,
                    UserID = "clients",
                    Password = "<PASSWORD>"
                };

                return builder;
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Creation article");
                this.statut_transfert = ex.ToString();
                throw new Exception(this.statut_transfert);
            }
        }

        /// <summary>
        /// Récupérer le premier ID disponible dans la table article dans la BD du site client à transférer
        /// </summary>
        private int GetNewArtID(ClassBD bd)
        {
            // MAX(art_id)+1 is NULL on an empty table; that becomes an empty string through
            // Convert.ToString and gives 1. The id is not reserved, so the caller has to insert it
            // before asking for another.
            try
            {
                //Récupérer le nouvel ID
                string maxIDArt = "SELECT MAX(art_id) + 1 from article";

                bd.Cmd.CommandText = maxIDArt;
                string artID = Convert.ToString(bd.Cmd.ExecuteScalar());
                int ret;
                if (String.IsNullOrEmpty(artID))
                {
                    ret = 1;
                }
                else
                {
                    ret = Convert.ToInt32(artID);
                }

                return ret;
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur("Une erreur est survenue lors de la récupération du nouvel ID d'un article dans la BD "
                    + "'" + bd.Catalog + "'" + ".\n\n" + ex.ToString(), "Récupération d'un nouvel ID d'article");
                this.statut_transfert = ex.ToString();
                throw new Exception(this.statut_transfert);
            }
        }

        /// <summary>
        /// Récupérer le premier ID disponible dans la table bon_commande dans la BD du site client à transférer
        /// </summary>
        private int? GetNewBonCommandeID(ClassBD bd)
        {
            // Only ids below 10,000,000 are considered, so larger ids already in bon_commande do
            // not move the result. If the highest id in range is 9,999,999, the next one would be
            // 10,000,000, so the method returns null and statut_transfert explains why. An empty
            // range gives 1, and a query error is logged and also gives null.
            int max_bon_commande_id;
            try
            {
                // Limite haute des ID de bons de commande
                max_bon_commande_id = 10000000;

                //Récupérer le nouvel ID du bon de commande
                string maxIDBonCommande = "SELECT MAX(bc_id) + 1 FROM bon_commande WHERE bc_id < '" + max_bon_commande_id.ToString() + "'";
                bd.Cmd.CommandText = maxIDBonCommande;
                string bonCommID = Convert.ToString(bd.Cmd.ExecuteScalar());

                if (String.IsNullOrEmpty(bonCommID))
                {
                    bonCommID = "1";
                }

                if (Int32.TryParse(bonCommID, out var bc_id) && bc_id >= max_bon_commande_id)
                {
                    this.statut_transfert = "Erreur lors de la récupération d'un nouveau 'bc_ic' pour un bon de commande dans la BD "
                        + "'" + bd.Catalog + "'. Le bc_id récuperé est supérieur à " + max_bon_commande_id.ToString() + ".";
                    return null;
                }

                return Convert.ToInt32(bonCommID);
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur("Erreur lors de la récupération d'un nouveau 'bc_ic' pour un bon de commande dans la BD "
                    + "'" + bd.Catalog + "'.\n\n" + ex.ToString(), "Récupération d'un nouvel ID d'un bon de commande");
                this.statut_transfert = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Récupérer le premier ID disponible dans la table personne dans la BD du site client à transférer
        /// </summary>
        private int? GetNewPersID(ClassBD bd)
        {
            // Next pers_id as MAX+1, or 1 for an empty table. A query error is logged, stored in
            // statut_transfert and turned into null instead of an exception.
            try
            {
                //Récupérer le nouvel ID
                string maxIDPers = "SELECT MAX(pers_id) + 1 from personne";

                bd.Cmd.CommandText = maxIDPers;
                string persID = Convert.ToString(bd.Cmd.ExecuteScalar());

                if (String.IsNullOrEmpty(persID))
                {
                    persID = "1";
                }

                return Convert.ToInt32(persID);
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur("Une erreur est survenue lors de la récupération du nouvel ID pour une personne dans la BD "
                    + "'" + bd.Catalog + "'" + ".\n\n" + ex.ToString(), "Récupération d'un nouvel ID d'une personne");
                this.statut_transfert = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Récupérer le premier ID disponible dans une table 
        /// </summary>
        private int? GetNewID(ClassBD bd, string table, string champ, bool negatif = false)
        {
            // Table and column names are concatenated into the SQL text. With negatif, the result
            // is one below the column's minimum, so -5 gives -6; this is the mode used for
            // fa_enregistrement. Otherwise the result is one above the maximum. An empty table
            // gives 1, or -1 with negatif, and an error gives null after logging.
            try
            {
                //Récupérer le nouvel ID
                string maxID = "SELECT MAX(" + champ + ") + 1 from " + table;
                if (negatif)
                {
                    maxID = "SELECT MIN(" + champ + ") - 1 from " + table;
                }
                bd.Cmd.CommandText = maxID;
                string ID = Convert.ToString(bd.Cmd.ExecuteScalar());

                if (String.IsNullOrEmpty(ID))
                {
                    if (!negatif)
                    {
                        ID = "1";
                    }
                    else
                    {
                        ID = "-1";
                    }
                }

                return Convert.ToInt32(ID);
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Recup nouveau ID MAX dans la table '" + table + "'.");
                this.statut_transfert = ex.ToString();
                return null;
            }
        }
    }
}
