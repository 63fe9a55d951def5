using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Transfert_habitat.Tests
{
    /// <summary>
    /// Mène les fenêtres modales (boîtes de message, dialogues) qui s'ouvrent pendant une action :
    /// chacune est confiée à la main qui la traite, sinon elle est fermée ; leurs titres sont rendus
    /// </summary>
    static class Dialogues
    {
        public static List<string> Mener(Action action, Action<Form> main = null)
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
                        if (vues.Contains(f))
                            continue;
                        vues.Add(f);
                        titres.Add(f.Text);
                        if (main != null && !(f.GetType().Namespace ?? "").StartsWith("System"))
                            main(f);
                        if (!f.IsDisposed && f.Visible)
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
