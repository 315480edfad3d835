/// <summary>
/// Stops or restarts one of the player's tickers on the server.
/// </summary>
public class SetTickerPausedTransaction : BaseTransaction
{
    public SetTickerPausedTransaction(string tickerName, bool paused)
        : base("player", "setTickerPaused")
    {
        Args["name"] = tickerName;
        Args["paused"] = paused;
    }
}
