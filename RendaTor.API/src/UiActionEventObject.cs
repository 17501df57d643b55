using Newtonsoft.Json;

namespace RendaTor.API
{
    /// <summary>
    /// Element names which UI control was used; Interaction defaults to "click" in TrackUIEvent.
    /// </summary>
    [JsonObject("uiaction")]
    public class UiActionEventObject
    {
        /// <summary>
        /// ["click"] this prop holds "how" UI element is clicked. Normally you won't need to use it.
        ///
        /// </summary>
        [JsonProperty("interaction")]
        public string Interaction { get; set; }

        /// <summary>
        /// id of the DOM element is clicked
        ///  e.g. "div"
        /// </summary>
        [JsonProperty("element")]
        public string Element { get; set; }
    }
}
