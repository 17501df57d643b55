/*
 * Types shaped like an error reply with a message, summary, numeric status and per-value rule
 * failures for room_id. No JsonProperty attributes are set, so JSON keys map by property name.
 */
namespace RendaTor.API.DTO
{
    public class RoomId
    {
        public string value { get; set; }
        public string rule { get; set; }
        public string message { get; set; }
    }

    public class InvalidAttributes
    {
        public System.Collections.Generic.List<RoomId> room_id { get; set; }
    }

    public class RoomNameResponse
    {
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public int status { get; set; }
        public string summary { get; set; }
        public InvalidAttributes invalidAttributes { get; set; }
    }
}
