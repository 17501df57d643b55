/*
 * Defines JSON shapes for a screen tile, a meeting, and the meeting's Firebase references. A Tile
 * places an image at a position and size and holds it either as base64 text or as raw bytes
 * written through ByteArrayConverter. Meeting carries the room, server, socket URL and host
 * credentials, with its Firebase locations nested under "fb_ref".
 */
using Newtonsoft.Json;

namespace RendaTor.API
{
    public class Tile
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("x")]
        public int Left { get; set; }

        [JsonProperty("y")]
        public int Top { get; set; }

        [JsonProperty("w")]
        public int Width { get; set; }

        [JsonProperty("h")]
        public int Height { get; set; }

        /// <summary>
        /// Written as ow and oh next to w and h; in the frame sample on MeetingFrameMessage both
        /// pairs are 32.
        /// </summary>
        [JsonProperty("ow")]
        public int OriginalWidth { get; set; }

        [JsonProperty("oh")]
        public int OriginalHeight { get; set; }

        [JsonProperty("img")]
        public string ImageBase64 { get; set; }

        /// <summary>
        /// Raw bytes go through ByteArrayConverter instead of Json.NET's default base64 handling,
        /// so their JSON form depends on that converter.
        /// </summary>
        [JsonProperty("raw")]
        [JsonConverter(typeof(ByteArrayConverter))]
        public byte[] ImageBinary { get; set; }

        /// <summary>
        /// Getter only with a fixed value, so every serialized tile carries enc "original" and
        /// nothing can set it.
        /// </summary>
        [JsonProperty("enc")]
        public string Encoding { get { return "original"; } }

        [JsonProperty("ts")]
        public long TimeStamp { get; set; }
    }

    /// <summary>
    /// A meeting record that includes the socket URL to connect to and the host token. Id and
    /// HostId are ints, while HostClientId is a string.
    /// </summary>
    public class Meeting
    {
        #region Properties

        /// <summary>
        /// Unique meeting id
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Host ID
        /// </summary>
        [JsonProperty("host_id")]
        public int HostId { get; set; }

        /// <summary>
        /// Meeting room name
        /// </summary>
        [JsonProperty("room_name")]
        public string RoomName { get; set; }

        /// <summary>
        /// Server ID
        /// </summary>
        [JsonProperty("server_id")]
        public int ServerId { get; set; }

        /// <summary>
        /// Socket server URL
        /// </summary>
        [JsonProperty("socket_url")]
        public string SocketUrl { get; set; }

        /// <summary>
        /// Attendees count
        /// </summary>
        [JsonProperty("attendees")]
        public int Attendees { get; set; }

        /// <summary>
        /// Is meeting active
        /// </summary>
        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Host Authorization token
        /// </summary>
        [JsonProperty("host_auth_token")]
        public string HostAuthToken { get; set; }

        /// <summary>
        /// Host client ID
        /// </summary>
        [JsonProperty("host_client_id")]
        public string HostClientId { get; set; }

        /// <summary>
        /// Firebase base URL plus the room and chat values for this meeting, read from the "fb_ref"
        /// key.
        /// </summary>
        [JsonProperty("fb_ref")]
        public FirebaseHost FirebaseHost { get; set; }

        #endregion
    }

    public class FirebaseHost
    {
        /// <summary>
        /// Firebase host url
        /// </summary>
        [JsonProperty("base")]
        public string BaseUrl { get; set; }

        [JsonProperty("room")]
        public string Room { get; set; }

        [JsonProperty("chat")]
        public string Chat { get; set; }
    }
}
