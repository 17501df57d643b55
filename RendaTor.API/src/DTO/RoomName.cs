/*
 * Holds a room name, serialized to JSON under the key room_id.
 */
using Newtonsoft.Json;

namespace RendaTor.API.DTO
{
    public class RoomName
    {
        [JsonProperty("room_id")]
        public string Name { get; set; }
    }
}
