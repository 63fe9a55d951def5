/*
 * Runs the full transfer started by the Lancer button against the shared SQL server and checks
 * both directions row by row. Each test rebuilds Habitat from transfert_habitat.sql and Site1 from
 * transfert_site.sql, then points the configuration at Habitat. Lancer clicks the button and waits
 * for the background worker and the transfert_en_cours flag to settle before any assertion runs.
 * Statut reads the per-site status cell of Form1's grid, and V, N and D read one scalar as an
 * object, a long or a decimal.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Transfert_habitat.Tests
{
    /// <summary>
    /// Le transfert lancé par le bouton « Lancer » (LancerTraitement, backgroundWorker1), sur le remplaçant de SQL Server
    /// </summary>
    [Collection("Serveur SQL")]
    public class TransfertTests
    {
        readonly ServeurSql serveur;
        readonly string dossier;

        public TransfertTests(ServeurSql serveur)
        {
            this.serveur = serveur;
            serveur.CreerCatalogue("Habitat", "transfert_habitat.sql");
            serveur.CreerCatalogue("Site1", "transfert_site.sql");
            // The working folder is kept because journal_transferts.txt is read from it.
            dossier = Outils.NouveauDossierDeTravail();
            Outils.ConfigurerHabitat("Habitat");
        }

        static void Lancer(Form1 form)
        {
            Outils.Controle<Button>(form, "button_creerarticles").PerformClick();
            var travail = (System.ComponentModel.BackgroundWorker)Outils.Champ(form, "backgroundWorker1");
            // The worker must already be busy right after the click, so the wait below cannot pass
            // on a run that never started.
            Assert.True(travail.IsBusy);
            // Mono recharge la fenêtre (Form1_Load remet transfert_en_cours à false) quand elle passe dans la zone de notification
            Func<bool> fini = () => !travail.IsBusy && !(bool)Outils.Champ(form, "transfert_en_cours");
            // A transfer counts as finished only when the worker is idle and transfert_en_cours is
            // false; 90 is the limit passed to Outils.Attendre.
            Assert.True(Outils.Attendre(fini, 90));
        }

        static string Statut(Form1 form, int ligne)
        {
            return Convert.ToString(Outils.Controle<DataGridView>(form, "dataGridView1").Rows[ligne].Cells["statut_transfert"].Value);
        }

        static object V(string catalogue, string sql) => ServeurSql.Valeur(catalogue, sql);
        static long N(string catalogue, string sql) => Convert.ToInt64(ServeurSql.Valeur(catalogue, sql));
        static decimal D(string catalogue, string sql) => Convert.ToDecimal(ServeurSql.Valeur(catalogue, sql));

        [Fact]
        public void LeBoutonLancer_TransfereLeSiteJoignable_EtSignaleLAutre_PuisNEnvoieQueLesChangements()
        {
            using (Form1 form = Outils.DemarrerForm1())
            {
                Lancer(form);

                // Row 0 is Site 1 and row 1 is the unreachable site; a row that succeeded is not
                // painted red.
                Assert.Equal("OK", Statut(form, 0));
                Assert.Equal("Impossible de se connecter au site client Site absent.", Statut(form, 1));
                Assert.NotEqual(System.Drawing.Color.Red, Outils.Controle<DataGridView>(form, "dataGridView1").Rows[0].DefaultCellStyle.BackColor);

                // Habitat -> site : familles, sous-familles, articles aux prix des remises et majorations, références, stock
                Assert.Equal(2L, N("Site1", "SELECT COUNT(*) FROM famille WHERE fam_id IN (10, 20)"));
                Assert.Equal(4L, N("Site1", "SELECT COUNT(*) FROM plan_comptable"));
                Assert.Equal("Fenetres PVC", V("Site1", "SELECT soufam_libelle FROM sous_famille WHERE soufam_id = 200"));
                // Habitat articles are matched to Site1 articles through their references: REF-A
                // lands on Site1 article 601 and REF-B on 500, while the id for REF-C is read back
                // and reused below.
                long porte = N("Site1", "SELECT ra_art FROM ref_article WHERE ra_ref = 'REF-A'");
                long poignee = N("Site1", "SELECT ra_art FROM ref_article WHERE ra_ref = 'REF-C'");
                Assert.Equal(601L, porte);
                Assert.Equal(500L, N("Site1", "SELECT ra_art FROM ref_article WHERE ra_ref = 'REF-B'"));
                Assert.Equal(180m, D("Site1", "SELECT art_pruht FROM article WHERE art_id = 601"));
                Assert.Equal(180m, D("Site1", "SELECT art_puaht FROM article WHERE art_id = 601"));
                Assert.Equal(252m, D("Site1", "SELECT art_puvttc FROM article WHERE art_id = 601"));
                Assert.Equal("Fenetre PVC", V("Site1", "SELECT art_libelle FROM article WHERE art_id = 500"));
                Assert.Equal(170m, D("Site1", "SELECT art_pruht FROM article WHERE art_id = 500"));
                Assert.Equal(200m, D("Site1", "SELECT art_puvttc FROM article WHERE art_id = 500"));
                Assert.Equal(55m, D("Site1", "SELECT art_pruht FROM article WHERE art_id = " + poignee));
                Assert.Equal(120m, D("Site1", "SELECT art_puvttc FROM article WHERE art_id = " + poignee));
                Assert.Equal(4L, N("Site1", "SELECT COUNT(*) FROM stock_article WHERE sa_art IN (601, " + poignee + ")"));
                Assert.Equal(3L, N("Site1", "SELECT COUNT(*) FROM article_vendable"));
                Assert.Equal(200L, N("Site1", "SELECT asf_sous_fam FROM article_sous_famille WHERE asf_art = 500"));

                // Site -> Habitat : la commande, ses lignes Habitat, commentaires, observations, client, sav et acomptes
                long bc = N("Habitat", "SELECT cci_bc FROM client_client_info WHERE cci_client = 101 AND cci_bc_origine = 40");
                Assert.Equal(31L, bc);
                Assert.Equal("Paul", V("Habitat", "SELECT cci_commercial_origine FROM client_client_info WHERE cci_bc = 31"));
                Assert.Equal(101L, N("Habitat", "SELECT bc_cli FROM bon_commande WHERE bc_id = 31"));
                Assert.Equal(1L, N("Habitat", "SELECT COUNT(*) FROM elem_bon_commande WHERE ebc_bc = 31"));
                Assert.Equal(340m, D("Habitat", "SELECT ebc_ht FROM elem_bon_commande WHERE ebc_bc = 31 AND ebc_art = 2"));
                // A line of 340 HT with 68 of tax is a 20 % rate.
                Assert.Equal(68m, D("Habitat", "SELECT ebc_tva FROM elem_bon_commande WHERE ebc_bc = 31"));
                Assert.Equal("Livrer le matin", V("Habitat", "SELECT combc_comm FROM commentaire_bon_commande WHERE combc_bc = 31"));
                Assert.Equal("Client fidele", V("Habitat", "SELECT obsbc_libelle FROM observation_bon_commande WHERE obsbc_bc = 31"));
                long personne = N("Habitat", "SELECT pers_id FROM personne WHERE pers_nom = 'Dupont'");
                Assert.Equal(personne, N("Habitat", "SELECT adrl_pers FROM adresse_livraison_client WHERE adrl_cli = 101"));
                Assert.Equal("M. Dupont", V("Habitat", "SELECT icbc_contact FROM info_compl_bon_commande_habitat WHERE icbc_bon = 31"));
                // Sav 5 is attached to the new order 31, while sav 6, which comes up without an
                // order, only gets its delivered person, the same Dupont person created for the
                // order.
                Assert.Equal(31L, N("Habitat", "SELECT sp_bon_commande FROM sav_pose WHERE sp_client = 101 AND sp_bon_commande_ancien = 5"));
                Assert.Equal(personne, N("Habitat", "SELECT sp_client_livre FROM sav_pose WHERE sp_client = 101 AND sp_bon_commande_ancien = 6"));
                Assert.Equal(150m, D("Habitat", "SELECT SUM(ccr_montant) FROM client_client_reglement WHERE ccr_bc = 31"));

                // Habitat -> site : le bon de préparation et la facture revendeur
                Assert.Equal(39L, N("Site1", "SELECT bp_bon_commande FROM bon_preparation WHERE bp_id = 300"));
                Assert.Equal("A preparer", V("Site1", "SELECT ebp_libelle FROM etat_bon_preparation WHERE ebp_id = 1"));
                Assert.Equal(1L, N("Site1", "SELECT COUNT(*) FROM facture_achat"));
                Assert.Equal(530m, D("Site1", "SELECT fa_total_ht FROM facture_achat WHERE fa_ref_fac = '0042'"));
                Assert.Equal(new[] { 601L, 500L }, new[] { N("Site1", "SELECT ea_art FROM elem_achat WHERE ea_ligne = 1"), N("Site1", "SELECT ea_art FROM elem_achat WHERE ea_ligne = 2") });

                // ct_dern_transf is set only on the site that succeeded; the unreachable site
                // keeps NULL.
                DateTime dernier = (DateTime)V("Habitat", "SELECT ct_dern_transf FROM client_transfert WHERE ct_id = 1");
                Assert.True((DateTime.Now - dernier).TotalMinutes < 2);
                Assert.Equal(DBNull.Value, V("Habitat", "SELECT ct_dern_transf FROM client_transfert WHERE ct_id = 2"));
                string journal = File.ReadAllText(Path.Combine(dossier, "journal_transferts.txt"));
                Assert.Contains("***** FIN Transfert vers Site 1 127.0.0.1 OK *****", journal);
                Assert.Contains("***** PAS DE CONNEXION POSSIBLE VERS Site absent", journal);

                // Deuxième passage : seuls les changements des journaux depuis la dernière date (moins 5 minutes)
                ServeurSql.Executer("Habitat", "UPDATE article SET art_libelle = 'Porte chene 2' WHERE art_id = 1; UPDATE article SET art_libelle = 'Fenetre PVC 2' WHERE art_id = 2;" +
                    "INSERT INTO j_article (jart_id, j_date) VALUES (1, '" + dernier.AddMinutes(-3).ToString("yyyyMMdd HH:mm:ss") + "');" +
                    "INSERT INTO j_article (jart_id, j_date) VALUES (2, '" + dernier.AddMinutes(-6).ToString("yyyyMMdd HH:mm:ss") + "');");
                // On Site1, the contact change and sav 6's new order are journaled 3 minutes
                // before the last date, and deposit 3 of 25 on order 40 is inserted with no
                // journal row.
                ServeurSql.Executer("Site1", "UPDATE info_compl_bon_commande_habitat SET icbc_contact = 'Mme Dupont';" +
                    "INSERT INTO j_info_compl_bon_commande_habitat (jicbc_bon, j_date) VALUES (40, '" + dernier.AddMinutes(-3).ToString("yyyyMMdd HH:mm:ss") + "');" +
                    "INSERT INTO accompte_client (ac_id, ac_bc, ac_date, ac_mode, ac_montant) VALUES (3, 40, '20250401 09:00:00', 1, 25);" +
                    // le sav 6, remonté sans bon de commande, en reçoit un
                    "UPDATE sav_pose SET sp_bon_commande = 40 WHERE sp_id = 6;" +
                    "INSERT INTO j_sav_pose (jsp_id, j_date) VALUES (6, '" + dernier.AddMinutes(-3).ToString("yyyyMMdd HH:mm:ss") + "');");
                Lancer(form);

                Assert.Equal("OK", Statut(form, 0));
                // Article 1's journal row, 3 minutes before the last transfer, falls inside the
                // 5-minute margin and is sent; article 2's row, 6 minutes before, falls outside
                // it, so 500 keeps its old label.
                Assert.Equal("Porte chene 2", V("Site1", "SELECT art_libelle FROM article WHERE art_id = 601"));
                Assert.Equal("Fenetre PVC", V("Site1", "SELECT art_libelle FROM article WHERE art_id = 500"));
                Assert.Equal("Mme Dupont", V("Habitat", "SELECT icbc_contact FROM info_compl_bon_commande_habitat WHERE icbc_bon = 31"));
                // Sending order 40 again must update order 31 rather than add a second order, and
                // sav 6 stays a single row; the 25 deposit added with no journal row leaves the
                // total at 150.
                Assert.Equal(150m, D("Habitat", "SELECT SUM(ccr_montant) FROM client_client_reglement WHERE ccr_bc = 31"));
                Assert.Equal(1L, N("Habitat", "SELECT COUNT(*) FROM bon_commande WHERE bc_cli = 101 AND bc_id > 30"));
                Assert.Equal(1L, N("Habitat", "SELECT COUNT(*) FROM sav_pose WHERE sp_client = 101 AND sp_bon_commande_ancien = 6"));
                // The last-transfer date moves forward again after the second run.
                Assert.True((DateTime)V("Habitat", "SELECT ct_dern_transf FROM client_transfert WHERE ct_id = 1") > dernier);
            }
        }

        [Fact]
        public void LesRemisesEtMajorations_SontChoisiesParArticle_SousFamille_Famille_PuisGenerales_DansLeursDates()
        {
            // Adds to Habitat the rows that the references R11 to R18 below rely on.
            ServeurSql.PasserScript("Habitat", "transfert_regles.sql");
            using (Form1 form = Outils.DemarrerForm1())
            {
                Lancer(form);

                Assert.Equal("OK", Statut(form, 0));
                // référence : prix d'achat remisé, prix de vente majoré
                var attendus = new[] {
                    ("R11", 75m, 132m),   // sous-famille 'V' 25 % (avant la famille) ; famille 'V' 10 %
                    ("R12", 55m, 123m),   // famille 'R' + 5 ; article 'V' + 3 (avant la famille)
                    ("R13", 90m, 132m),   // article 'V' - 12 (avant la sous-famille)
                    ("R14", 60m, 90m),    // générale 'R' 20 % ; générale sur achat 50 %
                    ("R15", 60m, 90m),    // remise et majoration d'article hors de leurs dates : générales
                    ("R16", 52m, 78m),    // article 'R' + 2 jusqu'en 2099
                    ("R17", 150m, 232.1m), // sous-famille 'V' 25 % à la tva de 5,5 %
                    ("R18", 100m, 150m)   // article 'V' 0 % : le prix de vente hors taxe
                };
                // Each tuple holds the reference, the expected purchase price (for both art_puaht
                // and art_pruht) and the expected sale price with tax; the line comments name the
                // rule that must win, in the order article, sub-family, family, then general. R15
                // gives the same prices as R14 because article rules outside their dates fall
                // through to the general ones.
                foreach (var (reference, achat, vente) in attendus)
                {
                    string article = "SELECT {0} FROM article JOIN ref_article ON ra_art = art_id WHERE ra_ref = '" + reference + "'";
                    // Comparing whole tuples with the reference inside them makes a failure name
                    // the article at fault.
                    Assert.Equal((reference, achat, achat, vente), (reference, D("Site1", string.Format(article, "art_puaht")), D("Site1", string.Format(article, "art_pruht")), D("Site1", string.Format(article, "art_puvttc"))));
                }
            }
        }

        [Fact]
        public void UnArticleSansReference_ArreteLeSite_DontLesChangementsSontAnnules()
        {
            // Article 4 is sellable but has no reference, so the transfer cannot map it to a site
            // article.
            ServeurSql.Executer("Habitat", "INSERT INTO article (art_id, art_libelle, art_famille, art_puaht, art_pruht, art_puvttc, art_tva) VALUES (4, 'Sans ref', 10, 1, 1, 1, 1);" +
                "INSERT INTO article_vendable (av_article, av_tva_fix) VALUES (4, 'N');");
            using (Form1 form = Outils.DemarrerForm1())
            {
                Lancer(form);

                // The error stops Site 1 entirely: its row turns red, Site1 keeps no family and
                // keeps its old label on article 500, and ct_dern_transf stays NULL, so nothing
                // from the run is kept.
                Assert.Contains("Aucune référence n'a été trouvée pour l'article Habitat ayant l'ID 4", Statut(form, 0));
                Assert.Equal(System.Drawing.Color.Red, Outils.Controle<DataGridView>(form, "dataGridView1").Rows[0].DefaultCellStyle.BackColor);
                Assert.Equal(0L, N("Site1", "SELECT COUNT(*) FROM famille"));
                Assert.Equal("Fenetre ancienne", V("Site1", "SELECT art_libelle FROM article WHERE art_id = 500"));
                Assert.Equal(DBNull.Value, V("Habitat", "SELECT ct_dern_transf FROM client_transfert WHERE ct_id = 1"));
            }
        }

        [Fact]
        public void LesSitesQuiEchouentEnCours_SontAnnulesEtSignales_EtLesSitesSuivantsSontTransferes()
        {
            // Les deux premiers sites (clients 102 et 103) ont une commande dont le client n'a pas de personne :
            // ils échouent après avoir écrit dans Habitat
            serveur.CreerCatalogue("SiteKO", "transfert_site.sql");
            // Emptying personne on SiteKO is what makes order 40 fail there.
            ServeurSql.Executer("SiteKO", "DELETE FROM personne");
            // The update turns the two existing sites into SiteKO sites for clients 102 and 103
            // (101 + ct_id, with ids 1 and 2), and a third site, id 3, is Site1 for client 101.
            ServeurSql.Executer("Habitat", "UPDATE client_transfert SET ct_libelle = 'Site KO', ct_num_cli = 101 + ct_id, ct_catalogue = 'SiteKO';" +
                "INSERT INTO client_transfert (ct_id, ct_libelle, ct_num_cli, ct_adresse_ip, ct_instance, ct_catalogue, ct_actif) VALUES (3, 'Site 1', 101, '127.0.0.1', 'SQLEXPRESS', 'Site1', 'O')");
            using (Form1 form = Outils.DemarrerForm1())
            {
                Lancer(form);

                // Both failing sites report the missing person for order 40, and none of what they
                // wrote to Habitat or SiteKO remains.
                foreach (int ligne in new[] { 0, 1 })
                    Assert.Contains("Impossible de retrouver la ligne PERSONNE lié au bon de commande n° 40", Statut(form, ligne));
                Assert.Equal(0L, N("SiteKO", "SELECT COUNT(*) FROM famille"));
                Assert.Equal(0L, N("Habitat", "SELECT COUNT(*) FROM bon_commande WHERE bc_cli IN (102, 103)"));
                Assert.Equal(0L, N("Habitat", "SELECT COUNT(*) FROM client_transfert WHERE ct_dern_transf IS NOT NULL AND ct_id < 3"));

                // A failure does not stop the loop: the third row is transferred in full and gets
                // its date.
                Assert.Equal("OK", Statut(form, 2));
                Assert.Equal(2L, N("Site1", "SELECT COUNT(*) FROM famille"));
                Assert.Equal(31L, N("Habitat", "SELECT cci_bc FROM client_client_info WHERE cci_client = 101 AND cci_bc_origine = 40"));
                Assert.NotEqual(DBNull.Value, V("Habitat", "SELECT ct_dern_transf FROM client_transfert WHERE ct_id = 3"));
            }
        }
    }
}
