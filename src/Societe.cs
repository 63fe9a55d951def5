using System;

namespace Transfert_habitat
{
    /// <summary>
    /// Société d'Habitat (table societe)
    /// </summary>
    public class Societe
    {
        public Int16 Soc_Id { get; set; }
        public string Soc_Nom_Courant { get; set; }
    }
}
