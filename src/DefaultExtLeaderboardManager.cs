/// <summary>
/// Leaderboard manager that always reports itself disabled and submits nothing.
/// </summary>
public class DefaultExtLeaderboardManager : IExtLeaderboardManager
{
	public DefaultExtLeaderboardManager ()
	{
	}

	public void Init(){
	}

	public bool IsEnabled() {

		return false;
	}

	public void Report() {
	}
}
