/*
 * Describes the JSON reply to starting a stream as nested plain classes that Newtonsoft.Json fills
 * by property name. StartStreamResponse is the root, and its stream holds the dimensions and
 * configuration. Without JsonProperty attributes, each property name, snake_case or camelCase, is
 * itself the expected key.
 */
using Newtonsoft.Json;

namespace RendaTor.API.DTO
{
    #region attributes

    /// <summary>
    /// JsonObject with no arguments keeps default opt-out member handling, so both public
    /// properties are read and written.
    /// </summary>
    [JsonObject()]
    public class Attributes 
    { 
        public string type { get; set; }
        public string url { get; set; }
    }

    #endregion

    public class Host 
    {
        public string socket_id { get; set; }
        public string status { get; set; }
        public string id { get; set; }
        /// <summary>
        /// Typed as object, so any JSON value here is kept without a fixed shape.
        /// </summary>
        public object replica { get; set; }
    }

    public class Dimensions 
    { 
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Configuration 
    { 
        public bool provideaudio { get; set; }
        public string roomDescription { get; set; }
        public int room_id { get; set; }
        public string password { get; set; }
        public bool knockToJoin { get; set; }
        public bool askForName { get; set; }
        public bool askForEmail { get; set; }
        public HostContactInfo hostContactInfo { get; set; }
    }

    public class Stream 
    { 
        public Dimensions dimensions { get; set; }
        public Configuration configuration { get; set; }
    }

    /// <summary>
    /// These empty classes make Newtonsoft.Json, by default, drop every field inside the matching
    /// JSON objects.
    /// </summary>
    public class Attendees { }

    public class Clients { }

    public class Replicas { }

    public class ReplicasAttendees { }

    public class AwaitingForAccept { }

    public class StartStreamResponse 
    {
        public Host host { get; set; }
        public Stream stream { get; set; }
        public string meeting_id { get; set; }
        public Attendees attendees { get; set; }
        public Clients clients { get; set; }
        public Replicas replicas { get; set; }
        public ReplicasAttendees replicasAttendees { get; set; }  
        public AwaitingForAccept awaitingForAccept { get; set; }
        public int joinCounter { get; set; }
        public int clockDiff { get; set; }
        public long last_ts { get; set; }
    }
}
