/*
 * Pairs each even-indexed argument, as a name, with the next one as its string value.
 */
using System.Collections.Generic;

/// <summary>
/// Builds localization parameters from alternating names and values.
/// </summary>
public class Hash
{
    public static Dictionary<string, string> Create(params object[] namesAndValues)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        // An odd count drops the last name, and null values become empty strings.
        for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
        {
            result[namesAndValues[i].ToString()] = namesAndValues[i + 1] == null ? "" : namesAndValues[i + 1].ToString();
        }
        return result;
    }
}
