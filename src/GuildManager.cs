/// <summary>
/// Guild look-ups that don't belong to one guild (ServiceLocator.Guilds).
/// </summary>
public class GuildManager
{
    public void GetGuildRecommendations(GuildRecommendationsLoadedHandler onLoaded)
    {
        new GuildRecommendationsTransaction()
        {
            SuccessCallback = delegate(BaseTransaction txn)
            {
                onLoaded(((GuildRecommendationsTransaction)txn).Guilds);
            }
        }.queue();
    }
}
