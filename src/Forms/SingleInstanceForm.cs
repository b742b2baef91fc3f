/*
 * A fixed-size notice with one OK button, which is also the AcceptButton, so Enter closes it too;
 * every way of closing runs the FormClosed handler.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace NativeFlashLauncher.Forms
{
    /// <summary>
    /// Notice shown by a second copy; closing it signals the running copy to come to the front.
    /// </summary>
    public class SingleInstanceForm : Form
    {
        private Label lblMessage;
        private Button btnOk;

        public SingleInstanceForm()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void SingleInstanceForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // If the running copy's event can't be opened, the notice only closes.
            if (EventWaitHandle.TryOpenExisting(Program.SHOW_WINDOW_EVENT_NAME, out EventWaitHandle showWindowEvent))
            {
                // Disposing closes only this process's handle; the running copy's own handle keeps
                // the named event alive.
                using (showWindowEvent)
                {
                    showWindowEvent.Set();
                }
            }
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.btnOk = new Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new Font("Segoe UI", 10F);
            this.lblMessage.ForeColor = Color.White;
            this.lblMessage.Location = new Point(0, 20);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(360, 50);
            this.lblMessage.Text = "Launcher ValriTra sudah dibuka.";
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnOk
            // 
            this.btnOk.BackColor = Color.FromArgb(253, 186, 23);
            this.btnOk.Location = new Point(140, 85);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(80, 28);
            this.btnOk.Text = "OK";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // SingleInstanceForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(30, 30, 30);
            this.ClientSize = new Size(360, 130);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SingleInstanceForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ValriTra";
            this.FormClosed += new FormClosedEventHandler(this.SingleInstanceForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
