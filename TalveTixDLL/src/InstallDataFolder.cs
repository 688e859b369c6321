/*
 * Installs one named zip from the server under dirPrincipal and stores the server timestamp once
 * it succeeds. Both install methods fetch that timestamp first, and they may ask before
 * reinstalling an up-to-date copy. They then download folderName.zip and extract it from
 * dirPrincipal. Instalar extracts into dirPrincipal, optionally moving the old folder aside first,
 * while InstalarEmPastaDestino extracts into a given directory. InstallProgram overrides both to
 * add a shortcut.
 */
using System.IO;
using System.Windows.Forms;

namespace TalveTixDLL
{
    public class InstallDataFolder : InstallProgramBase
    {
        private string folderName;

        /// <summary>
        /// Passed to DescompactarZip in Instalar; InstalarEmPastaDestino does not use it.
        /// </summary>
        private bool sobreescreve;
        /// <summary>
        /// When true, a reinstall prompt appears only if the stored timestamp already matches the
        /// server's.
        /// </summary>
        private bool confirma;
        /// <summary>
        /// When true, Instalar moves the existing folderName directory to folderName-old before
        /// extracting.
        /// </summary>
        private bool renomeiaAntesDescompactar;

        public InstallDataFolder(string folderName, bool sobreescreve, bool confirma = true, bool renomeiaAntesDesc = false) : base(folderName)
        {
            this.folderName = folderName;
            this.sobreescreve = sobreescreve;
            this.confirma = confirma;
            this.renomeiaAntesDescompactar = renomeiaAntesDesc;
        }

        public virtual bool Instalar()
        {
            var timestamp = TimeStampManager.ObterTimestampOnline(urlServidor + folderName + ".zip");
            var resp = true;
            bool success = true;
            // No timestamp means the server could not be reached; the user is told and nothing is
            // downloaded.
            if (timestamp == null)
            {
                MessageBox.Show("Problemas no acesso ao servidor", "Erro");
                return false;
            }

            if (confirma)
            {
                if (TimeStampManager.TimestampEstaAtual(dirPrincipal, folderName, timestamp))
                {
                    var response = MessageBox.Show("Versão de " + folderName + " instalada já está atualizada, Deseja reinstalar?", "Confirme", MessageBoxButtons.YesNo);
                    resp = (response == DialogResult.Yes);
                }
            }

            // If the user declines the reinstall, success stays true, so the method returns true
            // and stores the same timestamp again without downloading.
            if (resp)
            {
                success = BaixarArquivos(new string[] { urlServidor + folderName + ".zip" });
                bool oldFolderPrepared = false;

                if (success)
                {
                    if (renomeiaAntesDescompactar)
                    {
                        oldFolderPrepared = RenomeiaDir(Path.Combine(dirPrincipal, folderName));
                        if (!oldFolderPrepared)
                        {
                            MessageBox.Show(
                                "Não foi possível preparar a pasta existente de " + folderName + " para atualização. Feche o programa e tente novamente.",
                                "Erro de instalação");
                            // A folder that cannot be moved aside stops the install before
                            // extraction, leaving the existing files in place.
                            success = false;
                        }
                    }

                    if (success)
                    {
                        try
                        {
                            success = DescompactarZip(Path.Combine(dirPrincipal, folderName + ".zip"), dirPrincipal, sobreescreve, true);
                        }
                        catch
                        {
                            success = false;
                        }
                    }
                }
            }

            // The timestamp is stored only after a successful extraction, so a failed install
            // still shows as needed in NeedToUpdate.
            if (success)
                TimeStampManager.SalvarTimestamp(dirPrincipal, folderName, timestamp);
            return success;
        }

        public virtual bool InstalarEmPastaDestino(string pastaDestino)
        {
            var timestamp = TimeStampManager.ObterTimestampOnline(urlServidor + folderName + ".zip");
            var resp = true;
            bool success = true;

            if (timestamp == null)
            {
                MessageBox.Show("Problemas no acesso ao servidor", "Erro");
                return false;
            }

            if (confirma)
            {
                if (TimeStampManager.TimestampEstaAtual(dirPrincipal, folderName, timestamp))
                {
                    var response = MessageBox.Show("Versão de " + folderName + " instalada já está atualizada, Deseja reinstalar?", "Confirme", MessageBoxButtons.YesNo);
                    resp = (response == DialogResult.Yes);
                }
            }

            // Unlike Instalar, declining the reinstall here returns false.
            if (!resp)
                return false;

            success = BaixarArquivos(new string[] { urlServidor + folderName + ".zip" });
            if (success)
            {
                success = DescompactarSubpastaZipParaDestino(Path.Combine(dirPrincipal, folderName + ".zip"), folderName, pastaDestino, true);
            }

            // The timestamp is keyed by dirPrincipal and folderName, not pastaDestino, so
            // NeedToUpdate finds it whichever numbered folder was used.
            if (success)
                TimeStampManager.SalvarTimestamp(dirPrincipal, folderName, timestamp);
            return success;
        }

        private bool RenomeiaDir(string dirName)
        {
            // A folder X becomes X-old; a stale X-old is deleted first because Directory.Move
            // fails when the target exists.
            string oldDirName = dirName + "-old";
            try
            {
                if (Directory.Exists(oldDirName))
                {
                    Directory.Delete(oldDirName, true);
                }
            }
            catch
            {
                return false;
            }

            try
            {
                if (Directory.Exists(dirName))
                {
                    Directory.Move(dirName, oldDirName);
                    return true;
                }
                // A missing folder counts as prepared, so a first install proceeds.
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
