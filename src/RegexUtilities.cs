using System.Text.RegularExpressions;

/// <summary>
/// Checks on text the player types.
/// </summary>
public static class RegexUtilities
{
    private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    /// <summary>
    /// One "@", a non-empty name before it, and a domain with a dot after it.
    /// </summary>
    public static bool IsValidEmail(string email)
    {
        if (string.IsNullOrEmpty(email))
        {
            return false;
        }
        return EmailPattern.IsMatch(email.Trim());
    }
}
