using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Transfert_habitat.Tests
{
    /// <summary>
    /// Le remplaçant de SQL Server (stubs/SqlServer) lancé pour les tests sur un dossier de
    /// données neuf ; chaque catalogue est créé depuis sql/schema.sql et les données d'un test
    /// </summary>
    public sealed class ServeurSql : IDisposable
    {
        public const string Instance = "SQLEXPRESS";
        /// <summary>
        /// Found by walking up from the test binaries, so Programme and the scripts resolve
        /// wherever the tests run.
        /// </summary>
        public static readonly string Racine = TrouverRacine();
        static readonly string Programme = Path.Combine(Racine, "stubs", "SqlServer", "bin", "Release", "net10.0", "SqlServer.dll");

        /// <summary>
        /// A new GUID per fixture keeps each run's data files apart.
        /// </summary>
        public readonly string DossierDonnees = Path.Combine(Path.GetTempPath(), "transfert_habitat_tests", "donnees_" + Guid.NewGuid().ToString("N"));
        readonly Process processus;

        public ServeurSql()
        {
            Directory.CreateDirectory(DossierDonnees);
            processus = Process.Start(new ProcessStartInfo("dotnet", $"\"{Programme}\" serve \"{DossierDonnees}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string ligne;
            // Reads standard output until a line contains "listening"; if the process ends first,
            // ReadLine returns null and the assertion fails instead of waiting on a dead server.
            while ((ligne = processus.StandardOutput.ReadLine()) != null && !ligne.Contains("listening")) { }
            Assert.NotNull(ligne);
        }

        /// <summary>
        /// Crée (ou recrée) le catalogue depuis le schéma, puis y passe les scripts de données de tests/data
        /// </summary>
        public void CreerCatalogue(string catalogue, params string[] scriptsDonnees)
        {
            // Les connexions gardées par SqlClient tiennent encore l'ancien fichier
            SqlConnection.ClearAllPools();
            using (Process creation = Process.Start(new ProcessStartInfo("dotnet", $"\"{Programme}\" create \"{DossierDonnees}\" {catalogue} \"{Path.Combine(Racine, "sql", "schema.sql")}\"") { UseShellExecute = false }))
            {
                // A non-zero exit code from the create command fails the test before any data
                // script runs.
                creation.WaitForExit();
                Assert.Equal(0, creation.ExitCode);
            }
            foreach (string script in scriptsDonnees)
                PasserScript(catalogue, script);
        }

        /// <summary>
        /// Passe sur le catalogue un script de données de tests/data
        /// </summary>
        public static void PasserScript(string catalogue, string script)
        {
            // The whole file goes to the server as one command, so a script may hold several
            // statements.
            Executer(catalogue, File.ReadAllText(Path.Combine(Racine, "tests", "data", script)));
        }

        public static string ChaineConnexion(string catalogue)
        {
            return new SqlConnectionStringBuilder { DataSource = "127.0.0.1\\" + Instance, InitialCatalog = catalogue, UserID = "clients", Password = "tests" }.ConnectionString;
        }

        public static int Executer(string catalogue, string sql)
        {
            using (SqlConnection connexion = new SqlConnection(ChaineConnexion(catalogue)))
            using (SqlCommand commande = new SqlCommand(sql, connexion))
            {
                connexion.Open();
                return commande.ExecuteNonQuery();
            }
        }

        public static object Valeur(string catalogue, string sql)
        {
            using (SqlConnection connexion = new SqlConnection(ChaineConnexion(catalogue)))
            using (SqlCommand commande = new SqlCommand(sql, connexion))
            {
                connexion.Open();
                return commande.ExecuteScalar();
            }
        }

        static string TrouverRacine()
        {
            string dossier = AppDomain.CurrentDomain.BaseDirectory;
            // Stops at the first ancestor that holds sql/schema.sql; TrimEnd drops a trailing
            // separator so GetDirectoryName moves up one level instead of only removing that
            // separator.
            while (!File.Exists(Path.Combine(dossier, "sql", "schema.sql")))
                dossier = Path.GetDirectoryName(dossier.TrimEnd(Path.DirectorySeparatorChar));
            return dossier;
        }

        public void Dispose()
        {
            // Pools are cleared first so that no pooled connection outlives the killed server.
            SqlConnection.ClearAllPools();
            processus.Kill();
            processus.WaitForExit();
        }
    }

    [CollectionDefinition("Serveur SQL")]
    public class CollectionServeurSql : ICollectionFixture<ServeurSql> { }
}
