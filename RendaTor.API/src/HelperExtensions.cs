/*
 * Treats a response as successful only when it is a JObject whose "success" value exists and
 * converts to true; a non-JObject or a missing key gives false.
 */
using Newtonsoft.Json.Linq;

namespace RendaTor.API
{
    internal static class HelperExtensions
    {
        public static bool IsResponseSuccess(this object response)
        {
            JObject respMap = response as JObject;
            return respMap != null && respMap.GetValue("success") != null && respMap.GetValue("success").ToObject<bool>();
        }
    }
}
