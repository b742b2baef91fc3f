/*
 * The launcher's main window, with a WebView2 filling the client area under a toolbar. Load works
 * in two steps. First it registers a thread-pool wait on Program.ShowWindowEvent, whose callbacks
 * marshal RestoreWindow onto the UI thread. Then it attaches the WebView2 to ConfigService's
 * shared environment and navigates to UrlConfig.Instance.GameUrl. Closing the form cancels that
 * wait before the loop ends.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using NativeFlashLauncher.Models;
using NativeFlashLauncher.Services;

namespace NativeFlashLauncher.Forms
{
    public class MainForm : Form
    {
        private WebView2 webView;
        private ToolStrip toolStrip;
        private ToolStripButton btnAngleGuide;
        private RulerForm rulerForm;
        /// <summary>
        /// Kept only so FormClosed can cancel the wait; it stays null when Program.ShowWindowEvent
        /// is null.
        /// </summary>
        private RegisteredWaitHandle showWindowWait;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The WebView2 runs on the environment ConfigService created during the splash.
        /// </summary>
        private async void MainForm_Load(object sender, EventArgs e)
        {
            // Another copy of the launcher sets this event to bring this window to the front.
            if (Program.ShowWindowEvent != null)
            {
                // With executeOnlyOnce false the wait re-arms, so every signal restores the
                // window, not just the first. The callback runs on a pool thread, hence
                // BeginInvoke.
                showWindowWait = ThreadPool.RegisterWaitForSingleObject(Program.ShowWindowEvent,
                    (state, timedOut) => BeginInvoke(new Action(RestoreWindow)), null, Timeout.Infinite, false);
            }

            try
            {
                // CoreWebView2 exists only after this completes, so Navigate must follow it; a
                // failure of either call is only logged.
                await webView.EnsureCoreWebView2Async(ConfigService.WebViewEnvironment);
                webView.CoreWebView2.Navigate(UrlConfig.Instance.GameUrl);
            }
            catch (Exception ex)
            {
                Logger.Error("WebView2 initialization failed", ex);
            }
        }

        private void RestoreWindow()
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
            }
            this.Show();
            this.Activate();
        }

        /// <summary>
        /// One Angle Guide at a time; a second click brings the open one to the front.
        /// </summary>
        private void btnAngleGuide_Click(object sender, EventArgs e)
        {
            if (rulerForm == null || rulerForm.IsDisposed)
            {
                rulerForm = new RulerForm();
                rulerForm.Show(this);
            }
            else
            {
                rulerForm.WindowState = FormWindowState.Normal;
                rulerForm.Activate();
            }
        }

        /// <summary>
        /// Program runs Application.Run without a form, so the loop ends here.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            showWindowWait?.Unregister(null);
            Application.Exit();
        }

        /// <summary>
        /// The toolStrip is added last, so it docks first and takes the top edge by its default
        /// Dock; the Fill webView gets the space left.
        /// </summary>
        private void InitializeComponent()
        {
            this.webView = new WebView2();
            this.toolStrip = new ToolStrip();
            this.btnAngleGuide = new ToolStripButton();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnAngleGuide
            // 
            this.btnAngleGuide.Name = "btnAngleGuide";
            this.btnAngleGuide.Text = "Angle Guide";
            this.btnAngleGuide.Click += new EventHandler(this.btnAngleGuide_Click);
            // 
            // toolStrip
            // 
            this.toolStrip.Items.Add(this.btnAngleGuide);
            this.toolStrip.Name = "toolStrip";
            // 
            // webView
            // 
            this.webView.Dock = DockStyle.Fill;
            this.webView.Name = "webView";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(30, 30, 30);
            this.ClientSize = new Size(1024, 768);
            this.Controls.Add(this.webView);
            this.Controls.Add(this.toolStrip);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ValriTra";
            this.Load += new EventHandler(this.MainForm_Load);
            this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            this.toolStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
