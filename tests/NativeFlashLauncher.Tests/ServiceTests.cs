/*
 * xUnit tests for the services, run against a local TestServer and this user's registry. Each test
 * points one UrlConfig.Instance URL at server.Url plus a path, then checks the return value and
 * the shared instance. Registry tests run inside WithoutUserRuntime, which clears this user's pv
 * and puts it back afterwards. They expect no machine-wide runtime, since only the per-user value
 * is cleared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using NativeFlashLauncher.Models;
using NativeFlashLauncher.Services;
using Xunit;

namespace NativeFlashLauncher.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// The per-user path IsWebView2RuntimeInstalled reads last.
        /// </summary>
        private const string RuntimeKey = @"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        private static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

        [Fact]
        public async Task RemoteConfigIsAppliedOntoUrlConfig()
        {
            // Only GameUrl appears in the document, so Populate sets just that property and leaves
            // the other URLs alone.
            using (var server = new TestServer(new Dictionary<string, byte[]> { ["/config.json"] = Text("{\"GameUrl\": \"http://127.0.0.1/remote-game/\"}") }))
            {
                UrlConfig.Instance.RemoteConfigUrl = server.Url + "config.json";

                Assert.True(await RemoteConfigService.LoadRemoteConfigAsync());
                Assert.Equal("http://127.0.0.1/remote-game/", UrlConfig.Instance.GameUrl);
            }
        }

        [Fact]
        public async Task FailedRemoteConfigKeepsDefaults()
        {
            // Truncated JSON: parsing fails before Populate, so even the GameUrl inside it is
            // never applied.
            using (var server = new TestServer(new Dictionary<string, byte[]> { ["/broken.json"] = Text("{\"GameUrl\": \"http://127.0.0.1/partial/\", ") }))
            {
                // Set once before both cases, so the second case also shows the first left it
                // untouched.
                UrlConfig.Instance.GameUrl = "http://127.0.0.1/default/";
                // missing.json is not in the server's map, so its download fails; broken.json
                // downloads but won't parse.
                foreach (string path in new[] { "missing.json", "broken.json" })
                {
                    UrlConfig.Instance.RemoteConfigUrl = server.Url + path;

                    Assert.False(await RemoteConfigService.LoadRemoteConfigAsync());
                    Assert.Equal("http://127.0.0.1/default/", UrlConfig.Instance.GameUrl);
                }
            }
        }

        /// <summary>
        /// Sets this user's pv value, or removes it for null, and returns the one before. The key
        /// is closed again at once, since Mono's registry rereads a key only once no handle holds it.
        /// </summary>
        private static object SetUserPv(object value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RuntimeKey))
            {
                object before = key.GetValue("pv");
                // Passing false lets the delete succeed quietly when pv is already absent.
                if (value == null) key.DeleteValue("pv", false);
                else key.SetValue("pv", value);
                // Null when pv didn't exist, which WithoutUserRuntime later passes back to delete
                // the value a test wrote.
                return before;
            }
        }

        /// <summary>
        /// Runs the body with no pv value for this user, then puts back what was there.
        /// </summary>
        private static async Task WithoutUserRuntime(Func<Task> body)
        {
            object saved = SetUserPv(null);
            try
            {
                await body();
            }
            finally
            {
                // In finally, so the user's value returns even when an assertion throws.
                SetUserPv(saved);
            }
        }

        [Fact]
        public Task RuntimeCheckReadsPvValue()
        {
            return WithoutUserRuntime(() =>
            {
                Assert.False(WebView2RuntimeChecker.IsWebView2RuntimeInstalled());
                SetUserPv("0.0.0.0");
                Assert.False(WebView2RuntimeChecker.IsWebView2RuntimeInstalled());
                // Any other non-empty string counts; the version is not parsed.
                SetUserPv("131.0.2903.70");
                Assert.True(WebView2RuntimeChecker.IsWebView2RuntimeInstalled());
                return Task.CompletedTask;
            });
        }

        [Fact]
        public Task InstallRunsDownloadedSetup()
        {
            return WithoutUserRuntime(async () =>
            {
                // Served as setup.exe; run with /silent /install, this program writes this user's
                // pv and exits 0.
                byte[] setup = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebView2Setup.exe"));
                using (var server = new TestServer(new Dictionary<string, byte[]> { ["/setup.exe"] = setup }))
                {
                    // Progress<T> reports on the thread pool here, so the messages go into a concurrent queue.
                    var messages = new ConcurrentQueue<string>();
                    var progress = new Progress<string>(messages.Enqueue);

                    // An unserved path: the download fails inside the try, so false comes back and
                    // nothing runs.
                    UrlConfig.Instance.WebView2SetupUrl = server.Url + "missing.exe";
                    Assert.False(await WebView2RuntimeChecker.InstallWebView2RuntimeAsync(progress));

                    UrlConfig.Instance.WebView2SetupUrl = server.Url + "setup.exe";
                    Assert.True(await WebView2RuntimeChecker.InstallWebView2RuntimeAsync(progress));
                    Assert.True(WebView2RuntimeChecker.IsWebView2RuntimeInstalled());
                    Assert.Contains("Memasang WebView2 Runtime...", messages);
                }
            });
        }

        [Fact]
        public async Task UpdateIsOfferedOnlyForNewerVersion()
        {
            using (var server = new TestServer(new Dictionary<string, byte[]>
            {
                ["/newer.json"] = Text("{\"version\": \"1.0.1\", \"downloadUrl\": \"http://127.0.0.1/setup.exe\"}"),
                ["/same.json"] = Text("{\"version\": \"1.0.0\", \"downloadUrl\": \"http://127.0.0.1/setup.exe\"}"),
            }))
            {
                UrlConfig.Instance.UpdateCheckUrl = server.Url + "newer.json";
                Assert.Equal((true, "1.0.1", "http://127.0.0.1/setup.exe"), await AutoUpdateService.CheckForUpdateAsync());

                UrlConfig.Instance.UpdateCheckUrl = server.Url + "same.json";
                Assert.False((await AutoUpdateService.CheckForUpdateAsync()).hasUpdate);
            }
        }
    }
}
