/*
 * Adds shortcut creation to InstallDataFolder. After either base install succeeds, it calls
 * CriarOuAtualizarAtalho for the program's executable, and the install reports success only if
 * that call also succeeds.
 */
using System.IO;

namespace TalveTixDLL
{
    public class InstallProgram : InstallDataFolder
    {
        private string nomeArq;

        public InstallProgram(string nomeArq, bool sobreescreve = true, bool confirma = true, bool renAntesDesc = false) : base(nomeArq, sobreescreve, confirma: confirma, renomeiaAntesDesc: renAntesDesc)
        {
            this.nomeArq = nomeArq;
        }

        public override bool Instalar()
        {
            if (base.Instalar())
            {
                // The executable is expected at dirPrincipal\nomeArq\nomeArq.exe; the
                // numbered-folder override below points to pastaDestino\nomeArq.exe instead.
                return CriarOuAtualizarAtalho(Path.Combine(dirPrincipal, nomeArq, nomeArq + ".exe"));
            }
            else
                return false;
        }

        public override bool InstalarEmPastaDestino(string pastaDestino)
        {
            if (base.InstalarEmPastaDestino(pastaDestino))
            {
                return CriarOuAtualizarAtalho(Path.Combine(pastaDestino, nomeArq + ".exe"));
            }
            else
                return false;
        }
    }
}
