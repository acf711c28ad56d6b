using Newtonsoft.Json;

namespace RenroLor
{
    /// <summary>
    /// JSON for the launcher's data files. Bad JSON throws a JsonException.
    /// </summary>
    public static class JsonHelper
    {
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
