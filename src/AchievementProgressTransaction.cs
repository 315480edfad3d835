/// <summary>
/// Records an achievement counter's new value on the server (it never goes down).
/// </summary>
public class AchievementProgressTransaction : BaseTransaction
{
    public AchievementProgressTransaction(string counterName, int progress)
        : base("achievement", "progress")
    {
        Args["counter"] = counterName;
        Args["value"] = progress;
        Fatal = false;
    }
}
