/*
 * Parses comma-separated channel values into an opaque Color, dividing each by 255 with the
 * invariant culture; a missing green or blue is 0, so "255" gives pure red.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Colours written in data and code as "r,g,b" (0-255 each).
/// </summary>
public static class ColorUtil
{
    public static Color FromRGBString(string rgb)
    {
        string[] parts = rgb.Split(',');
        float r = Convert.ToSingle(parts[0].Trim(), CultureInfo.InvariantCulture) / 255f;
        float g = parts.Length > 1 ? Convert.ToSingle(parts[1].Trim(), CultureInfo.InvariantCulture) / 255f : 0f;
        float b = parts.Length > 2 ? Convert.ToSingle(parts[2].Trim(), CultureInfo.InvariantCulture) / 255f : 0f;
        return new Color(r, g, b, 1f);
    }
}
