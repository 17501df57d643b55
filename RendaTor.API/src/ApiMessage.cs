/*
 * Defines the base of socket messages, which turns any subclass into a JObject through Newtonsoft,
 * and the message that starts a stream with its JSON keys. It also adds a converter that writes
 * byte arrays as arrays of numbers and reads them back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RendaTor.API
{
    /// <summary>
    /// Base of the messages sent over the socket.
    /// </summary>
    public abstract class ApiMessage
    {
        public JObject ToJObject() => JObject.FromObject(this);
    }

    [JsonObject("start_stream_msg")]
    public class StartStreamMessage : ApiMessage
    {
        [JsonProperty("dimensions")]
        public StreamDimension Dimension { get; set; }

        [JsonProperty("ts")]
        public long TimeStamp { get; set; }

        [JsonProperty("meeting_id")]
        public string MeetingId { get; set; }

        [JsonProperty("configuration")]
        public StreamConfiguration Configuration { get; set; }
    }

    /// <summary>
    /// Writes a byte array as an array of numbers instead of a base64 string.
    /// </summary>
    public class ByteArrayConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(byte[]);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Each byte becomes its own number, so {1, 255} is written as [1,255] instead of the
            // base64 string "Af8=".
            writer.WriteStartArray();
            foreach (var b in (byte[])value)
                writer.WriteValue(b);
            writer.WriteEndArray();
        }

        /// <summary>
        /// A null token gives null; otherwise the array is converted with a fresh serializer, so
        /// this converter is not entered again.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            reader.TokenType == JsonToken.Null ? null : JArray.Load(reader).ToObject<byte[]>(new JsonSerializer());
    }
}
