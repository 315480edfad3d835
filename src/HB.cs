/*
 * Thin wrappers over Language that default the table to "General" and substitute named parameters
 * into the text.
 */
using System.Collections.Generic;

/// <summary>
/// Localization shorthands. Parameters fill "{name}" in the localized text.
/// </summary>
public static class HB
{
    public const string DEFAULT_TABLE = "General";

    public static string Loc(string key)
    {
        return Language.Get(key, DEFAULT_TABLE);
    }

    public static string Loc(string key, string table)
    {
        return Language.Get(key, table);
    }

    public static bool HasKey(string key)
    {
        return HasKey(key, DEFAULT_TABLE);
    }

    public static bool HasKey(string key, string table)
    {
        string value;
        return Language.TryGet(key, table, out value);
    }

    public static string LocWithParams(string key, Dictionary<string, string> parameters)
    {
        return LocWithParams(key, DEFAULT_TABLE, parameters);
    }

    public static string LocWithParams(string key, string table, Dictionary<string, string> parameters)
    {
        // A missing key comes back as the key itself, and parameters are still substituted into
        // it.
        string text = Language.Get(key, table);
        if (parameters != null)
        {
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                // Each pair replaces every "{key}" occurrence, in order. Example: "Save {amount}%"
                // with amount "20" gives "Save 20%"; placeholders without a matching pair stay as
                // written.
                text = text.Replace("{" + pair.Key + "}", pair.Value);
            }
        }
        return text;
    }
}
