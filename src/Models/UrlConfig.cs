/*
 * Instance is created on first use and read by every caller. Each URL starts as the appSettings
 * key of its own name, or null when that key is missing, and the public setters let later code
 * overwrite it in place.
 */
using System.Configuration;

namespace NativeFlashLauncher.Models
{
    /// <summary>
    /// The launcher's URLs, first read from appSettings; RemoteConfigService may replace them.
    /// </summary>
    public class UrlConfig
    {
        public static UrlConfig Instance { get; } = new UrlConfig();

        public string RemoteConfigUrl { get; set; }
        public string GameUrl { get; set; }
        public string UpdateCheckUrl { get; set; }
        public string WebView2SetupUrl { get; set; }

        private UrlConfig()
        {
            var settings = ConfigurationManager.AppSettings;
            RemoteConfigUrl = settings["RemoteConfigUrl"];
            GameUrl = settings["GameUrl"];
            UpdateCheckUrl = settings["UpdateCheckUrl"];
            WebView2SetupUrl = settings["WebView2SetupUrl"];
        }
    }
}
