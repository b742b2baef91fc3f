/*
 * Builds a resizable, dark, taskbar-hidden window that shows a PNG from the Resources folder
 * beside the executable, scaled to fit while keeping its aspect ratio. The constructor sets the
 * 800x600 default size first, then the appearance, then loads the image, so the size derived from
 * the image replaces the default. The window icon is drawn at runtime, with an icon file as a
 * fallback. If the image is missing or fails to load, a centered white text label fills the window
 * instead and the default size stays.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace NativeFlashLauncher.Forms
{
    /// <summary>
    /// Borang pemboleh ubah sudut dengan imej ruler.
    /// </summary>
    public class RulerForm : Form
    {
        private PictureBox pictureBox;

        /// <summary>
        /// Bitmap.GetHicon creates an unmanaged icon handle that Icon.FromHandle does not take
        /// ownership of, so CreateRulerIcon frees it through this call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public RulerForm()
        {
            InitializeComponent();
            SetupForm();
            LoadRulerImage();
        }

        private void SetupForm()
        {
            this.Text = "Angle Guide";
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(15, 15, 25);
            this.MinimumSize = new Size(400, 300);
            this.ShowInTaskbar = false;

            // If drawing the icon throws, the form falls back to Resources\icon.ico; if that also
            // fails or the file is absent, the error is swallowed and the form keeps its default
            // icon.
            try
            {
                this.Icon = CreateRulerIcon();
            }
            catch
            {
                try
                {
                    string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "icon.ico");
                    if (File.Exists(iconPath)) this.Icon = new Icon(iconPath);
                }
                catch { }
            }
        }

        private Icon CreateRulerIcon()
        {
            // Draws on a 64x64 transparent bitmap: an orange circle inset 4 pixels on each side
            // (56 across), then a white glyph centered on it.
            using (Bitmap bmp = new Bitmap(64, 64))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                using (Brush bgBrush = new SolidBrush(Color.FromArgb(255, 107, 53))) { g.FillEllipse(bgBrush, 4, 4, 56, 56); }
                using (Font rulerFont = new Font("Segoe UI Emoji", 36, FontStyle.Regular))
                {
                    string text = "📐";
                    SizeF size = g.MeasureString(text, rulerFont);
                    // Centers the measured text box inside the 64-pixel square, e.g. a glyph
                    // measuring 50 wide gives x = (64 - 50) / 2 = 7; a glyph larger than 64 gives
                    // a negative offset and is clipped at the edges.
                    float x = (64 - size.Width) / 2;
                    float y = (64 - size.Height) / 2;
                    using (Brush textBrush = new SolidBrush(Color.White)) { g.DrawString(text, rulerFont, textBrush, x, y); }
                }

                IntPtr hIcon = bmp.GetHicon();
                using (Icon icon = Icon.FromHandle(hIcon))
                {
                    // The clone owns its own handle, so the one from GetHicon is freed here.
                    Icon copy = (Icon)icon.Clone();
                    DestroyIcon(hIcon);
                    return copy;
                }
            }
        }

        private void LoadRulerImage()
        {
            try
            {
                string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "table.png");
                
                // When the file is absent, no picture box is created and the window keeps the
                // 800x600 client size from InitializeComponent.
                if (File.Exists(imagePath))
                {
                    // Image.FromFile keeps the file open until the image is disposed, so disposal
                    // is tied to the form's Disposed event rather than done right after loading.
                    Image rulerImage = Image.FromFile(imagePath);
                    this.Disposed += (s, e) => rulerImage.Dispose();
                    
                    pictureBox = new PictureBox
                    {
                        Image = rulerImage,
                        SizeMode = PictureBoxSizeMode.Zoom, // Zoom = keep aspect ratio
                        Dock = DockStyle.Fill,
                        BackColor = Color.Transparent
                    };
                    
                    this.Controls.Add(pictureBox);
                    
                    // Fits the image into 600x450 using the smaller scale factor. A 1200x600 image
                    // gives ratios 0.5 and 0.75, so 0.5 and a 600x300 client area. A 300x200 image
                    // gives 2 and 2.25, so it is scaled up to 600x400. The int casts truncate any
                    // fractional pixels.
                    int maxWidth = 600;
                    int maxHeight = 450;
                    
                    double widthRatio = (double)maxWidth / rulerImage.Width;
                    double heightRatio = (double)maxHeight / rulerImage.Height;
                    double ratio = Math.Min(widthRatio, heightRatio);
                    
                    int newWidth = (int)(rulerImage.Width * ratio);
                    int newHeight = (int)(rulerImage.Height * ratio);
                    
                    // The MinimumSize of 400x300 set in SetupForm bounds the outer window size, so
                    // a very wide or very tall image cannot shrink the window below it, and Zoom
                    // letterboxes the image inside.
                    this.ClientSize = new Size(newWidth, newHeight);
                }
                else
                {
                    ShowErrorMessage("Gambar ruler tidak dijumpai: table.png");
                }
            }
            catch (Exception ex)
            {
                // Any load or layout exception ends up as a text label rather than propagating out
                // of the constructor.
                ShowErrorMessage($"Gagal memuatkan gambar ruler: {ex.Message}");
            }
        }

        private void ShowErrorMessage(string message)
        {
            var label = new Label
            {
                Text = message,
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 10F)
            };
            this.Controls.Add(label);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Name = "RulerForm";
            this.ResumeLayout(false);
        }
    }
}
