using System;

/// <summary>
/// Tracks the player's progress towards achievements, one counter per kind
/// ("achievement_" + kind), kept on the server.
/// </summary>
public class AchievementManager
{
    public const string COMMANDER_LEVEL = "commander_level";
    public const string OPEN_PACKTYPE = "open_pack_";

    /// <summary>
    /// Moves a kind's progress on by amount, counting from at least fromValue (e.g. the
    /// commander's level before a level-up).
    /// </summary>
    public void UpdateAchievementProgress(string achievementType, int amount, int fromValue)
    {
        string counterName = "achievement_" + achievementType;
        int progress = Math.Max(GameState.Player.GetCounterValue(counterName, 0), fromValue) + amount;
        GameState.Player.Counters[counterName] = progress;
        new AchievementProgressTransaction(counterName, progress).queue();
    }
}
