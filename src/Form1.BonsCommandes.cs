/*
 * Copies purchase orders from a remote client-site database into the bd_habitat database, as part
 * of the main form. Each remote order picked since the last transfer is matched to a bd_habitat
 * order through client_client_info, or created if it has no match. The code then rebuilds the
 * customer person and the delivery-address link, and stores the totals and the vendor label. Last,
 * it replaces the order's lines, comments and observations. Both databases are driven through
 * their shared Cmd and DataAdapter, so each step sets CommandText and parameters just before it
 * runs. A failure stores a message in statut_transfert and ends the run with an exception;
 * articles that cannot be matched are collected and reported once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.Common;
using BraleZo.BD;
using System.Data;
using BraleZo.RecupErreur;
using System.Globalization;

namespace Transfert_habitat
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs the transfer for one remote site. bd_site_distant is the open connection to that
        /// site, and drSiteDistant is its settings row, read only for ct_libelle in logs and
        /// messages. It relies on form fields set elsewhere: bd_habitat, num_cli,
        /// numero_fournisseur_habitat, dt_tva and DernierTransfert_site_distant. Orders are written
        /// one after another with no transaction in sight here, so orders already written before an
        /// exception stay in bd_habitat. It returns nothing; success means it did not throw.
        /// </summary>
        private void RemonterBonsCommandes(ClassBD bd_site_distant, DataRow drSiteDistant)
        {
            // Every exception below ends in the catch at the end of the method, which logs the
            // failure and throws again with statut_transfert as the message. This holds for
            // exceptions rethrown by an inner catch with a specific message and for those raised
            // with no inner catch.
            try
            {
                // Start and end markers frame each site's run in the journal; the end marker
                // differs between success and failure.
                Ecrire_journal("-------Debut remonter bons de commandes " + drSiteDistant["ct_libelle"].ToString() + " ---------");

                // The adapter fills this table with every column of bon_commande; the loop reads
                // bc_id, bc_cli, bc_date, bc_date_liv and bc_etat from each row.
                DataTable dtBonCommandes = new DataTable();

                // 10/07/2020: commencer par rechercher ceux du site distant, seulement ceux après le dernier transfert
                string query = "";
                // DernierTransfert_site_distant is a nullable timestamp. When it is set, only
                // orders with at least one j_bon_commande entry dated strictly after it are taken.
                // An order journaled several times is still returned once, because the filter is
                // an IN subquery.
                if (this.DernierTransfert_site_distant != null)
                {
                    // The timestamp is put into the SQL text as a quoted literal, in
                    // year-month-day order followed by the time; the null-conditional call cannot
                    // yield null in this branch.
                    query = "SELECT * FROM bon_commande bc WHERE bc_id in (SELECT jbc_id FROM j_bon_commande j WHERE j.j_date > '" + this.DernierTransfert_site_distant?.ToString("yyyyMMdd HH:mm:ss") + "')";
                } else //Si il n'y a pas de DernierTransfert_site_distant , c'est qu'aucun transfert n'a encore eut lieu, on prends tout.
                {
                    query = "SELECT * FROM bon_commande bc";
                }

                // Reading the remote orders is the first database call of the run; its error
                // message names num_cli, the client number used in bd_habitat, not the remote site
                // label.
                try
                {
                    // The shared command is reused: making it the adapter's SelectCommand makes
                    // Fill run the text just assigned. Every later read on either database follows
                    // this same three-step pattern.
                    bd_site_distant.Cmd.CommandText = query;
                    bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                    bd_site_distant.DataAdapter.Fill(dtBonCommandes);
                }
                catch(Exception ex)
                {
                    // statut_transfert is filled before the rethrow, so the outer catch keeps this
                    // specific message instead of building its generic one.
                    statut_transfert = string.Format("Une erreur est survenue lors de la récupération des bons de commande dans la BD du site client n° {0}.\n{1}", num_cli, ex.ToString());
                    throw ex;
                }
                // nbtraite counts every remote order read, including those the supplier test
                // skips, so progress percentages measure position in the whole list.
                int nbtraite = 0;
                // Gathers one text block per order that had articles with no match in bd_habitat;
                // STransfertartNonSyncInfo is the block being built, and it always starts with the
                // site label.
                List<string> STransfertartNonSync = new List<string>();
                string STransfertartNonSyncInfo = "site client: " + drSiteDistant["ct_libelle"].ToString();
                // Rows are taken in the order the adapter returned them, and the query gives no
                // ORDER BY.
                for (int i = 0; i < dtBonCommandes.Rows.Count; i++)  // Récupérer toutes les lignes des bons de commandes du site client
                {
                    // Only orders for which Tous_elems_fournisseur_different_de_habitat returns
                    // false are transferred. For the others nothing is written and no progress is
                    // reported.
                    DataRow row = dtBonCommandes.Rows[i];
                    nbtraite++;

                    ///Tous les articles du site fournisseur soit différent de habitat
                    if (!Tous_elems_fournisseur_different_de_habitat(bd_site_distant, row["bc_id"].ToString()))//Il y a des articles liés au site habitat dans le bon de commande ==> transfer nécessaire
                    {
                        // 10/07/2020: Recherche du bon de commande d'origine dans la BD Habitat: utiliser cci_bc_origine
                        string queryBonCommande = String.Format("SELECT * FROM client_client_info WHERE cci_client = {0} and cci_bc_origine = {1}", num_cli, row["bc_id"]);
                        // Receives the client_client_info rows with cci_client equal to num_cli
                        // and cci_bc_origine equal to the remote bc_id. A row here means this
                        // remote order was already transferred, and its cci_bc gives the
                        // bd_habitat order id.
                        DataTable dtCciOrigine = new DataTable();

                        try
                        {
                            // Ids are put straight into this SQL text as numbers; the bd_habitat
                            // command and adapter are reused the same way as the remote ones.
                            bd_habitat.Cmd.CommandText = queryBonCommande;
                            bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                            bd_habitat.DataAdapter.Fill(dtCciOrigine);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la récupération des infos client_client_info du bon de commande d'origine ", row["bc_id"]) + string.Format("{0} du client n° {1} dans la BD Habitat.\n", row["bc_id"], num_cli) + ex.ToString();
                            throw ex;
                        }

                        // 10/07/2020: Recherche du bon de commande d'origine dans la BD Habitat
                        bool bon_commande_origine_existe = ((dtCciOrigine != null) && (dtCciOrigine.Rows.Count > 0));

                        // dtCciOrigine ne renvoie rien, il faut donc créer le bcID.
                        int? bonCommID = null;
                        // With no mapping row, a new bd_habitat order id is allocated and the
                        // order is inserted; otherwise the order found is updated in place. Both
                        // branches leave bonCommID non-null, which the later .Value reads rely on.
                        if (bon_commande_origine_existe == false)
                        {
                            // A null id stops the run, and the exception carries whatever text
                            // statut_transfert holds at that moment.
                            bonCommID = GetNewBonCommandeID(bd_habitat);

                            if (bonCommID == null)
                                throw new Exception(this.statut_transfert);

                            // The new order belongs to num_cli in bd_habitat, not to the remote
                            // bc_cli; only the order date, delivery date and state are copied from
                            // the remote row.
                            queryBonCommande = "INSERT INTO bon_commande (bc_id,bc_date,bc_cli,bc_util,bc_date_valid,bc_poste,bc_vendeur,bc_date_liv,bc_etat) values (@bc_id, @bc_date, @bc_cli, @bc_util, @bc_date_valid, @bc_poste, @bc_vendeur, @bc_date_liv, @bc_etat)";

                            bd_habitat.Cmd.CommandText = queryBonCommande;

                            // The parameter names match the placeholders of the INSERT just
                            // assigned; bc_id is the freshly allocated bd_habitat id, not the
                            // remote one.
                            bd_habitat.AjouterParam("@bc_id", bonCommID);
                            bd_habitat.AjouterParam("@bc_date", row["bc_date"]);
                            bd_habitat.AjouterParam("@bc_cli", num_cli);
                            // For every created order, bc_util and bc_poste are fixed to 0 and
                            // bc_date_valid is left null.
                            bd_habitat.AjouterParam("@bc_util", 0);
                            bd_habitat.AjouterParam("@bc_date_valid", DBNull.Value);
                            bd_habitat.AjouterParam("@bc_poste", 0);

                            // 10/07/2020: Ne PAS PRENDRE vdr_id comme vendeur, car vdr_id est un id de la table Vendeur alors que 
                            // bc_vendeur est un id de la table personne
                            bd_habitat.AjouterParam("@bc_vendeur", DBNull.Value);

                            // Delivery date and state are passed as the raw remote column values,
                            // with no conversion.
                            bd_habitat.AjouterParam("@bc_date_liv", row["bc_date_liv"]);
                            bd_habitat.AjouterParam("@bc_etat", row["bc_etat"]);

                            try
                            {
                                // The insert must succeed before anything else is written for this
                                // order, because client_client_info and the order lines below
                                // refer to bonCommID.
                                bd_habitat.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = string.Format("Une erreur est survenue lors de la création du bon de commande d'origine n° {0} ", row["bc_id"]) + "du site client n° " + num_cli + " dans la BD du Habitat.\n" + ex.ToString();
                                throw ex;
                            }

                            // The log pairs the remote id with the new one; for example, remote
                            // order 57 written as bd_habitat order 1204 logs "id origine: 57, id:
                            // 1204".
                            Ecrire_journal(string.Format(@"- creation bon commande => id origine: {0}, id: {1}", row["bc_id"], bonCommID));

                        }
                        else
                        { // mise à jour du bon de commande trouvé
                            // If several mapping rows match, only the first is used; cci_bc is the
                            // bd_habitat id of this remote order.
                            bonCommID = Convert.ToInt32(dtCciOrigine.Rows[0]["cci_bc"]);

                            // SET bc_id and WHERE both use @bc_id, bound to bonCommID, so the id
                            // stays the same and only the other columns are overwritten with the
                            // current remote values.
                            queryBonCommande = "UPDATE bon_commande SET bc_id = @bc_id, bc_date = @bc_date, bc_cli = @bc_cli, bc_util = @bc_util, " +
                                                                "bc_date_valid = @bc_date_valid, bc_poste = @bc_poste, bc_vendeur = @bc_vendeur, " +
                                                                "bc_date_liv = @bc_date_liv, bc_etat = @bc_etat " +
                                        "WHERE bc_id = @bc_id";

                            bd_habitat.Cmd.CommandText = queryBonCommande;

                            // 10/07/2020: Utiliser bonCommID pour tous les bc_id (aussi dans le point WHERE)
                            bd_habitat.AjouterParam("@bc_id", bonCommID);

                            bd_habitat.AjouterParam("@bc_date", row["bc_date"]);
                            bd_habitat.AjouterParam("@bc_cli", num_cli);
                            bd_habitat.AjouterParam("@bc_util", 0);
                            bd_habitat.AjouterParam("@bc_date_valid", DBNull.Value);
                            bd_habitat.AjouterParam("@bc_poste", DBNull.Value);

                            // 10/07/2020: Ne PAS PRENDRE vdr_id comme vendeur, car vdr_id est un id de la table Vendeur alors que 
                            // bc_vendeur est un id de la table personne
                            bd_habitat.AjouterParam("@bc_vendeur", DBNull.Value);
                            
                            bd_habitat.AjouterParam("@bc_date_liv", row["bc_date_liv"]);
                            bd_habitat.AjouterParam("@bc_etat", row["bc_etat"]);

                            try
                            {
                                // Errors from this update are rethrown with a message naming the
                                // remote order id and num_cli.
                                bd_habitat.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = string.Format("Une erreur est survenue lors de la mise à jour du bon de commande d'origine n° {0} du site client n° {1} dans la BD du Habitat.\n", row["bc_id"], num_cli) + ex.ToString();
                                throw ex;
                            }

                            // Logs the remote id first and the bd_habitat id second.
                            Ecrire_journal(string.Format(@"- mise à jour bon commande => id: {0}, id: {1}", row["bc_id"], bonCommID));

                        }

                        // These totals cover every remote line of the order, including lines for
                        // other suppliers and lines whose article cannot be matched, and they use
                        // the remote ebc_ht and ebc_tva. They are stored in client_client_info and
                        // are not rebuilt from the prices worked out further down.
                        decimal montantTTCTotalBonDeCommande = 0;
                        decimal montantHTTotalBonDeCommande = 0;
                        decimal montantTVATotalBonDeCommande = 0;

                        // Holds the remote order lines with their article columns. It is read
                        // twice: first for the totals, then to write the lines into bd_habitat.
                        DataTable dtElemsBonCommande = new DataTable();
                        // The inner JOIN on article drops lines whose article row is gone. The
                        // LEFT JOIN on article_sous_famille keeps lines with no subfamily, leaving
                        // asf_sous_fam null, which later becomes an empty string.
                        string queryElemsBonCommande = "SELECT elem_bon_commande.*, asf.*, article.art_fournisseur, ra_ref FROM elem_bon_commande " +
                                        "JOIN article ON article.art_id = elem_bon_commande.ebc_art " +
                                        // one reference per article, so that each line is read once
                                        "JOIN ref_article on ra_art = ebc_art AND ra_id = (SELECT MIN(r.ra_id) FROM ref_article r WHERE r.ra_art = ebc_art) " +
                                        "LEFT JOIN article_sous_famille asf ON asf.asf_art = elem_bon_commande.ebc_art " +
                                        string.Format("WHERE elem_bon_commande.ebc_bc = '{0}'", row["bc_id"]);

                        try
                        {
                            // The order id is quoted in this filter, unlike the bd_habitat
                            // queries, which put ids in bare.
                            bd_site_distant.Cmd.CommandText = queryElemsBonCommande;
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(dtElemsBonCommande);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la récupération des elements du bon de commande n° {0} dans la BD ", row["bc_id"]) + "du site distant n° "+num_cli+".\n" + ex.ToString();
                            throw ex;
                        }

                        foreach (DataRow drElem in dtElemsBonCommande.Rows) //Pour chaque element de ce bon de commande, cumuler les montants HT, TVA et TTC du bon 
                        {
                            decimal montantHTElem;
                            decimal montantTVAElem;
                            // Both amounts must parse under the current culture. A null column
                            // becomes an empty string, fails TryParse and ends the run. For
                            // example, ebc_ht 10.50 and ebc_tva 2.10 add 10.50 to HT, 2.10 to TVA
                            // and 12.60 to TTC.
                            if (Decimal.TryParse(drElem["ebc_ht"].ToString(), out montantHTElem) && Decimal.TryParse(drElem["ebc_tva"].ToString(), out montantTVAElem))
                            {
                                montantHTTotalBonDeCommande += montantHTElem;
                                montantTVATotalBonDeCommande += montantTVAElem;
                                montantTTCTotalBonDeCommande += montantHTElem + montantTVAElem;
                            }
                            else
                            {
                                // No statut_transfert is set here, so the outer catch uses this
                                // exception's text unless statut_transfert already holds a
                                // message.
                                throw new Exception("Calcul de montant de bon de commande n° " + row["bc_id"] + ". Impossible de récupérer le montant ht et tva de elem_bon_commande ebc_libelle: " + drElem["ebc_libelle"]);
                            }
                        }

                        // Verifier que la personne liée au client du bon de commande existe, correspondant au bon de commande d'origine du site fournisseur
                        DataTable dtPersonne = new DataTable();
                        DataRow rowExistePersonne = null;
                        // The customer person is reached through client_credit: bc_cli is a cc_id,
                        // and cc_pers holds the person id.
                        string queryPersonne = "SELECT * FROM personne where pers_id " +
                                        string.Format("in (SELECT cc_pers from client_credit where cc_id = {0})", row["bc_cli"]);
                        try
                        {
                            bd_site_distant.Cmd.CommandText = queryPersonne;
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(dtPersonne);
                            
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la récupération de la personne liée au client du bon de commande n° {0} dans la BD ", row["bc_id"]) + "du site distant n° " + num_cli + ".\n" + ex.ToString();
                            throw ex;
                        }

                        // An order whose customer has no person row stops the whole run, not just
                        // this order.
                        if (dtPersonne == null || dtPersonne.Rows.Count <= 0)
                        {
                            statut_transfert = "Impossible de retrouver la ligne PERSONNE lié au bon de commande n° " + row["bc_id"];
                            throw new Exception(statut_transfert);
                        }
 
                        // Only the first matching person is used. This row is later overwritten in
                        // memory with the delivery person's fields; the changes are never written
                        // back to the remote database.
                        rowExistePersonne = dtPersonne.Rows[0];

                        // Nouvelle personne pour le transfert
                        Nullable<int> pers_id = GetNewPersID(bd_habitat);
                        // GetNewPersID runs for every order before the code knows whether the
                        // person already exists; if a match is found below, this id is replaced
                        // and not used.
                        if (pers_id == null)
                            throw new Exception(this.statut_transfert);

                        // Verifier que les infos_bon_commdande existent pour le bon de commdande d'origine
                        DataTable dtInfoCompl = new DataTable();
                        DataRow drInfoCompl = null;
                        // info_compl_bon_commande_habitat must have a row for the order.
                        // drInfoCompl then supplies the delivery person, the commercial, the
                        // invoice and the closing state used later.
                        string queryInfoCompl = string.Format("SELECT * FROM info_compl_bon_commande_habitat WHERE icbc_bon = {0}", row["bc_id"]);
                        try
                        {
                            bd_site_distant.Cmd.CommandText = queryInfoCompl;
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(dtInfoCompl);

                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la récupération des info_compl_bon_commande_habitat du bon de commande n° {0} dans la BD ", row["bc_id"]) + "du site distant n° " + num_cli + ".\n" + ex.ToString();
                            throw ex;
                        }

                        // A missing info row ends the run, because the vendor label and the
                        // client_client_info values depend on it.
                        if (dtInfoCompl == null || dtInfoCompl.Rows.Count <= 0)
                        {
                            statut_transfert = "ERREUR.\n\nImpossible de retrouver la ligne info compl bon commande lié au bon de commande n° " + row["bc_id"] + ".";
                            throw new Exception(statut_transfert);
                        }

                        // Vérifier la prescénce de adresse livraison différente
                        drInfoCompl = dtInfoCompl.Rows[0];
                        if (drInfoCompl != null)
                        {
                            // icbc_adr_livr holds a remote person id; a DBNull becomes an empty
                            // string, which skips the swap below.
                            var persLivID = drInfoCompl["icbc_adr_livr"].ToString();
                            // Modifier l'adresse de livraison
                            if(!String.IsNullOrEmpty(persLivID))
                            {
                                // This lookup has no inner catch, so a failure reaches the outer
                                // handler.
                                string queryPersLiv = "SELECT * FROM personne WHERE pers_id = @pers_id";                            
                                DataTable dtPersLiv = new DataTable();
                                bd_site_distant.Cmd.CommandText = queryPersLiv;
                                bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                                bd_site_distant.AjouterParam("@pers_id", persLivID);
                                bd_site_distant.DataAdapter.Fill(dtPersLiv);              

                                // If the delivery person is not found, the customer's own name and
                                // address are kept. Only the name, first name, both address lines,
                                // pers_cpost and pers_BDIS are replaced. Phone, date of birth and
                                // the other fields stay the customer's, so the merged row mixes
                                // both persons.
                                if (dtPersLiv != null && dtPersLiv.Rows.Count > 0)
                                {
                                    DataRow rowPersLiv = dtPersLiv.Rows[0];
                                    rowExistePersonne["pers_nom"] = rowPersLiv["pers_nom"];
                                    rowExistePersonne["pers_prenom"] = rowPersLiv["pers_prenom"];
                                    rowExistePersonne["pers_adr1"] = rowPersLiv["pers_adr1"];
                                    rowExistePersonne["pers_adr2"] = rowPersLiv["pers_adr2"];
                                    rowExistePersonne["pers_cpost"] = rowPersLiv["pers_cpost"];
                                    rowExistePersonne["pers_BDIS"] = rowPersLiv["pers_BDIS"];
                                }
                            }
                            
                        }

                        // vérifier que le client existe dans la BD habitat, en matchant le nom, prénom, tel, adr1 et date_naiss
                        // si ce client n'existe pas, le créer, sinon récupérer son numero
                        bool blnClientExiste = false;
                        // Each of the five columns matches when the stored value equals the
                        // parameter or is NULL, so a stored NULL acts as a wildcard. Under SQL
                        // comparison rules a null parameter never equals anything, so for that
                        // column only rows holding NULL match.
                        string queryPersonneHabitat = "SELECT * FROM personne WHERE (pers_nom IS NULL OR pers_nom = @pers_nom) AND (pers_prenom IS NULL OR pers_prenom = @pers_prenom) AND (pers_tel IS NULL OR pers_tel = @pers_tel) AND (pers_adr1 IS NULL OR pers_adr1 = @pers_adr1) AND (pers_date_naiss IS NULL OR pers_date_naiss = @pers_date_naiss)";
                        DataTable dtPersonneHabitat = new DataTable();
                        // The parameters are added after SelectCommand is set; Fill runs the
                        // command with them when it is called below.
                        bd_habitat.Cmd.CommandText = queryPersonneHabitat;
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;

                        // Matching uses the merged row. After a delivery swap, the name and
                        // address are the delivery person's, while the phone and date of birth are
                        // still the customer's.
                        bd_habitat.AjouterParam("@pers_nom", rowExistePersonne["pers_nom"]);
                        bd_habitat.AjouterParam("@pers_prenom", rowExistePersonne["pers_prenom"]);
                        bd_habitat.AjouterParam("@pers_tel", rowExistePersonne["pers_tel"]);
                        bd_habitat.AjouterParam("@pers_adr1", rowExistePersonne["pers_adr1"]);
                        bd_habitat.AjouterParam("@pers_date_naiss", rowExistePersonne["pers_date_naiss"]);

                        bd_habitat.DataAdapter.Fill(dtPersonneHabitat);

                        DataRow drPersonneHabitat = null;
                        // When several persons match, the first row returned wins; no ordering is
                        // given.
                        if (dtPersonneHabitat.Rows.Count > 0)
                        {
                            blnClientExiste = true; drPersonneHabitat = dtPersonneHabitat.Rows[0];
                        }


                        // With no match, the person is inserted under the id from GetNewPersID;
                        // with a match, the found person is overwritten, and the link and
                        // client_client_info below use its pers_id.
                        if (!blnClientExiste)
                        {                          
                            string queryEcrirePersonne = "INSERT INTO personne (pers_id,pers_nom,pers_prenom,pers_civ,pers_tel,pers_gsm,pers_fax,pers_email,pers_adr1,pers_adr2,pers_cpost,pers_BDIS,pers_pays,pers_date_naiss,pers_lieu_naiss,pers_effacer,pers_refus) values (@pers_id, @pers_nom, @pers_prenom, @pers_civ, @pers_tel, @pers_gsm, @pers_fax, @pers_email, @pers_adr1, @pers_adr2, @pers_cpost, @pers_BDIS, @pers_pays, @pers_date_naiss, @pers_lieu_naiss, @pers_effacer, @pers_refus)";
                            bd_habitat.Cmd.CommandText = queryEcrirePersonne;
                            // All seventeen columns are copied from the merged remote row, apart
                            // from pers_id.
                            bd_habitat.AjouterParam("@pers_id", pers_id);
                            bd_habitat.AjouterParam("@pers_nom", rowExistePersonne["pers_nom"]);
                            bd_habitat.AjouterParam("@pers_prenom", rowExistePersonne["pers_prenom"]);
                            bd_habitat.AjouterParam("@pers_civ", rowExistePersonne["pers_civ"]);
                            bd_habitat.AjouterParam("@pers_tel", rowExistePersonne["pers_tel"]);
                            bd_habitat.AjouterParam("@pers_gsm", rowExistePersonne["pers_gsm"]);
                            bd_habitat.AjouterParam("@pers_fax", rowExistePersonne["pers_fax"]);
                            bd_habitat.AjouterParam("@pers_email", rowExistePersonne["pers_email"]);
                            bd_habitat.AjouterParam("@pers_adr1", rowExistePersonne["pers_adr1"]);
                            bd_habitat.AjouterParam("@pers_adr2", rowExistePersonne["pers_adr2"]);
                            bd_habitat.AjouterParam("@pers_cpost", rowExistePersonne["pers_cpost"]);
                            bd_habitat.AjouterParam("@pers_BDIS", rowExistePersonne["pers_BDIS"]);
                            bd_habitat.AjouterParam("@pers_pays", rowExistePersonne["pers_pays"]);
                            bd_habitat.AjouterParam("@pers_date_naiss", rowExistePersonne["pers_date_naiss"]);
                            bd_habitat.AjouterParam("@pers_lieu_naiss", rowExistePersonne["pers_lieu_naiss"]);
                            bd_habitat.AjouterParam("@pers_effacer", rowExistePersonne["pers_effacer"]);
                            bd_habitat.AjouterParam("@pers_refus", rowExistePersonne["pers_refus"]);

                            // The person insert and update have no inner catch; their errors get
                            // the outer generic message unless statut_transfert already holds one.
                            bd_habitat.Cmd.ExecuteNonQuery();

                            Ecrire_journal(string.Format(@"- creation personne => id: {0}, nom: {1}, prenom: {2}", pers_id, rowExistePersonne["pers_nom"], rowExistePersonne["pers_prenom"]));

                        }
                        else
                        {
                            // Ecrire les infos de la personne du distant dans habitat
                            pers_id = Convert.ToInt32(drPersonneHabitat["pers_id"]);
                            // The update overwrites every listed column of the matched bd_habitat
                            // person with the merged remote values, including pers_effacer and
                            // pers_refus.
                            String queryEcrirePersonne = "UPDATE personne SET pers_nom = @pers_nom, pers_prenom = @pers_prenom, pers_civ = @pers_civ, pers_tel = @pers_tel, pers_gsm = @pers_gsm, " +
                                             "pers_fax = @pers_fax, pers_email = @pers_email, pers_adr1 = @pers_adr1, pers_adr2 = @pers_adr2, pers_cpost = @pers_cpost, pers_BDIS = @pers_BDIS, pers_pays = @pers_pays, pers_date_naiss = @pers_date_naiss, pers_lieu_naiss = @pers_lieu_naiss, pers_effacer = @pers_effacer, pers_refus = @pers_refus " +
                                            "WHERE pers_id = @pers_id";
                            bd_habitat.Cmd.CommandText = queryEcrirePersonne;
                            bd_habitat.AjouterParam("@pers_id", pers_id);
                            bd_habitat.AjouterParam("@pers_nom", rowExistePersonne["pers_nom"]);
                            bd_habitat.AjouterParam("@pers_prenom", rowExistePersonne["pers_prenom"]);
                            bd_habitat.AjouterParam("@pers_civ", rowExistePersonne["pers_civ"]);
                            bd_habitat.AjouterParam("@pers_tel", rowExistePersonne["pers_tel"]);
                            bd_habitat.AjouterParam("@pers_gsm", rowExistePersonne["pers_gsm"]);
                            bd_habitat.AjouterParam("@pers_fax", rowExistePersonne["pers_fax"]);
                            bd_habitat.AjouterParam("@pers_email", rowExistePersonne["pers_email"]);
                            bd_habitat.AjouterParam("@pers_adr1", rowExistePersonne["pers_adr1"]);
                            bd_habitat.AjouterParam("@pers_adr2", rowExistePersonne["pers_adr2"]);
                            bd_habitat.AjouterParam("@pers_cpost", rowExistePersonne["pers_cpost"]);
                            bd_habitat.AjouterParam("@pers_BDIS", rowExistePersonne["pers_BDIS"]);
                            bd_habitat.AjouterParam("@pers_pays", rowExistePersonne["pers_pays"]);
                            bd_habitat.AjouterParam("@pers_date_naiss", rowExistePersonne["pers_date_naiss"]);
                            bd_habitat.AjouterParam("@pers_lieu_naiss", rowExistePersonne["pers_lieu_naiss"]);
                            bd_habitat.AjouterParam("@pers_effacer", rowExistePersonne["pers_effacer"]);
                            bd_habitat.AjouterParam("@pers_refus", rowExistePersonne["pers_refus"]);

                            bd_habitat.Cmd.ExecuteNonQuery();
                            Ecrire_journal(string.Format(@"- mise à jour personne => id: {0}, nom: {1}, prenom: {2}", pers_id, rowExistePersonne["pers_nom"], rowExistePersonne["pers_prenom"]));
                        }
                        // vérifier si l'addresse de livraison du client existe
                        // 10/07/2020: Ce test est valable que le client existe ou pas. 
                        string queryAdresseLivraison = string.Format("SELECT * FROM adresse_livraison_client WHERE adrl_cli = {0} and adrl_pers = {1}", num_cli, pers_id);
                        DataTable dtAdresseLivraison = new DataTable();
                        // The link between num_cli and this person is created once; an existing
                        // adresse_livraison_client row is left as it is.
                        bd_habitat.Cmd.CommandText = queryAdresseLivraison;
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        bd_habitat.DataAdapter.Fill(dtAdresseLivraison);

                        // An empty result means the client has no link to this person yet, so one
                        // is inserted.
                        if (dtAdresseLivraison == null || dtAdresseLivraison.Rows.Count <= 0)
                        {
                            string queryCreerAdresseLivraison = "INSERT INTO adresse_livraison_client(adrl_cli, adrl_pers) values (@adrl_cli, @adrl_pers)";
                            bd_habitat.Cmd.CommandText = queryCreerAdresseLivraison;

                            bd_habitat.AjouterParam("@adrl_cli", num_cli);
                            bd_habitat.AjouterParam("@adrl_pers", pers_id);

                            bd_habitat.Cmd.ExecuteNonQuery();

                            Ecrire_journal("- création adresse livraison client => client: " + num_cli + ", personne: " + pers_id);
                        }

                        // récupérer le libellé du vendeur basé sur commercial id
                        string cm_vendeur_libelle = "";
                        DataTable dtVendeur = new DataTable();
                        // The vendor label comes from the remote site: icbc_commercial is a
                        // commercial id whose cm_vendeur points to vendeur. The label, not an id,
                        // is what client_client_info stores.
                        string queryVendeur = "select vend_libelle from vendeur v join commercial c on v.vend_id = c.cm_vendeur where c.cm_id = @cm_id";

                        bd_site_distant.Cmd.CommandText = queryVendeur;
                        bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                        // icbc_commercial is passed as is; under SQL rules a null value matches no
                        // commercial, which leads to the exception just below.
                        bd_site_distant.AjouterParam("@cm_id", drInfoCompl["icbc_commercial"]);

                        bd_site_distant.DataAdapter.Fill(dtVendeur);

                        // An order whose commercial has no vendor label stops the run.
                        if (dtVendeur == null || dtVendeur.Rows.Count <= 0)
                        {
                            statut_transfert = string.Format("ERREUR.\nImpossible de récupérer le libellé vendeur du commercial n° {0}.", drInfoCompl["icbc_commercial"]);
                            throw new Exception(statut_transfert);
                        }

                        cm_vendeur_libelle = dtVendeur.Rows[0]["vend_libelle"].ToString();

                        // Unlike the first lookup, this one also filters on cci_bc. On the
                        // creation path it finds nothing, so an insert follows.
                        string queryCci = "SELECT * FROM client_client_info WHERE cci_client = @cci_client and cci_bc_origine = @cci_bc_origine and cci_bc = @cci_bc";
                        DataTable dtCci = new DataTable();

                        DataRow drCci = null;

                        bd_habitat.Cmd.CommandText = queryCci;
                        bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                        // The three lookup values are num_cli, the remote bc_id and the bd_habitat
                        // bonCommID.
                        bd_habitat.AjouterParam("@cci_client", num_cli);
                        bd_habitat.AjouterParam("@cci_bc_origine", row["bc_id"]);
                        bd_habitat.AjouterParam("@cci_bc", bonCommID);

                        try 
                        {
                            bd_habitat.DataAdapter.Fill(dtCci);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la récupération des client_client_info du bon de commande d'origine n° {0} du site distant ", row["bc_id"]) + string.Format("n° {0} correspondant au bon n° {1} de la BD Habitat.\n", num_cli, bonCommID) + ex.ToString();
                            throw ex;
                        }
                    
                        bool blnExisteClientClientInfo = false;
                        // An empty result selects the insert; otherwise the first row found is the
                        // one updated.
                        if (dtCci == null || dtCci.Rows.Count <= 0)
                            blnExisteClientClientInfo = false;
                        else
                        {
                            blnExisteClientClientInfo = true; drCci = dtCci.Rows[0];
                        }

                        // The parameter list is emptied so the three added for the lookup, whose
                        // names the insert reuses, are gone before the write adds its own.
                        bd_habitat.Cmd.Parameters.Clear();
                        if (!blnExisteClientClientInfo)
                        {
                            string queryCreerCci = "INSERT INTO client_client_info " +
                                                " (cci_client, cci_personne, cci_bc, cci_bc_origine, cci_mt_ttc, cci_commercial_origine, cci_mt_ht, cci_mt_tva, cci_fac_origine, cci_etat_BC) values" +
                                                "(@cci_client, @cci_personne, @cci_bc, @cci_bc_origine, @cci_mt_ttc, @cci_commercial_origine, @cci_mt_ht, @cci_mt_tva, @cci_fac_origine, @cci_etat_BC)";

                            bd_habitat.Cmd.CommandText = queryCreerCci;

                            // The row ties the client, the person chosen above, the bd_habitat
                            // order and the remote order together, with the totals computed from
                            // the remote lines.
                            bd_habitat.AjouterParam("@cci_client", num_cli);
                            bd_habitat.AjouterParam("@cci_personne", pers_id);
                            bd_habitat.AjouterParam("@cci_bc", bonCommID);
                            bd_habitat.AjouterParam("@cci_bc_origine", row["bc_id"]);
                            bd_habitat.AjouterParam("@cci_mt_ttc", montantTTCTotalBonDeCommande);
                            bd_habitat.AjouterParam("@cci_commercial_origine", cm_vendeur_libelle);
                            bd_habitat.AjouterParam("@cci_mt_ht", montantHTTotalBonDeCommande);
                            bd_habitat.AjouterParam("@cci_mt_tva", montantTVATotalBonDeCommande);
                            bd_habitat.AjouterParam("@cci_fac_origine", drInfoCompl["icbc_facture"]);
                            // icbc_facture and icbc_cloture are copied as raw values into
                            // cci_fac_origine and cci_etat_BC.
                            bd_habitat.AjouterParam("@cci_etat_BC", drInfoCompl["icbc_cloture"]);

                            try
                            {
                                bd_habitat.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = string.Format("Une erreur est survenue lors de la création des client_client_info du bon de commande d'origine n° {0} du site distant ", row["bc_id"]) + string.Format("n° {0} correspondant au bon n° {1} de la BD Habitat.\n", num_cli, bonCommID) + ex.ToString();
                                throw ex;
                            }

                            Ecrire_journal(string.Format(@"- création client_client_info bon commande => id client: {0}, bc id origine: {1}, bc id: {2}", num_cli, row["bc_id"], bonCommID));
                        }
                        else
                        { // mise à jour de client_client_info
                            // The update leaves cci_client and cci_personne as they were; only the
                            // amounts, vendor label, invoice and state are refreshed.
                            string queryMajCci = "UPDATE client_client_info SET cci_mt_ttc = @cci_mt_ttc, cci_commercial_origine = @cci_commercial_origine, cci_mt_ht = @cci_mt_ht," +
                                              " cci_mt_tva = @cci_mt_tva, cci_fac_origine = @cci_fac_origine, cci_etat_BC = @cci_etat_BC " +
                                              "WHERE cci_bc = @cci_bc and cci_bc_origine = @cci_bc_origine";
                            bd_habitat.Cmd.CommandText = queryMajCci;

                            bd_habitat.AjouterParam("@cci_mt_ttc", montantTTCTotalBonDeCommande);
                            bd_habitat.AjouterParam("@cci_commercial_origine", cm_vendeur_libelle);
                            bd_habitat.AjouterParam("@cci_mt_ht", montantHTTotalBonDeCommande);
                            bd_habitat.AjouterParam("@cci_mt_tva", montantTVATotalBonDeCommande);
                            bd_habitat.AjouterParam("@cci_fac_origine", drInfoCompl["icbc_facture"]);
                            bd_habitat.AjouterParam("@cci_etat_BC", drInfoCompl["icbc_cloture"]);
                            // The key values come from the row just read, and they equal bonCommID
                            // and the remote bc_id.
                            bd_habitat.AjouterParam("@cci_bc", drCci["cci_bc"]);
                            bd_habitat.AjouterParam("@cci_bc_origine", drCci["cci_bc_origine"]);

                            try
                            {
                                bd_habitat.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = string.Format("Une erreur est survenue lors de la mise à jour des client_client_info du bon de commande d'origine n° {0} du site distant ", row["bc_id"]) + string.Format("n° {0} correspondant au bon n° {1} de la BD Habitat.\n", num_cli, bonCommID) + ex.ToString();
                                throw ex;
                            }

                            Ecrire_journal(string.Format(@"- mise à jour client_client_info bon commande => id client: {0}, bc id origine: {1}, bc id: {2}", num_cli, row["bc_id"], bonCommID));
                        }

                        // écrire elements de ce bon de commande                               

                        // supprimer d'abord les elements existants des éléments correspondants au bc_id déjà existants
                        string querySupprElems = string.Format("DELETE FROM elem_bon_commande WHERE ebc_bc = {0}", bonCommID);
                        // Lines are replaced, not merged. Deleting every bd_habitat line of
                        // bonCommID first means that a repeated transfer of the same order
                        // rebuilds its lines instead of doubling them.
                        bd_habitat.Cmd.CommandText = querySupprElems;
                        bd_habitat.Cmd.ExecuteNonQuery();

                        Ecrire_journal(string.Format(@"- suppression elem_bon_commande => bon commande id: {0}, id origine: {1}", bonCommID, row["bc_id"]));
                        // Set when at least one line of this order cannot be matched to a
                        // bd_habitat article.
                        bool log_STransfertartNonSync = false;
                        // Adds a header naming the remote order, so the report groups unmatched
                        // articles by order.
                        STransfertartNonSyncInfo += "\nBon commande => id d'origine n° " + row["bc_id"].ToString();
                        // Second pass over the same remote lines. Lines whose article supplier
                        // differs from numero_fournisseur_habitat are skipped without any log.
                        foreach (DataRow drElem in dtElemsBonCommande.Rows)
                        {
                                 // 10/07/2020: Attention, vu que la relation est articles de Habitat liée à article de Distant Client on prend le champ art_fournisseur
                                if(drElem.Field<Nullable<int>>("art_fournisseur") == numero_fournisseur_habitat)
                                 {
                                    // One of the two branches above set bonCommID, so .Value
                                    // cannot throw here.
                                    int bcID = bonCommID.Value;
                                    // The label is read before matching because it names the line
                                    // in the report of unmatched articles.
                                    string libelleart = CheckNull(drElem["ebc_libelle"].ToString());

                                    // 19/04/2019: Faut chercher l'article du site Distant Client à Habitat, avec la relation articles de Habitat liée à article de Distant Client
                                    Nullable<int> idart = CorrespondanceArtID(drElem["ebc_art"].ToString(), bd_habitat, bd_site_distant);
                                    // When CorrespondanceArtID finds no bd_habitat article, the
                                    // line is not written. Its label and every remote reference
                                    // from GetRefArticle, each on its own "ref:" line, go into the
                                    // report, and the loop moves on.
                                    if (idart == null)
                                    {
                                        log_STransfertartNonSync = true;
                                        DataTable dtRefs = GetRefArticle(drElem["ebc_art"].ToString(), bd_site_distant);
                                        STransfertartNonSyncInfo += "\n- " + libelleart;
                                        foreach (DataRow drRef in dtRefs.Rows)
                                        {
                                            STransfertartNonSyncInfo += "\nref: " + drRef["ra_ref"].ToString();
                                        }
                                        STransfertartNonSyncInfo += "\n";
                                        continue;
                                    }
                                    string refart = CheckNull(drElem["ebc_ref"].ToString());
                                    if (!String.IsNullOrEmpty(libelleart) && libelleart != "NULL")
                                    {
                                        if (libelleart.Contains("'"))
                                        {
                                            int index = libelleart.IndexOf("'");
                                            libelleart = libelleart.Insert(index, "'");
                                        }
                                        libelleart = "'" + libelleart + "'";
                                    }
                                    string famille = CheckNull(drElem["ebc_famille"].ToString());
                                    // 21/02/2019: Utilise le même formatage de decimal dans word, attention ici CultureInfo il faut & pas virgule (,)
                                    string qte = CheckNull(FormatDecimal(drElem["ebc_qte"].ToString()));
                                    string montantht = CheckNull(FormatDecimal(drElem["ebc_pruht"].ToString()));

                                    decimal prixTtc = 0;
                                    decimal prixHt = 0;
                                    int tva = 0;

                                    // The bd_habitat article supplies the cost price, the price
                                    // including tax, the tax code and the family; the remote
                                    // line's own price and family are not written.
                                    string queryArticleHabitat = string.Format("SELECT art_pruht, art_puvttc, art_tva, art_famille from article WHERE art_id = {0}", idart);
                                    DataTable dtArticleHabitat = new DataTable();
                                    bd_habitat.Cmd.CommandText = queryArticleHabitat;
                                    bd_habitat.DataAdapter.SelectCommand = bd_habitat.Cmd;
                                    bd_habitat.DataAdapter.Fill(dtArticleHabitat);

                                    // An article id from CorrespondanceArtID with no row in
                                    // bd_habitat article stops the run.
                                    if ((dtArticleHabitat != null) && (dtArticleHabitat.Rows.Count > 0))
                                    {
                                        prixHt = Convert.ToDecimal(dtArticleHabitat.Rows[0]["art_pruht"].ToString());
                                        prixTtc = Convert.ToDecimal(dtArticleHabitat.Rows[0]["art_puvttc"].ToString());
                                        tva = Convert.ToInt32(dtArticleHabitat.Rows[0]["art_tva"].ToString());
                                    }
                                    else
                                    {
                                        // The message names the bd_habitat article id and order
                                        // id, plus the site label.
                                        statut_transfert = "Impossible de récupérer les infos de l'article " + idart.ToString() + " correspondant au bon de commande " + bcID.ToString() + " de " + drSiteDistant["ct_libelle"];
                                        throw new Exception(statut_transfert);
                                    }

                                    string queryTauxTva = string.Format("SELECT tva_taux from tva WHERE tva_id = '{0}'", tva);
                                    bd_site_distant.Cmd.CommandText = queryTauxTva;
                                    decimal taux = Convert.ToDecimal(bd_site_distant.Cmd.ExecuteScalar());

                                    //Recup du prix remisé (On passe forcément par la famille, dans le cas d'article pas en famille, on aura la remisre 00)
                                    decimal montantHT = 0;
                                    bool estremise = false;
                                    // The result of RecupPrixRemiseHT is multiplied by the
                                    // quantity, which FormatDecimal normalises and which is then
                                    // parsed under the invariant culture. For example, a result of
                                    // 12.50 with ebc_qte 3 gives montantHT 37.50.
                                    montantHT = RecupPrixRemiseHT(idart.ToString(), drElem["asf_sous_fam"].ToString(), famille, bd_habitat, prixTtc, prixHt, tva.ToString(), drElem["ra_ref"].ToString(), ref estremise, bonCommID) * Decimal.Parse(FormatDecimal(drElem["ebc_qte"].ToString()), CultureInfo.InvariantCulture);

                                    // The rate comes from the in-memory dt_tva table, from the row
                                    // whose tva_id equals the article's tax code; if Select finds
                                    // no row, the [0] index throws.
                                    decimal TVA = Convert.ToDecimal(dt_tva.Select("tva_id=" + tva)[0]["tva_taux"]);
                                    // The rate is a percentage, and the tax is rounded to cents
                                    // with halves away from zero: 37.50 at 20 gives 7.50, and 1.25
                                    // at 10 gives 0.125, rounded to 0.13.
                                    decimal montantTVAFaite = Math.Round(((montantHT * TVA) / 100), 2, MidpointRounding.AwayFromZero);

                                    string queryCreerElem = "INSERT INTO elem_bon_commande " +
                                                        " (ebc_bc, ebc_ligne, ebc_art, ebc_ref, ebc_libelle, ebc_famille, ebc_qte, ebc_pruht, ebc_ht, ebc_tva, ebc_remise, ebc_ctva, ebc_colis) values" +
                                                        "(@ebc_bc,@ebc_ligne, @ebc_art, @ebc_ref, @ebc_libelle, @ebc_famille, @ebc_qte, @ebc_pruht, @ebc_ht, @ebc_tva, @ebc_remise, @ebc_ctva, @ebc_colis)";

                                    bd_habitat.Cmd.CommandText = queryCreerElem;

                                    // The line number, reference, label, quantity and parcel count
                                    // come from the remote line; ebc_art is the bd_habitat article
                                    // id.
                                    bd_habitat.AjouterParam("@ebc_bc", bcID);
                                    bd_habitat.AjouterParam("@ebc_ligne", drElem["ebc_ligne"]);
                                    bd_habitat.AjouterParam("@ebc_art", idart);
                                    bd_habitat.AjouterParam("@ebc_ref", drElem["ebc_ref"]);
                                    bd_habitat.AjouterParam("@ebc_libelle", drElem["ebc_libelle"]);
                                    // The family, cost price and tax code are taken from the
                                    // bd_habitat article read above, not from the remote line.
                                    bd_habitat.AjouterParam("@ebc_famille", dtArticleHabitat.Rows[0]["art_famille"]);
                                    bd_habitat.AjouterParam("@ebc_qte", drElem["ebc_qte"]);
                                    bd_habitat.AjouterParam("@ebc_pruht", dtArticleHabitat.Rows[0]["art_pruht"]);
                                    bd_habitat.AjouterParam("@ebc_ht", montantHT);
                                    bd_habitat.AjouterParam("@ebc_tva", montantTVAFaite);
                                    // ebc_remise is written as 0; montantHT already holds the
                                    // amount computed from RecupPrixRemiseHT.
                                    bd_habitat.AjouterParam("@ebc_remise", 0);
                                    bd_habitat.AjouterParam("@ebc_ctva", dtArticleHabitat.Rows[0]["art_tva"]);
                                    bd_habitat.AjouterParam("@ebc_colis", drElem["ebc_colis"]);


                                    try
                                    {
                                        bd_habitat.Cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        // The message gives the remote order id, num_cli and the
                                        // bd_habitat order id.
                                        statut_transfert = string.Format("Une erreur est survenue lors de la création des élements du bon de commande d'origine n° {0} du site distant ", row["bc_id"]) + string.Format("n° {0} correspondant au bon n° {1} de la BD Habitat.\n", num_cli, bonCommID) + ex.ToString();
                                        throw ex;
                                    }

                                    // The log records the bd_habitat article id, not the remote
                                    // one.
                                    Ecrire_journal(string.Format(@"- création elem bon commande => bon commande id: {0}, elem art: {1}", bonCommID, idart));
                                }
                        }

                        // Only an order that had unmatched articles adds its text to the warning
                        // list. The buffer then starts again from the site line for the next order.
                        if(log_STransfertartNonSync == true)
                        {
                            STransfertartNonSync.Add(STransfertartNonSyncInfo);
                        }
                        STransfertartNonSyncInfo = "site client: " + drSiteDistant["ct_libelle"].ToString();

                        // supprimer tous les commentaires qui existent au niveau de commentaire_bon_commande correspondant au bon_commande bordereaux pour une éventuelle mise à jour pour les anciens bon de commandes dejà transférés
                        string querySupprCommentaires = string.Format("DELETE FROM commentaire_bon_commande WHERE combc_bc = {0}", bonCommID);
                        // Comments are replaced the same way as lines: delete all for bonCommID,
                        // then copy each remote comment in.
                        bd_habitat.Cmd.CommandText = querySupprCommentaires;
                        bd_habitat.Cmd.ExecuteNonQuery();

                        Ecrire_journal(string.Format(@"- suppression commentaire_bon_commande => bon commande id: {0}, id origine: {1}", bonCommID, row["bc_id"]));


                        // remonter les commentaires de commande_bon_commande
                        DataTable dtCommentaires = new DataTable();
                        // The remote comments are read by the remote bc_id and written under
                        // bonCommID.
                        string queryCommentaires = "SELECT * FROM commentaire_bon_commande " +
                                        string.Format("WHERE combc_bc = '{0}'", row["bc_id"]);

                        try
                        {
                            bd_site_distant.Cmd.CommandText = queryCommentaires;
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(dtCommentaires);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la récupération des commentaires du bon de commande d'origine n° {0} du site distant ", row["bc_id"]) + string.Format("n° {0} correspondant au bon n° {1} de la BD Habitat.\n", num_cli, bonCommID) + ex.ToString();
                            throw ex;
                        }

                        foreach (DataRow drCommentaire in dtCommentaires.Rows)
                        {
                            // bonCommID was set above, so .Value cannot throw.
                            int bcidInt = bonCommID.Value;
                            string combc_ligne = CheckNull(drCommentaire["combc_ligne"].ToString());
                            string combc_comm = CheckNull(drCommentaire["combc_comm"].ToString());

                            string queryCreerCommentaire = "INSERT INTO commentaire_bon_commande " +
                                                " (combc_bc, combc_ligne, combc_comm) values" +
                                                "(@combc_bc,@combc_ligne, @combc_comm)";

                            bd_habitat.Cmd.CommandText = queryCreerCommentaire;

                            // Each comment keeps its remote line number and text, passed through
                            // CheckNull, under the bd_habitat order id.
                            bd_habitat.AjouterParam("@combc_bc", bcidInt);
                            bd_habitat.AjouterParam("@combc_ligne", combc_ligne);
                            bd_habitat.AjouterParam("@combc_comm", combc_comm);

                            try
                            {
                                bd_habitat.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = string.Format("Une erreur est survenue lors de la création des commentaires du bon de commande d'origine n° {0} du site distant ", row["bc_id"]) + string.Format("n° {0} correspondant au bon n° {1} de la BD Habitat.\n", num_cli, bonCommID) + ex.ToString();
                                throw ex;
                            }
                            Ecrire_journal(string.Format(@"- création commentaire bon commande => bon commande id: {0}, commentaire ligne n°: {1}", bonCommID, combc_ligne));


                        }

                        // supprimer tous les observations qui existent au niveau de observation_bon_commande correspondant au bon_commande bordereaux pour une éventuelle mise à jour pour les anciens bon de commandes dejà transférés
                        string querySupprObservations = string.Format("DELETE FROM observation_bon_commande WHERE obsbc_bc = {0}", bonCommID);
                        // Observations follow the same delete-then-copy steps as comments.
                        bd_habitat.Cmd.CommandText = querySupprObservations;
                        bd_habitat.Cmd.ExecuteNonQuery();

                        Ecrire_journal(string.Format(@"- suppression observation_bon_commande => bon commande id: {0}, id origine: {1}", bonCommID, row["bc_id"]));


                        // remonter les observations de observation_bon_commande
                        DataTable dtObservations = new DataTable();
                        // Observations are read from the remote order by its bc_id, quoted in the
                        // filter.
                        string queryObservations = "SELECT * FROM observation_bon_commande " +
                                        string.Format("WHERE obsbc_bc = '{0}'", row["bc_id"]);

                        try
                        {
                            bd_site_distant.Cmd.CommandText = queryObservations;
                            bd_site_distant.DataAdapter.SelectCommand = bd_site_distant.Cmd;
                            bd_site_distant.DataAdapter.Fill(dtObservations);
                        }
                        catch (Exception ex)
                        {
                            statut_transfert = string.Format("Une erreur est survenue lors de la récupération des observations du bon de commande d'origine n° {0} du site distant ", row["bc_id"]) + string.Format("n° {0} correspondant au bon n° {1} de la BD Habitat.\n", num_cli, bonCommID) + ex.ToString();
                            throw ex;
                        }

                        foreach (DataRow drObservation in dtObservations.Rows)
                        {
                            // Each observation keeps its remote number and label, passed through
                            // CheckNull, under bonCommID.
                            int bcidInt = bonCommID.Value;
                            string obsbc_num = CheckNull(drObservation["obsbc_num"].ToString());
                            string obsbc_libelle = CheckNull(drObservation["obsbc_libelle"].ToString());

                            string queryCreerObservation = "INSERT INTO observation_bon_commande " +
                                                " (obsbc_bc, obsbc_num, obsbc_libelle) values" +
                                                "(@obsbc_bc,@obsbc_num, @obsbc_libelle)";

                            bd_habitat.Cmd.CommandText = queryCreerObservation;

                            bd_habitat.AjouterParam("@obsbc_bc", bcidInt);
                            bd_habitat.AjouterParam("@obsbc_num", obsbc_num);
                            bd_habitat.AjouterParam("@obsbc_libelle", obsbc_libelle);

                            try
                            {
                                // A failed observation insert ends the run after the lines and
                                // comments of this order are already written.
                                bd_habitat.Cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                statut_transfert = string.Format("Une erreur est survenue lors de la création des observations du bon de commande d'origine n° {0} du site distant ", row["bc_id"]) + string.Format("n° {0} correspondant au bon n° {1} de la BD Habitat.\n", num_cli, bonCommID) + ex.ToString();
                                throw ex;
                            }
                            Ecrire_journal(string.Format(@"- création observation bon commande => bon commande id: {0}, observation num: {1}", bonCommID, obsbc_num));


                        }


                        // Reported after each transferred order as nbtraite*100 divided by the row
                        // count with integer division; for example, 3 of 8 orders gives 300/8 =
                        // 37. Skipped orders advance nbtraite without reporting, so the percentage
                        // jumps over them.
                        backgroundWorker1.ReportProgress((nbtraite * 100) / dtBonCommandes.Rows.Count, drSiteDistant["ct_libelle"].ToString());
                    }
                }

                // Avertir des articles non synchronisés
                if (STransfertartNonSync != null && STransfertartNonSync.Count > 0)
                {
                    // Writes every collected block to the article tracking journal; the message
                    // then points the user to that journal.
                    Ecrire_journal_Suivi_article(STransfertartNonSync);
                    string message = "Lors du transfert des bons de commandes du site client " + drSiteDistant["ct_libelle"].ToString() + @", le programme a détecté que des articles de ce site n'existent pas dans la base de données Habitat." +
                                    "\n\nVous pouvez cliquer sur le bouton 'Ouvrir le journal de suivi des articles' pour consulter la liste des articles concernés.";
                    // MessageBox.Show runs on a thread-pool task, so this method goes on to its
                    // end log without waiting for the user to close the box.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        MessageBox.Show(message, "Transfert Habitat - ATTENTION", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    });
                }             

                // The end log includes the bd_habitat connection string to show which database
                // received the orders.
                Ecrire_journal("-------FIN remonter bons de commandes OK " + bd_habitat.ConnSql.ConnectionString + " ---------");
                Ecrire_journal("\n");

            }
            catch (Exception ex)
            {
                Ecrire_journal("----- Remonter bons de commandes KO  " + bd_habitat.ConnSql.ConnectionString + " ---------");
                Ecrire_journal("\n");
                // The inner handlers have already filled statut_transfert. Only errors raised with
                // no message, such as a failing Fill or ExecuteNonQuery outside any try, get this
                // generic text with the full exception.
                if (string.IsNullOrEmpty(statut_transfert))
                    statut_transfert = "RemonterBonsCommande:\n\n" + ex.ToString();
                // The exception thrown upward carries statut_transfert as its message and the
                // caught exception as InnerException.
                throw new Exception(this.statut_transfert, ex);
            }
        }
    }
}
