/*
 * IsWebView2RuntimeInstalled probes three registry locations through HasVersion.
 * InstallWebView2RuntimeAsync runs the setup and then reuses that probe to confirm. Both report
 * failure as false instead of throwing and log the errors they catch; status text goes to the
 * optional IProgress.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Win32;
using NativeFlashLauncher.Models;

namespace NativeFlashLauncher.Services
{
    public static class WebView2RuntimeChecker
    {
        /// <summary>
        /// Appended to each root path, hence the leading backslash.
        /// </summary>
        private const string ClientKey = @"\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        /// <summary>
        /// Microsoft's documented check: a "pv" value that is neither empty nor 0.0.0.0, machine-wide
        /// (32- or 64-bit view) or for this user.
        /// </summary>
        public static bool IsWebView2RuntimeInstalled()
        {
            // The || operator stops at the first hit, so the per-user key is read only when both
            // machine-wide keys fail.
            return HasVersion(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft" + ClientKey)
                || HasVersion(Registry.LocalMachine, @"SOFTWARE\Microsoft" + ClientKey)
                || HasVersion(Registry.CurrentUser, @"Software\Microsoft" + ClientKey);
        }

        private static bool HasVersion(RegistryKey root, string path)
        {
            try
            {
                // A missing key gives null here, which ?. turns into a null version and a false
                // result.
                using (var key = root.OpenSubKey(path))
                {
                    // The as cast makes a pv stored as a non-string type count as absent.
                    string version = key?.GetValue("pv") as string;
                    return !string.IsNullOrEmpty(version) && version != "0.0.0.0";
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Cannot read {path}", ex);
                return false;
            }
        }

        /// <summary>
        /// Downloads the Evergreen bootstrapper into the temp folder and runs it silently. True
        /// only when it exits 0 and the runtime check then passes.
        /// </summary>
        public static async Task<bool> InstallWebView2RuntimeAsync(IProgress<string> progress)
        {
            try
            {
                // A fixed name, so a file left by an earlier run is overwritten.
                string setupPath = Path.Combine(Path.GetTempPath(), "MicrosoftEdgeWebview2Setup.exe");
                progress?.Report("Memuat turun WebView2 Runtime...");
                using (var client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(UrlConfig.Instance.WebView2SetupUrl, setupPath);
                }

                progress?.Report("Memasang WebView2 Runtime...");
                using (var process = Process.Start(setupPath, "/silent /install"))
                {
                    // Waiting on a pool thread keeps the caller's thread free while setup runs.
                    await Task.Run(() => process.WaitForExit());
                    // A non-zero exit returns false at once, without the registry check.
                    if (process.ExitCode != 0)
                    {
                        Logger.Info($"WebView2 setup exited with code {process.ExitCode}");
                        return false;
                    }
                }

                progress?.Report("Menyemak pemasangan...");
                return IsWebView2RuntimeInstalled();
            }
            catch (Exception ex)
            {
                Logger.Error("WebView2 install failed", ex);
                return false;
            }
        }
    }
}
