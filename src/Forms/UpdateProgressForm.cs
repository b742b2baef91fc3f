/*
 * The constructor puts the offered version into the message. The click handler disables both
 * buttons, downloads while driving the progress bar from WebClient's events, starts the file, and
 * closes the form whether or not that worked. Keluar just closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using NativeFlashLauncher.Services;

namespace NativeFlashLauncher.Forms
{
    /// <summary>
    /// Offers the new version; Kemas kini downloads it into the temp folder, starts it and closes.
    /// </summary>
    public class UpdateProgressForm : Form
    {
        private readonly string downloadUrl;
        private Label lblMessage;
        private ProgressBar progressBar;
        private Button btnUpdate;
        private Button btnExit;

        public UpdateProgressForm(string latestVersion, string downloadUrl)
        {
            this.downloadUrl = downloadUrl;
            InitializeComponent();
            lblMessage.Text = $"Versi baru {latestVersion} tersedia.\nSila kemas kini untuk meneruskan.";
        }

        private async void btnUpdate_Click(object sender, EventArgs e)
        {
            btnUpdate.Enabled = false;
            btnExit.Enabled = false;
            lblMessage.Text = "Memuat turun kemas kini...";
            try
            {
                string filePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(downloadUrl).LocalPath));
                using (var client = new WebClient())
                {
                    // WebClient raises this event on the UI thread that started the download, so
                    // the bar can be set directly.
                    client.DownloadProgressChanged += (s, args) => progressBar.Value = args.ProgressPercentage;
                    await client.DownloadFileTaskAsync(downloadUrl, filePath);
                }
                progressBar.Value = 100;
                Logger.Info($"Update downloaded to {filePath}, starting it");
                Process.Start(filePath);
            }
            catch (Exception ex)
            {
                Logger.Error("Update download failed", ex);
                MessageBox.Show(
                    $"Gagal memuat turun kemas kini: {ex.Message}",
                    "Ralat",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            // Reached after both success and failure, so a click always ends the dialog.
            this.Close();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.progressBar = new ProgressBar();
            this.btnUpdate = new Button();
            this.btnExit = new Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new Font("Segoe UI", 10F);
            this.lblMessage.ForeColor = Color.White;
            this.lblMessage.Location = new Point(0, 15);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(400, 45);
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(50, 70);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(300, 10);
            this.progressBar.Style = ProgressBarStyle.Continuous;
            // 
            // btnUpdate
            // 
            this.btnUpdate.BackColor = Color.FromArgb(253, 186, 23);
            this.btnUpdate.Location = new Point(100, 100);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new Size(90, 28);
            this.btnUpdate.Text = "Kemas kini";
            this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);
            // 
            // btnExit
            // 
            this.btnExit.BackColor = Color.Gray;
            this.btnExit.Location = new Point(210, 100);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new Size(90, 28);
            this.btnExit.Text = "Keluar";
            this.btnExit.Click += new EventHandler(this.btnExit_Click);
            // 
            // UpdateProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(30, 30, 30);
            this.ClientSize = new Size(400, 145);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.btnExit);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateProgressForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Kemas Kini ValriTra";
            this.ResumeLayout(false);
        }
    }
}
