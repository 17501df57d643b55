/*
 * Identifies the app in tracking events: a fixed name and platform, plus the version from
 * SystemInformation. All members are static, so every instance reports the same values.
 */
using Newtonsoft.Json;
using RendaTor.Common;

namespace RendaTor.API
{
    [JsonObject("app")]
    public class ApplicationEventObject
    {
        [JsonProperty("app-name")]
        public static string Name => "Rendator-win";

        [JsonProperty("app-version")]
        public static string Version => SystemInformation.ApplicationVersion;

        [JsonProperty("app-platform")]
        public static string Platform => "desktop";
    }
}
