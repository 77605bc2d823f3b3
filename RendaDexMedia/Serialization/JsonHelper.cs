using Newtonsoft.Json;

namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// JSON text of the program's data, on Newtonsoft.Json.
    /// </summary>
    public static class JsonHelper
    {
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>Like DeserializeObject; with <paramref name="ignoreError"/> a bad text gives default(T).</summary>
        public static T DeserializeObject1<T>(string json, bool ignoreError)
        {
            try
            {
                return DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                if (!ignoreError)
                {
                    throw;
                }
                return default(T);
            }
        }

        public static string SerializeObject(object value, bool indented = false)
        {
            return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
        }
    }
}
