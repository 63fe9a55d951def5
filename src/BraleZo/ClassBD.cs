using System;
using System.Data.SqlClient;

namespace BraleZo.BD
{
    /// <summary>
    /// Accès à une base SQL Server : une connexion, une commande réutilisée d'une requête à
    /// l'autre, un adaptateur et la transaction en cours
    /// </summary>
    public class ClassBD
    {
        public SqlConnection ConnSql { get; set; }
        public SqlCommand Cmd { get; set; }
        public SqlDataAdapter DataAdapter { get; set; }
        public SqlTransaction Trans { get; set; }
        public string Catalog { get; set; }

        /// <summary>
        /// Prépare la connexion au catalogue de serveur\instance (la connexion reste fermée)
        /// </summary>
        public ClassBD(string type_bd, string catalogue, string serveur, string instance)
        {
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.UserID = "clients";
            sb.Password = "PASSWORD_PLACEHOLDER";
            sb.InitialCatalog = catalogue;
            sb.DataSource = serveur + "\\" + instance;

            Catalog = catalogue;
            ConnSql = new SqlConnection(sb.ConnectionString);
            Cmd = ConnSql.CreateCommand();
            DataAdapter = new SqlDataAdapter();
        }

        /// <summary>
        /// Ajouter un paramètre à la commande, ou changer sa valeur s'il y est déjà
        /// </summary>
        public void AjouterParam(string nom, object valeur)
        {
            if (valeur == null)
                valeur = DBNull.Value;

            if (Cmd.Parameters.Contains(nom))
                Cmd.Parameters[nom].Value = valeur;
            else
                Cmd.Parameters.AddWithValue(nom, valeur);
        }
    }
}
