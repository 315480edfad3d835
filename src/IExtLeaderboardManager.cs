/// <summary>
/// A platform's external leaderboard, which the player's honor is reported to.
/// </summary>
public interface IExtLeaderboardManager
{
    void Init();
    bool IsEnabled();
    void Report();
}
