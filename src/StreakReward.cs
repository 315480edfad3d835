/// <summary>
/// One grant of a reward table, given when a total reaches StreakNumber.
/// </summary>
public class StreakReward
{
    public int StreakNumber;
    public Grant StreakGrant;

    public StreakReward(int streakNumber, Grant streakGrant)
    {
        StreakNumber = streakNumber;
        StreakGrant = streakGrant;
    }
}
