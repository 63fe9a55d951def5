/*
 * Lets the user edit the client_transfert table, which lists remote client sites, in a grid and
 * save every change in one transaction. On load the table is read through the connection string
 * given to the constructor into dtClientTransfert, which is bound to the grid. The hidden ct_actif
 * column ("O"/"N") is mirrored by an unbound checkbox column, and an unbound button column tests a
 * connection to each row's site. New, edited and deleted rows live only in the DataTable, with
 * deleted ids also kept in supprID, until Enregistrer writes them through ClassBD, whose
 * connection comes from FormFichierConfiguration and not from the constructor's builder. The form
 * closes after a commit or on Annuler, which writes nothing.
 */
using BraleZo.BD;
using BraleZo.VerifUnSeulProc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Transfert_habitat
{
    public partial class FormSitesDistants : Form
    {
        /// <summary>
        /// Used only to read the table when the form loads; saving opens its own connection through
        /// ClassBD.
        /// </summary>
        private SqlConnectionStringBuilder sbServeurHabitat;
        /// <summary>
        /// Bound to the grid; the RowState of each row (Added, Modified, Deleted, Unchanged)
        /// decides which statement, if any, it gets at save time.
        /// </summary>
        private DataTable dtClientTransfert;
        /// <summary>
        /// ct_id values, as text, of rows removed with Supprimer; each becomes one DELETE when
        /// Enregistrer runs.
        /// </summary>
        private List<string> supprID = new List<string>();

        public FormSitesDistants(SqlConnectionStringBuilder s)
        {
            // Must run first so the grid and its two designer columns exist before Load adds the
            // bound columns and fills the checkboxes.
            InitializeComponent();
            sbServeurHabitat = s;
        }

        #region Evènements

        /// <summary>
        /// The order matters: fill and bind, rename the generated columns, copy ct_actif into the
        /// checkboxes, then subscribe the cell handlers. Subscribing after the loop keeps the
        /// initial checkbox values from going through CellValueChanged and writing ct_actif back.
        /// </summary>
        private void FormSitesDistants_Load(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                using (SqlConnection conn = new SqlConnection(sbServeurHabitat.ConnectionString))
                {
                    conn.Open();
                    using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT ct_id, ct_libelle, ct_num_cli, ct_adresse_ip, ct_instance, ct_catalogue, ct_dern_transf, ct_actif FROM client_transfert", conn))
                    {
                        dtClientTransfert = new DataTable();
                        adapter.Fill(dtClientTransfert);
                        // Binding generates one column per selected field, named after the field,
                        // after the two designer columns that are already in the grid.
                        dataGridView1.DataSource = dtClientTransfert;                        
                    }
                }
                //Nommer les colonnes
                dataGridView1.Columns["ct_id"].HeaderText = "N°";
                // ct_id is the key used by the UPDATE and DELETE statements, so it is not
                // editable.
                dataGridView1.Columns["ct_id"].ReadOnly = true;
                dataGridView1.Columns["ct_libelle"].HeaderText = "Libellé";
                dataGridView1.Columns["ct_num_cli"].HeaderText = "Numéro client";
                dataGridView1.Columns["ct_adresse_ip"].HeaderText = "Adresse IP";
                dataGridView1.Columns["ct_instance"].HeaderText = "Instance";
                dataGridView1.Columns["ct_catalogue"].HeaderText = "Catalogue";
                dataGridView1.Columns["ct_dern_transf"].HeaderText = "Date de dernier transfert";
                // Editable so a date can be typed; DataGridView1_CellParsing turns the text into a
                // DateTime.
                dataGridView1.Columns["ct_dern_transf"].ReadOnly = false;
                // Display pattern, the same one CellParsing accepts back when the user edits the
                // cell.
                dataGridView1.Columns["ct_dern_transf"].DefaultCellStyle.Format = "dd/MM/yyyy HH:mm:ss";
                // Still bound and saved, but edited only through the cbxActif checkbox.
                dataGridView1.Columns["ct_actif"].Visible = false;
                //Colonne checkbox
                foreach (DataGridViewRow row in dataGridView1.Rows)
                {
                    // A NULL ct_actif gives DBNull, whose ToString is "", so it counts as active:
                    // "O" or NULL shows checked, "N" or any other text unchecked.
                    string isactif = row.Cells["ct_actif"].Value.ToString();
                    if (isactif is null || isactif == "" || isactif == "O")
                    {
                        // A bool, which the checkbox renders checked or unchecked on Windows and
                        // under Mono alike; Mono draws "O" and "N" unchecked.
                        row.Cells["cbxActif"].Value = true;
                    }
                    else
                    {
                        row.Cells["cbxActif"].Value = false;
                    }
                    // The designer's column Text is shown only when UseColumnTextForButtonValue is
                    // set, which it is not here, so each button cell gets its caption as its own
                    // value.
                    row.Cells["testcnx"].Value = "Test"; 
                }
                // The designer columns sit at positions 0 and 1 and the eight bound columns
                // (hidden ct_actif included) after them, so display positions 8 and 9 move the
                // checkbox and the test button to the end.
                dataGridView1.Columns["cbxActif"].DisplayIndex = 8;
                dataGridView1.Columns["testcnx"].DisplayIndex = 9;
                dataGridView1.CellContentClick += DataGridView1_CellContentClick;
                dataGridView1.CellValueChanged += DataGridView1_CellValueChanged;
                dataGridView1.CellParsing += DataGridView1_CellParsing;
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Creation article");
            }

        }

        /// <summary>
        /// Returns the highest ct_id plus one, deleted rows included. For example, ids 1, 4 and 7
        /// give 8, and an empty table gives 1. On any exception it returns 0.
        /// </summary>
        private int GetNewID()
        {
            try
            {
                //recupérer l'identifiant le plus grand 
                int maxID = 0;
                foreach (DataRow row in dtClientTransfert.Rows)
                {
                    // Reading a Deleted row's current version throws, so its Original value is
                    // used; counting it keeps a deleted but not yet saved id from going to a new
                    // row. A row added and then deleted leaves the table, so its id can be handed
                    // out again.
                    int id = Convert.ToInt32(row.RowState == DataRowState.Deleted ? row["ct_id", DataRowVersion.Original] : row["ct_id"]);
                    if (id > maxID)
                    {
                        maxID = id;
                    }
                }
                maxID++;
                return maxID;
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Creation article");
                return 0;
            }
        }


        /// <summary>
        /// ct_num_cli gets the same number as ct_id, e.g. ids 1 to 7 give 8 for both. IP address,
        /// instance and catalogue stay empty and must be filled before Enregistrer's checks pass.
        /// </summary>
        private void Button_nouveau_Click(object sender, EventArgs e)
        {
            try
            {
                DataRow newRow = dtClientTransfert.NewRow();
                int id = GetNewID();
                newRow["ct_id"] = id;
                newRow["ct_libelle"] = "Nouveau";
                newRow["ct_num_cli"] = id;
                newRow["ct_actif"] = "O";
                newRow["ct_dern_transf"] = DBNull.Value;
                dtClientTransfert.Rows.Add(newRow);
                // The checkbox column is unbound, so the new row's box is set by hand; this relies
                // on the added row being the grid's last row, and it also fires CellValueChanged,
                // which writes "O" to ct_actif again.
                dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells["cbxActif"].Value = true;
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Creation article");
            }

        }

        /// <summary>
        /// Checks the required fields, then runs, inside one transaction, every DELETE from
        /// supprID, an INSERT for each Added row and an UPDATE for each Modified row; unchanged
        /// rows send nothing.
        /// </summary>
        private void Button_enregistrer_Click(object sender, EventArgs e)
        {
            try
            {
                // The row still being edited keeps its changes pending (RowState unchanged) until
                // it is left; ending its edit here lets the checks and the save see them.
                BindingContext[dtClientTransfert].EndCurrentEdit();
                //Vérification valeurs vides
                for (int i = 0; i < dtClientTransfert.Rows.Count; i++)
                {
                    DataRow dataRow = dtClientTransfert.Rows[i];
                    if (dataRow.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    // DBNull.ToString() gives "", so a NULL field fails the check just like an
                    // empty string.
                    if (string.IsNullOrEmpty(dataRow["ct_libelle"].ToString()))
                    {
                        // i counts the table's rows, Deleted ones included, so the number follows
                        // the table's order, not what the grid shows.
                        MessageBox.Show($"Vous devez impérativement renseigner la colonne 'Libellé' de la ligne n° {i + 1} avant d'enregistrer.", "ERREUR", MessageBoxButtons.OK);
                        return;
                    }
                    if (string.IsNullOrEmpty(dataRow["ct_num_cli"].ToString()))
                    {
                        MessageBox.Show($"Vous devez impérativement renseigner la colonne 'Numéro client' de la ligne n° {i + 1} avant d'enregistrer.", "ERREUR", MessageBoxButtons.OK);
                        return;
                    }
                    if (string.IsNullOrEmpty(dataRow["ct_adresse_ip"].ToString()))
                    {
                        MessageBox.Show($"Vous devez impérativement renseigner la colonne 'Adresse IP' de la ligne n° {i + 1} avant d'enregistrer.", "ERREUR", MessageBoxButtons.OK);
                        return;
                    }
                    if (string.IsNullOrEmpty(dataRow["ct_instance"].ToString()))
                    {
                        MessageBox.Show($"Vous devez impérativement renseigner la colonne 'Instance' de la ligne n° {i + 1} avant d'enregistrer.", "ERREUR", MessageBoxButtons.OK);
                        return;
                    }
                    if (string.IsNullOrEmpty(dataRow["ct_catalogue"].ToString()))
                    {
                        MessageBox.Show($"Vous devez impérativement renseigner la colonne 'Catalogue' de la ligne n° {i + 1} avant d'enregistrer.", "ERREUR", MessageBoxButtons.OK);
                        return;
                    }
                }

                // Ouverture de la base de données
                ClassBD bd = new ClassBD("sql", FormFichierConfiguration.Bdd_Catalogue, FormFichierConfiguration.Bdd_Serveur, FormFichierConfiguration.Bdd_Instance);
                // The using disposes bd.ConnSql when the block ends, after a commit or after the
                // rollback's return.
                using (SqlConnection conn = bd.ConnSql)
                {
                    bd.Cmd.Connection.Open();
                    bd.Trans = bd.Cmd.Connection.BeginTransaction();
                    // Every statement below goes through bd.Cmd, so attaching the transaction once
                    // puts each of them in it.
                    bd.Cmd.Transaction = bd.Trans;
                    try
                    {
                        //Supprimer les lignes supprimées
                        foreach (string id in supprID)
                        {
                            // Convert.ToInt32 turns the stored text back into a number before it
                            // is put into the SQL; a non-numeric id throws and the whole save is
                            // rolled back.
                            string requete_str = "DELETE FROM client_transfert WHERE ct_id = " + Convert.ToInt32(id);
                            bd.Cmd.CommandText = requete_str;
                            bd.Cmd.ExecuteNonQuery();
                        }
                        //Ajout ou modif des lignes modif
                        for (int i = 0; i < dtClientTransfert.Rows.Count; i++)
                        {
                            DataRow row = dtClientTransfert.Rows[i];
                            // Deleted rows fall through both branches here; their removal was
                            // already sent from supprID.
                            if (row.RowState == DataRowState.Added)
                            {
                                string requetelocal_str = "INSERT INTO client_transfert (ct_id,ct_libelle,ct_num_cli, ct_adresse_ip, ct_instance, ct_catalogue, ct_dern_transf, ct_actif) values (@ct_id, @ct_libelle, @ct_num_cli, @ct_adresse_ip, @ct_instance, @ct_catalogue, @ct_dern_transf, @ct_actif)";
                                bd.Cmd.CommandText = requetelocal_str;
                                bd.AjouterParam("@ct_id", row["ct_id"]);
                                bd.AjouterParam("@ct_libelle", row["ct_libelle"]);
                                bd.AjouterParam("@ct_num_cli", row["ct_num_cli"]);
                                bd.AjouterParam("@ct_adresse_ip", row["ct_adresse_ip"]);
                                bd.AjouterParam("@ct_instance", row["ct_instance"]);
                                bd.AjouterParam("@ct_catalogue", row["ct_catalogue"]);
                                // A new row always saves a NULL last-transfer date, whatever was
                                // typed in that cell.
                                bd.AjouterParam("@ct_dern_transf", DBNull.Value);
                                bd.AjouterParam("@ct_actif", row["ct_actif"]);
                                bd.Cmd.ExecuteNonQuery();
                            }
                            else if (row.RowState == DataRowState.Modified)
                            {
                                // ct_id is not in the SET list; it only selects the row, so the
                                // key never changes through this statement.
                                string requetelocal_str = "UPDATE client_transfert SET ct_libelle = @ct_libelle, ct_num_cli = @ct_num_cli, ct_adresse_ip = @ct_adresse_ip, ct_instance = @ct_instance, ct_catalogue = @ct_catalogue, ct_dern_transf = @ct_dern_transf, ct_actif = @ct_actif WHERE ct_id = @ct_id";
                                bd.Cmd.CommandText = requetelocal_str;
                                bd.AjouterParam("@ct_libelle", row["ct_libelle"]);
                                bd.AjouterParam("@ct_num_cli", row["ct_num_cli"]);
                                bd.AjouterParam("@ct_adresse_ip", row["ct_adresse_ip"]);
                                bd.AjouterParam("@ct_instance", row["ct_instance"]);
                                bd.AjouterParam("@ct_catalogue", row["ct_catalogue"]);
                                //conversion tout ca pour avoir le format dd/MM/yyyy HH:mm:ss dans la bdd
                                object dernTransfValue = row["ct_dern_transf"];
                                if (dernTransfValue != null && dernTransfValue != DBNull.Value)
                                {
                                    DateTime dateValue;
                                    if (DateTime.TryParseExact(dernTransfValue.ToString(), "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateValue))
                                    {
                                        bd.AjouterParam("@ct_dern_transf", dateValue);
                                    }
                                    else
                                    {
                                        MessageBox.Show("Une erreur est survenue lors de l'enregistrement de la dernière date de transfert");
                                    }
                                    
                                    
                                }
                                else
                                {
                                    // An empty cell saves NULL.
                                    bd.AjouterParam("@ct_dern_transf", DBNull.Value);
                                }
                                bd.AjouterParam("@ct_actif", row["ct_actif"]);
                                bd.AjouterParam("@ct_id", row["ct_id"]);
                                bd.Cmd.ExecuteNonQuery();
                            }
                        }
                        
                        // Commit happens only after every delete, insert and update has succeeded.
                        // Any exception goes to Rollback, nothing is written, and the form stays
                        // open with the user's edits.
                        bd.Trans.Commit();
                        bd.Cmd.Connection.Close();

                    }
                    catch (Exception ex)
                    {
                        // The return skips this.Close(); supprID and the row states are left as
                        // they were, so another Enregistrer sends the same deletes, inserts and
                        // updates again.
                        bd.Trans.Rollback();
                        BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Enregistrement client");
                        MessageBox.Show(ex.Message, "ERREUR", MessageBoxButtons.OK);
                        return;
                    }
                }
               
                //Fermeture de la form
                this.Close();
            }
            catch (Exception ex)
            {
                // Reached by errors outside the transaction block, such as opening the connection
                // or starting the transaction; these are only logged, with no message to the user,
                // and the form stays open.
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Enregistrement client");
            }
        }


        private void Buttonannuler_Click(object sender, EventArgs e)
        {
            // Unsaved changes, including rows marked for deletion, are dropped with the form.
            this.Close();
        }

        private void Button_suppr_Click(object sender, EventArgs e)
        {
            try
            {
                // With no current row CurrentRow is null, the next line throws, and the catch only
                // logs it.
                DataGridViewRow selectedRow = dataGridView1.CurrentRow;
                string libelle = selectedRow.Cells["ct_libelle"].Value.ToString();
                if (MessageBox.Show("Etes vous sur de vouloir supprimer le site client \"" + libelle + "\" ?", "Suppression", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    string id_str = selectedRow.Cells["ct_id"].Value.ToString();
                    // The id is kept before the row goes, since the grid row and the DataRow are
                    // gone afterwards; an id that was never saved only makes a DELETE that matches
                    // nothing.
                    supprID.Add(id_str);
                    dataGridView1.Rows.Remove(selectedRow);

                    // Select returns only rows that are not already deleted, so this loop deletes
                    // any row with that id that the grid removal left in place.
                    DataRow[] drDeleted = dtClientTransfert.Select("ct_id=" + id_str);
                    foreach (DataRow row in drDeleted)
                    {
                        row.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Creation article");
            }
        }

        /// <summary>
        /// Also raised by the commits in the dirty-state and content-click handlers and by the
        /// checkbox set in Button_nouveau.
        /// </summary>
        private void DataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // DisplayIndex only changes where cbxActif is shown, not its index.
                if (e.ColumnIndex == dataGridView1.Columns["cbxActif"].Index)
                {
                    DataGridViewRow clickedRow = dataGridView1.Rows[e.RowIndex];
                    // A click leaves the TrueValue or FalseValue ("O", "N") on Windows and a bool
                    // under Mono; both give "O" when checked and "N" otherwise.
                    object coche = clickedRow.Cells["cbxActif"].Value;
                    string actif = (coche is bool ? (bool)coche : "O".Equals(coche)) ? "O" : "N";
                    // Writing ct_actif marks a loaded row Modified, so it gets an UPDATE on save;
                    // an added row stays Added.
                    clickedRow.Cells["ct_actif"].Value = actif;
                }
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Creation article");
            }
        }

        /// <summary>
        /// Turns typed text in the date column into a DateTime so the DataTable column accepts it;
        /// other columns, and null or empty values, are left to the grid's own parsing.
        /// </summary>
        private void DataGridView1_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            //test du format dd/MM/yyyy HH:mm:ss
            if (e.ColumnIndex == dataGridView1.Columns["ct_dern_transf"].Index && e.RowIndex >= 0 && e.Value != null && !e.InheritedCellStyle.NullValue.Equals(e.Value))
            {
                try
                { 
                    string valeurstr = e.Value as string;
                    if (!string.IsNullOrEmpty(valeurstr))
                    {
                        DateTime valeur;
                        // In a custom pattern "/" stands for the current culture's date separator,
                        // so the accepted text follows the machine's regional settings.
                        if (DateTime.TryParseExact(valeurstr, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out valeur))
                        {
                            e.ParsingApplied = true;
                            e.Value = valeur;
                        }
                        else
                        {
                            MessageBox.Show("Format de date invalide. Veuillez saisir une date au format dd/MM/yyyy HH:mm:ss");
                            // Leaves the text to the grid's default parsing after the message.
                            e.ParsingApplied = false;
                        }
                    }
                    
                }
                catch (FormatException)
                {
                    e.ParsingApplied = false;
                }
            }
        }

        /// <summary>
        /// Commits a click on cell content, such as a checkbox, at once instead of waiting for the
        /// cell to be left.
        /// </summary>
        private void DataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Creation article");
            }
        }

        /// <summary>
        /// A checkbox change stays pending until the cell is left; committing on the dirty notice
        /// raises CellValueChanged right away, so ct_actif follows each click.
        /// </summary>
        private void DataGridView1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            try
            {
                if (dataGridView1.CurrentCell is DataGridViewCheckBoxCell)
                {
                    dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
                    dataGridView1.EndEdit();
                }
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Creation article");
            }
        }

        private void DataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // RowIndex -1 is the header row, so clicking the column header does not start a
                // test.
                if (e.ColumnIndex == dataGridView1.Columns["testcnx"].Index && e.RowIndex >= 0)
                {
                    DataGridViewRow clickedRow = dataGridView1.Rows[e.RowIndex];
                    // DBNull gives "", so a row with missing fields builds an incomplete
                    // connection string and lands in the error message below.
                    string instance = clickedRow.Cells["ct_instance"].Value.ToString();
                    string adresseip = clickedRow.Cells["ct_adresse_ip"].Value.ToString();
                    string catalogue = clickedRow.Cells["ct_catalogue"].Value.ToString();
                    string libelle = clickedRow.Cells["ct_libelle"].Value.ToString();
                    SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder();
                    scsb.InitialCatalog = catalogue;
                    // Builds the "address\instance" form used for a named SQL Server instance.
                    scsb.DataSource = adresseip + "\\" + instance;
                    // SQL Server login with the same user name for every site.
                    scsb.UserID = "clients";
                    scsb.Password = "<password>";
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        using (SqlConnection connection = new SqlConnection(scsb.ConnectionString))
                        {
                            connection.Open();

                            // The count is ignored; the query only shows that the login can reach
                            // and read the catalogue.
                            string query = "SELECT COUNT(*) FROM sys.tables";
                            using (SqlCommand command = new SqlCommand(query, connection))
                            {
                                command.ExecuteScalar();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Erreur de connexion au site client " + libelle + ".\nVeuillez vérifier les informations de connexion.\n" + ex.ToString(),"Erreur",MessageBoxButtons.OK,MessageBoxIcon.Error);
                        return;
                    }
                    finally
                    {
                        // Runs before either message box, on success and on failure alike.
                        Cursor.Current = Cursors.Default;
                    }
                    // Reached only when both the open and the query succeeded; the catch above
                    // returns first.
                    MessageBox.Show("Connexion OK au site client " + libelle,"Connexion OK");
                        
                    
                }
            }
            catch (Exception ex)
            {
                BraleZo.RecupErreur.ClassErreur.Erreur(ex.ToString(), "Creation article");
            }
        }
        #endregion

    }
}
