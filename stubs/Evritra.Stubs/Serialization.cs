// Stand-in for the maker's JSON serialization base: static FromJson, ToJson and ToIntentedJson
// through Newtonsoft.Json.
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    public abstract class Serialization<T>
    {
        public static T FromJson(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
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
