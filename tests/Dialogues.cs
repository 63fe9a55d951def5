using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Transfert_habitat.Tests
{
    /// <summary>
    /// Mène les fenêtres modales (boîtes de message, dialogues) qui s'ouvrent pendant une action :
    /// chacune est confiée à la main qui la traite, une boîte de message reçoit la réponse donnée,
    /// les autres sont fermées ; leurs titres sont rendus
    /// </summary>
    static class Dialogues
    {
        public static List<string> Mener(Action action, Action<Form> main = null, DialogResult reponse = DialogResult.None)
        {
            List<string> titres = new List<string>();
            HashSet<Form> vues = new HashSet<Form>();
            foreach (Form f in Application.OpenForms)
                vues.Add(f);

            using (Timer minuterie = new Timer { Interval = 100 })
            {
                minuterie.Tick += (s, e) =>
                {
                    foreach (Form f in new List<Form>(OuvertesEtVisibles()))
                    {
                        // Une fenêtre non modale (Form1 quand elle s'affiche pendant l'action) n'est pas à mener
                        if (vues.Contains(f) || !f.Modal)
                            continue;
                        vues.Add(f);
                        titres.Add(f.Text);
                        if (!(f.GetType().Namespace ?? "").StartsWith("System"))
                            main?.Invoke(f);
                        else
                            f.DialogResult = reponse;
                        if (!f.IsDisposed && f.Visible && f.DialogResult == DialogResult.None)
                            f.Close();
                    }
                };
                minuterie.Start();
                action();
            }
            return titres;
        }

        static IEnumerable<Form> OuvertesEtVisibles()
        {
            foreach (Form f in Application.OpenForms)
                if (f.Visible)
                    yield return f;
        }
    }
}
