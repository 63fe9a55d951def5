/*
 * Checks the remote-site dialog opened from Form1's button1 and the connection tests against the
 * shared SQL server. Each test rebuilds the Habitat catalogue with the sites from sites.sql and an
 * empty SiteA, then points the program's configuration at Habitat in a fresh working folder. The
 * dialog is driven inside Dialogues.Mener callbacks. The database is read back through
 * ServeurSql.Valeur, either after the dialog closes or while it is still open.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace Transfert_habitat.Tests
{
    /// <summary>
    /// Les sites distants et les tests de connexion, sur le remplaçant de SQL Server
    /// </summary>
    [Collection("Serveur SQL")]
    public class SitesEtConnexionsTests
    {
        readonly ServeurSql serveur;

        public SitesEtConnexionsTests(ServeurSql serveur)
        {
            this.serveur = serveur;
            // Recreating the catalogues for each test means the ids and counts asserted below
            // start from the same three loaded rows every time.
            serveur.CreerCatalogue("Habitat", "sites.sql");
            serveur.CreerCatalogue("SiteA");
            Outils.NouveauDossierDeTravail();
            Outils.ConfigurerHabitat("Habitat");
        }

        [Fact]
        public void LesSitesDistants_NouveauSupprimeModifie_SontEnregistresEnUneFois()
        {
            using (Form1 form = Outils.DemarrerForm1())
            {
                int lignesChargees = 0;
                object[] coches = null;
                // A single dialog session makes every kind of change before one save: an insert,
                // an edit of row 0, a delete of row 2 and a second insert.
                Dialogues.Mener(Outils.Controle<Button>(form, "button1").PerformClick, dialogue =>
                {
                    DataGridView grille = Outils.Controle<DataGridView>(dialogue, "dataGridView1");
                    lignesChargees = grille.Rows.Count;
                    // Captures the check box display of rows 0 and 2 as loaded and, after the
                    // first insert, of the new row; the later assertion expects true, false, true,
                    // so a new site starts active.
                    coches = new[] { grille.Rows[0].Cells["cbxActif"].FormattedValue, grille.Rows[2].Cells["cbxActif"].FormattedValue, null };

                    Outils.Controle<Button>(dialogue, "button_nouveau").PerformClick();
                    DataGridViewRow nouvelle = grille.Rows[3];
                    coches[2] = nouvelle.Cells["cbxActif"].FormattedValue;
                    nouvelle.Cells["ct_libelle"].Value = "Site D";
                    nouvelle.Cells["ct_adresse_ip"].Value = "127.0.0.1";
                    nouvelle.Cells["ct_instance"].Value = ServeurSql.Instance;
                    nouvelle.Cells["ct_catalogue"].Value = "SiteD";
                    // Ce qu'un clic laisse dans la case sous Mono : un booléen
                    nouvelle.Cells["cbxActif"].Value = true;

                    grille.CurrentCell = grille.Rows[0].Cells["ct_libelle"];
                    grille.Rows[0].Cells["ct_libelle"].Value = "Site A modifié";
                    grille.Rows[0].Cells["cbxActif"].Value = false;
                    grille.Rows[0].Cells["ct_dern_transf"].Value = new DateTime(2026, 12, 10, 8, 30, 0);

                    // button_suppr acts on the current row, which is why row 2 is made current
                    // first; the confirmation is answered Yes, and the site with id 3 is asserted
                    // gone after the save.
                    grille.CurrentCell = grille.Rows[2].Cells["ct_libelle"];
                    Dialogues.Mener(Outils.Controle<Button>(dialogue, "button_suppr").PerformClick, reponse: DialogResult.Yes);

                    // Un nouveau site après une suppression ; sous Mono la grille ne suit plus la table
                    // après une suppression, la ligne est donc remplie dans la table
                    Outils.Controle<Button>(dialogue, "button_nouveau").PerformClick();
                    // dtClientTransfert backs the dialog's grid; its last row is the one just
                    // added, and it is saved even though no label is given.
                    var table = (System.Data.DataTable)Outils.Champ(dialogue, "dtClientTransfert");
                    System.Data.DataRow apres = table.Rows[table.Rows.Count - 1];
                    apres["ct_adresse_ip"] = "127.0.0.1";
                    apres["ct_instance"] = ServeurSql.Instance;
                    apres["ct_catalogue"] = "SiteE";

                    Outils.Controle<Button>(dialogue, "button_enregistrer").PerformClick();
                });
                // Read between the two sessions: the first save stored row 0 as inactive, that is
                // "N".
                Assert.Equal("N", ServeurSql.Valeur("Habitat", "SELECT ct_actif FROM client_transfert WHERE ct_id = 1"));

                // Un clic sur la case de la ligne en cours à l'ouverture, puis « Enregistrer » sans quitter la ligne
                Dialogues.Mener(Outils.Controle<Button>(form, "button1").PerformClick, dialogue =>
                {
                    DataGridView grille = Outils.Controle<DataGridView>(dialogue, "dataGridView1");
                    grille.CurrentCell = grille.Rows[0].Cells["cbxActif"];
                    // Clicking the check box while its cell is current and saving at once must
                    // still store the toggled value; this second session turns site 1 back to "O".
                    Outils.Appeler(grille, "OnCellContentClick", new DataGridViewCellEventArgs(grille.Columns["cbxActif"].Index, 0));
                    Outils.Controle<Button>(dialogue, "button_enregistrer").PerformClick();
                });

                // The expected ids show the first new site getting 4 and the one added after the
                // delete getting 5, so the deleted id 3 is not reused.
                Assert.Equal(3, lignesChargees);
                Assert.Equal(new object[] { true, false, true }, coches);
                // Four rows: three loaded, one deleted, two added.
                Assert.Equal(4L, Convert.ToInt64(ServeurSql.Valeur("Habitat", "SELECT COUNT(*) FROM client_transfert")));
                Assert.Equal(0L, Convert.ToInt64(ServeurSql.Valeur("Habitat", "SELECT COUNT(*) FROM client_transfert WHERE ct_id = 3")));
                Assert.Equal("SiteE", ServeurSql.Valeur("Habitat", "SELECT ct_catalogue FROM client_transfert WHERE ct_id = 5"));
                Assert.Equal("Site A modifié", ServeurSql.Valeur("Habitat", "SELECT ct_libelle FROM client_transfert WHERE ct_id = 1"));
                Assert.Equal("O", ServeurSql.Valeur("Habitat", "SELECT ct_actif FROM client_transfert WHERE ct_id = 1"));
                // The last-transfer value typed into the grid is saved unchanged.
                Assert.Equal(new DateTime(2026, 12, 10, 8, 30, 0), ServeurSql.Valeur("Habitat", "SELECT ct_dern_transf FROM client_transfert WHERE ct_id = 1"));
                Assert.Equal("SiteD", ServeurSql.Valeur("Habitat", "SELECT ct_catalogue FROM client_transfert WHERE ct_id = 4"));
                Assert.Equal("O", ServeurSql.Valeur("Habitat", "SELECT ct_actif FROM client_transfert WHERE ct_id = 4"));
            }
        }

        [Fact]
        public void UnSiteSansCatalogueOuRefuseParLaBase_NEstPasEnregistre_EtLeDialogueGardeLaSaisie()
        {
            using (Form1 form = Outils.DemarrerForm1())
            {
                System.Collections.Generic.List<string> messages = null;
                long avantErreur = 0;
                bool ouvertApresErreur = false;
                Dialogues.Mener(Outils.Controle<Button>(form, "button1").PerformClick, dialogue =>
                {
                    Button enregistrer = Outils.Controle<Button>(dialogue, "button_enregistrer");
                    // A new row with nothing filled in is saved first; the save must refuse it
                    // with an "ERREUR" message and leave the table at three rows.
                    Outils.Controle<Button>(dialogue, "button_nouveau").PerformClick();
                    messages = Dialogues.Mener(enregistrer.PerformClick);
                    avantErreur = Convert.ToInt64(ServeurSql.Valeur("Habitat", "SELECT COUNT(*) FROM client_transfert"));

                    DataGridViewRow nouvelle = Outils.Controle<DataGridView>(dialogue, "dataGridView1").Rows[3];
                    nouvelle.Cells["ct_adresse_ip"].Value = "127.0.0.1";
                    nouvelle.Cells["ct_instance"].Value = ServeurSql.Instance;
                    nouvelle.Cells["ct_catalogue"].Value = "SiteD";
                    // Un autre poste a pris l'identifiant 4 entre-temps : la base refuse
                    ServeurSql.Executer("Habitat", "INSERT INTO client_transfert (ct_id, ct_libelle) VALUES (4, 'Autre poste')");
                    // The second save fails on the duplicate id 4 inserted just before;
                    // ouvertApresErreur records that the dialog stays open with the row still
                    // entered.
                    messages.AddRange(Dialogues.Mener(enregistrer.PerformClick));
                    ouvertApresErreur = dialogue.Visible;

                    // Once id 4 is free again, the same untouched row is saved, which shows the
                    // entry survived both failures.
                    ServeurSql.Executer("Habitat", "DELETE FROM client_transfert WHERE ct_id = 4");
                    enregistrer.PerformClick();
                });

                Assert.Equal(new[] { "ERREUR", "ERREUR" }, messages);
                Assert.Equal(3L, avantErreur);
                Assert.True(ouvertApresErreur);
                Assert.Equal("SiteD", ServeurSql.Valeur("Habitat", "SELECT ct_catalogue FROM client_transfert WHERE ct_id = 4"));
            }
        }

        [Fact]
        public void LesTestsDeConnexion_AtteignentLeServeur_EtUnCatalogueAbsentEchoue()
        {
            using (FormFichierConfiguration config = new FormFichierConfiguration(false))
            {
                config.Show();
                Assert.Equal(new[] { "Connexion OK" }, Dialogues.Mener(Outils.Controle<Button>(config, "test_habitat").PerformClick));
                // Le groupe Orsa est caché dans la fenêtre : son bouton est appelé directement
                Assert.Equal(new[] { "Connexion OK" }, Dialogues.Mener(() => Outils.Appeler(config, "test_orsa_Click", null, EventArgs.Empty)));

                // The configuration window's test button uses the catalogue name in
                // Catalogue_TextBox: Habitat succeeds, while a catalogue that does not exist and
                // an empty name both give "Erreur".
                Outils.Controle<TextBox>(config, "Catalogue_TextBox").Text = "Absent";
                Assert.Equal(new[] { "Erreur" }, Dialogues.Mener(Outils.Controle<Button>(config, "test_habitat").PerformClick));
                Outils.Controle<TextBox>(config, "Catalogue_TextBox").Text = "";
                Assert.Equal(new[] { "Erreur" }, Dialogues.Mener(Outils.Controle<Button>(config, "test_habitat").PerformClick));
            }

            using (Form1 form = Outils.DemarrerForm1())
            {
                System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
                Dialogues.Mener(Outils.Controle<Button>(form, "button1").PerformClick, dialogue =>
                {
                    DataGridView grille = Outils.Controle<DataGridView>(dialogue, "dataGridView1");
                    // OnCellClick is invoked directly on the testcnx column, and each click's
                    // messages are appended in row order; only Habitat and SiteA exist on the
                    // server, so a row naming another catalogue gets "Erreur".
                    foreach (int ligne in new[] { 0, 2 })
                        messages.AddRange(Dialogues.Mener(() => Outils.Appeler(grille, "OnCellClick", new DataGridViewCellEventArgs(grille.Columns["testcnx"].Index, ligne))));
                });

                Assert.Equal(new[] { "Connexion OK", "Erreur" }, messages);
            }
        }
    }
}
