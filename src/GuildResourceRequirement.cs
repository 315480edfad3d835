/// <summary>
/// Requirement type: the player's guild holds Value (by CheckType) of the resource CounterName,
/// e.g. a relic's aether cost or a raid's key.
/// </summary>
public class GuildResourceRequirement : Requirement
{
    public static bool Check(Requirement requirement)
    {
        return GameState.Player.Guild != null && Compare(GameState.Player.Guild.GetResourceValue(requirement.CounterName), requirement.CheckType, requirement.Value);
    }

    public static double Delta(Requirement requirement)
    {
        double current = GameState.Player.Guild != null ? GameState.Player.Guild.GetResourceValue(requirement.CounterName) : 0;
        return requirement.Value - current;
    }
}
