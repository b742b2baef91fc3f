// Stand-in for the Edge WebView2 renderer (Microsoft.Web.WebView2), which runs on Windows only.
// Same namespaces, only the members the launcher calls. Navigating downloads the URL and shows
// the text that came back.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder)
        {
            // Only makes the folder; the real CreateAsync fails without an installed runtime.
            Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2
    {
        private readonly Control view;

        internal CoreWebView2(Control view, CoreWebView2Environment environment)
        {
            this.view = view;
            Environment = environment;
        }

        public CoreWebView2Environment Environment { get; }

        public async void Navigate(string uri)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // The real control renders the page; here its text, or the error message,
                    // fills the box.
                    view.Text = await client.DownloadStringTaskAsync(uri);
                }
            }
            catch (Exception ex)
            {
                view.Text = ex.Message;
            }
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : TextBox
    {
        public WebView2()
        {
            Multiline = true;
            ReadOnly = true;
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            CoreWebView2 = CoreWebView2 ?? new CoreWebView2(this, environment);
            return Task.CompletedTask;
        }
    }
}
