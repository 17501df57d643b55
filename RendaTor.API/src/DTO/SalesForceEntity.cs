namespace RendaTor.API.DTO
{
    public class SalesForceEntity
    {
        public string Id { get; set; }

        /// <summary>
        /// Serialized under the key smLabel.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("smLabel")]
        public string Label { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string Empty => string.Empty;
    }
}
