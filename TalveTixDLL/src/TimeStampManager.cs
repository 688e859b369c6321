/*
 * Decides whether a local file matches the server's copy by storing the server's Last-Modified
 * time in a sidecar text file beside it. ObterTimestampOnline fetches that time with a HEAD
 * request, TimestampEstaAtual compares it with the saved one, and SalvarTimestamp records it. A
 * null server time makes the check report stale and the save do nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace TalveTixDLL
{
    public static class TimeStampManager
    {
        /// <summary>
        /// True only when a sidecar "&lt;nomeArquivo&gt;.timestamp" in pastaDestino parses to
        /// exactly timestampServidor; a missing server time, missing or unreadable file, or unparsable
        /// text all yield false.
        /// </summary>
        public static bool TimestampEstaAtual(string pastaDestino, string nomeArquivo, DateTime? timestampServidor)
        {
            if (!timestampServidor.HasValue)
                return false;

            string arquivoTimestamp = Path.Combine(pastaDestino, nomeArquivo + ".timestamp");

            if (!File.Exists(arquivoTimestamp))
                return false;

            try
            {
                string content = File.ReadAllText(arquivoTimestamp);
                if (DateTime.TryParse(content, out DateTime timestamp))
                {
                    // DateTime equality compares ticks only and ignores Kind, so the parsed
                    // Unspecified value can equal the local time that LastModified returns.
                    return timestamp == timestampServidor.Value;
                }
            }
            catch { }

            return false;
        }

        public static void SalvarTimestamp(string pastaDestino, string nomeArquivo, DateTime? timestamp)
        {
            if (!timestamp.HasValue)
                return;

            string arquivoTimestamp = Path.Combine(pastaDestino, nomeArquivo + ".timestamp");

            try
            {
                // Whole seconds are enough, because HTTP Last-Modified carries whole seconds; a
                // saved value therefore reparses to the same ticks that the equality check
                // compares.
                File.WriteAllText(arquivoTimestamp, timestamp.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao salvar timestamp do arquivo " + nomeArquivo + ": " + ex.Message);
            }
        }

        public static DateTime? ObterTimestampOnline(string url)
        {
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create(url);
                if (req is System.Net.HttpWebRequest httpReq)
                {
                    httpReq.Method = "HEAD";
                    // GetResponse throws for error statuses such as 404, and the catch turns that
                    // into null.
                    using (System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)httpReq.GetResponse())
                    {
                        return resp.LastModified;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
