/*
 * Defines the envelope for one tracking event: a timestamp, event name and client id, plus
 * optional sections for app, state, system, user, group, plan, marketing and UI action. Each
 * section is left out of the JSON when null. This lets EventCollector use one type for both
 * application events and UI interaction events, which differ only in whether UiAction is set.
 */
using Newtonsoft.Json;
using RendaTor.API.EventObjects;

namespace RendaTor.API
{
    /// <summary>
    /// All tracking events inserted into this type of object
    /// </summary>
    public class TrackingEvent : ApiMessage
    {
        /// <summary>
        /// Set from Utils.GetTimeStamp by EventCollector. As a long it has no null handling and is
        /// always written, even when zero.
        /// </summary>
        [JsonProperty("timestamp")]
        public long TimeStamp { get; set; }        

        /// <summary>
        /// one of [click, uiaction, executable] - works in logs
        /// </summary>
        [JsonProperty("event-name")]
        public string EventName { get; set; }

        /// <summary>
        /// client app id - installation id in string format
        /// </summary>
        [JsonProperty("cid")]
        public string ClientId { get; set; }

        [JsonProperty("app", NullValueHandling = NullValueHandling.Ignore)]
        public ApplicationEventObject App { get; set; }

        [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
        public StateEventObject State { get; set; }

        [JsonProperty("system", NullValueHandling = NullValueHandling.Ignore)]
        public SystemEventObject System { get; set; }

        [JsonProperty("user", NullValueHandling = NullValueHandling.Ignore)]
        public User User { get; set; }

        [JsonProperty("group", NullValueHandling = NullValueHandling.Ignore)]
        public Group Group { get; set; }

        [JsonProperty("plan", NullValueHandling = NullValueHandling.Ignore)]
        public Plan Plan { get; set; }

        [JsonProperty("marketing", NullValueHandling = NullValueHandling.Ignore)]
        public MarketingEventObject Marketing { get; set; }

        [JsonProperty("uiaction", NullValueHandling = NullValueHandling.Ignore)]
        public UiActionEventObject UiAction { get; set; }
    }
}
