using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Transfert_habitat.Tests
{
    /// <summary>
    /// Aides des tests : un dossier de travail neuf, les contrôles d'une fenêtre par leur nom
    /// </summary>
    static class Outils
    {
        public static string NouveauDossierDeTravail()
        {
            string dossier = Path.Combine(Path.GetTempPath(), "transfert_habitat_tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            Directory.SetCurrentDirectory(dossier);
            return dossier;
        }

        /// <summary>
        /// Écrit dans le dossier de travail la configuration qui mène au remplaçant de SQL Server
        /// </summary>
        public static void ConfigurerHabitat(string catalogue)
        {
            FormFichierConfiguration.Bdd_Serveur = "127.0.0.1";
            FormFichierConfiguration.Bdd_Instance = ServeurSql.Instance;
            FormFichierConfiguration.Bdd_Catalogue = catalogue;
            FormFichierConfiguration.orsa_Bdd_Serveur = "127.0.0.1";
            FormFichierConfiguration.orsa_Bdd_Instance = ServeurSql.Instance;
            FormFichierConfiguration.orsa_Bdd_Catalogue = catalogue;
            using (FormFichierConfiguration form = new FormFichierConfiguration(true))
                form.Creer_fichier_configuration();
        }

        /// <summary>
        /// Form1 lancée comme par Program, dans le dossier de travail courant : la configuration
        /// s'ouvre au chargement (et se ferme seule quand le fichier existe)
        /// </summary>
        public static Form1 DemarrerForm1()
        {
            Form1 form = new Form1();
            Dialogues.Mener(() => form.Show());
            return form;
        }

        /// <summary>
        /// Laisse passer les messages de fenêtre jusqu'à ce que la condition soit remplie (10 s au plus par défaut)
        /// </summary>
        public static bool Attendre(Func<bool> condition, int secondes = 10)
        {
            DateTime limite = DateTime.Now.AddSeconds(secondes);
            while (!condition() && DateTime.Now < limite)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        public static object Champ(object objet, string nom)
        {
            return objet.GetType().GetField(nom, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objet);
        }

        public static object Appeler(object objet, string methode, params object[] arguments)
        {
            return objet.GetType().GetMethod(methode, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objet, arguments);
        }

        public static T Controle<T>(Control parent, string nom) where T : Control
        {
            return (T)parent.Controls.Find(nom, true)[0];
        }
    }
}
