/*
 * An id plus a label read from the JSON key smLabel; Empty is excluded from JSON.
 */
using Newtonsoft.Json;

namespace RendaTor.API.DTO
{
    public class SalesForceEntity
    {
        public string Id { get; set; }

        [JsonProperty("smLabel")]
        public string Label { get; set; }

        [JsonIgnore]
        public string Empty => string.Empty;
    }
}
