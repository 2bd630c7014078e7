/*
 * Newtonsoft.Json wrappers that use default settings. Deserialize returns default(T) for a null or
 * empty string instead of parsing it.
 */
using Newtonsoft.Json;

namespace Performance.Infrastructure
{
    public static class JsonHelper
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
