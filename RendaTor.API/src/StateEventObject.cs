/*
 * Captures application state for tracking events: whether a user is signed in, the meeting state,
 * and the window focus. Static members are read at the moment of access.
 */
using Newtonsoft.Json;
using RendaTor.Common;

namespace RendaTor.API
{
    [JsonObject("state")]
    public class StateEventObject
    {
        [JsonProperty("user")]
        public static bool User => UserContext.Current.IsAuthenticated;

        [JsonProperty("meeting")]
        public static string Meeting
        {
            get
            {
                // An active meeting that has not started reports "paused"; an inactive meeting
                // reports "stopped" whatever IsMeetingStarted says.
                if (SharingEngine.IsMeetingActive)
                    return SharingEngine.IsMeetingStarted ? "active" : "paused";
                else
                    return "stopped";
            }
        }

        /// <summary>
        /// one of the ["normal", "minimized", "maximized"] - one of the string options
        /// </summary>
        [JsonProperty("app-focus")]
        public static string ApplicationFocus { get; set; } = "normal";
    }
}
