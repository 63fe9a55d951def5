using System;
using System.Diagnostics;
using System.IO;

namespace BraleZo.VerifUnSeulProc
{
    /// <summary>
    /// Vérifier qu'un seul processus du programme tourne : le numéro du processus lancé est
    /// gardé dans un fichier du dossier temporaire
    /// </summary>
    public static class ClassVerifUnSeulProc
    {
        public static bool AutreProcessusLance(string nom_programme)
        {
            string fichier = Path.Combine(Path.GetTempPath(), nom_programme + ".pid");
            Process courant = Process.GetCurrentProcess();
            if (File.Exists(fichier))
            {
                int pid;
                if (int.TryParse(File.ReadAllText(fichier).Trim(), out pid) && pid != courant.Id)
                {
                    try
                    {
                        //Un processus plus récent que le fichier a seulement repris le numéro
                        Process autre = Process.GetProcessById(pid);
                        if (!autre.HasExited && autre.StartTime <= File.GetLastWriteTime(fichier))
                            return true;
                    }
                    catch (ArgumentException)
                    {
                        //Le processus noté n'existe plus
                    }
                }
            }
            File.WriteAllText(fichier, courant.Id.ToString());
            return false;
        }
    }
}
