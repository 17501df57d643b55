/*
 * Holds one error report as string properties under JSON keys, with Code kept as a string and
 * Stack carrying the stack trace text. Nothing here fills or checks them.
 */
using Newtonsoft.Json;

namespace RendaTor.API
{
    [JsonObject("error")]
    public class ErrorEventObject
    {
        /// <summary>
        /// ["api","web","socket","user instination","unknown"]
        /// </summary>
        [JsonProperty("server_type")]
        public string ServerType { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// stack trace
        /// </summary>
        [JsonProperty("stack")]
        public string Stack { get; set; }
    }
}
