using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace Transfert_habitat.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SansFichier_LeDialogueEcritLesDefauts_PuisSauveEtRechargeLesValeurs()
        {
            // The assertions below expect no configuration file yet, so a new working folder is
            // taken before the first dialog is built.
            Outils.NouveauDossierDeTravail();

            using (FormFichierConfiguration form = new FormFichierConfiguration(true))
            {
                form.Show();

                Assert.True(FormFichierConfiguration.creation_config);
                Assert.True(form.Visible);
                XElement defauts = XDocument.Load(FormFichierConfiguration.fichier_config_nom).Root;
                Assert.Equal(FormFichierConfiguration.Bdd_Serveur, defauts.Element("serveur").Value);
                Assert.Equal(FormFichierConfiguration.Bdd_Instance, defauts.Element("instance").Value);
                Assert.Equal(FormFichierConfiguration.Timer_periode.ToString(), defauts.Element("periode_timer").Value);

                Outils.Controle<RadioButton>(form, "RB_Serveur_Autres").Checked = true;
                Outils.Controle<TextBox>(form, "Serveur_Autre_TextBox").Text = "127.0.0.1";
                Outils.Controle<TextBox>(form, "instance_textBox").Text = "SQLEXPRESS";
                Outils.Controle<TextBox>(form, "Catalogue_TextBox").Text = "Habitat";
                Outils.Controle<NumericUpDown>(form, "Timer_Period_numericUpDown").Value = 15;
                Outils.Controle<TextBox>(form, "orsa_catalogue_textBox").Text = "Orsa";
                // The field is set to 12 while its text box gets the non-numeric "F12", and the
                // assertion after validating expects 0, so an unparsable supplier number must not
                // keep the earlier value.
                FormFichierConfiguration.orsa_num_fourn = 12;
                Outils.Controle<TextBox>(form, "orsa_num_fourn_textBox1").Text = "F12";
                Outils.Controle<TextBox>(form, "orsa_num_clie_textBox").Text = "34";
                Outils.Controle<Button>(form, "Valider_Button").PerformClick();

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(0, FormFichierConfiguration.orsa_num_fourn);
            }

            XElement config = XDocument.Load(FormFichierConfiguration.fichier_config_nom).Root;
            Assert.Equal("127.0.0.1", config.Element("serveur").Value);
            Assert.Equal("Habitat", config.Element("catalogue").Value);
            Assert.Equal("15", config.Element("periode_timer").Value);
            Assert.Equal("34", config.Element("orsa_num_cli").Value);

            // The static fields are shared by both dialogs, so they get values unlike the saved
            // ones here; the assertions below can then only pass if the second dialog reloads them
            // from the file.
            FormFichierConfiguration.Bdd_Serveur = ".";
            FormFichierConfiguration.Bdd_Catalogue = "";
            FormFichierConfiguration.Timer_periode = 10;
            FormFichierConfiguration.orsa_num_cli = 0;
            using (FormFichierConfiguration form = new FormFichierConfiguration(false))
            {
                form.Show();

                Assert.False(FormFichierConfiguration.creation_config);
                Assert.Equal("127.0.0.1", FormFichierConfiguration.Bdd_Serveur);
                Assert.Equal("Habitat", Outils.Controle<TextBox>(form, "Catalogue_TextBox").Text);
                Assert.Equal(15, Outils.Controle<NumericUpDown>(form, "Timer_Period_numericUpDown").Value);
                Assert.Equal(34, FormFichierConfiguration.orsa_num_cli);
            }
        }
    }
}
