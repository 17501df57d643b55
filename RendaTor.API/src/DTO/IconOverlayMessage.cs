/*
 * JSON message for a cursor overlay: position, optional cursor image and timestamp, with id fixed
 * to "mouse". The type and cursor keys are left out of the JSON when null.
 */
using Newtonsoft.Json;

namespace RendaTor.API.DTO
{
    public class IconOverlayMessage : ApiMessage
    {
        [JsonProperty("id")]
        public string Id => "mouse";

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty("x")]
        public int PositionX { get; set; }
        
        [JsonProperty("y")]
        public int PositionY { get; set; }

        [JsonProperty("cursor", NullValueHandling = NullValueHandling.Ignore)]
        public string Icon { get; set; }

        [JsonProperty("ts")]
        public long TimeStamp { get; set; }
    }
}
