using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalveTix.Tests
{
    /// <summary>
    /// One temporary working folder and one stand-in download server for the whole run. TalveTixDLL
    /// reads TALVETIX_DIR and TALVETIX_SERVIDOR once, so they are set here before any test touches it.
    /// </summary>
    public class Ambiente : IDisposable
    {
        public string Raiz { get; } = Path.Combine(Path.GetTempPath(), "talvetix-tests-" + Guid.NewGuid().ToString("N"));
        public string Dir => Path.Combine(Raiz, "TorriNor3D");
        public string Pacotes => Path.Combine(Raiz, "packages");
        public string Desktop => Path.Combine(Raiz, "Desktop");
        public string BaseDir => AppDomain.CurrentDomain.BaseDirectory;
        private readonly Process servidor;

        public Ambiente()
        {
            Directory.CreateDirectory(Raiz);
            Directory.SetCurrentDirectory(Raiz);

            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();

            Environment.SetEnvironmentVariable("TALVETIX_DIR", Dir);
            Environment.SetEnvironmentVariable("TALVETIX_SERVIDOR", $"http://127.0.0.1:{porta}/");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Desktop);

            servidor = Process.Start(new ProcessStartInfo("python3",
                $"\"{Path.Combine(BaseDir, "download_server.py")}\" {porta} \"{Pacotes}\" \"{BaseDir}\"")
            { UseShellExecute = false });

            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", porta)) break;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Removes what earlier tests installed or recorded.</summary>
        public void Limpar()
        {
            foreach (var pasta in new[] { Dir, Desktop, Path.Combine(Raiz, @"C:\PrivoRix") })
                if (Directory.Exists(pasta)) Directory.Delete(pasta, true);
            File.Delete(Path.Combine(Raiz, @"C:\TorriNor3d\lastWarning.data"));
        }

        /// <summary>
        /// Answers every MessageBox shown on this thread while the action runs with the given button,
        /// so that a test fails instead of blocking; returns the texts of the boxes answered.
        /// </summary>
        public static List<string> Responder(DialogResult resposta, Action acao)
        {
            var vistas = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var caixa in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        vistas.Add(caixa.Text);
                        caixa.DialogResult = resposta;
                    }
                };
                timer.Start();
                acao();
            }
            return vistas;
        }

        public void Dispose()
        {
            servidor.Kill();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try { Directory.Delete(Raiz, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Ambiente")]
    public class AmbienteCollection : ICollectionFixture<Ambiente>
    {
    }
}
