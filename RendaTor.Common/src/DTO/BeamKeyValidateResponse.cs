using Newtonsoft.Json;

namespace RendaTor.Common.DTO
{
    /// <summary>
    /// The service's answer on a Beam group key: the group it opens, or why it was refused.
    /// </summary>
    public class BeamKeyValidateResponse
    {
        [JsonProperty("valid")]
        public bool Valid { get; set; }

        [JsonProperty("group_id")]
        public string GroupId { get; set; }

        [JsonProperty("group_name")]
        public string GroupName { get; set; }

        [JsonProperty("organization_id")]
        public int OrganizationId { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
