/*
 * Copies articles from the Habitat database to a client site database and refreshes the references
 * of articles already present there. GestionArticle takes one Habitat article and decides between
 * insertion and update by counting its references on the client site. It then makes sure the
 * family exists there, computes purchase and sale prices, and writes the article, its stock lines,
 * its article_vendable row and its sub-family links. CreerRefs walks the Habitat reference table,
 * either fully or from the journal since the last transfer, and hands each article's references to
 * CreerRefsArticle. Both methods share the form's statut_transfert field: a failure stores a
 * message there before throwing, and the outer catch reuses it so the caller sees the most
 * specific text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using BraleZo.BD;
using System.Linq;
using BraleZo.VerifUnSeulProc;

namespace Transfert_habitat
{
    public partial class Form1 : Form
    {
        #region ArticlesMAJ

        /// <summary>
        /// Applies one Habitat article row and its reference rows to the client site through
        /// bd_site_distant, reading extra data through bd_habitat. dtRefArt must hold at least one
        /// row; its first reference is the one used in journal lines, error messages and
        /// listeRefArticlesSansRemise. Every error ends as an Exception carrying statut_transfert.
        /// </summary>
        private void GestionArticle(DataRow drArticle, DataTable dtRefArt, ClassBD bd_habitat, ClassBD bd_site_distant)
        {
            try
            {
                Boolean Creation = true;

                string clause_in = "";
                int num_ref = 0;

                foreach (DataRow drRefArt in dtRefArt.Rows)
                {
                    string refArt_Ref = drRefArt["ra_ref"].ToString();

                    // Each reference gets its own numbered parameter, so for two references the
                    // list grows to "@ra_ref0,@ra_ref1," and the values travel as parameters
                    // rather than inside the SQL text.
                    clause_in += "@ra_ref" + num_ref + ",";
                    bd_site_distant.AjouterParam("@ra_ref" + num_ref, refArt_Ref);
                    num_ref++;
                }

                // No reference rows means an empty list. The "ERREUR." message is stored before
                // throwing, so the outer catch keeps it instead of its generic text.
                if (clause_in.Length <= 0)
                {
                    string chaine = "L'article " + drArticle["art_id"].ToString() + " du serveur Habitat semble ne pas avoir de références ou il est impossible de les récupérer. Le transfert est interrompu.";
                    statut_transfert = "ERREUR. " + chaine;
                    throw new Exception(statut_transfert);
                }
                else
                {
                    // Drops the trailing comma left by the loop, turning "@ra_ref0,@ra_ref1," into
                    // "@ra_ref0,@ra_ref1".
                    clause_in = clause_in.Substring(0, clause_in.Length - 1);
                }

                // The article counts as new on the client site only when none of its references
                // exist there; a match on any single reference switches to the update branch.
                string req_ref = "SELECT COUNT(*) FROM ref_article WHERE ra_ref in (" + clause_in + ")";
                bd_site_distant.Cmd.CommandText = req_ref;
                if (Convert.ToInt32(bd_site_distant.Cmd.ExecuteScalar()) <= 0)
                    Creation = true;
                else
                    Creation = false;

                // Ensures the article's family exists on the client site before the article row
                // that points to it is written.
                string req_fam = "SELECT COUNT(*) FROM famille WHERE fam_id = @fam_id";
                bd_site_distant.Cmd.CommandText = req_fam;
                bd_site_distant.AjouterParam("@fam_id", drArticle["art_famille"]);
                if (Convert.ToInt32(bd_site_distant.Cmd.ExecuteScalar()) <= 0)
                {
                    // The family row is read from Habitat and passed to AjoutModifFamille; if
                    // Habitat has no such family, nothing is copied and processing continues.
                    string req = "SELECT * FROM famille WHERE fam_id = @fam_id";
                    DataTable dtFamille = new DataTable();
                    try
                    {
                        bd_habitat.Cmd.CommandText = req;
                        bd_habitat.AjouterParam("@fam_id", drArticle["art_famille"]);
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        bd_habitat.DataAdapter.Fill(dtFamille);
                    }
                    catch (Exception ex)
                    {
                        statut_transfert = string.Format("Une erreur est survenue lors de la sélection de la famille '{0}' dans la BD Habitat.\n", drArticle["art_famille"]) + ex.ToString();
                        throw ex;
                    }
                    if (dtFamille != null && dtFamille.Rows.Count > 0)
                        AjoutModifFamille(dtFamille.Rows[0], bd_site_distant);
                }

                // art_pruht is read here only to be passed into RecupPrixRemiseHT below, whose
                // result replaces it.
                decimal prix_achat_brut_ht = Convert.ToDecimal(drArticle["art_puaht"]);
                decimal prix_achat_remise_ht = Convert.ToDecimal(drArticle["art_pruht"]);
                decimal prix_vente_ttc = Convert.ToDecimal(drArticle["art_puvttc"]);
                string refArt = dtRefArt.Rows[0]["ra_ref"].ToString();

                Boolean art_remise = false;

                // The chained assignment stores the one value returned by RecupPrixRemiseHT in
                // both purchase-price variables, so the gross and discounted purchase prices
                // written later are equal. art_remise comes back by ref and later decides whether
                // purchase prices are written at all.
                prix_achat_remise_ht = prix_achat_brut_ht = RecupPrixRemiseHT(drArticle["art_id"].ToString(), drArticle["asf_sous_fam"].ToString(), drArticle["art_famille"].ToString(), bd_habitat, prix_vente_ttc, prix_achat_remise_ht, drArticle["art_tva"].ToString(), refArt, ref art_remise, null);


                // An optional markup row changes the sale price. With mpvc_sur_prix "V" the markup
                // is applied to the current sale price TTC. With any other value it is applied to
                // the discounted purchase price HT, replacing the Habitat sale price.
                DataRow drMPVC = RecupMajorationPrixVenteClient(drArticle["art_id"].ToString(), drArticle["art_famille"].ToString(), bd_habitat);
                if (drMPVC != null)
                {
                    if (drMPVC["mpvc_sur_prix"].ToString() == "V")
                    {
                        // A non-empty percentage takes precedence over the unit amount. A
                        // percentage of zero or below leaves the price as it is, and the unit
                        // amount is not tried.
                        if (!string.IsNullOrEmpty(drMPVC["mpvc_pourc"].ToString()))
                        {
                            // Example: a sale price of 12.35 with mpvc_pourc 10 gives 12.35 × 1.10
                            // = 13.585, which rounds away from zero to 13.59.
                            decimal mp_pourc = Convert.ToDecimal(drMPVC["mpvc_pourc"]);
                            if (mp_pourc > 0)
                                prix_vente_ttc = Math.Round(prix_vente_ttc * (1 + (mp_pourc / 100)), 2, MidpointRounding.AwayFromZero);
                        }
                        else if (!string.IsNullOrEmpty(drMPVC["mpvc_unit"].ToString()))
                        {
                            // Fixed markup: the amount is added as is, with no rounding, so 20.00
                            // + 1.50 gives 21.50.
                            decimal mp_unit = Convert.ToDecimal(drMPVC["mpvc_unit"]);
                            prix_vente_ttc = prix_vente_ttc + mp_unit;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(drMPVC["mpvc_pourc"].ToString()))
                        {
                            // Same percentage rule, but the base is prix_achat_remise_ht: 8.00 HT
                            // with 25 gives 10.00, which becomes the sale price TTC.
                            decimal mp_pourc = Convert.ToDecimal(drMPVC["mpvc_pourc"]);
                            if (mp_pourc > 0)
                                prix_vente_ttc = Math.Round(prix_achat_remise_ht * (1 + (mp_pourc / 100)), 2, MidpointRounding.AwayFromZero);
                        }
                        else if (!string.IsNullOrEmpty(drMPVC["mpvc_unit"].ToString()))
                        {
                            // Unit markup over the purchase price: 8.00 + 3.00 gives a sale price
                            // of 11.00.
                            decimal mp_unit = Convert.ToDecimal(drMPVC["mpvc_unit"]);
                            prix_vente_ttc = prix_achat_remise_ht + mp_unit;
                        }
                    }
                }

                // Holds the client-site article id. It stays null on the early returns and is
                // otherwise set by GetNewArtID or GetArtIDFromRef. It is then reused for every
                // dependent row, including the sub-family links.
                int? art_auto = null;

                if (Creation)
                {
                    // A new article with art_remise false is not created at all. Its first
                    // reference is queued with "INSERT", and the method returns before the stock,
                    // article_vendable and sub-family steps.
                    if (!art_remise)
                    {
                        listeRefArticlesSansRemise.Add(new KeyValuePair<string, string>(refArt, "INSERT"));
                        return;
                    }

                    // A null id from GetNewArtID ends the method quietly, without setting
                    // statut_transfert or throwing.
                    art_auto = GetNewArtID(bd_site_distant);
                    if (!art_auto.HasValue)
                        return;

                    // Columns that Habitat does not supply get fixed values: 'N' for the
                    // management and stock-valuation codes, a blank type, zero for art_util and
                    // DBNull for the rest. art_fournisseur is the form's
                    // numero_fournisseur_habitat, and art_date_creation is the local time of the
                    // insert.
                    string req_article = "INSERT INTO article (art_id," +
                        "art_libelle," +
                        "art_famille," +
                        "art_conditionnement," +
                        "art_capacite," +
                        "art_unite," +
                        "art_rayon," +
                        "art_puaht," +
                        "art_pruht," +
                        "art_puvttc," +
                        "art_tva," +
                        "art_code_gestion," +
                        "art_valorisation_stock," +
                        "art_stock_min," +
                        "art_unite_commande," +
                        "art_date_creation," +
                        "art_util," +
                        "art_edition," +
                        "art_actif," +
                        "art_controler," +
                        "art_majoration," +
                        "art_promo," +
                        "art_type," +
                        "art_fournisseur," +
                        "art_coeff_port," +
                        "art_valeur_stk," +
                        "art_ecotaxe) " +
                        "values (@art_id, @art_libelle, @art_famille, @art_conditionnement, @art_capacite, @art_unite, @art_rayon, @art_puaht, @art_pruht, @art_puvttc, @art_tva, @art_code_gestion, " +
                        "@art_valorisation_stock, @art_stock_min, @art_unite_commande, @art_date_creation, @art_util, @art_edition, @art_actif, @art_controler, @art_majoration, @art_promo, @art_type, " +
                        "@art_fournisseur, @art_coeff_port, @art_valeur_stk, @art_ecotaxe)";

                    bd_site_distant.Cmd.CommandText = req_article;

                    bd_site_distant.AjouterParam("@art_id", art_auto);
                    bd_site_distant.AjouterParam("@art_libelle", drArticle["art_libelle"]);
                    bd_site_distant.AjouterParam("@art_famille", drArticle["art_famille"]);
                    bd_site_distant.AjouterParam("@art_conditionnement", DBNull.Value);
                    bd_site_distant.AjouterParam("@art_capacite", drArticle["art_capacite"]);
                    bd_site_distant.AjouterParam("@art_unite", drArticle["art_unite"]);
                    bd_site_distant.AjouterParam("@art_rayon", drArticle["art_rayon"]);
                    bd_site_distant.AjouterParam("@art_puaht", prix_achat_brut_ht);
                    bd_site_distant.AjouterParam("@art_pruht", prix_achat_remise_ht);
                    bd_site_distant.AjouterParam("@art_puvttc", prix_vente_ttc);
                    bd_site_distant.AjouterParam("@art_tva", drArticle["art_tva"]);
                    bd_site_distant.AjouterParam("@art_code_gestion", 'N');
                    bd_site_distant.AjouterParam("@art_valorisation_stock", 'N');
                    bd_site_distant.AjouterParam("@art_stock_min", DBNull.Value);
                    bd_site_distant.AjouterParam("@art_unite_commande", DBNull.Value);
                    bd_site_distant.AjouterParam("@art_date_creation", DateTime.Now);
                    bd_site_distant.AjouterParam("@art_util", 0);
                    bd_site_distant.AjouterParam("@art_edition", drArticle["art_edition"]);
                    bd_site_distant.AjouterParam("@art_actif", drArticle["art_actif"]);
                    bd_site_distant.AjouterParam("@art_controler", drArticle["art_controler"]);
                    bd_site_distant.AjouterParam("@art_majoration", DBNull.Value);
                    bd_site_distant.AjouterParam("@art_promo", DBNull.Value);
                    bd_site_distant.AjouterParam("@art_type", ' ');
                    bd_site_distant.AjouterParam("@art_fournisseur", numero_fournisseur_habitat);
                    bd_site_distant.AjouterParam("@art_coeff_port", drArticle["art_coeff_port"]);
                    bd_site_distant.AjouterParam("@art_valeur_stk", DBNull.Value);
                    bd_site_distant.AjouterParam("@art_ecotaxe", drArticle["art_ecotaxe"]);

                    try
                    {
                        bd_site_distant.Cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        statut_transfert = string.Format("Une erreur est survenue lors de la création vers le site client n° {0} de l'article Habitat ayant la référence '{1}'.\n", num_cli, dtRefArt.Rows[0]["ra_ref"]) + ex.ToString();
                        throw ex;
                    }
                    // The journal line is written only after the insert succeeded.
                    Ecrire_journal("- creation article => id: " + art_auto + ", libelle: " + drArticle["art_libelle"].ToString() + ", famille: " + drArticle["art_famille"].ToString());

                    // All reference rows in dtRefArt are attached to the id just inserted.
                    CreerRefsArticle(art_auto.Value, dtRefArt, bd_site_distant);

                    // Every stock already defined on the client site gets a stock_article line for
                    // the new article, with quantity 0.
                    string req_select_stk = "SELECT stk_id from stock";
                    DataTable dtStock = new DataTable();
                    bd_site_distant.Cmd.CommandText = req_select_stk;
                    bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                    bd_site_distant.DataAdapter.Fill(dtStock);
                    // With no stock defined yet, a first stock with id 1 is created and the
                    // article is placed in it; stk_id 1 is hard-coded in both inserts.
                    if (dtStock == null || dtStock.Rows.Count <= 0)
                    {
                        string req_stk = "INSERT INTO stock (stk_id,stk_libelle,stk_ordre) " +
                                         "values (@stk_id, @stk_libelle, @stk_ordre)";

                        bd_site_distant.Cmd.CommandText = req_stk;

                        bd_site_distant.AjouterParam("@stk_id", 1);
                        bd_site_distant.AjouterParam("@stk_libelle", "stock");
                        bd_site_distant.AjouterParam("@stk_ordre", DBNull.Value);

                        try
                        {
                            bd_site_distant.Cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = "Une erreur est survenue lors de la création vers le site client n° " + num_cli + " du stock'.\n" + ex.ToString();
                            throw ex;
                        }
                        Ecrire_journal("- creation du premierstock: " + drArticle["art_libelle"] + ",id: " + art_auto);


                        string req_stk_art = "INSERT INTO stock_article (sa_stock,sa_art,sa_ref,sa_qte,sa_date_control,sa_dernier_mvt,sa_mini) " +
                                            "values (@sa_stock, @sa_art, @sa_ref, @sa_qte, @sa_date_control, @sa_dernier_mvt, @sa_mini)";

                        bd_site_distant.Cmd.CommandText = req_stk_art;

                        bd_site_distant.AjouterParam("@sa_stock", 1);
                        bd_site_distant.AjouterParam("@sa_art", art_auto);
                        bd_site_distant.AjouterParam("@sa_ref", DBNull.Value);
                        bd_site_distant.AjouterParam("@sa_qte", 0);
                        bd_site_distant.AjouterParam("@sa_date_control", DBNull.Value);
                        bd_site_distant.AjouterParam("@sa_dernier_mvt", DBNull.Value);
                        bd_site_distant.AjouterParam("@sa_mini", DBNull.Value);

                        try
                        {
                            bd_site_distant.Cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la création vers le site client n° {0} du stock_article pour l'article Habitat ayant la référence '{1}' dans le premier stock (sa_stock à 1).\n", num_cli, dtRefArt.Rows[0]["ra_ref"]) + ex.ToString();
                            throw ex;
                        }
                        Ecrire_journal("- creation stock article: " + drArticle["art_libelle"] + ",id: " + art_auto);
                    }
                    else
                    {
                        // One insert per stock row: three stocks on the client site give three
                        // stock_article rows for this article.
                        for (int i = 0; i < dtStock.Rows.Count; i++)
                        {
                            DataRow drStock = dtStock.Rows[i];

                            string req_stk_art = "INSERT INTO stock_article (sa_stock,sa_art,sa_ref,sa_qte,sa_date_control,sa_dernier_mvt,sa_mini) " +
                                            "values (@sa_stock, @sa_art, @sa_ref, @sa_qte, @sa_date_control, @sa_dernier_mvt, @sa_mini)";

                            bd_site_distant.Cmd.CommandText = req_stk_art;

                            bd_site_distant.AjouterParam("@sa_stock", drStock["stk_id"]);
                            bd_site_distant.AjouterParam("@sa_art", art_auto);
                            bd_site_distant.AjouterParam("@sa_ref", DBNull.Value);
                            bd_site_distant.AjouterParam("@sa_qte", 0);
                            bd_site_distant.AjouterParam("@sa_date_control", DBNull.Value);
                            bd_site_distant.AjouterParam("@sa_dernier_mvt", DBNull.Value);
                            bd_site_distant.AjouterParam("@sa_mini", DBNull.Value);

                            try
                            {
                                bd_site_distant.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = string.Format("Une erreur est survenue lors de la création vers le site client n° {0} du stock_article pour l'article Habitat ayant la référence '{1}' ", num_cli, dtRefArt.Rows[0]["ra_ref"]) + string.Format("dans le stock ayant l'ID à {0}.\n", drStock["stk_id"]) + ex.ToString();
                                throw ex;
                            }
                            Ecrire_journal("- creation stock article: " + drArticle["art_libelle"] + ",id: " + art_auto);
                        }
                    }

                    // article_vendable is copied only if Habitat has a row for the Habitat article
                    // id. Only the first row's av_tva_fix is used, as text, and the new row points
                    // at the client-site id.
                    string req_select_vendable = "SELECT * from article_vendable where av_article = @av_article";
                    DataTable dtVendable = new DataTable();
                    bd_habitat.Cmd.CommandText = req_select_vendable;
                    bd_habitat.AjouterParam("@av_article", drArticle["art_id"]);
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(dtVendable);
                    if (dtVendable != null && dtVendable.Rows.Count > 0)
                    {
                        string req_avendable = "INSERT INTO article_vendable (av_article,av_tva_fix) " +
                                         "values (@av_article, @av_tva_fix)";

                        bd_site_distant.Cmd.CommandText = req_avendable;

                        bd_site_distant.AjouterParam("@av_article", art_auto);
                        bd_site_distant.AjouterParam("@av_tva_fix", dtVendable.Rows[0]["av_tva_fix"].ToString());

                        try
                        {
                            bd_site_distant.Cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la création vers le site client n° {0} de la ligne article_vendable pour l'article Habitat ayant la référence '{1}'.\n", num_cli, dtRefArt.Rows[0]["ra_ref"]) + ex.ToString();
                            throw ex;
                        }
                        Ecrire_journal("- creation de la ligne article_vendable: " + drArticle["art_libelle"] + ", id: " + art_auto);
                    }
                }
                else
                {
                    // The update branch re-reads the references from Habitat by article id rather
                    // than using dtRefArt, then resolves the client-site id from them. A null id
                    // ends in the ERREUR exception below.
                    string art_id = CheckNull(drArticle["art_id"].ToString());
                    DataTable dtRefArticle = GetRefArticle(art_id, bd_habitat);

                    art_auto = GetArtIDFromRef(dtRefArticle, bd_site_distant);
                    if (art_auto.HasValue)
                    {
                        // References are pushed for the found id before the article row is
                        // updated.
                        CreerRefsArticle(art_auto.Value, dtRefArticle, bd_site_distant);

                        string req_article = "UPDATE article SET art_libelle = @art_libelle, art_puaht = @art_puaht, art_pruht = @art_pruht, art_puvttc = @art_puvttc, art_tva = @art_tva, art_famille = @art_famille, art_fournisseur = @art_fournisseur WHERE art_id = @art_id";

                        // Without art_remise, the reference is queued with "UPDATE". The shorter
                        // statement leaves art_puaht and art_pruht unchanged on the client site,
                        // while label, sale price, VAT, family and supplier are still updated.
                        if (!art_remise)
                        {
                            listeRefArticlesSansRemise.Add(new KeyValuePair<string, string>(refArt, "UPDATE"));
                            req_article = "UPDATE article SET art_libelle = @art_libelle, art_puvttc = @art_puvttc, art_tva = @art_tva, art_famille = @art_famille, art_fournisseur = @art_fournisseur WHERE art_id = @art_id";
                        }
                        bd_site_distant.Cmd.CommandText = req_article;

                        bd_site_distant.AjouterParam("@art_libelle", drArticle["art_libelle"]);
                        bd_site_distant.AjouterParam("@art_puvttc", prix_vente_ttc);
                        bd_site_distant.AjouterParam("@art_tva", drArticle["art_tva"]);
                        bd_site_distant.AjouterParam("@art_famille", drArticle["art_famille"]);
                        bd_site_distant.AjouterParam("@art_fournisseur", numero_fournisseur_habitat);
                        bd_site_distant.AjouterParam("@art_id", art_auto);

                        // The purchase-price parameters are added only for the statement that
                        // names them.
                        if (art_remise)
                        {
                            bd_site_distant.AjouterParam("@art_puaht", prix_achat_brut_ht);
                            bd_site_distant.AjouterParam("@art_pruht", prix_achat_remise_ht);
                        }

                        try
                        {
                            bd_site_distant.Cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la mise à jour vers le site client n° {0} de l'article Habitat ayant la référence '{1}'.\n", num_cli, dtRefArt.Rows[0]["ra_ref"]) + ex.ToString();
                            throw ex;
                        }
                        Ecrire_journal("- update : " + drArticle["art_libelle"] + " id " + art_auto);

                        string req_select_vendable = "SELECT * from article_vendable where av_article = @av_article";
                        DataTable dtVendable = new DataTable();
                        bd_habitat.Cmd.CommandText = req_select_vendable;
                        bd_habitat.AjouterParam("@av_article", drArticle["art_id"]);
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        bd_habitat.DataAdapter.Fill(dtVendable);

                        if (dtVendable != null && dtVendable.Rows.Count > 0)
                        {
                            // Upsert of article_vendable: the count decides between insert and
                            // update. art_auto holds an int here, so formatting it into the SQL
                            // text yields just its digits.
                            string req_select = string.Format("SELECT COUNT(*) FROM article_vendable WHERE av_article = {0}", art_auto);

                            bd_site_distant.Cmd.CommandText = req_select;

                            if (Convert.ToInt32(bd_site_distant.Cmd.ExecuteScalar()) <= 0)
                            {
                                string req_avendable = "INSERT INTO article_vendable (av_article,av_tva_fix) " +
                                                       "values (@av_article, @av_tva_fix)";

                                bd_site_distant.Cmd.CommandText = req_avendable;

                                bd_site_distant.AjouterParam("@av_article", art_auto);
                                bd_site_distant.AjouterParam("@av_tva_fix", dtVendable.Rows[0]["av_tva_fix"].ToString());

                                try
                                {
                                    bd_site_distant.Cmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    statut_transfert = string.Format("Une erreur est survenue lors de la création vers le site client n° {0} de la ligne article_vendable pour l'article Habitat ayant la référence '{1}'.\n", num_cli, dtRefArt.Rows[0]["ra_ref"]) + ex.ToString();
                                    throw ex;
                                }
                                Ecrire_journal("- creation de la ligne article_vendable: " + drArticle["art_libelle"] + ", id: " + art_auto);
                            }
                            else
                            {
                                // Existing row: only av_tva_fix is refreshed, from the first
                                // Habitat row.
                                string req_avendable = "UPDATE article_vendable SET av_tva_fix = @av_tva_fix WHERE av_article = @av_article";

                                bd_site_distant.Cmd.CommandText = req_avendable;

                                bd_site_distant.AjouterParam("@av_tva_fix", dtVendable.Rows[0]["av_tva_fix"].ToString());
                                bd_site_distant.AjouterParam("@av_article", art_auto);

                                try
                                {
                                    bd_site_distant.Cmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    statut_transfert = string.Format("Une erreur est survenue lors de la mise à jour vers le site client n° {0} de la ligne article_vendable pour l'article Habitat ayant la référence '{1}'.\n", num_cli, dtRefArt.Rows[0]["ra_ref"]) + ex.ToString();
                                    throw ex;
                                }
                                Ecrire_journal("- mise à jour de la ligne article_vendable: " + drArticle["art_libelle"] + ", id: " + art_auto);
                            }
                        }
                    }
                    else
                    {
                        // Reached when GetArtIDFromRef returns null even though the count at the
                        // start found a matching reference. The message names the first reference
                        // from dtRefArt.
                        statut_transfert = "ERREUR. " + string.Format("Impossible de retrouver l'ID de l'article Habitat ayant la référence '{0}' ", dtRefArt.Rows[0]["ra_ref"]) +
                                           "dans le site client n° " + num_cli + " lors de la mise à jour des articles.";
                        throw new Exception(statut_transfert);
                    }
                }

                // Runs for both created and updated articles. The client-site links are replaced
                // as a whole: all rows for art_auto are deleted, then one row is inserted per
                // Habitat sub-family. When Habitat has none, the client-site links are left as
                // they are.
                string req_asf = "SELECT * from article_sous_famille WHERE asf_art = @asf_art";
                DataTable dtArtSF = new DataTable();
                    try
                    {
                        bd_habitat.Cmd.CommandText = req_asf;
                        bd_habitat.AjouterParam("@asf_art", drArticle["art_id"]);
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        bd_habitat.DataAdapter.Fill(dtArtSF);
                    }
                    catch (Exception ex)
                    {
                        statut_transfert = string.Format("Une erreur est survenue lors de récupération de la ligne article_sous_famille dans la BD Habitat pour l'article ayant la référence '{0}' ", dtRefArt.Rows[0]["ra_ref"]) + "pour le site client n° " + num_cli + ".\n" + ex.ToString();
                        throw ex;
                    }

                    if (dtArtSF != null && dtArtSF.Rows.Count > 0)
                    {
                        // The delete has no inner catch. A failure goes straight to the outer
                        // catch, which uses its generic text only when statut_transfert is empty.
                        bd_site_distant.Cmd.CommandText = "delete FROM article_sous_famille WHERE asf_art = @asf_art";
                        bd_site_distant.AjouterParam("@asf_art", art_auto);
                        bd_site_distant.Cmd.ExecuteNonQuery();

                        foreach (DataRow drArtSf in dtArtSF.Rows)
                        {
                            string req_art_ref = "INSERT INTO article_sous_famille (asf_art,asf_sous_fam) " +
                                   "values (@asf_art, @asf_sous_fam)";

                            bd_site_distant.Cmd.CommandText = req_art_ref;

                            bd_site_distant.AjouterParam("@asf_art", art_auto);
                            bd_site_distant.AjouterParam("@asf_sous_fam", drArtSf["asf_sous_fam"]);

                            try
                            {
                                bd_site_distant.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = string.Format("Une erreur est survenue lors de la création de la ligne article_sous_famille de l'article Habitat ayant la référence '{0}' ", dtRefArt.Rows[0]["ra_ref"]) + "dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                                throw ex;
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                // statut_transfert keeps the specific message set above; the generic text with the
                // method name is used only when none was set. The caught exception is kept as
                // InnerException.
                if (string.IsNullOrEmpty(statut_transfert))
                    statut_transfert = "GestionArticle:\n\n" + ex.ToString();
                throw new Exception(statut_transfert, ex);
            }
        }

        /// <summary>
        /// This pushes reference changes to every product already present on the client site. A
        /// product whose references match nothing there (-1) is passed over by CreerRefsArticle;
        /// a failed lookup (null) aborts the whole run.
        /// </summary>
        private void CreerRefs(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            try
            {
                // With a date of last transfer, only articles whose references appear in the
                // j_ref_article journal after that date are read; without one, every row of
                // ref_article is read. The date goes into the SQL text in yyyyMMdd HH:mm:ss form.
                string req = "";
                if (DernierTransfert_site_distant != null)
                    req = "SELECT jra_art FROM j_ref_article WHERE j_date > '" + DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss") + "' ";
                else
                    req = "SELECT ra_art FROM ref_article";

                DataTable dtRefArt = new DataTable();
                try
                {
                    // Reads from Habitat through the form's bd_habitat field, not through a
                    // parameter.
                    bd_habitat.Cmd.CommandText = req;
                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                    bd_habitat.DataAdapter.Fill(dtRefArt);
                }
                catch (Exception ex)
                {
                    statut_transfert = "Une erreur est survenue lors de la récupération des IDs des articles dans la table des références dans la BD Habitat.\n" + ex.ToString();
                    throw ex;
                }

                int ProgressBarVal = 0;

                // The list is not made distinct. An article with three reference rows, or three
                // journal rows, is looked up and pushed three times.
                foreach (DataRow drRefArt in dtRefArt.Rows)
                {
                    ProgressBarVal++;

                    // The id column depends on which query ran above, so the same test on
                    // DernierTransfert_site_distant is repeated here.
                    string art_id = "";
                    if (DernierTransfert_site_distant != null)
                        art_id = drRefArt["jra_art"].ToString();
                    else
                        art_id = drRefArt["ra_art"].ToString();

                    string reqRefsArticle = "SELECT * FROM ref_article WHERE ra_art = @ra_art ";
                    DataTable dtRefsArticle = new DataTable();
                    try
                    {
                        bd_habitat.Cmd.CommandText = reqRefsArticle;
                        bd_habitat.AjouterParam("@ra_art", art_id);
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        bd_habitat.DataAdapter.Fill(dtRefsArticle);
                    }
                    catch (Exception ex)
                    {
                        statut_transfert = "Une erreur est survenue lors de la récupération des références de l'article Habitat ayant l'ID '" + art_id + "' dans la BD Habitat.\n" + ex.ToString();
                        throw ex;
                    }
                    // An article id with no reference left in Habitat stops the whole run with
                    // this message.
                    if (dtRefsArticle == null || dtRefsArticle.Rows.Count <= 0)
                    {
                        statut_transfert = "Aucune référence n'a été trouvée pour l'article Habitat ayant l'ID '" + art_id + "' dans la BD Habitat.";
                        throw new Exception(statut_transfert);
                    }

                    int? article_auto = GetArtIDFromRef(dtRefsArticle, bd_site_distant);
                    if (article_auto.HasValue)
                    {
                        CreerRefsArticle(article_auto.Value, dtRefsArticle, bd_site_distant);
                    }
                    else
                    {
                        statut_transfert = "ERREUR. " + string.Format("Impossible de récupérer l'ID de l'article Habitat ayant la référence '{0}' ", dtRefsArticle.Rows[0]["ra_ref"]) + "dans la societe fille n° " + num_cli + " lors de la mise à jour des articles.";
                        throw new Exception(statut_transfert);
                    }

                    // Progress is an integer percentage of rows done. The counter is incremented
                    // before the work, so after 3 of 8 rows the report is 3 × 100 / 8 = 37. The
                    // site label ct_libelle is passed along as user state.
                    backgroundWorker1.ReportProgress((ProgressBarVal * 100 / dtRefArt.Rows.Count), drSiteDistant["ct_libelle"].ToString());
                }
            }
            catch (Exception ex)
            {
                if (string.IsNullOrEmpty(statut_transfert))
                    statut_transfert = "CreerRefs:\n\n" + ex.ToString();
                throw new Exception(statut_transfert, ex);
            }
        }

        #endregion

    }
}
