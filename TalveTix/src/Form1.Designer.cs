using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System;

namespace TalveTix
{
    partial class Form1
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;



        private void InitializeControls()
        {
            this.Text = "TalveTix";
            this.ClientSize = new Size(400, 380);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Font = new Font("Segoe UI", 10F);

            Label lblTitle = new Label
            {
                Text = "Instalador TorriNor",
                Font = new Font("Segoe UI", 14F, FontStyle.Bold),
                Location = new Point(30, 20),
                AutoSize = true
            };

            Label lblLang = new Label
            {
                Text = "Idioma / Language:",
                Location = new Point(30, 70),
                AutoSize = true
            };

            var cmbLanguage = new ComboBox
            {
                Name = "cmbLanguage",
                Location = new Point(180, 65),
                Width = 180,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Items = { "Português", "English" },
                SelectedIndex = 0
            };

            Label lblEmail = new Label
            {
                Text = "E-mail de contato:",
                Location = new Point(30, 100),
                AutoSize = true
            };

            txtEmail = new TextBox
            {
                Name = "txtEmail",
                Location = new Point(180, 95),
                Width = 200
            };
            // Validação dinâmica em tempo real
            txtEmail.TextChanged += (_, __) => ValidateEmailAndToggleInstall();

            lblEmailHint = new Label
            {
                Text = $@"Será armazenado em {ClientLogPath}",
                ForeColor = Color.DimGray,
                Location = new Point(180, 122),
                AutoSize = true
            };

            var chkTorriNor = new CheckBox
            {
                Name = "chkTorriNor",
                Text = "TorriNor 2025",
                Location = new Point(30, 160),
                Checked = true
            };

            var chkTsConnect = new CheckBox
            {
                Name = "chkTsConnect",
                Text = "TsConnect",
                Location = new Point(30, 190),
                Checked = true
            };

            var chkTeklaConnect = new CheckBox
            {
                Name = "chkTeklaConnect",
                Text = "TeklaConnect",
                Location = new Point(30, 220),
                Checked = true
            };

            var chkTorriNorScript = new CheckBox
            {
                Name = "chkTorriNorScript",
                Text = "TorriNorScript",
                Location = new Point(30, 250),
                Checked = true
            };

            // Labels de status ao lado dos checkboxes
            lblStatusTorriNor = CreateStatus(220, 160);
            lblStatusTsConnect = CreateStatus(220, 190);
            lblStatusTeklaConnect = CreateStatus(220, 220);
            lblStatusTorriNorScript = CreateStatus(220, 250);

            btnInstall = new Button
            {
                Name = "btnInstall",
                Text = "Instalar",
                Location = new Point(230, 300),
                Width = 150,
                Height = 35
            };
            btnInstall.Click += BtnInstall_Click;

            var btnSair = new Button
            {
                Name = "btnSair",
                Text = "Sair",
                Location = new Point(30, 300),
                Width = 150,
                Height = 35
            };
            btnSair.Click += BtnSair_Click;

            var lblStatus = new Label
            {
                Name = "lblStatus",
                Text = "",
                ForeColor = Color.DarkGreen,
                Location = new Point(30, 345),
                AutoSize = true,
                Visible = false
            };

            this.Controls.AddRange(new Control[]
            {
                lblTitle, lblLang, cmbLanguage,
                lblEmail, txtEmail, lblEmailHint,
                chkTorriNor, chkTsConnect, chkTeklaConnect, chkTorriNorScript,
                btnInstall, btnSair, lblStatus,
                lblStatusTorriNor, lblStatusTsConnect, lblStatusTeklaConnect, lblStatusTorriNorScript
            });

            ValidateEmailAndToggleInstall();
            LoadEmailIfExists();
        }

        private void LoadEmailIfExists()
        {
            try
            {
                if (File.Exists(ClientLogPath))
                {
                    string email = File.ReadAllText(ClientLogPath, Encoding.UTF8).Trim();
                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        txtEmail.Text = email;
                        lblEmailHint.Text = "E-mail detectadoo.";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Não foi possível ler o client.log.\n{ex.Message}", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private bool TrySaveEmail()
        {
            try
            {
                var dir = Path.GetDirectoryName(ClientLogPath);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(ClientLogPath, txtEmail.Text.Trim(), Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Não foi possível salvar o e-mail no client.log.\n{ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        // ---------------- VALIDAÇÃO ----------------

        private void ValidateEmailAndToggleInstall()
        {
            var email = txtEmail.Text?.Trim() ?? "";
            bool valido = IsEmailValid(email);

            btnInstall.Enabled = valido;
            txtEmail.BackColor = valido ? Color.White : Color.MistyRose;
            lblEmailHint.ForeColor = valido ? Color.DimGray : Color.DarkRed;
            lblEmailHint.Text = valido ? "E-mail válido." : "Informe um e-mail válido.";
        }

        private static bool IsEmailValid(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            email = email.Trim();

            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                if (!email.Equals(addr.Address, StringComparison.OrdinalIgnoreCase)) return false;
            }
            catch { return false; }

            if (email.Length < 6) return false;

            int at = email.LastIndexOf('@');
            if (at < 1 || at == email.Length - 1) return false;

            string domain = email.Substring(at + 1);
            if (!domain.Contains('.')) return false;
            if (email.Any(ch => char.IsWhiteSpace(ch) || ch == ';' || ch == ',')) return false;

            return true;
        }

        private Label CreateStatus(int x, int y) => new Label
        {
            AutoSize = true,
            Location = new Point(x, y),
            Size = new Size(0, 19),
            ForeColor = Color.Gray
        };

        private void BtnSair_Click(object sender, EventArgs e) => Close();

        private void AtualizarStatus(Label lbl, bool sucesso)
        {
            lbl.Text = sucesso ? "✅ Instalado" : "❌ Erro";
            lbl.ForeColor = sucesso ? Color.DarkGreen : Color.DarkRed;
        }

        private void BtnInstall_Click(object sender, EventArgs e)
        {
            var emailField = txtEmail.Text?.Trim() ?? "";
            if (!IsEmailValid(emailField))
            {
                MessageBox.Show("Informe um e-mail válido para continuar.", "E-mail obrigatório", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtEmail.Focus();
                return;
            }
            if (!TrySaveEmail())
            {
                return; // já mostrou MessageBox com erro
            }
            LimparLabelStatus();

            if (((CheckBox)this.Controls["chkTorriNor"]).Checked)
                AtualizarStatus(lblStatusTorriNor, TalveTixDLL.InstallData.InstallOrUpdate(TalveTixDLL.ItemToInstall.TorriNor2025));

            if (((CheckBox)this.Controls["chkTsConnect"]).Checked)
                AtualizarStatus(lblStatusTsConnect, TalveTixDLL.InstallData.InstallOrUpdate(TalveTixDLL.ItemToInstall.TsConnect));

            if (((CheckBox)this.Controls["chkTeklaConnect"]).Checked)
                AtualizarStatus(lblStatusTeklaConnect, TalveTixDLL.InstallData.InstallOrUpdate(TalveTixDLL.ItemToInstall.TeklaConnect));

            if (((CheckBox)this.Controls["chkTorriNorScript"]).Checked)
                AtualizarStatus(lblStatusTorriNorScript, TalveTixDLL.InstallData.InstallOrUpdate(TalveTixDLL.ItemToInstall.TorriNorScript));
        }

        private void LimparLabelStatus()
        {
            var labels = new[] { lblStatusTorriNor, lblStatusTsConnect, lblStatusTeklaConnect, lblStatusTorriNorScript };
            foreach (var lbl in labels)
                lbl.Text = "";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "Form1";
        }

        #endregion
    }
}
