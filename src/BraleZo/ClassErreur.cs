using System;
using System.IO;

namespace BraleZo.RecupErreur
{
    /// <summary>
    /// Journal des erreurs : chaque erreur est ajoutée au fichier, le traitement continue
    /// </summary>
    public static class ClassErreur
    {
        public const string fichier_erreurs = "journal_erreurs.txt";
        private static readonly object verrou = new object();

        public static void Erreur(string message, string titre)
        {
            try
            {
                lock (verrou)
                {
                    File.AppendAllText(fichier_erreurs, DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " - " + titre + Environment.NewLine + message + Environment.NewLine + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                //Le journal ne doit pas arrêter le traitement
            }
        }
    }
}
