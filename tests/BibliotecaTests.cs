/*
 * Drives TalveTixDLL's InstallData and UpdateStatusFile the way an installed program would,
 * against the shared Ambiente fixture of one temporary folder and one local download server. Tests
 * in the collection run one at a time on the same folders, so the constructor calls Limpar to
 * remove earlier installs and records. Offer calls are wrapped in Ambiente.Responder, which
 * answers any MessageBox instead of blocking and returns the boxes shown, so each test can count
 * them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TalveTixDLL;
using Xunit;

namespace TalveTix.Tests
{
    /// <summary>The library's calls from an installed program: J5, J6, J7.</summary>
    [Collection("Ambiente")]
    public class BibliotecaTests
    {
        private readonly Ambiente amb;
        /// <summary>
        /// The status record the library keeps for a pending offer, inside the folder that
        /// TALVETIX_DIR names.
        /// </summary>
        private string StatusFile => Path.Combine(amb.Dir, "TorriNorUpdateStatus.txt");

        public BibliotecaTests(Ambiente amb)
        {
            this.amb = amb;
            amb.Limpar();
        }

        [Fact]
        public void J5_YesToTheOfferInstallsTalveTixAndStartsItForTheItem()
        {
            // Starts false so that only a real true return passes.
            bool resultado = false;
            // Every box is answered Yes; exactly one, the offer, is expected.
            var caixas = Ambiente.Responder(DialogResult.Yes, () => resultado = InstallData.InstalarNovaVersao(ItemToInstall.TorriNor2026));

            Assert.True(resultado);
            Assert.Single(caixas);
            Assert.True(File.Exists(Path.Combine(amb.Dir, "TalveTix", "TalveTix.exe")));
            // The started TalveTix.exe removes the status record once TorriNor2026 is installed.
            var relogio = Stopwatch.StartNew();
            // The started TalveTix.exe runs as a separate process, so this polls for up to 60
            // seconds and stops as soon as the record is gone.
            while (File.Exists(StatusFile) && relogio.Elapsed < TimeSpan.FromSeconds(60))
                Thread.Sleep(200);
            Assert.False(File.Exists(StatusFile));
            Assert.True(File.Exists(Path.Combine(amb.Dir, "TorriNor2026_1", "TorriNor2026.exe")));
        }

        [Fact]
        public void J5_NoAnsweredTodaySkipsTheOfferWithoutAsking()
        {
            // Saves a record for TorriNor2026 with answer "No"; the call must then return false
            // and show no box, even though Responder would answer Yes.
            UpdateStatusFile.Create("TorriNor2026", "Needed", "No", false).Save();

            // Starts true so that the assertion proves the call returned false.
            bool resultado = true;
            var caixas = Ambiente.Responder(DialogResult.Yes, () => resultado = InstallData.InstalarNovaVersao(ItemToInstall.TorriNor2026));

            Assert.False(resultado);
            Assert.Empty(caixas);
        }

        [Fact]
        public void J6_IndexedInstallReplacesTheLegacyFolderAndKeepsTheTwoNewest()
        {
            // A folder with no index suffix, holding an old exe, is the legacy install that the
            // indexed install must remove.
            string legada = Path.Combine(amb.Dir, "TorriNor2026");
            Directory.CreateDirectory(legada);
            File.WriteAllText(Path.Combine(legada, "TorriNor2026.exe"), "old");

            Assert.True(InstallData.InstallOrUpdate(ItemToInstall.TorriNor2026));
            Assert.True(File.Exists(Path.Combine(amb.Dir, "TorriNor2026_1", "TorriNor2026.exe")));
            Assert.True(Directory.Exists(Path.Combine(amb.Dir, "Reports")));
            Assert.False(Directory.Exists(legada));

            string zip = Path.Combine(amb.Pacotes, "TorriNor2026.zip");
            // Two more installs create _2 and _3; moving the zip's write time forward a minute
            // each time makes the server's package newer than the saved timestamp.
            for (int i = 1; i <= 2; i++)
            {
                // A newer package on the server, so no reinstall question is asked.
                File.SetLastWriteTimeUtc(zip, File.GetLastWriteTimeUtc(zip).AddMinutes(1));
                Assert.True(InstallData.InstallOrUpdate(ItemToInstall.TorriNor2026));
            }

            // Sorted by name so the result does not depend on GetDirectories order; the pattern
            // also matches the legacy name, so its absence is checked again.
            var pastas = Directory.GetDirectories(amb.Dir, "TorriNor2026*").Select(Path.GetFileName).OrderBy(n => n);
            // Only the two newest remain: after _3 is made, _1 is gone.
            Assert.Equal(new[] { "TorriNor2026_2", "TorriNor2026_3" }, pastas);
        }

        [Fact]
        public void J7_WarningIsDueUntilRecordedToday()
        {
            Assert.True(InstallData.ShouldShowWarningToday());
            InstallData.RecordWarningShown();
            Assert.False(InstallData.ShouldShowWarningToday());
        }

        [Fact]
        public void UpdateStatusFile_ReadRulesAndDeleteIfProgram()
        {
            // With no status file, Read returns null.
            Assert.Null(UpdateStatusFile.Read());

            Directory.CreateDirectory(amb.Dir);
            // "sem igual" has no '=' and is expected to be skipped, while "Program=A=B" keeps
            // everything after the first '=' as the value.
            File.WriteAllLines(StatusFile, new[] { $"Date={DateTime.Today:yyyy-MM-dd}", "sem igual", "Program=A=B", "UpdateStarted=True" });
            var status = UpdateStatusFile.Read();
            Assert.Equal("A=B", status.Program);
            Assert.True(status.IsToday);
            Assert.True(status.UpdateStarted);

            // A name that differs from the recorded Program leaves the file in place.
            UpdateStatusFile.DeleteIfProgram("TorriNor2026");
            Assert.True(File.Exists(StatusFile));
            UpdateStatusFile.DeleteIfProgram("A=B");
            Assert.False(File.Exists(StatusFile));
        }
    }
}
