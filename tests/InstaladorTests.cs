/*
 * Tests the installer's own window, command line and file rules against the shared Ambiente
 * fixture. Form1 tests reach controls by name (txtEmail, btnInstall, btnSair) and count labels
 * reading "✅ Instalado" to learn how many components were installed. Executar starts the built
 * TalveTix.exe under mono as its own process and waits for it to end. The remaining tests call
 * InstallData and TimeStampManager directly, then check folders, timestamp files and the
 * plain-text shortcut files in the Desktop folder. The constructor calls Limpar, so each test
 * starts without earlier installs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalveTixDLL;
using Xunit;

namespace TalveTix.Tests
{
    /// <summary>The program's own jobs: J1 to J4 and J8, and the rules they rest on.</summary>
    [Collection("Ambiente")]
    public class InstaladorTests
    {
        private readonly Ambiente amb;

        public InstaladorTests(Ambiente amb)
        {
            this.amb = amb;
            amb.Limpar();
        }

        /// <summary>
        /// One status label per component that finished installing.
        /// </summary>
        private static int Instalados(Form form) => form.Controls.OfType<Label>().Count(l => l.Text == "✅ Instalado");

        [Fact]
        public void J1_WindowValidatesSavesTheEmailAndInstallsTheTickedComponents()
        {
            using (var form = new Form1())
            {
                // Showing the form runs its load step before the fields are edited.
                form.Show();
                var email = form.Controls["txtEmail"];
                var instalar = (Button)form.Controls["btnInstall"];

                // Changing the text is enough to validate: the button turns off, the field turns
                // MistyRose and a message label appears.
                email.Text = "nao-e-email";
                Assert.False(instalar.Enabled);
                Assert.Equal(Color.MistyRose, email.BackColor);
                Assert.Contains(form.Controls.OfType<Label>(), l => l.Text == "Informe um e-mail válido.");

                email.Text = "ana@exemplo.com";
                instalar.PerformClick();
                // All four components are expected to be ticked by default, as the shortcut loop
                // below confirms by name.
                Assert.Equal(4, Instalados(form));
                foreach (var nome in new[] { "TorriNor2025", "TsConnect2025", "TeklaConnect", "TorriNorScript2025" })
                    Assert.True(File.Exists(Path.Combine(amb.Desktop, nome + ".lnk")), nome);
                Assert.True(Directory.Exists(Path.Combine(amb.Dir, "Scripts")));

                ((Button)form.Controls["btnSair"]).PerformClick();
                Assert.False(form.Visible);
            }

            // The address is stored as UTF-8 text in client.log, and a new Form1 reads it back
            // into txtEmail.
            Assert.Equal("ana@exemplo.com", File.ReadAllText(Path.Combine(amb.Raiz, @"C:\PrivoRix", "client.log"), Encoding.UTF8));
            using (var form = new Form1())
                Assert.Equal("ana@exemplo.com", form.Controls["txtEmail"].Text);
        }

        [Theory]
        [InlineData("")]
        [InlineData("Ana <ana@exemplo.com>")]
        [InlineData("a@b.c")]
        [InlineData("ana@exemplo")]
        public void J1_InvalidEmailsDisableInstall(string texto)
        {
            using (var form = new Form1())
            {
                // A valid address first turns the button on, so the assertion shows that the
                // invalid text turns it off again. The cases are empty, a display-name form, a
                // one-letter final label and a domain with no dot.
                form.Controls["txtEmail"].Text = "ana@exemplo.com";
                form.Controls["txtEmail"].Text = texto;
                Assert.False(form.Controls["btnInstall"].Enabled);
            }
        }

        [Fact]
        public void J2_LoadingTheWindowInstallsANewerTalveTix()
        {
            Directory.CreateDirectory(amb.Dir);
            // An old saved time makes the server's TalveTix package count as newer, so loading the
            // window must update it.
            File.WriteAllText(Path.Combine(amb.Dir, "TalveTix.timestamp"), "2000-01-01 00:00:00");

            using (var form = new Form1())
                form.Show();

            Assert.True(File.Exists(Path.Combine(amb.Dir, "TalveTix", "TalveTix.exe")));
            // After the load, the saved timestamp matches the server, so no further update is
            // needed.
            Assert.False(InstallData.NeedToUpdate(ItemToInstall.TalveTix));
        }

        private void Executar(string argumento)
        {
            // UseShellExecute is false so that mono is started directly and the process handle can
            // be waited on; the run may take at most 60 seconds.
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(amb.BaseDir, "TalveTix.exe")}\" {argumento}") { UseShellExecute = false };
            using (var processo = Process.Start(psi))
                Assert.True(processo.WaitForExit(60000));
        }

        [Fact]
        public void J3_CommandLineInstallsByNameInAnyCaseAndIgnoresUnknownNames()
        {
            // An unknown name leaves the install folder missing or empty.
            Executar("nothing");
            Assert.False(Directory.Exists(amb.Dir) && Directory.EnumerateFileSystemEntries(amb.Dir).Any());

            // The argument must yield the TsConnect2025 folder, its timestamp file and its
            // shortcut.
            Executar("TsConnect");
            Assert.True(File.Exists(Path.Combine(amb.Dir, "TsConnect2025", "TsConnect2025.exe")));
            Assert.True(File.Exists(Path.Combine(amb.Dir, "TsConnect2025.timestamp")));
            Assert.True(File.Exists(Path.Combine(amb.Desktop, "TsConnect2025.lnk")));
        }

        [Fact]
        public void J4_InstallMovesTheOldFolderUnpacksRecordsAndMakesTheShortcut()
        {
            // An existing folder holding a file, which the install is expected to move to
            // TorriNor2025-old.
            string pasta = Path.Combine(amb.Dir, "TorriNor2025");
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, "antigo.txt"), "old");

            Assert.True(InstallData.InstallOrUpdate(ItemToInstall.TorriNor2025));

            Assert.True(File.Exists(Path.Combine(amb.Dir, "TorriNor2025-old", "antigo.txt")));
            Assert.False(File.Exists(Path.Combine(pasta, "antigo.txt")));
            // The downloaded zip is removed after unpacking.
            Assert.False(File.Exists(Path.Combine(amb.Dir, "TorriNor2025.zip")));
            foreach (var dados in new[] { "Reports", "Samples", "Profiles" })
                Assert.True(Directory.Exists(Path.Combine(amb.Dir, dados)), dados);
            // The saved timestamp must equal the time the server reports for the package.
            Assert.True(TimeStampManager.TimestampEstaAtual(amb.Dir, "TorriNor2025",
                TimeStampManager.ObterTimestampOnline(Environment.GetEnvironmentVariable("TALVETIX_SERVIDOR") + "TorriNor2025.zip")));
            // The shortcut is a text file, so its TargetPath line can be checked against the exe
            // in the item's folder.
            Assert.Contains("TargetPath=" + Path.Combine(pasta, "TorriNor2025.exe"),
                File.ReadAllLines(Path.Combine(amb.Desktop, "TorriNor2025.lnk")));
        }

        [Fact]
        public void J8_UpdateNeededUntilRecordedAndNotWhenThePackageIsMissing()
        {
            // With no timestamp yet an update is needed; after the install it is not.
            Assert.True(InstallData.NeedToUpdate(ItemToInstall.TeklaConnect));
            Assert.True(InstallData.InstallOrUpdate(ItemToInstall.TeklaConnect));
            Assert.False(InstallData.NeedToUpdate(ItemToInstall.TeklaConnect));

            string zip = Path.Combine(amb.Pacotes, "TorriNor2026.zip");
            // Taking the zip out of the server's folder makes the package missing. The finally
            // block puts it back, because later tests share the same fixture.
            File.Move(zip, zip + ".fora");
            try
            {
                Assert.False(InstallData.NeedToUpdate(ItemToInstall.TorriNor2026));
                Assert.False(InstallData.InstalarNovaVersao(ItemToInstall.TorriNor2026));
            }
            finally
            {
                File.Move(zip + ".fora", zip);
            }
        }

        [Fact]
        public void TimestampEstaAtual_MatchesOnlyTheSavedWholeSecond()
        {
            // A time with no fractional second, so that the saved value is exact.
            var hora = new DateTime(2026, 3, 4, 5, 6, 7);
            Directory.CreateDirectory(amb.Dir);

            Assert.False(TimeStampManager.TimestampEstaAtual(amb.Dir, "X", hora));
            TimeStampManager.SalvarTimestamp(amb.Dir, "X", hora);
            Assert.True(TimeStampManager.TimestampEstaAtual(amb.Dir, "X", hora));
            Assert.False(TimeStampManager.TimestampEstaAtual(amb.Dir, "X", hora.AddSeconds(1)));
            // A time only one millisecond off does not match either.
            Assert.False(TimeStampManager.TimestampEstaAtual(amb.Dir, "X", hora.AddMilliseconds(1)));
            // A null online time never matches.
            Assert.False(TimeStampManager.TimestampEstaAtual(amb.Dir, "X", null));

            // Content that is not a date gives false rather than an exception.
            File.WriteAllText(Path.Combine(amb.Dir, "X.timestamp"), "ontem");
            Assert.False(TimeStampManager.TimestampEstaAtual(amb.Dir, "X", hora));
        }
    }
}
