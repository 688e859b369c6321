/*
 * Decides whether an item needs an update and installs programs and their data folders from the
 * server. NeedToUpdate compares the timestamp of the server's name.zip with the locally stored
 * one. InstalarNovaVersao asks the user, records the answer through UpdateStatusFile, and launches
 * the executable in the TalveTix folder with the program name to perform the update.
 * InstallOrUpdate dispatches items to InstallProgram or InstallDataFolder;
 * ItemToInstall.TorriNor2026 goes into a new numbered folder on each install, the two newest are
 * kept and the unnumbered legacy folder is retired. A small file records the last day a warning
 * was shown.
 */
using System.Diagnostics;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalveTixDLL
{
    public class InstallData
    {
        private static readonly DateTime dataLimiteVersao3 = new DateTime(2025, 10, 31);
        private static readonly string WarningFile = @"C:\TorriNor3d\lastWarning.data";
        /// <summary>
        /// How many numbered folders survive cleanup, counted from the highest index; with folders
        /// _1 to _4, _3 and _4 remain.
        /// </summary>
        private const int QuantidadeVersoesIndexadasParaManter = 2;

        /// <summary>
        /// One numbered install folder: Indice is the integer after the underscore, Caminho the
        /// full directory path.
        /// </summary>
        private class PastaIndexada
        {
            public PastaIndexada(int indice, string caminho)
            {
                Indice = indice;
                Caminho = caminho;
            }

            public int Indice { get; }
            public string Caminho { get; }
        }

        /// <summary>
        /// Gives the base name used for the item's zip on the server, its folder under dirPrincipal
        /// and its stored timestamp; unmapped values give null.
        /// </summary>
        public static string GetName(ItemToInstall itemToInstall)
        {
            switch (itemToInstall)
            {
                case ItemToInstall.TalveTix: return "TalveTix";
                case ItemToInstall.TorriNor2025: return "TorriNor2025";
                case ItemToInstall.TorriNor2026: return "TorriNor2026";
                case ItemToInstall.TsConnect: return "TsConnect2025";
                case ItemToInstall.TeklaConnect: return "TeklaConnect";
                case ItemToInstall.TorriNorScript: return "TorriNorScript2025";
                case ItemToInstall.Reports: return "Reports";
                case ItemToInstall.Scripts: return "Scripts";
                case ItemToInstall.Samples: return "Samples";
                case ItemToInstall.Profiles: return "Profiles";
                default: return null;
            }
        }

        /// <summary>
        /// True when the file is missing, unreadable, empty, unparsable or holds another day; false
        /// only when its first line parses to today's date.
        /// </summary>
        public static bool ShouldShowWarningToday()
        {
            try
            {
                if (!File.Exists(WarningFile))
                    return true;

                string lastWarning = File.ReadAllLines(WarningFile)[0].Trim();
                if (DateTime.TryParse(lastWarning, out DateTime date))
                    return (date.Date != DateTime.Today);

                return true;
            }
            catch
            {
                return true;
            }
        }

        public static void RecordWarningShown()
        {
            try
            {
                // Stores just the date, in the yyyy-MM-dd form ShouldShowWarningToday parses; a
                // write failure is ignored, so the warning shows again.
                File.WriteAllText(WarningFile, DateTime.Today.ToString("yyyy-MM-dd"));
            }
            catch
            {
            }
        }

        public static bool InstalarNovaVersao(ItemToInstall itemToInstall)
        {
            var name = GetName(itemToInstall);
            // When the server timestamp cannot be read, NeedToUpdate gives false, so no prompt
            // appears and the method returns false.
            if (NeedToUpdate(itemToInstall))
            {
                var updateStatus = UpdateStatusFile.Read();
                // A record from today for this same program changes the flow: one still marked
                // started means that update never cleared it, and a stored No suppresses a second
                // prompt that day.
                if (updateStatus != null && updateStatus.IsToday && updateStatus.Program == name)
                {
                    if (updateStatus.UpdateStarted)
                    {
                        System.Windows.Forms.MessageBox.Show($"A atualização de {name} foi iniciada hoje, mas parece não ter sido concluída. Tente executar o instalador manualmente.", "Atualização não concluída");
                        return false;
                    }
                    else if (string.Equals(updateStatus.UserChoice, "No", StringComparison.OrdinalIgnoreCase))
                        return false;
                }

                var response = System.Windows.Forms.MessageBox.Show(
                    $"Uma nova versão de {name} está disponível. Quer atualizar agora?",
                    "Confirme",
                    System.Windows.Forms.MessageBoxButtons.YesNo);

                // The answer is saved before acting on it, with UpdateStarted false, so a No is
                // remembered for the rest of the day.
                UpdateStatusFile.Create(name, "Needed", response == System.Windows.Forms.DialogResult.Yes ? "Yes" : "No", false).Save();

                if (response == System.Windows.Forms.DialogResult.Yes)
                {
                    // True here means the updater process was started, not that the update
                    // finished.
                    return UpdateTorriNor(name);
                }
            }
            return false;
        }

        private static bool UpdateTorriNor(string name)
        {
            // The updater is installed or refreshed first when it is out of date or its executable
            // is missing; if that fails nothing is launched.
            if (NeedToUpdate(ItemToInstall.TalveTix) || !File.Exists(Path.Combine(InstallProgramBase.dirPrincipal, "TalveTix", "TalveTix.exe")))
            {
                var success = InstallOrUpdate(ItemToInstall.TalveTix);
                if (!success) return false;
            }

            // Marks the update as started before launching; InstallTorriNor and
            // InstallTorriNor2026Indexado delete the record on success, so a record still started
            // on a later call today triggers the unfinished-update message.
            UpdateStatusFile.Create(name, "Needed", "Yes", true).Save();

            var psi = new ProcessStartInfo
            {
                FileName = Path.Combine(InstallProgramBase.dirPrincipal, "TalveTix", "TalveTix.exe"),
                Arguments = name.ToLower(),
            };
            // Process.Start does not wait for the process to exit, so this returns as soon as it
            // starts.
            Process.Start(psi);
            return true;
        }

        public static bool NeedToUpdate(ItemToInstall itemToInstall)
        {
            var name = GetName(itemToInstall);
            var timestamp = TimeStampManager.ObterTimestampOnline(InstallProgramBase.urlServidor + name + ".zip");
            if (timestamp == null)
                return false;
            return !TimeStampManager.TimestampEstaAtual(InstallProgramBase.dirPrincipal, name, timestamp);
        }

        /// <summary>
        /// Items without a case here, such as the data folders, return false; those are installed
        /// only alongside a program.
        /// </summary>
        public static bool InstallOrUpdate(ItemToInstall itemToInstall)
        {
            switch (itemToInstall)
            {
                case ItemToInstall.TalveTix:
                    return InstallTalveTix();

                case ItemToInstall.TorriNor2025:
                    return InstallTorriNor(ItemToInstall.TorriNor2025);

                case ItemToInstall.TorriNor2026:
                    return InstallTorriNor2026Indexado();

                case ItemToInstall.TsConnect:
                    return InstallTsConnect();

                case ItemToInstall.TeklaConnect:
                    return InstallTeklaConnect();

                case ItemToInstall.TorriNorScript:
                    return InstallTorriNorScript();

                default:
                    return false;
            }
        }

        private static bool InstallTalveTix()
        {
            // Installed as a data folder, so no shortcut is created; it overwrites existing files
            // and asks before reinstalling a current version.
            return new InstallDataFolder(GetName(ItemToInstall.TalveTix), true, true, false).Instalar();
        }

        private static bool InstallTorriNorScript()
        {
            var install = new InstallProgram(GetName(ItemToInstall.TorriNorScript), true, true, false);
            if (install.Instalar())
            {
                // The companion folder installs without prompts and its result is ignored; the
                // return value reflects only the program.
                new InstallDataFolder(GetName(ItemToInstall.Scripts), false, false, false).Instalar();
                return true;
            }
            else
                return false;
        }

        private static bool InstallTeklaConnect()
        {
            return new InstallProgram(GetName(ItemToInstall.TeklaConnect), true, true, false).Instalar();
        }

        private static bool InstallTsConnect()
        {
            return new InstallProgram(GetName(ItemToInstall.TsConnect), true, true, false).Instalar();
        }

        private static bool InstallTorriNor(ItemToInstall itemToInstall)
        {
            // The last argument makes Instalar move the existing program folder to a -old name
            // before extracting.
            var install = new InstallProgram(GetName(itemToInstall), true, true, true);
            if (install.Instalar())
            {
                // Companion folders install without confirmation, only Samples overwrites existing
                // files, and their results do not affect the return value.
                new InstallDataFolder(GetName(ItemToInstall.Reports), false, false, false).Instalar();
                new InstallDataFolder(GetName(ItemToInstall.Samples), true, false, false).Instalar();
                new InstallDataFolder(GetName(ItemToInstall.Profiles), false, false, false).Instalar();

                // Deleting the status record on success is what stops InstalarNovaVersao from
                // reporting an unfinished update later the same day.
                UpdateStatusFile.DeleteIfProgram(GetName(itemToInstall));
                return true;
            }
            else
                return false;
        }

        private static bool InstallTorriNor2026Indexado()
        {
            string folderName = GetName(ItemToInstall.TorriNor2026);
            // Each install goes to a fresh folder one past the highest existing index, so existing
            // numbered folders are not overwritten.
            string pastaDestino = GetProximaPastaIndexada(folderName);
            var install = new InstallProgram(folderName, true, true, false);
            if (install.InstalarEmPastaDestino(pastaDestino))
            {
                new InstallDataFolder(GetName(ItemToInstall.Reports), false, false, false).Instalar();
                new InstallDataFolder(GetName(ItemToInstall.Samples), true, false, false).Instalar();
                new InstallDataFolder(GetName(ItemToInstall.Profiles), false, false, false).Instalar();

                // The legacy executable is renamed before cleanup tries to delete the legacy
                // folder, so if that delete fails the executable is no longer at its usual name.
                DesabilitarExecutavelPastaLegada(folderName);
                LimparPastasIndexadasAntigas(folderName, pastaDestino);

                UpdateStatusFile.DeleteIfProgram(folderName);
                return true;
            }
            else
                return false;
        }

        private static string GetProximaPastaIndexada(string folderName)
        {
            // Starting at 0 sends the first install to name_1; with _1 and _3 present the next is
            // _4, so gaps are not reused.
            int proximoIndice = 0;
            foreach (var pasta in ObterPastasIndexadas(folderName))
                if (pasta.Indice > proximoIndice)
                    proximoIndice = pasta.Indice;

            return Path.Combine(InstallProgram.dirPrincipal, $"{folderName}_{proximoIndice + 1}");
        }

        private static void DesabilitarExecutavelPastaLegada(string folderName)
        {
            string pastaLegada = Path.Combine(InstallProgram.dirPrincipal, folderName);
            string exeLegado = Path.Combine(pastaLegada, folderName + ".exe");
            string exeDesabilitado = Path.Combine(pastaLegada, folderName + ".disabled.exe");

            try
            {
                // Nothing to do when there is no legacy executable, for example after an earlier
                // run already renamed it.
                if (!File.Exists(exeLegado))
                    return;

                // File.Move does not overwrite, so an older .disabled.exe is removed first.
                if (File.Exists(exeDesabilitado))
                    File.Delete(exeDesabilitado);

                File.Move(exeLegado, exeDesabilitado);
            }
            catch
            {
                // Se o executável estiver bloqueado, a atualização ainda fica instalada na pasta nova.
            }
        }

        private static void LimparPastasIndexadasAntigas(string folderName, string pastaAtual)
        {
            // Normalized once so the comparison below ignores a trailing separator and relative
            // path parts.
            string pastaAtualCompleta = Path.GetFullPath(pastaAtual).TrimEnd(Path.DirectorySeparatorChar);
            // The unnumbered legacy folder is removed whole, after its executable was renamed.
            TentarExcluirPastaAntiga(Path.Combine(InstallProgram.dirPrincipal, folderName));

            // Sorted by index descending with the first two skipped, so _1 to _4 with current _4
            // deletes _2 and _1; the current folder is also excluded by case-insensitive path
            // comparison.
            var pastasAntigas = ObterPastasIndexadas(folderName)
                .OrderByDescending(pasta => pasta.Indice)
                .Skip(QuantidadeVersoesIndexadasParaManter)
                .Where(pasta => !string.Equals(Path.GetFullPath(pasta.Caminho).TrimEnd(Path.DirectorySeparatorChar), pastaAtualCompleta, StringComparison.OrdinalIgnoreCase));

            foreach (var pasta in pastasAntigas)
            {
                TentarExcluirPastaAntiga(pasta.Caminho);
            }
        }

        private static void TentarExcluirPastaAntiga(string caminho)
        {
            try
            {
                if (Directory.Exists(caminho))
                    Directory.Delete(caminho, true);
            }
            catch
            {
                // Pasta antiga pode estar em uso ou bloqueada; tenta novamente na próxima instalação.
            }
        }

        /// <summary>
        /// Lazily yields folders named folderName_N where N parses as an int; names like
        /// folderName_old are skipped, and nothing is yielded when dirPrincipal is missing.
        /// </summary>
        private static IEnumerable<PastaIndexada> ObterPastasIndexadas(string folderName)
        {
            string prefixo = folderName + "_";
            if (!Directory.Exists(InstallProgram.dirPrincipal))
                yield break;

            foreach (string dir in Directory.GetDirectories(InstallProgram.dirPrincipal, prefixo + "*"))
            {
                string nomeDir = Path.GetFileName(dir);
                // The search pattern already filters by prefix; this repeats the check
                // case-insensitively on the bare folder name.
                if (nomeDir == null || !nomeDir.StartsWith(prefixo, StringComparison.OrdinalIgnoreCase))
                    continue;

                string indiceTexto = nomeDir.Substring(prefixo.Length);
                if (int.TryParse(indiceTexto, out int indice))
                    yield return new PastaIndexada(indice, dir);
            }
        }
    }
}
