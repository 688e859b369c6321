/*
 * Shows a small fixed dialog that downloads one archive to a destination path as soon as it loads,
 * tries up to three times, and then closes itself. The Load handler drives BaixarComTentativas,
 * which calls BaixarArquivoAsync once per attempt. Each attempt asks the server for the size with
 * a HEAD request, downloads into destino plus a .download suffix, and checks both the size and
 * that every zip entry decompresses. Only then does it move the temporary file over destino.
 * Callers read DownloadConcluido after the form closes, and the Cancel button and the Load handler
 * share one CancellationTokenSource that stops both the transfer and the pause between attempts.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TalveTixDLL
{
    public partial class DownloadForm : Form
    {
        private readonly string nomePrograma;
        private readonly string url;
        private readonly string destino;

        /// <summary>
        /// Created in the Load handler, so it is null until the form has loaded; the cancel handler
        /// uses ?. because of that.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// Stays false unless an attempt passes every check and the temporary file is moved onto
        /// destino.
        /// </summary>
        public bool DownloadConcluido { get; private set; } = false;
        /// <summary>
        /// Counts attempts, not retries: with 3 the download runs at most three times, with a
        /// 2-second pause between consecutive attempts.
        /// </summary>
        private readonly int maxTentativas = 3;

        public DownloadForm(string nomePrograma, string url, string destino)
        {
            InitializeComponent();
            // Builds the controls in code; its size and title replace the ones set in
            // InitializeComponent, so it must run after it.
            InitializeControls();

            this.nomePrograma = nomePrograma;
            this.url = url;
            this.destino = destino;
        }

        private void InitializeControls()
        {
            // Visual do Form
            this.Text = "Baixando arquivo";
            this.Size = new System.Drawing.Size(400, 220);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;

            lblStatus = new Label() { Name = "lblStatus", Text = "Preparando download...", Location = new System.Drawing.Point(20, 20), Width = 340 };
            progressBar = new ProgressBar() { Name = "progressBar", Location = new System.Drawing.Point(20, 60), Size = new System.Drawing.Size(340, 25) };
            lblProgresso = new Label() { Name = "lblProgresso", Text = "0 KB / 0 KB", Location = new System.Drawing.Point(20, 90), Width = 340 };
            var btnCancelar = new Button() { Name = "btnCancelar", Text = "Cancelar", Location = new System.Drawing.Point(260, 120), Size = new System.Drawing.Size(100, 30) };
            btnCancelar.Click += btnCancelar_Click;

            this.Controls.Add(lblStatus);
            this.Controls.Add(progressBar);
            this.Controls.Add(lblProgresso);
            this.Controls.Add(btnCancelar);

            // The download starts from Load rather than the constructor, so it begins when the
            // form is first displayed.
            this.Load += DownloadForm_Load; // evento Load gerado via código
        }

        private async void DownloadForm_Load(object sender, EventArgs e)
        {
            lblStatus.Text = "Baixando: " + nomePrograma;
            cts = new CancellationTokenSource();

            // async void fits the event signature; after the await the code resumes on the UI
            // thread, so Close runs there whatever the result.
            DownloadConcluido = await BaixarComTentativas(cts.Token);
            this.Close();
        }

        private async Task<bool> BaixarComTentativas(CancellationToken token)
        {
            Exception ultimoErro = null;

            for (int tentativa = 1; tentativa <= maxTentativas; tentativa++)
            {
                try
                {
                    lblStatus.Text = $"Baixando: {nomePrograma} (tentativa {tentativa}/{maxTentativas})";
                    bool success = await BaixarArquivoAsync(url, destino, token);
                    if (success)
                    {
                        lblStatus.Text = "Download concluído.";
                        return true;
                    }

                    lblStatus.Text = "Download incompleto. Tentando novamente...";
                }
                catch (OperationCanceledException)
                {
                    // Cancellation ends the loop at once, with no further attempts and no error
                    // dialog; only the temporary file is removed and destino is untouched.
                    ExcluirArquivoParcial(destino + ".download");
                    return false;
                }
                catch (Exception ex)
                {
                    ultimoErro = ex;
                    lblStatus.Text = "Falha no download. Tentando novamente...";
                }

                // Reached after a failed check or a non-cancel exception: the partial file is
                // removed before the next attempt or the final error.
                ExcluirArquivoParcial(destino + ".download");
                if (token.IsCancellationRequested)
                    return false;

                if (tentativa < maxTentativas)
                {
                    try
                    {
                        // The pause is skipped after the last attempt, and passing the token lets
                        // Cancel interrupt it.
                        await Task.Delay(2000, token);
                    }
                    catch (OperationCanceledException)
                    {
                        return false;
                    }
                }
            }

            // Only the last exception's message is shown; if every attempt merely failed the size
            // or zip check, ultimoErro is null and no detail is added.
            string detalhe = ultimoErro == null ? "" : "\n\nDetalhe: " + ultimoErro.Message;
            MessageBox.Show("Falha ao baixar o arquivo após várias tentativas." + detalhe, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        // Controls
        private Label lblStatus;
        private ProgressBar progressBar;
        private Label lblProgresso;

        private async Task<bool> BaixarArquivoAsync(string url, string destino, CancellationToken token)
        {
            // Runs at the start of every attempt; when the HEAD request fails it throws, which
            // BaixarComTentativas counts as a failed attempt and retries.
            long tamanhoEsperado = await ObterTamanhoArquivoAsync(url);
            string destinoTemp = destino + ".download";
            // Clears any leftover temporary file so the size check below sees only bytes from this
            // attempt.
            ExcluirArquivoParcial(destinoTemp);

            using (WebClient client = new WebClient())
            {
                // Cancelling the token calls WebClient.CancelAsync, which makes the awaited
                // download end as cancelled; disposing the registration removes the callback along
                // with the client.
                using (CancellationTokenRegistration registration = token.Register(() => client.CancelAsync()))
                {
                    // WebClient raises this on the thread that started the download, here the UI
                    // thread, so the controls are set directly; ProgressPercentage 0–100 matches
                    // the bar's default range.
                    client.DownloadProgressChanged += (s, e) =>
                    {
                        progressBar.Value = e.ProgressPercentage;
                        // Integer division by 1024: 1536000 bytes shows as 1500 KB; a
                        // TotalBytesToReceive of -1, when no length is sent, shows as 0 KB.
                        lblProgresso.Text = $"{e.BytesReceived / 1024} KB / {e.TotalBytesToReceive / 1024} KB";
                    };

                    await client.DownloadFileTaskAsync(new Uri(url), destinoTemp);
                }
            }

            // Covers a cancel that lands just as the transfer finishes: it throws
            // OperationCanceledException so the caller deletes the file instead of validating it.
            token.ThrowIfCancellationRequested();

            var info = new FileInfo(destinoTemp);
            // ContentLength is -1 when the HEAD response has no length, so the size comparison
            // applies only to a positive value; expected 2048 and got 1024 fails the attempt.
            if (!info.Exists || (tamanhoEsperado > 0 && info.Length != tamanhoEsperado))
            {
                lblStatus.Text = $"Tamanho incorreto: esperado {tamanhoEsperado} bytes, baixado {(info.Exists ? info.Length : 0)} bytes.";
                return false;
            }

            if (!ZipValido(destinoTemp))
            {
                lblStatus.Text = "Arquivo ZIP inválido ou incompleto.";
                return false;
            }

            // File.Move throws if the target exists, so the previous copy is deleted first;
            // between the delete and the move destino briefly does not exist.
            ExcluirArquivoParcial(destino);
            File.Move(destinoTemp, destino);
            return true;
        }

        private static bool ZipValido(string zipPath)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        // An entry whose Name is empty is a directory entry, its full name ending
                        // in a slash, and has no data to read.
                        if (string.IsNullOrEmpty(entry.Name))
                            continue;

                        // Reading each entry to the end forces full decompression, so damaged or
                        // truncated data throws and the method returns false; the bytes themselves
                        // are discarded.
                        using (var stream = entry.Open())
                        {
                            byte[] buffer = new byte[8192];
                            while (stream.Read(buffer, 0, buffer.Length) > 0)
                            {
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Any error, such as a locked file, is ignored; later steps like the move may then fail
        /// instead.
        /// </summary>
        private static void ExcluirArquivoParcial(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch { }
        }

        private async Task<long> ObterTamanhoArquivoAsync(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                request.Method = "HEAD";
                using (var response = await request.GetResponseAsync())
                {
                    return response.ContentLength;
                }
            }
            catch (Exception ex)
            {
                // Turns any failure into a plain Exception whose message the retry loop may show
                // in its final error dialog.
                throw new Exception("Não foi possível obter o tamanho do arquivo remoto. " + ex.Message);
            }
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            // cts is null if the button is clicked before Load has run; otherwise this stops the
            // running attempt or pause.
            cts?.Cancel();
            lblStatus.Text = "Download cancelado.";
            DownloadConcluido = false;
            this.Close();
        }
    }
}
