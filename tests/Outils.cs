using System;
using System.IO;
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

        public static T Controle<T>(Control parent, string nom) where T : Control
        {
            return (T)parent.Controls.Find(nom, true)[0];
        }
    }
}
