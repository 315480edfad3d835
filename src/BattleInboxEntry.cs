/*
 * Shows one PvP battle report in the player's inbox. After the base entry parses the server data,
 * it reads the battle fields from argsData to show win or loss, the honor change, the time since
 * the battle, the sender's level, and whether the sender's squad can be viewed. Its buttons either
 * start a revenge match against the sender, spending one PvP energy, or open the sender's squad
 * view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleInboxEntry : PlayerInboxEntry {
	public GameObject WinBackgroundObject;
	public GameObject LoseBackgroundObject;
	public GameObject UpArrow;
	public GameObject DownArrow;
	public GameObject ViewSquadButtonObject;
	public GameObject TimeTextObject;
	public GameObject HonorIconObject;
	public GameObject HonorTextObject;
    public tk2dTextMesh LevelText;
    public LevelIndicatorBehavior CharacterLevelIndicator;

	
	public string BattleId { get; protected set; }	
	public bool WasVictory { get; protected set; }
	
	public override bool Setup (Dictionary<string, object> dataFromServer) {
		// Base setup fills argsData and the sender fields used below; if it fails, the row is left
		// unfilled.
		if (!base.Setup(dataFromServer)) {
			return false;
		}
		BattleId = argsData["battleId"] != null ? argsData["battleId"].ToString() : "NO_BATTLE_ID";
		// The row counts as a victory unless winningTeam equals the sender's user id; a missing
		// winningTeam also counts as a victory.
		WasVictory = (argsData.ContainsKey("winningTeam") && argsData["winningTeam"].ToString() == SenderUserId) ? false : true;
		
		WinBackgroundObject.SetActive(WasVictory);
		LoseBackgroundObject.SetActive(!WasVictory);
		// The squad can only be viewed when the inbox manager holds social data for the sender.
		ViewSquadButtonObject.SetActive(ServiceLocator.InboxManager.SocialBlobs.ContainsKey(SenderScreenName));
		
		string titleText = HB.LocWithParams("pvp_attacked_msg", Hash.Create("0", SenderScreenName));
		string resultText = WasVictory ? HB.Loc("pvp_win_msg") : HB.Loc("pvp_lose_msg");
		string honorDeltaAmt = argsData.ContainsKey("honorDelta") ?  argsData["honorDelta"].ToString() : HB.Loc("generic_yes_no_no_option");

		
		UpArrow.SetActive(WasVictory);
		DownArrow.SetActive(!WasVictory);

		double battleTimestamp = argsData.ContainsKey("battleTimestamp") ? Convert.ToDouble(argsData["battleTimestamp"]) : 100000;
		double timeSinceBattle = ServiceLocator.time.gameTime - battleTimestamp;
		// The elapsed time is taken as milliseconds. Without a battleTimestamp, a placeholder text
		// is shown instead of an elapsed time.
		string battleAgoString = (argsData.ContainsKey("battleTimestamp")) ? TimeSpan.FromMilliseconds(timeSinceBattle).ToHumanTime() : "No timestamp";
		GameLog.debug("TimeString:  "+battleAgoString);
		
		
		LevelText.text = HB.LocWithParams("buddies_list_level", Hash.Create("num", championLevel.ToString()));
		LevelText.Commit();
		
		ButtonTextObject.GetComponent<tk2dTextMesh>().text = HB.Loc("pvp_revenge_label");
		ButtonTextObject.GetComponent<tk2dTextMesh>().Commit();

		TitleTextObject.GetComponent<tk2dTextMesh>().text = titleText;
		TitleTextObject.GetComponent<tk2dTextMesh>().Commit();
		
		HonorTextObject.GetComponent<tk2dTextMesh>().text = honorDeltaAmt;
		HonorTextObject.GetComponent<tk2dTextMesh>().color = WasVictory ? Color.green : Color.red;
		HonorTextObject.GetComponent<tk2dTextMesh>().Commit();
		
		TimeTextObject.GetComponent<tk2dTextMesh>().text = HB.LocWithParams("pvp_time_ago", Hash.Create("0", battleAgoString) );
		TimeTextObject.GetComponent<tk2dTextMesh>().Commit();
		
		return true;
	}
	
	public void OnRevengeClicked() {

        // Energy is spent locally first. Only on success is the spend queued as a transaction and
        // the opponent fetched behind the loading screen, whose callback then closes the parent
        // popup.
        if (GameState.Player.ExpendRegenResource("e_resource_pvp_energy", 1))
        {
			SpendPvPEnergyTransaction spendPvPEnergyTransaction = new SpendPvPEnergyTransaction();
			spendPvPEnergyTransaction.queue();
            ServiceLocator.LoadingScreen.BeginShow(() =>
            {
                ServiceLocator.PvpManager.GetOpponentData(SenderScreenName, true, messageId);
                ServiceLocator.Popups.ClosePopup(parentPopup);
            });
        }
        else
        {
            GameLog.info("Player had no pvp energy remaining!");
            ServiceLocator.Stats.Count("Arena.FindOpponents.OutPVPEnergy");
            OutOfResourcePopupBehavior.Open("e_resource_pvp_energy", 3, string.Empty);
        }
	}
	
	public void OnViewClicked() {
		ServiceLocator.Stats.Count("Arena.ViewSquad.BattleLog");
		ServiceLocator.PvpManager.GetOpponentToView(SenderScreenName);
		parentPopup.onExitClicked();
	}
}
