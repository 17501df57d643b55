using System;

namespace RendaTor.API.DTO
{
    public class IconOverlayMessage : ApiMessage
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id => "mouse";

        [Newtonsoft.Json.JsonProperty("type", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonProperty("x")]
        public int PositionX { get; set; }
        
        [Newtonsoft.Json.JsonProperty("y")]
        public int PositionY { get; set; }

        /// <summary>
        /// Left out of the JSON when null, which happens when the cursor has no icon data.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cursor", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Icon { get; set; }

        [Newtonsoft.Json.JsonProperty("ts")]
        public long TimeStamp { get; set; }
    }
}
