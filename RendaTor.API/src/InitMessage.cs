using Newtonsoft.Json;
using RendaTor.Common;
using System;

namespace RendaTor.API
{
    /// <summary>
    /// {
    ///     id: "init", 
    ///     type: "init_msg", 
    ///     data_encoding: "base64,jpeg",
    ///     user_id: 2234,
    ///     meeting_id: 101
    /// }
    /// </summary>
    [JsonObject("init_msg")]
    public class InitMessage : ApiMessage
    {
        /// <summary>
        /// Keys and shapes here follow the wire format shown in the class summary; renaming a
        /// JsonProperty key changes what the server receives.
        /// </summary>
        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("type")]
        public String Type { get; set; }

        /// <summary>
        /// Tells the receiver how frame images are packed, for example the "base64,jpeg" pair shown
        /// above.
        /// </summary>
        [JsonProperty("data_encoding")]
        public String DataEncoding { get; set; }

        /// <summary>
        /// Assigned to host ID
        /// </summary>
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        /// <summary>
        /// Host Authorization token
        /// </summary>
        [JsonProperty("host_auth_token")]
        public String HostAuthToken { get; set; }

        /// <summary>
        /// Meeting/Session ID
        /// </summary>
        [JsonProperty("meeting_id")]
        public String MeetingId { get; set; }
    }
}
