/*
 * Submits the player's honor resource as a score to a GameCircle leaderboard, only on Kindle
 * builds with the external leaderboard switched on, once the Amazon service is ready and the honor
 * is above zero.
 */
using System;
using UnityEngine;

public class AmazonExtLeaderboardManager : IExtLeaderboardManager
{
	public AmazonExtLeaderboardManager ()
	{
	}

	public void Init(){
	}

	public bool IsEnabled() {
		if (GameConstants.IS_KINDLE && GameConstants.USE_EXT_LEADERBOARD && AGSClient.IsServiceReady()){
			return true;
		}

		return false;
	}

	public void Report() {
		if (IsEnabled() && GameState.Player != null){
			long honor = Convert.ToInt64(GameState.Player.GetResourceValue("e_resource_honor"));
			if (honor > 0){
                AGSLeaderboardsClient.SubmitScore("HonorboundMasterBoard", honor);
			}
		}
	}


}
