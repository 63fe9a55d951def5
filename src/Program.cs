/*
 * If AutreProcessusLance reports true for "Transfert_habitat", a message box is shown and Main
 * returns before any form exists. Otherwise visual styles and the text rendering default are set,
 * which must happen before the first window is created. Form1 then runs the message loop until it
 * closes.
 */
using System;
using System.Windows.Forms;
using BraleZo.VerifUnSeulProc;

namespace Transfert_habitat
{
    static class Program
    {
        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (ClassVerifUnSeulProc.AutreProcessusLance("Transfert_habitat"))
            {
                MessageBox.Show("Le programme est déjà lancé.", "Transfert de données automatisé sur sites distants");
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
