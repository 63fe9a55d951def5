using BraleZo.BD;
using System;
using System.Data;
using BraleZo.VerifUnSeulProc;
using System.IO;
using System.Configuration;
using System.Data.SqlClient;
using System.Security.Cryptography;
using BraleZo.RecupErreur;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Drawing;

namespace Transfert_habitat
{
    public partial class Form1 : Form
    {
        //fonction permettant de récupérer l'id correspondant d'un article d'une base de donnée à une autre
        //méthode à l'aide de la référence constructeur pour faire la correspondance entre les articles
        //on part du principe que les articles ont la même ref constructeur dans les 2 bases
        //pour les clients qui n'ont pas d'article habitat en communs ou de systèmes d'intégration par edi ainsi que la remonté commande
        private int? CorrespondanceArtID(string ra_article, ClassBD bd_article_a_trouver, ClassBD bd_site_avec_article)
        {
            string requete;
            string ra_art;
            string ra_ref = "";
            try
            {
                ra_ref = "";
                ra_art = "";

                // This finds the manufacturer reference of the article on the site that holds it.
                // The same reference is then looked up in the other database.
                requete = @"SELECT ra_ref from ref_article WHERE ra_art = @ra_art";
                bd_site_avec_article.Cmd.CommandText = requete;
                bd_site_avec_article.AjouterParam("@ra_art", ra_article);
                // ExecuteScalar gives null when nothing is found, and Convert.ToString turns null
                // or DBNull into an empty string. An unknown article therefore has no match.
                ra_ref = Convert.ToString(bd_site_avec_article.Cmd.ExecuteScalar());
                if (string.IsNullOrEmpty(ra_ref))
                {
                    return null;
                }

                requete = @"SELECT ra_art from ref_article WHERE ra_ref = @ra_ref";
                bd_article_a_trouver.Cmd.CommandText = requete;
                bd_article_a_trouver.AjouterParam("@ra_ref", ra_ref);
                // With several articles sharing the reference, ExecuteScalar keeps only the first
                // column of the first row the server returns.
                ra_art = Convert.ToString(bd_article_a_trouver.Cmd.ExecuteScalar());

                // Null means either no match or an error in the catch below. Callers cannot tell
                // the two apart from the return value.
                if (string.IsNullOrEmpty(ra_art))
                {
                    return null;
                }

                return Convert.ToInt32(ra_art);
            }
            catch (Exception ex)
            {
                ClassErreur.Erreur("Une erreur est survenue lors de la récupération de l'ID correspondant à l'article '" + ra_article + "' de la BD '" + bd_site_avec_article.Catalog + "' dans la BD '" + bd_article_a_trouver.Catalog + "'.\n\n" + ex.ToString(), "Récupération de l'ID de l'article correspondant");
                statut_transfert = ex.ToString();
                return null;
            }
        }
        //méthode pour récupérer le prochain fa_id d'une facture_achat
        //ne tient pas compte de la série de facture pour le fa_id
        ///!\ normalement il n'y a qu'une seul série de facture de toute façon ///!\ 
        private int GetFactureAchatID(ClassBD bd)
        {
            try
            {
                // On an empty table MAX gives NULL, and NULL + 1 stays NULL. This becomes an empty
                // string and the method starts numbering at 1. For example, a highest fa_id of 41
                // returns 42.
                string requete = @"SELECT MAX(fa_id) + 1 from facture_achat ";
                bd.Cmd.CommandText = requete;
                string fa_id_new = Convert.ToString(bd.Cmd.ExecuteScalar());
                if(string.IsNullOrEmpty(fa_id_new))
                {
                    return 1;
                }
                return Convert.ToInt32(fa_id_new);
            }
            catch (Exception ex)
            {
                ClassErreur.Erreur(ex.ToString(), "Recupération nouveau fa_id d'une facture_achat");
                statut_transfert = ex.ToString();
                throw new Exception(statut_transfert);
            }
        }
        private string CheckNull(string val)
        {
            try
            {
                // Null or empty becomes the text NULL, not a null reference. Any other value,
                // including whitespace, comes back unchanged.
                if (val == "" || val == null)
                {
                    val = "NULL";
                }
                return val;
            }
            catch (Exception ex)
            {
                ClassErreur.Erreur(ex.ToString(), "CheckNull");
                statut_transfert = ex.ToString();
                throw new Exception(statut_transfert);
            }
        }

        private string FormatDecimal(string val)
        {
            try
            {
                // This turns a comma decimal separator into a point, for example "12,50" into
                // "12.50". A null value throws, and the exception is rethrown below with its
                // details in statut_transfert.
                return val.Replace(',', '.');
            }
            catch (Exception ex)
            {
                statut_transfert = ex.ToString();
                throw new Exception(statut_transfert);
            }
        }
        private bool Tous_elems_fournisseur_different_de_habitat(ClassBD bd, string bon_commande)
        {
            try
            {
                string requete = "SELECT ebc.*, article.art_fournisseur FROM elem_bon_commande ebc JOIN article ON ebc.ebc_art = article.art_id WHERE ebc.ebc_bc = @bc";

                DataTable dt = new DataTable();
                try
                {
                    bd.Cmd.CommandText = requete;
                    bd.AjouterParam("@bc", bon_commande);
                    bd.DataAdapter.SelectCommand = bd.Cmd;
                    bd.DataAdapter.Fill(dt);
                }
                catch (Exception ex)
                {
                    statut_transfert = "Une erreur est survenue lors de la récupération des elems bons de commande du site client ayant l'ID '" + bon_commande + "' dans la BD du site client n° " + num_cli + ".\n" + ex.ToString();
                    throw ex;
                }


                //si on a des articles habitat dans la commande on renvoi faux
                if (dt != null && dt.Rows.Count > 0)
                {
                    // True only if the order has at least one line and no line's article has
                    // the Habitat supplier. A null supplier counts as different. An empty order
                    // returns false. Lines whose article is missing from the article table are
                    // dropped by the JOIN.
                    return dt.AsEnumerable().All(r => r.Field<int?>("art_fournisseur") != numero_fournisseur_habitat);
                }
                return false;
            }
            catch (Exception ex)
            {
                statut_transfert = ex.ToString();
                throw new Exception(statut_transfert);
            }
        }

        //récupération des majorations de prix de vente client
        //la recherche des majorations est complète, cela comprend les majorations sur un article, et les familles
        private DataRow RecupMajorationPrixVenteClient(string article_id, string famille_client, ClassBD bd)
        {
            List<DataRow> mpvc = new List<DataRow>();

            try
            {
                string requete = @"SELECT * FROM majo_prix_vente_client WHERE mpvc_cli = @cli";
                DataTable dt_mpvc = new DataTable();

                bd.Cmd.CommandText = requete;
                bd.AjouterParam("@cli", num_cli);
                bd.DataAdapter.SelectCommand = bd.Cmd;
                bd.DataAdapter.Fill(dt_mpvc);
                if (dt_mpvc.Rows == null || (dt_mpvc.Rows.Count <= 0))
                {
                    return null;
                }
                List<DataRow> lignes_resultat = dt_mpvc.AsEnumerable().ToList();

                // Duplicate warnings appear only on the first call after the flag is set. The flag
                // is cleared just below, so later articles in the same run don't repeat the
                // pop-ups.
                if (afficher_message_plusieurs_majorations == true)
                {
                    //regarde si il y a plusieurs majorations pour la même famille
                    List<short?> mpvc_fam = lignes_resultat.Select(dr => dr.Field<short?>("mpvc_fam")).Where(mpvcFam => mpvcFam != null)
                        .GroupBy(mpvcFam => mpvcFam).Where(g => g.Count() > 1).Select(g => g.Key).ToList();

                    if (mpvc_fam.Any())
                    {
                        // ouvrir un messagebox pour chaque message différent
                        foreach (short? fam_id in mpvc_fam)
                        {
                            string message = $"Plusieurs majorations du prix de vente client ont été trouvées dans la BD Habitat pour la famille ayant l'ID '{fam_id}'. Le programme se charge de choisir les majorations "
                            + "en fonction des articles.\n\nMerci de vérifier le paramétrage des majorations afin d'éviter des erreurs sur le prix de vente.";
                            //affiche un messagebox mais ne bloque pas le programme
                            Task.Run(() =>
                            {
                                MessageBox.Show(message, "ATTENTION",
                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            });
                        }
                    }

                    //regarde si il y a plusieurs majorations pour le même article
                    List<int?> mpvc_art = lignes_resultat.Select(dr => dr.Field<int?>("mpvc_art")).Where(mpvcArt => mpvcArt != null)
                        .GroupBy(mpvcArt => mpvcArt).Where(g => g.Count() > 1).Select(g => g.Key).ToList();

                    if (mpvc_art.Any())
                    {
                        // ouvrir un messagebox pour chaque message différent
                        foreach (int? art_id in mpvc_art)
                        {
                            string message = $"Plusieurs majorations du prix de vente client ont été trouvées dans la BD Habitat pour l'article Habitat ayant l'ID '{art_id}'. Le programme se charge de choisir les majorations "
                            + "en fonction des articles.\n\nMerci de vérifier le paramétrage des majorations afin d'éviter des erreurs sur le prix de vente.";
                            //affiche un messagebox mais ne bloque pas le programme
                            Task.Run(() =>
                            {
                                MessageBox.Show(message, "Transfert Habitat - ATTENTION",
                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            });
                        }
                    }
                }


                // The flag is cleared even when no duplicate was found, so the check happens once
                // per setting of the flag.
                afficher_message_plusieurs_majorations = false;
                for (int i = 0; i < lignes_resultat.Count(); i++)
                {
                    DataRow ligne = lignes_resultat.ElementAt(i);
                    string rc_debut = ligne["mpvc_debut"].ToString();
                    string rc_fin = ligne["mpvc_fin"].ToString();

                    // Text that doesn't parse as a date is treated the same as an empty date.
                    // Parsing follows the current culture.
                    bool debut_ok = DateTime.TryParse(rc_debut, out DateTime dateDebut);
                    bool fin_ok = DateTime.TryParse(rc_fin, out DateTime dateFin);

                    //on récupère les lignes si la date de début de validité est inférieur à la date du jour
                    //et si la date de fin est sup à la date du jour
                    //si dates nulles ou nulle pour fin de validité on prend tout de même la ligne
                    bool check_date = (debut_ok && fin_ok && dateDebut <= DateTime.Now && dateFin >= DateTime.Now) ||
                                      (!debut_ok && fin_ok && dateFin >= DateTime.Now) ||
                                      ((debut_ok || fin_ok) && (debut_ok && !fin_ok && dateDebut <= DateTime.Now)) ||
                                      !debut_ok && !fin_ok;

                    // A row counts as valid when now lies between both dates, when it is before a
                    // lone end date, when it is after a lone start date, or when neither date is
                    // set.
                    if (ligne != null && check_date)
                    {
                        mpvc.Add(ligne);
                    }
                }

                //si il y a plusieurs remises de valides à la fois
                //on trie par plus longue date de validité et on prend la plus longue
                mpvc = mpvc.OrderBy(x =>
                {
                    DateTime? deb = x.Field<DateTime?>("mpvc_debut");
                    DateTime? fin = x.Field<DateTime?>("mpvc_fin");

                    // Rows with a missing start or end date sort after every dated row, because
                    // double.MaxValue exceeds any real span in days.
                    if (deb == null || fin == null)
                        return double.MaxValue; // ⬅️ on met en dernier

                    return (fin.Value - deb.Value).TotalDays;
                }).ToList();

                // Priority is a row for this exact article, then one for the client's family, then
                // a generic row with neither article nor family. The first row in sorted order
                // wins at each level. Family ids are compared as text.
                DataRow ligne_majo_art = mpvc.FirstOrDefault(x => x["mpvc_art"].ToString() == article_id);
                if (ligne_majo_art != null) { return ligne_majo_art; }

                DataRow ligne_majo_fam = mpvc.FirstOrDefault(x => x["mpvc_fam"].ToString() == famille_client);
                if (ligne_majo_fam != null) { return ligne_majo_fam; }

                DataRow ligne_majo_nulle = mpvc.Where(r => string.IsNullOrEmpty(r["mpvc_fam"].ToString())
                                        && string.IsNullOrEmpty(r["mpvc_art"].ToString())).FirstOrDefault();

                return ligne_majo_nulle;

            }
            catch (Exception ex)
            {
                statut_transfert = ex.ToString();
                throw new Exception(statut_transfert);
            }
        }

        //récupération de la remise du client
        //la recherche des remises est complète, cela comprend les majorations sur un article, les sous-familles et les familles
        private decimal RecupPrixRemiseHT(string article_id, string sous_fam_article, string famille_article, ClassBD bd, decimal prix_vente_article_habitat,
            decimal prix_revient_article_habitat, string art_ctva, string ref_article, ref bool recup_remise_ok, int? id_bon_commande = null)
        {
            DataRow remise = null;
            List<DataRow> rc = new List<DataRow>();
            List<DataRow> rcsf = new List<DataRow>();
            bool sous_fam_ok = false;
            try
            {
                string requete = @"SELECT * FROM remise_client WHERE rc_cli = @cli";
                DataTable dt_rc = new DataTable();

                bd.Cmd.CommandText = requete;
                bd.AjouterParam("@cli", num_cli);
                bd.DataAdapter.SelectCommand = bd.Cmd;
                bd.DataAdapter.Fill(dt_rc);

                string requetes = @"SELECT * FROM remise_client_sous_famille WHERE rcsf_cli = @cli";
                DataTable dt_rcsf = new DataTable();

                // The second query uses @cli without adding it again. It relies on the parameter
                // added for the first query still being on bd.Cmd.
                bd.Cmd.CommandText = requetes;
                bd.DataAdapter.SelectCommand = bd.Cmd;
                bd.DataAdapter.Fill(dt_rcsf);

                if (
                        (dt_rc.Rows == null || dt_rc.Rows.Count <= 0) &&
                        (dt_rcsf == null || dt_rcsf.Rows.Count <= 0)
                   )
                {
                    recup_remise_ok = false;
                    // With an order id, a missing discount is fatal and the transfer for this site
                    // stops with the message below. Without one, the caller gets 0 and
                    // recup_remise_ok set to false.
                    if (id_bon_commande != null)
                    {
                        statut_transfert = $"Erreur lors de la remontée de bon de commande: Aucune remise n'a été récupérée dans la BD '{bd.Catalog}' pour l'élément ayant la référence '{ref_article}' du bon de commande n° {id_bon_commande} pour le client n° {num_cli}.\n" +
                            "Le transfert est annulé pour ce site.";
                        throw new Exception(statut_transfert);
                    }
                    return 0;
                }

                var lignes_remise = dt_rc.AsEnumerable().ToList();
                var lignes_remise_sf = dt_rcsf.AsEnumerable().ToList();
                //on vérifie la validité des remises
                for (int i = 0; i < lignes_remise.Count(); i++)
                {
                    DataRow ligne = lignes_remise.ElementAt(i);
                    string rc_debut = ligne["rc_debut"].ToString();
                    string rc_fin = ligne["rc_fin"].ToString();

                    bool debut_ok = DateTime.TryParse(rc_debut, out DateTime dateDebut);
                    bool fin_ok = DateTime.TryParse(rc_fin, out DateTime dateFin);

                    //on récupère les lignes si la date de début de validité est inférieur à la date du jour
                    //et si la date de fin est sup à la date du jour
                    //si dates nulles ou nulle pour fin de validité on prend tout de même la ligne
                    bool check_date = (debut_ok && fin_ok && dateDebut <= DateTime.Now && dateFin >= DateTime.Now) ||
                                      (!debut_ok && fin_ok && dateFin >= DateTime.Now) ||
                                      ((debut_ok || fin_ok) && (debut_ok && !fin_ok && dateDebut <= DateTime.Now)) ||
                                      (!debut_ok && !fin_ok);

                    if (ligne != null && check_date)
                    {
                        rc.Add(ligne);
                    }
                }
                //fait la même chose avec les lignes remise_sous_famille
                for (int i = 0; i < lignes_remise_sf.Count(); i++)
                {
                    DataRow ligne = lignes_remise_sf.ElementAt(i);
                    string rc_debut = ligne["rcsf_debut"].ToString();
                    string rc_fin = ligne["rcsf_fin"].ToString();

                    bool debut_ok = DateTime.TryParse(rc_debut, out DateTime dateDebut);
                    bool fin_ok = DateTime.TryParse(rc_fin, out DateTime dateFin);

                    //on récupère les lignes si la date de début de validité est inférieur à la date du jour
                    //et si la date de fin est sup à la date du jour
                    //si dates nulles ou nulle pour fin de validité on prend tout de même la ligne
                    bool check_date = (debut_ok && fin_ok && dateDebut <= DateTime.Now && dateFin >= DateTime.Now) ||
                                      (!debut_ok && fin_ok && dateFin >= DateTime.Now) ||
                                      ((debut_ok || fin_ok) && (debut_ok && !fin_ok && dateDebut <= DateTime.Now)) ||
                                      (!debut_ok && !fin_ok);

                    if (ligne != null && check_date)
                    {
                        rcsf.Add(ligne);
                    }
                }

                //si il y a plusieurs remises de valides à la fois
                //on trie par plus longue date de validité et on prend la plus longue
                rc = rc.OrderBy(x =>
                {
                    DateTime? deb = x.Field<DateTime?>("rc_debut");
                    DateTime? fin = x.Field<DateTime?>("rc_fin");

                    // The sort is ascending, so the row with the shortest dated window comes
                    // first. A row missing either date sorts last, so FirstOrDefault below prefers
                    // rows with both dates over open-ended ones.
                    if (deb == null || fin == null)
                        return double.MaxValue; // ⬅️ on met en dernier

                    return (fin.Value - deb.Value).TotalDays;
                }).ToList();

                rcsf = rcsf.OrderBy(x =>
                {
                    DateTime? deb = x.Field<DateTime?>("rcsf_debut");
                    DateTime? fin = x.Field<DateTime?>("rcsf_fin");

                    if (deb == null || fin == null)
                        return double.MaxValue; // ⬅️ on met en dernier

                    return (fin.Value - deb.Value).TotalDays;
                }).ToList();


                //on commence par voir les remises sur un article spécifique, puis les sous familles de l'article, puis les familles puis les valeurs nulles
                remise = rc.FirstOrDefault(x => x["rc_art"].ToString() == article_id);
                if (remise == null)
                {
                    remise = rcsf.FirstOrDefault(x => x["rcsf_soufam"].ToString() == sous_fam_article);
                    if (remise == null)
                    {
                        remise = rc.FirstOrDefault(x => x["rc_fam"].ToString() == famille_article);
                        if (remise == null)
                        {
                            remise = rc.Where(r => string.IsNullOrEmpty(r["rc_fam"].ToString())
                                                && string.IsNullOrEmpty(r["rc_art"].ToString())).FirstOrDefault();
                        }
                    }
                    else
                    {
                        sous_fam_ok = true;
                    }
                }

                if(remise == null)
                {
                    recup_remise_ok = false;
                    if(id_bon_commande != null)
                    {
                        statut_transfert = $"Erreur lors de la remontée de bon de commande: Aucune remise n'a été trouvée dans la BD '{bd.Catalog}' pour l'élément ayant la référence '{ref_article}' du bon de commande n° {id_bon_commande} pour le client n° {num_cli}.\n" +
                            "Le transfert est annulé pour ce site.";
                        throw new Exception(statut_transfert);
                    }
                    return 0;
                }

                recup_remise_ok = true;

                // When the match came from remise_client_sous_famille, every column read below
                // uses the rcsf_ names. Otherwise the rc_ names are used. The two tables share the
                // same layout under different prefixes.
                string cle_surprix = sous_fam_ok ? "rcsf_sur_prix" : "rc_sur_prix";
                string cle_pourcentage = sous_fam_ok ? "rcsf_pourc" : "rc_pourc";
                string cle_unite = sous_fam_ok ? "rcsf_unit" : "rc_unit";

                //correspond à un prix de vente unitaire ht déjà remisé sans tva
                if (remise[cle_surprix].ToString() == "V")
                {
                    // A percentage of zero or below leaves the sale price as it is.
                    decimal calcul_remise = prix_vente_article_habitat;
                    if (!string.IsNullOrEmpty(remise[cle_pourcentage].ToString()))
                    {
                        decimal calcul_pourc = Convert.ToDecimal(remise[cle_pourcentage]);
                        if (calcul_pourc > 0)
                            calcul_remise = Math.Round(prix_vente_article_habitat * (1 - (calcul_pourc / 100)), 2, MidpointRounding.AwayFromZero);
                    }

                    else if (!string.IsNullOrEmpty(remise[cle_unite].ToString()))
                    {
                        decimal calcul_unit = Convert.ToDecimal(remise[cle_unite]);
                        calcul_remise = Math.Round(prix_vente_article_habitat - calcul_unit, 2, MidpointRounding.AwayFromZero);
                    }
                    //le prix a déjà une tva ajoutée, il est dans ce cas-ci nécessaire de l'enlever
                    decimal taux_tva = Convert.ToDecimal(dt_tva.Select("tva_id=" + art_ctva)[0]["tva_taux"]);
                    // Worked example: a sale price of 100 with a 10 % discount gives 90.00, and at
                    // a 20 % VAT rate the result is 90 / 1.2 = 75.00 before tax. An art_ctva with
                    // no matching row in dt_tva leaves the Select empty, so indexing [0] throws
                    // and control goes to the catch below.
                    return Math.Round(calcul_remise / (1 + (taux_tva / 100)), 2, MidpointRounding.AwayFromZero);
                }

                //c'est un prix de revient
                decimal calcul_prix = prix_revient_article_habitat;
                if (!string.IsNullOrEmpty(remise[cle_pourcentage].ToString()))
                {
                    decimal calcul_pourc = Convert.ToDecimal(remise[cle_pourcentage]);
                    if (calcul_pourc > 0)
                        calcul_prix = Math.Round(prix_revient_article_habitat * (1 + (calcul_pourc / 100)), 2, MidpointRounding.AwayFromZero);
                }
                else if (!string.IsNullOrEmpty(remise[cle_unite].ToString()))
                {
                    decimal calcul_unit = Convert.ToDecimal(remise[cle_unite]);
                    calcul_prix = Math.Round(prix_revient_article_habitat + calcul_unit, 2, MidpointRounding.AwayFromZero);
                }
                return calcul_prix;
            }
            catch (Exception ex)
            {
                // recup_remise_ok is cleared before rethrowing, so a caller that catches the
                // exception never sees a stale true.
                recup_remise_ok = false;
                statut_transfert = ex.ToString();
                throw new Exception(statut_transfert);
            }
        }

        //partie de la backgroundWorker
        private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // This runs on the worker thread, so it must not touch controls directly.
                // Exceptions are logged here so RunWorkerCompleted still runs.
                ToutTransferer(false);
            }
            catch (Exception ex) { ClassErreur.Erreur(ex.ToString(), "Transfert des données"); }
        }
        private void BackgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                toolStripProgressBar1.Visible = true;
                toolStripProgressBar1.Value = e.ProgressPercentage;
                toolStripStatusLabel1.Text = string.Format("Traitement en cours sur site client \"{0}\"...", e.UserState);
            }
            catch (Exception ex) { ClassErreur.Erreur(ex.ToString(), "Transfert des données"); }
        }
        private void BackgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                toolStripProgressBar1.Visible = false;
                toolStripProgressBar1.Value = 0;
                toolStripStatusLabel1.Text = "En attente du prochain traitement";

                if (dtClientTransfert != null && dtClientTransfert.Rows.Count > 0)
                {
                    dataGridView1.DataSource = dtClientTransfert;
                    dataGridView1.Columns["ct_libelle"].HeaderText = "site client";
                    dataGridView1.Columns["ct_dern_transf"].HeaderText = "Dernier transfert";
                    dataGridView1.Columns["ct_dern_transf"].DefaultCellStyle.Format = "dd/MM/yyyy HH:mm:ss";
                    dataGridView1.Columns["statut_transfert"].HeaderText = "Statut";

                    // These columns are technical fields of the site table and are kept in the
                    // DataSource but hidden from the grid.
                    dataGridView1.Columns["ct_id"].Visible = false;
                    dataGridView1.Columns["ct_num_cli"].Visible = false;
                    dataGridView1.Columns["ct_adresse_ip"].Visible = false;
                    dataGridView1.Columns["ct_instance"].Visible = false;
                    dataGridView1.Columns["ct_catalogue"].Visible = false;
                    dataGridView1.Columns["ct_actif"].Visible = false;

                    dataGridView1.Columns["ct_libelle"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;
                    dataGridView1.Columns["ct_dern_transf"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;
                    dataGridView1.Columns["statut_transfert"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;

                    foreach (DataGridViewRow row in dataGridView1.Rows)
                    {
                        if (row.Cells.Count > 0)
                        {
                            // The status is compared without regard to case. Any non-empty status
                            // other than "ok" turns the whole row red, and an empty status leaves
                            // the row as it is.
                            string status = row.Cells["statut_transfert"].Value?.ToString().ToLowerInvariant();
                            if (!string.IsNullOrEmpty(status) && status != "ok")
                            {
                                row.DefaultCellStyle.BackColor = Color.Red;
                            }
                        }
                    }
                }
                // Clearing this flag lets the next button click or timer tick start a new
                // transfer.
                transfert_en_cours = false;
            }
            catch (Exception ex) { ClassErreur.Erreur(ex.ToString(), "Transfert des données"); }
        }

        public void Ouvrir_Journal_suivi()
        {
            try
            {
                if (!File.Exists(nom_journal_suivi_article))
                {
                    MessageBox.Show("Aucun journal n'existe.");
                    return;
                }
                // Process.Start on a file path opens it with the program associated with its
                // extension.
                Process.Start(nom_journal_suivi_article);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Ouvrir journal suivi", System.Windows.Forms.MessageBoxButtons.OK);
            }
        }

        //bouton pour lancer le programme
        private void Button_creerarticles_Click(object sender, EventArgs e)
        {
            LancerTraitement();
        }
        //permet de restorer la fenêtre en cliquant dessus quand elle est minimisé
        private void NotifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            WindowState = FormWindowState.Normal;
        }
        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            FormWindowState state = WindowState;
            switch (state)
            {
                case FormWindowState.Normal:
                    notifyIcon1.Visible = false;
                    ShowInTaskbar = true;
                    break;
                // When minimized, the window leaves the taskbar and shows only in the tray.
                // Restoring to normal reverses this. A maximized window changes neither.
                case FormWindowState.Minimized:
                    ShowInTaskbar = false;
                    notifyIcon1.Visible = true;
                    break;
            }
        }
        private void Form1_VisibleChanged(object sender, EventArgs e)
        {
            // The window is minimized to the tray only on its first showing. This happens only
            // when no configuration is being created, so the configuration screen stays visible.
            // Clearing init stops later showings from minimizing it again.
            if (Visible && init && !FormFichierConfiguration.creation_config)
            {
                WindowState = FormWindowState.Minimized;
                init = false;
            }
        }
        private void Timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // A value of 0 means automatic runs are off, even if the timer still fires.
                if (Convert.ToInt32(numericUpDown_timer.Value) > 0)
                {
                    LancerTraitement();
                }
            }
            catch (Exception ex) { ClassErreur.Erreur(ex.ToString(), "Transfert Habitat timer tick"); }
        }
        private void Button1_Click(object sender, EventArgs e)
        {
            FormSitesDistants fsd = new FormSitesDistants(sbServeurHabitat);
            fsd.ShowDialog(this);
            fsd.Dispose();
        }
        private void NumericUpDown_timer_ValueChanged(object sender, EventArgs e)
        {
            string timer = numericUpDown_timer.Value.ToString();
            // The setting is removed before being added again so that the key holds only the new
            // value. Add on an existing key doesn't replace the value.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("timer");
            config.AppSettings.Settings.Add("timer", timer);
            config.Save(ConfigurationSaveMode.Modified);

            if (Convert.ToInt32(numericUpDown_timer.Value) > 0)
            {
                //nombre de minuutes entered * 1000 milliseconds * 60 seconds in a minute
                int millisecondes = Convert.ToInt32(numericUpDown_timer.Value * 1000 * 60);
                // Timer.Interval must be positive. A tiny fractional number of minutes can round
                // to 0 ms here, so the timer is switched off instead. For example, 5 minutes gives
                // 5 × 1000 × 60 = 300000 ms.
                if (millisecondes <= 0)
                {
                    timer1.Enabled = false;
                    return;
                }

                timer1.Enabled = true;
                timer1.Interval = millisecondes;
            }
            else
            {
                timer1.Enabled = false;
            }
        }
        private void Config_button2_Click(object sender, EventArgs e)
        {
            Configuration(false);
        }
        private void ouvrir_journal_articles_bouton_Click(object sender, EventArgs e)
        {
            Ouvrir_Journal_suivi();
        }
        private void ShowCursorWait()
        {
            // Appelée depuis backgroundWorker1 : le curseur se change dans le thread de la fenêtre, où DoEvents le fait dessiner
            Invoke((MethodInvoker)delegate { UseWaitCursor = true; Application.DoEvents(); });
        }
        private void ShowCursorDefault()
        {
            Invoke((MethodInvoker)delegate { UseWaitCursor = false; Application.DoEvents(); });
        }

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
    }
}
