using System.Collections.Generic;

/// <summary>
/// Sets the signed-in account's screen name; the server refuses a name already taken.
/// </summary>
public class SetScreenNameTransaction : BaseTransaction
{
    public string ScreenName;

    public SetScreenNameTransaction(string screenName)
        : base("account", "setScreenName")
    {
        Args["screenName"] = screenName;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        ScreenName = data.GetOrDefault("screenName") as string;
    }
}
