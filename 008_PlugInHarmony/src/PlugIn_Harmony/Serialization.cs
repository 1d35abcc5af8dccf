/*
 * Gives each result type JSON round-tripping through Newtonsoft: FromJson builds a T from text,
 * ToJson writes compact JSON and ToIntentedJson writes indented JSON.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace PlugIn_Harmony
{
    [ExcludeFromCodeCoverage]
    public abstract class Serialization<T>
    {
        public static T FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<T>(jsonPayload);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToIntentedJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
