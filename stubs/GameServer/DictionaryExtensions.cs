// The server stand-in's lookups in JSON data.
using System.Collections.Generic;

namespace GameServer
{
    public static class DictionaryExtensions
    {
        public static object GetOrDefault(this Dictionary<string, object> dict, string key)
        {
            object value;
            return dict != null && key != null && dict.TryGetValue(key, out value) ? value : null;
        }

        public static Dictionary<string, object> GetSubtree(this Dictionary<string, object> dict, string key)
        {
            return dict.GetOrDefault(key) as Dictionary<string, object>;
        }
    }
}
