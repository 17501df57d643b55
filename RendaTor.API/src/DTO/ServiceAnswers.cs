using Newtonsoft.Json;

namespace RendaTor.API.DTO
{
    public class InviteData
    {
        public string url { get; set; }
        public string text { get; set; }
    }

    /// <summary>
    /// The CRM account linked to the user; empty when none is linked.
    /// </summary>
    public class SalesForceUserInfo
    {
        public string name { get; set; }
        public string email { get; set; }
        public string organization_id { get; set; }
    }

    public class ApiErrorMessage
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
