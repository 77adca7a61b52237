// Stand-in for the fastJSON library, which no registry here serves: only the members this
// project calls, handing the work on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace fastJSON
{
    public class JSONParameters
    {
        public bool SerializeNullValues = true;
        public bool UseExtensions = true;
        public bool UseFastGuid = true;
        public bool UseOptimizedDatasetSchema = true;
        public bool UseUTCDateTime = true;
    }

    public class JSON
    {
        public static readonly JSON Instance = new JSON();

        public T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// UseFastGuid is ignored here, so Guids stay text, unlike fastJSON, which writes them as
        /// base64 when it is set.
        /// </summary>
        public string ToJSON(object obj, JSONParameters param)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = param.SerializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore,
                DateTimeZoneHandling = param.UseUTCDateTime ? DateTimeZoneHandling.Utc : DateTimeZoneHandling.Local,
                TypeNameHandling = param.UseExtensions ? TypeNameHandling.Objects : TypeNameHandling.None,
            };
            return JsonConvert.SerializeObject(obj, settings);
        }
    }
}
