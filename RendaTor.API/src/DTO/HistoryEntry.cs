/*
 * Declares the Newtonsoft.Json shapes for one history entry: the "item" key holds a meeting id and
 * a user id, and the "data" key holds type, entity and notes strings.
 */
using Newtonsoft.Json;

namespace RendaTor.API.DTO
{
    public class SalesForceHistoryEntry
    {
        [JsonProperty("item")]
        public SalesForceMeetingInfo MeetingInfo { get; set; }
        [JsonProperty("data")]
        public SalesForceEntityInfo EntityInfo { get; set; }
    }

    public class SalesForceMeetingInfo
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }
    }

    public class SalesForceEntityInfo
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("entity")]
        public string Entity { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }
    }
}
