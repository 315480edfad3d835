using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// string.ContainsSwearWord: whether a text holds a word of the shipped list Data/SwearWords
/// (a JSON list of lower-case words), as a whole word, ignoring case.
/// </summary>
public static class SwearWordFilter
{
    private static List<string> s_Words;

    public static bool ContainsSwearWord(this string text)
    {
        if (s_Words == null)
        {
            s_Words = new List<string>();
            TextAsset file = Resources.Load("Data/SwearWords") as TextAsset;
            if (file != null)
            {
                foreach (object word in (List<object>)Json.Deserialize(file.text))
                {
                    s_Words.Add(((string)word).ToLowerInvariant());
                }
            }
        }
        char[] separators = new char[] { ' ', '\t', '\n', '\r', '.', ',', '!', '?', ';', ':', '-', '_', '\'', '"', '(', ')' };
        foreach (string token in text.ToLowerInvariant().Split(separators))
        {
            if (token.Length > 0 && s_Words.Contains(token))
            {
                return true;
            }
        }
        return false;
    }
}
