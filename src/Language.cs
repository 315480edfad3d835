/*
 * Loads JSON string tables from Resources on first use and caches them per table name. Get and
 * TryGet look keys up in those tables, and DeriveCurrentLanguage maps the system UI culture onto
 * LanguageCode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MiniJSON;

/// <summary>
/// String tables, one per table name, read from Data/Strings/&lt;table&gt;. A missing key reads as
/// the key itself.
/// </summary>
public static class Language
{
    /// <summary>
    /// Also caches null for a table whose file is missing or isn't a JSON object, so the load is
    /// tried only once.
    /// </summary>
    private static Dictionary<string, Dictionary<string, object>> m_Tables = new Dictionary<string, Dictionary<string, object>>();

    public static LanguageCode DeriveCurrentLanguage()
    {
        // Example: culture "fr-FR" gives "FR" and matches LanguageCode.FR; a language not in the
        // enum falls back to EN.
        string code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant();
        foreach (LanguageCode language in Enum.GetValues(typeof(LanguageCode)))
        {
            if (language.ToString() == code)
            {
                return language;
            }
        }
        return LanguageCode.EN;
    }

    public static LanguageCode CurrentLanguage()
    {
        return GameConstants.CurrentLanguage;
    }

    public static string Get(string key, string table)
    {
        string value;
        if (TryGet(key, table, out value))
        {
            return value;
        }
        // The key doubles as visible fallback text, so untranslated strings show their key.
        return key;
    }

    public static bool TryGet(string key, string table, out string value)
    {
        value = null;
        if (key == null)
        {
            return false;
        }
        Dictionary<string, object> strings = GetTable(table);
        if (strings != null && strings.ContainsKey(key))
        {
            // A key whose value isn't a string still counts as found, with value set to null.
            value = strings[key] as string;
            return true;
        }
        return false;
    }

    private static Dictionary<string, object> GetTable(string table)
    {
        if (!m_Tables.ContainsKey(table))
        {
            TextAsset file = Resources.Load("Data/Strings/" + table) as TextAsset;
            m_Tables[table] = file != null ? Json.Deserialize(file.text) as Dictionary<string, object> : null;
        }
        return m_Tables[table];
    }
}
