/*
 * Drives the main window with no database: each test starts from a fresh working folder and a
 * generated configuration, then reaches Form1's controls and private members by name. It checks
 * that the period reaches both the timer and the program configuration, that the tracking journal
 * keeps the newest block first, and that minimizing moves the window to the notification icon.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Transfert_habitat.Tests
{
    /// <summary>
    /// La fenêtre principale sans base : la période, le journal de suivi des articles, l'icône
    /// </summary>
    public class Form1Tests
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own folder and configuration
        /// file.
        /// </summary>
        public Form1Tests()
        {
            Outils.NouveauDossierDeTravail();
            new FormFichierConfiguration(true).Creer_fichier_configuration();
        }

        [Fact]
        public void LaPeriode_EstSauveeDansLaConfigurationDuProgramme_EtRegleLeTimer()
        {
            using (Form1 form = Outils.DemarrerForm1())
            {
                NumericUpDown periode = Outils.Controle<NumericUpDown>(form, "numericUpDown_timer");
                Timer timer1 = (Timer)Outils.Champ(form, "timer1");

                // The period is in minutes: 3 gives 3 * 60 * 1000 = 180000 ms, and it is saved as
                // the text "3" under the "timer" setting.
                periode.Value = 3;

                Assert.True(timer1.Enabled);
                Assert.Equal(3 * 60 * 1000, timer1.Interval);
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                Assert.Equal("3", config.AppSettings.Settings["timer"].Value);

                // Zero turns the timer off.
                periode.Value = 0;

                Assert.False(timer1.Enabled);
            }
        }

        [Fact]
        public void LeJournalDeSuivi_MetLeDernierBlocEnTete_EtLeBoutonDitQuandIlNExistePas()
        {
            using (Form1 form = Outils.DemarrerForm1())
            {
                Button bouton = Outils.Controle<Button>(form, "ouvrir_journal_articles_bouton");
                Assert.Equal(new[] { "" }, Dialogues.Mener(bouton.PerformClick));

                // Two blocks give 10 lines, with "nouveau" at index 3 and "ancien" at index 8:
                // five lines per block, the entry on the fourth line, and the newest block on top.
                Outils.Appeler(form, "Ecrire_journal_Suivi_article", new List<string> { "ancien" });
                Outils.Appeler(form, "Ecrire_journal_Suivi_article", new List<string> { "nouveau" });
                string[] lignes = File.ReadAllLines("journal_suivi_articles.txt");
                Assert.Equal(10, lignes.Length);
                Assert.Equal("nouveau", lignes[3]);
                Assert.Equal("ancien", lignes[8]);
            }
        }

        [Fact]
        public void Reduite_LaFenetreQuitteLaBarreDesTaches_EtUnClicSurLIconeLaRend()
        {
            using (Form1 form = Outils.DemarrerForm1())
            {
                NotifyIcon icone = (NotifyIcon)Outils.Champ(form, "notifyIcon1");

                // Setting Normal first makes the switch to Minimized a real state change.
                form.WindowState = FormWindowState.Normal;
                form.WindowState = FormWindowState.Minimized;
                Assert.True(Outils.Attendre(() => !form.ShowInTaskbar && icone.Visible));

                Outils.Appeler(icone, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));

                // Sous Mono, la fenêtre refaite pour quitter la barre des tâches n'est plus réduite :
                // seul l'état demandé par le clic se vérifie ici
                Assert.Equal(FormWindowState.Normal, form.WindowState);
            }
        }
    }
}
