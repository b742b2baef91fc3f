using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using NativeFlashLauncher.Models;
using Newtonsoft.Json.Linq;

namespace NativeFlashLauncher.Services
{
    public static class AutoUpdateService
    {
        /// <summary>
        /// Reads {"version", "downloadUrl"} at UpdateCheckUrl; hasUpdate when that version is
        /// newer than this assembly's. Failures throw to the caller.
        /// </summary>
        public static async Task<(bool hasUpdate, string latestVersion, string downloadUrl)> CheckForUpdateAsync()
        {
            using (var client = new WebClient())
            {
                var info = JObject.Parse(await client.DownloadStringTaskAsync(UrlConfig.Instance.UpdateCheckUrl));
                string latestVersion = (string)info["version"];
                bool hasUpdate = new Version(latestVersion) > Assembly.GetExecutingAssembly().GetName().Version;
                return (hasUpdate, latestVersion, (string)info["downloadUrl"]);
            }
        }
    }
}
