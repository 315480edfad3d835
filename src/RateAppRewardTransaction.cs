using System.Collections.Generic;

/// <summary>
/// Claims the once-per-account reward for rating the app; the reply's grant is applied to the
/// player at once.
/// </summary>
public class RateAppRewardTransaction : BaseTransaction
{
    public RateAppRewardTransaction()
        : base("town", "rateAppReward")
    {
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        if (Successful)
        {
            GameState.Player.GrantResource(data["resource"] as string, data.SafeGetDouble("amount", 0));
        }
    }
}
