/// <summary>
/// Expands the macros that localized texts may hold: "\n" written out becomes a line break, and
/// "{player}" the player's screen name.
/// </summary>
public static class TextMacroExtensions
{
    public static string ApplyMacros(this string text)
    {
        if (text == null)
        {
            return null;
        }
        text = text.Replace("\\n", "\n");
        if (GameState.Authentication != null && GameState.Authentication.ScreenName != null)
        {
            text = text.Replace("{player}", GameState.Authentication.ScreenName);
        }
        return text;
    }
}
