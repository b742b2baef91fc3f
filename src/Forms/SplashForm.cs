/*
 * Borderless 400x200 splash with a title, a progress bar and a status line. InitializeAsync moves
 * the bar through 0, 50 and 100 percent, with short delays around awaiting
 * ConfigService.InitializeAsync. The caller has to keep pumping messages until the returned task
 * completes so that the updates paint.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using NativeFlashLauncher.Services;

namespace NativeFlashLauncher.Forms
{
    public class SplashForm : Form
    {
        private ProgressBar progressBar;
        private Label lblStatus;
        private Label lblTitle;
        private System.ComponentModel.IContainer components = null;

        public SplashForm()
        {
            InitializeComponent();
        }

        public async Task InitializeAsync()
        {
            UpdateProgress(0, "Memulakan...");
            await Task.Delay(300);
            
            // Start loading config
            UpdateProgress(50, "Memuatkan konfigurasi...");
            await ConfigService.InitializeAsync();
            
            await Task.Delay(200);

            UpdateProgress(100, "Sedia!");
            await Task.Delay(200);
        }

        private void UpdateProgress(int percent, string status)
        {
            // Controls may only be touched on the thread that created them, so calls from another
            // thread are re-dispatched synchronously through Invoke. The percent values used (0,
            // 50, 100) stay inside the progress bar's default 0–100 range.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => UpdateProgress(percent, status)));
                return;
            }
            
            progressBar.Value = percent;
            lblStatus.Text = status;
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            this.progressBar = new ProgressBar();
            this.lblStatus = new Label();
            this.lblTitle = new Label();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new Font("Segoe UI", 24F, FontStyle.Bold);
            this.lblTitle.ForeColor = Color.FromArgb(253, 186, 23);
            this.lblTitle.Location = new Point(0, 60);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(400, 50);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "ValriTra";
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(50, 140);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(300, 10);
            this.progressBar.Style = ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 1;
            // 
            // lblStatus
            // 
            this.lblStatus.Font = new Font("Segoe UI", 9F);
            this.lblStatus.ForeColor = Color.White;
            this.lblStatus.Location = new Point(0, 160);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(400, 20);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "Memulakan...";
            this.lblStatus.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // SplashForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(30, 30, 30);
            this.ClientSize = new Size(400, 200);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "SplashForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Loading...";
            this.ResumeLayout(false);
        }
    }
}
