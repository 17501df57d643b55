/*
 * Holds the deserialized answer of a sign-in: the user with a bearer token, and the room, group,
 * plan and subscription, plus an error text. The third-party variant adds the HTTP status.
 */
namespace RendaTor.API
{
    /// <summary>
    /// Answer of a sign-in or registration. Property names mirror the JSON keys.
    /// </summary>
    public class LoginResponse
    {
        public User user { get; set; }
        public Room room { get; set; }
        public Group group { get; set; }
        public Plan plan { get; set; }
        public Subscription subscription { get; set; }
        /// <summary>
        /// Carries the service's error text when it reports a failure.
        /// </summary>
        public string error { get; set; }
    }

    public class User
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string bearer { get; set; }
    }

    public class Room
    {
        public int id { get; set; }
        public string room_id { get; set; }
    }

    public class Group
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class Plan
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class Subscription
    {
        /// <summary>
        /// Kept as the raw JSON string; no date parsing happens here.
        /// </summary>
        public string expires_on { get; set; }
    }

    /// <summary>
    /// Callers decide success from StatusCode.
    /// </summary>
    public class ThirdPartyLoginResponse : LoginResponse
    {
        /// <summary>
        /// Filled from the HTTP answer rather than the JSON body.
        /// </summary>
        public System.Net.HttpStatusCode StatusCode { get; set; }
    }
}
