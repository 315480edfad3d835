/// <summary>
/// Requirement type: the player's guild has reached level Value.
/// </summary>
public class GuildLevelRequirement : Requirement
{
    public static bool Check(Requirement requirement)
    {
        return GameState.Player.Guild != null && Compare(GameState.Player.Guild.Level, requirement.CheckType, requirement.Value);
    }

    public static double Delta(Requirement requirement)
    {
        return requirement.Value - (GameState.Player.Guild != null ? GameState.Player.Guild.Level : 0);
    }
}
