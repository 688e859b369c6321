/*
 * Gives derived installers shared steps: make sure the main folder exists when an instance is
 * built, download a list of files into it through one dialog per file, unpack zip archives through
 * a temporary folder, and create a desktop shortcut. The server URL and main folder come from
 * environment variables, with fallbacks. Extraction writes each entry into a uniquely named
 * temporary folder beside the zip and rejects entries that resolve outside it. It then copies the
 * tree to the destination and removes the temporary folder in a finally block. The unzip and
 * shortcut methods report failures with a message box and a false return instead of throwing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using IWshRuntimeLibrary;

namespace TalveTixDLL
{
    public class InstallProgramBase
    {
        /// <summary>
        /// Static readonly, so the variable is read once when the type is initialised; changing it
        /// later in the same process has no effect.
        /// </summary>
        internal static readonly string urlServidor = Environment.GetEnvironmentVariable("TALVETIX_SERVIDOR") ?? @"https://downloads.example/Software/";
        internal static readonly string dirPrincipal = Environment.GetEnvironmentVariable("TALVETIX_DIR") ?? @"C:\TorriNor3D";

        protected string programName;

        public InstallProgramBase(string programName)
        {
            this.programName = programName;
            // A virtual call from the constructor runs a derived override before the derived
            // constructor body, so the override cannot rely on fields that body sets.
            CheckDirectories();
        }

        protected virtual void CheckDirectories()
        {
            // An override that does not call this base version skips creating dirPrincipal.
            CriarSeNecessario(dirPrincipal);
        }

        protected void CriarSeNecessario(string dirName)
        {
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
        }

        /// <summary>
        /// Files download in array order, and the first dialog that closes without
        /// DownloadConcluido stops the loop; files already saved stay on disk. An empty array
        /// returns true.
        /// </summary>
        protected bool BaixarArquivos(string[] listArquivos)
        {
            foreach (var url in listArquivos)
            {
                // The last URL segment becomes the local name, e.g. ".../Software/pkg.zip" is
                // saved as dirPrincipal\pkg.zip, replacing nothing in the name.
                string nomeArquivo = Path.GetFileName(url);
                string destino = Path.Combine(dirPrincipal, nomeArquivo);

                using (var form = new DownloadForm(programName, url, destino))
                {
                    form.ShowDialog();

                    if (!form.DownloadConcluido)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With sobrescrever false, files already in destino are kept. The zip is deleted only
        /// after the copy has succeeded.
        /// </summary>
        protected bool DescompactarZip(string zipPath, string destino, bool sobrescrever = true, bool apagarZip = false)
        {
            string destinoTemporario = null;
            try
            {
                if (!System.IO.File.Exists(zipPath))
                {
                    MessageBox.Show("Arquivo ZIP não encontrado: " + zipPath, "Erro de descompactação");
                    return false;
                }

                CriarSeNecessario(destino);

                // The GUID suffix keeps repeated extractions apart, e.g. C:\TorriNor3D\pkg.zip
                // extracts to C:\TorriNor3D\_extract_pkg_ followed by 32 hex digits. The system
                // temp folder is used only when GetDirectoryName returns null.
                destinoTemporario = Path.Combine(
                    Path.GetDirectoryName(zipPath) ?? Path.GetTempPath(),
                    "_extract_" + Path.GetFileNameWithoutExtension(zipPath) + "_" + Guid.NewGuid().ToString("N"));

                ExtrairZipParaPastaTemporaria(zipPath, destinoTemporario);
                CopiarDiretorio(destinoTemporario, destino, sobrescrever);

                if (apagarZip)
                    System.IO.File.Delete(zipPath);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao descompactar:\n" + ex.Message, "Erro de descompactação");
                return false;
            }
            finally
            {
                // Runs after success, failure or an early return. The null check covers the return
                // before the temporary path is set, and a failed delete is swallowed so it cannot
                // replace the method's result.
                if (!string.IsNullOrEmpty(destinoTemporario) && Directory.Exists(destinoTemporario))
                {
                    try
                    {
                        Directory.Delete(destinoTemporario, true);
                    }
                    catch
                    {
                        // Pasta temporária pode ficar para limpeza manual caso o Windows esteja segurando algum arquivo.
                    }
                }
            }
        }

        /// <summary>
        /// Unlike DescompactarZip, this refuses an existing destination and copies only one top
        /// folder of the archive, always overwriting. For example, pastaRaizZip "App" copies just
        /// the extracted App tree into destinoFinal.
        /// </summary>
        protected bool DescompactarSubpastaZipParaDestino(string zipPath, string pastaRaizZip, string destinoFinal, bool apagarZip = false)
        {
            string destinoTemporario = null;
            try
            {
                if (!System.IO.File.Exists(zipPath))
                {
                    MessageBox.Show("Arquivo ZIP não encontrado: " + zipPath, "Erro de descompactação");
                    return false;
                }

                if (Directory.Exists(destinoFinal))
                {
                    MessageBox.Show("A pasta de destino já existe: " + destinoFinal, "Erro de instalação");
                    return false;
                }

                destinoTemporario = Path.Combine(
                    Path.GetDirectoryName(zipPath) ?? Path.GetTempPath(),
                    "_extract_" + Path.GetFileNameWithoutExtension(zipPath) + "_" + Guid.NewGuid().ToString("N"));

                ExtrairZipParaPastaTemporaria(zipPath, destinoTemporario);

                string pastaExtraida = Path.Combine(destinoTemporario, pastaRaizZip);
                if (!Directory.Exists(pastaExtraida))
                {
                    MessageBox.Show("O ZIP não contém a pasta esperada: " + pastaRaizZip, "Erro de descompactação");
                    return false;
                }

                // The destination is created only after every check has passed, so a check that
                // fails leaves no empty folder behind.
                CriarSeNecessario(destinoFinal);
                CopiarDiretorio(pastaExtraida, destinoFinal, true);

                if (apagarZip)
                    System.IO.File.Delete(zipPath);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao descompactar:\n" + ex.Message, "Erro de descompactação");
                return false;
            }
            finally
            {
                if (!string.IsNullOrEmpty(destinoTemporario) && Directory.Exists(destinoTemporario))
                {
                    try
                    {
                        Directory.Delete(destinoTemporario, true);
                    }
                    catch
                    {
                        // Pasta temporária pode ficar para limpeza manual caso o Windows esteja segurando algum arquivo.
                    }
                }
            }
        }

        private void ExtrairZipParaPastaTemporaria(string zipPath, string destinoTemporario)
        {
            string destinoFullPath = Path.GetFullPath(destinoTemporario);
            // The trailing separator stops a sibling such as "..._abcX" from passing the
            // StartsWith test for "..._abc".
            string destinoPrefix = destinoFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? destinoFullPath
                : destinoFullPath + Path.DirectorySeparatorChar;

            using (ZipArchive zip = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    // GetFullPath resolves "..", so an entry like "../x.dll" lands outside the
                    // prefix and throws; each caller's catch turns that into a message.
                    string destinoEntrada = Path.GetFullPath(Path.Combine(destinoFullPath, entry.FullName));
                    if (!destinoEntrada.StartsWith(destinoPrefix, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("O ZIP contém um caminho inválido: " + entry.FullName);

                    // An entry with an empty Name is a directory entry whose FullName ends in a
                    // slash, so only the folder is created.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(destinoEntrada);
                        continue;
                    }

                    string dirEntrada = Path.GetDirectoryName(destinoEntrada);
                    if (!Directory.Exists(dirEntrada))
                        Directory.CreateDirectory(dirEntrada);

                    // Overwrite is false, so a duplicate entry name in the archive throws
                    // IOException; the temporary folder starts empty, so nothing else collides.
                    entry.ExtractToFile(destinoEntrada, false);
                }
            }
        }

        /// <summary>
        /// Folders are created first so that empty folders are reproduced. The relative part comes
        /// from cutting origem off each path, e.g. origem "T\App" and file "T\App\bin\x.dll" give
        /// "bin\x.dll".
        /// </summary>
        private void CopiarDiretorio(string origem, string destino, bool sobrescrever)
        {
            foreach (string dir in Directory.GetDirectories(origem, "*", SearchOption.AllDirectories))
            {
                string novoDir = Path.Combine(destino, dir.Substring(origem.Length).TrimStart(Path.DirectorySeparatorChar));
                CriarSeNecessario(novoDir);
            }

            foreach (string arquivo in Directory.GetFiles(origem, "*", SearchOption.AllDirectories))
            {
                string destinoArquivo = Path.Combine(destino, arquivo.Substring(origem.Length).TrimStart(Path.DirectorySeparatorChar));
                string dirDestino = Path.GetDirectoryName(destinoArquivo);
                if (!Directory.Exists(dirDestino))
                    Directory.CreateDirectory(dirDestino);

                // Without this skip, File.Copy with overwrite false would throw on an existing
                // file and abort the whole copy.
                if (!sobrescrever && System.IO.File.Exists(destinoArquivo))
                {
                    continue;
                }

                System.IO.File.Copy(arquivo, destinoArquivo, sobrescrever);
            }
        }

        protected bool CriarOuAtualizarAtalho(string caminhoExe)
        {
            if (!System.IO.File.Exists(caminhoExe))
            {
                MessageBox.Show("Executável não encontrado para criar o atalho: " + caminhoExe);
                return false;
            }

            // The shortcut is named after the executable, e.g. ...\Foo.exe becomes
            // Desktop\Foo.lnk, so running this again writes to the same path.
            string nome = Path.GetFileNameWithoutExtension(caminhoExe);
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string caminhoAtalho = Path.Combine(desktop, nome + ".lnk");

            try
            {
                WshShell shell = new WshShell();
                var shortcut = (IWshShortcut)shell.CreateShortcut(caminhoAtalho);

                shortcut.TargetPath = caminhoExe;
                shortcut.WorkingDirectory = Path.GetDirectoryName(caminhoExe);
                // In the Windows Script Host, style 1 opens a normal window.
                shortcut.WindowStyle = 1;
                shortcut.Description = "Atalho para " + nome;
                // ",0" selects the first icon stored in the executable.
                shortcut.IconLocation = caminhoExe + ",0";
                shortcut.Save();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao criar o atalho: " + ex.Message);
                return false;
            }
        }
    }
}
