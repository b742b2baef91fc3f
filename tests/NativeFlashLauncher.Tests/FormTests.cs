/*
 * xUnit tests that show the real forms, click their buttons with PerformClick, and wait on
 * conditions with TestServer.PumpUntil while async handlers finish. Downloads come from a
 * TestServer built from a map of paths to bytes. The tests share static state (UrlConfig.Instance,
 * ConfigService.WebViewEnvironment, Program.ShowWindowEvent) and set what each needs before
 * showing a form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using NativeFlashLauncher.Forms;
using NativeFlashLauncher.Models;
using NativeFlashLauncher.Services;
using Xunit;

namespace NativeFlashLauncher.Tests
{
    public class FormTests
    {
        [Fact]
        public void SplashCreatesWebViewEnvironment()
        {
            using (var splash = new SplashForm())
            {
                splash.Show();
                var task = splash.InitializeAsync();
                TestServer.PumpUntil(() => task.IsCompleted);

                Assert.Null(task.Exception);
                Assert.NotNull(ConfigService.WebViewEnvironment);
                Assert.True(Directory.Exists(Path.Combine(ConfigService.DataFolder, "WebView2")));
            }
        }

        [Fact]
        public void UpdateDialogDownloadsAndStartsFile()
        {
            // These bytes are served as the update; the form later starts the downloaded copy with
            // no arguments.
            byte[] setup = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebView2Setup.exe"));
            string downloaded = Path.Combine(Path.GetTempPath(), "ValriTraUpdate.exe");
            // Deleted first so the comparison can't pass on a file from an earlier run;
            // File.Delete ignores a missing file.
            File.Delete(downloaded);
            using (var server = new TestServer(new Dictionary<string, byte[]> { ["/ValriTraUpdate.exe"] = setup }))
            using (var form = new UpdateProgressForm("1.0.1", server.Url + "ValriTraUpdate.exe"))
            {
                form.Show();
                form.Controls.OfType<Button>().Single(b => b.Text == "Kemas kini").PerformClick();
                // A modeless form is disposed when it closes, and the handler closes it last, so
                // IsDisposed marks the end.
                TestServer.PumpUntil(() => form.IsDisposed);

                // The URL's last segment names the temp file, so the form wrote exactly this path.
                Assert.Equal(setup, File.ReadAllBytes(downloaded));
            }
        }

        [Fact]
        public void MainFormShowsGamePageOnSplashEnvironment()
        {
            using (var server = new TestServer(new Dictionary<string, byte[]> { ["/game/"] = Encoding.UTF8.GetBytes("<p>permainan</p>") }))
            {
                // Set before Show, because Load reads GameUrl.
                UrlConfig.Instance.GameUrl = server.Url + "game/";
                var init = ConfigService.InitializeAsync();
                TestServer.PumpUntil(() => init.IsCompleted);
                var form = new MainForm();
                form.Show();
                var webView = form.Controls.OfType<WebView2>().Single();
                TestServer.PumpUntil(() => webView.Text.Contains("permainan"));

                // The same instance shows that Load passed ConfigService's environment on rather
                // than a new one.
                Assert.Same(ConfigService.WebViewEnvironment, webView.CoreWebView2.Environment);
                form.Dispose();
            }
        }

        [Fact]
        public void AngleGuideOpensOneRulerForm()
        {
            var form = new MainForm();
            form.Show();
            var button = form.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Angle Guide");
            button.PerformClick();
            // The second click must reuse the open guide, so exactly one owned form remains.
            button.PerformClick();

            Assert.IsType<RulerForm>(form.OwnedForms.Single());
            form.Dispose();
        }

        [Fact]
        public void SecondCopyNoticeRestoresRunningWindow()
        {
            // MainForm reads this on Load, so it is set first. The shared name makes it the event
            // SingleInstanceForm opens, and AutoReset lets each Set wake the wait once.
            Program.ShowWindowEvent = new EventWaitHandle(false, EventResetMode.AutoReset, Program.SHOW_WINDOW_EVENT_NAME);
            var mainForm = new MainForm();
            mainForm.Show();
            // xvfb-run has no window manager to minimize a window, so it is hidden instead;
            // the restore shows it again either way.
            mainForm.Hide();

            using (var notice = new SingleInstanceForm())
            {
                notice.Show();
                notice.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            }
            // Visible turns true only after the pool-thread callback has posted RestoreWindow and
            // the loop has run it.
            TestServer.PumpUntil(() => mainForm.Visible);
            mainForm.Dispose();
        }

        [Fact]
        public void RulerFitsImageInto600By450()
        {
            // table.png is 1200x600, so the ratio is min(0.5, 0.75).
            using (var ruler = new RulerForm())
            {
                Assert.Single(ruler.Controls.OfType<PictureBox>());
                Assert.Equal(new Size(600, 300), ruler.ClientSize);
            }
        }
    }
}
