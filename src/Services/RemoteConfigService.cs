using System;
using System.Net;
using System.Threading.Tasks;
using NativeFlashLauncher.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NativeFlashLauncher.Services
{
    public static class RemoteConfigService
    {
        /// <summary>
        /// Applies the JSON at RemoteConfigUrl onto UrlConfig.Instance (keys are the property
        /// names). Any failure is logged and returns false, so the defaults stay.
        /// </summary>
        public static async Task<bool> LoadRemoteConfigAsync()
        {
            try
            {
                using (var client = new WebClient())
                {
                    string json = await client.DownloadStringTaskAsync(UrlConfig.Instance.RemoteConfigUrl);
                    // Parsed whole before applying, so a bad document leaves every default in place.
                    new JsonSerializer().Populate(JObject.Parse(json).CreateReader(), UrlConfig.Instance);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Remote config load failed", ex);
                return false;
            }
        }
    }
}
