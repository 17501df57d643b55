/*
 * Serializes campaign, medium and source keys whose values are always empty strings.
 */
using Newtonsoft.Json;

namespace RendaTor.API.EventObjects
{
    [JsonObject("marketing")]
    public class MarketingEventObject
    {
        [JsonProperty("campaign")]
        public string Campaign => string.Empty;

        [JsonProperty("medium")]
        public string Medium => string.Empty;

        [JsonProperty("source")]
        public string Source => string.Empty;
    }
}
