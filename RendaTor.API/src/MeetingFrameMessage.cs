/*
 * Defines the JSON shapes for a streamed meeting: frame messages that carry changed screen tiles
 * with a timestamp, a resize message that adds the new stream dimensions, and the room
 * configuration. The configuration holds password and join options, host contact details and
 * optional dial-in details. All of these are plain property bags mapped to JSON keys with
 * Newtonsoft attributes, and nothing here validates or fills them.
 */
using Newtonsoft.Json;

namespace RendaTor.API
{
    /// <summary>
    /// This class represent a frame updates of the meeting.
    /// 
    ///  Frame Message JSON:
    /// {
    ///     id: 'FRAME',
    ///     type: 'frame_msg',
    ///     tiles: [
    ///             {
    ///                 id: 1,
    ///                 x: 0,
    ///                 y: 0,
    ///                 w: 32,
    ///                 h: 32,
    ///                 ow: 32,
    ///                 oh: 32,
    ///                 enc: 'jpeg',
    ///                 img: '/9j/4AAQSkZJRgABAQEASABIAAD...' //base64 encode of jpeg
    ///             },
    ///             {
    ///                 id: 2,
    ///                 x: 32,
    ///                 y: 0,
    ///                 w: 32,
    ///                 h: 32,
    ///                 oh: 32,
    ///                 ow: 32,
    ///                 enc: 'jpeg',
    ///                 img: '/9j/4AAQSkZJRgABAQEASABIAAD...'
    ///             }
    ///         ]
    ///  }
    /// </summary>
    [JsonObject("meeting_frame_msg")]
    public class MeetingFrameMessage : ApiMessage
    {
        /// <summary>
        /// Set of tiles where each tile represent a rectangular region of the meeting screen
        /// that got changed. 
        /// </summary>
        [JsonProperty("tiles")]
        public System.Array Tiles { get; set; }

        /// <summary>
        /// Timestamp of the frame, written under "ts"; its unit is not fixed by this class but by
        /// whoever sets it.
        /// </summary>
        [JsonProperty("ts")]
        public long TimeStamp { get; set; }
    }

    /// <summary>
    /// Inherits the frame message shape, so a resize carries tiles and a timestamp along with the
    /// new width and height under "dimensions".
    /// </summary>
    [JsonObject("resize_stream_msg")]
    public class ResizeStreamMessage : MeetingFrameMessage
    {
        [JsonProperty("dimensions")]
        public StreamDimension Dimension { get; set; }
    }

    [JsonObject("configuration")]
    public class StreamConfiguration
    {
        /// <summary>
        /// Keys in this class mix casing styles (provideaudio, roomDescription, room_id). Each JSON
        /// name must stay exactly as written, while the C# property names can change freely.
        /// </summary>
        [JsonProperty("provideaudio")]
        public bool ProvideAudio { get; set; }

        [JsonProperty("roomDescription")]
        public string RoomDescription { get; set; }

        [JsonProperty("room_id")]
        public int RoomId { get; set; }

        [JsonProperty("passwordRequired")]
        public bool PasswordRequired { get; set; }

        /// <summary>
        /// Sent as plain text next to PasswordRequired, but nothing here ties the two together, so
        /// a password can be set while PasswordRequired is false.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("knockToJoin")]
        public bool KnockToJoin { get; set; }

        [JsonProperty("askForName")]
        public bool AskForName { get; set; }

        [JsonProperty("askForEmail")]
        public bool AskForEmail { get; set; }

        [JsonProperty("hostContactInfo")]
        public HostContactInfo HostContactInfo { get; set; }

        /// <summary>
        /// Omitted from the JSON when null, so a configuration without dial-in sends no "dialin"
        /// key at all.
        /// </summary>
        [JsonProperty("dialin", NullValueHandling = NullValueHandling.Ignore)]
        public DialInInfo DialIn { get; set; }
    }

    [JsonObject("dialin")]
    public class DialInInfo
    {
        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty("conf_number")]
        public string ConfNumber { get; set; }
    }

    /// <summary>
    /// Pixel width and height of the stream, nested in a resize message.
    /// </summary>
    [JsonObject("dimensions")]
    public class StreamDimension
    {
        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }
    }

    /// <summary>
    /// Host details nested under "hostContactInfo"; every field is an optional string with no
    /// format checks here.
    /// </summary>
    [JsonObject("hostContactInfo")]
    public class HostContactInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("avatar_url")]
        public string AvatarUrl { get; set; }

        [JsonProperty("more_info_url")]
        public string MoreInfoUrl { get; set; }
    }
}
