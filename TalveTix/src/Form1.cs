/*
 * Holds the status labels, e-mail box and install button that InitializeControls creates, plus the
 * e-mail file path; once the form loads, it updates the TalveTix item itself whenever NeedToUpdate
 * reports that an update is due.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace TalveTix
{
    public partial class Form1 : Form
    {
        private Label lblStatusTorriNor;
        private Label lblStatusTsConnect;
        private Label lblStatusTeklaConnect;
        private Label lblStatusTorriNorScript;
        private TextBox txtEmail;
        private Label lblEmailHint;
        private Button btnInstall;

        /// <summary>
        /// Read at startup to prefill the e-mail, and written before installing.
        /// </summary>
        private static readonly string ClientLogPath = Path.Combine(@"C:\PrivoRix", "client.log");

        public Form1()
        {
            InitializeComponent();
            // Runs second so its window title and size replace the ones InitializeComponent sets.
            InitializeControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (TalveTixDLL.InstallData.NeedToUpdate(TalveTixDLL.ItemToInstall.TalveTix))
                TalveTixDLL.InstallData.InstallOrUpdate(TalveTixDLL.ItemToInstall.TalveTix);
        }
    }
}
