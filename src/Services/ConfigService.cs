/*
 * DataFolder is recomputed on each read and also holds Logger's file. WebViewEnvironment stays
 * null until InitializeAsync has finished.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace NativeFlashLauncher.Services
{
    /// <summary>
    /// Prepares the user's data folder and the WebView2 environment that MainForm runs on.
    /// </summary>
    public static class ConfigService
    {
        public static string DataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValriTra");

        public static CoreWebView2Environment WebViewEnvironment { get; private set; }

        public static async Task InitializeAsync()
        {
            Directory.CreateDirectory(DataFolder);
            Logger.Info("Creating WebView2 environment...");
            // A null browser folder selects the installed runtime; the browser profile goes under
            // DataFolder\WebView2.
            WebViewEnvironment = await CoreWebView2Environment.CreateAsync(null, Path.Combine(DataFolder, "WebView2"));
        }
    }
}
