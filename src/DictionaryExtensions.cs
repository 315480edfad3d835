/*
 * Null-tolerant reads from dictionaries, mostly the Dictionary<string, object> trees used for game
 * data. GetOrDefault is the base: a null dictionary, a null key or an absent key gives a default
 * instead of throwing. GetSubtree and the SafeGet readers build on it.
 */
using System;
using System.Collections.Generic;

public static class DictionaryExtensions
{
    public static Dictionary<string, object> GetSubtree(this Dictionary<string, object> dict, string key)
    {
        object value;
        if (dict != null && dict.TryGetValue(key, out value))
        {
            // A present value that isn't itself a Dictionary<string, object>, such as a list,
            // number or string, also yields null through the as cast.
            return value as Dictionary<string, object>;
        }
        return null;
    }

    public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
    {
        TValue value;
        if (dict != null && key != null && dict.TryGetValue(key, out value))
        {
            return value;
        }
        return default(TValue);
    }

    public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
    {
        TValue value;
        if (dict != null && key != null && dict.TryGetValue(key, out value))
        {
            return value;
        }
        return defaultValue;
    }

    public static double SafeGetDouble(this Dictionary<string, object> dict, string key, double defaultValue)
    {
        object value = dict.GetOrDefault(key);
        // A stored null counts as absent. Other values go through Convert, so a boxed long 5 and
        // the string "5" both read as 5.0.
        return value == null ? defaultValue : Convert.ToDouble(value);
    }

    public static int SafeGetInt(this Dictionary<string, object> dict, string key, int defaultValue)
    {
        object value = dict.GetOrDefault(key);
        return value == null ? defaultValue : Convert.ToInt32(value);
    }

    public static bool SafeGetBool(this Dictionary<string, object> dict, string key, bool defaultValue)
    {
        object value = dict.GetOrDefault(key);
        return value == null ? defaultValue : Convert.ToBoolean(value);
    }
}
