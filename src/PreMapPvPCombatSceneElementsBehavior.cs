/*
 * Shows the prompt before a map PvP fight and routes its buttons. Setup wires the active buttons
 * to this object, fills both screen names, builds a commander chiclet for each side and shows the
 * XP and gold stakes when present; OnBattleClicked then starts the fight and OnFleeClicked leaves
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreMapPvpCombatSceneElementsBehavior : MonoBehaviour
{
	public BattleScene Controller;
	
	public GameObject BattleButton;
	public GameObject FleeButton;
	public GameObject CoinRewardNum;
	public GameObject XPRewardNum;
	public GameObject PlayerContainer;
	public GameObject OpponentContainer;
	public GameObject EnergyLeftText;
	public GameObject MyName;
	public GameObject OppName;
	public PVPNarrator Narrator;
	
	protected float lastUpdate;
	
	protected List<GameObject> AllButtons;
	
	public void Setup(BattleScene currentScene)
	{
		Controller = currentScene;
		
		AllButtons = new List<GameObject>();
		// An inactive flee button is not wired, so it gets no target or camera.
		if(FleeButton.activeSelf)
		{
			AllButtons.Add (FleeButton);	
		}
		AllButtons.Add (BattleButton);
		ServiceLocator.Stats.Count("PVPmap.Prompt");
		foreach (GameObject b in AllButtons) 
		{	
			tk2dButton button = b.GetComponent<tk2dButton>();
			if(button != null) 
			{
					button.targetObject = gameObject;
					button.viewCamera = ServiceLocator.GameboardCamera.camera;
			}
		}

		string oppName = ServiceLocator.PvpManager.currentOpponent.ScreenName;
		if (oppName != null)
		{
			OppName.GetComponent<tk2dTextMesh>().text = oppName;
			OppName.GetComponent<tk2dTextMesh>().Commit();
		}
		else
		{
			GameLog.warn("PVP Opponent has no name");
		}
		string myName = GameState.Authentication.ScreenName;
		MyName.GetComponent<tk2dTextMesh>().text = myName;
		MyName.GetComponent<tk2dTextMesh>().Commit();
		
		GameObject myCommander = GameState.Deck.Squad.Commander;
		// Each chiclet lives on a new game object on this object's layer, 30 units forward inside
		// its container, at 0.9 scale with the class text and background hidden.
		GameObject myCommanderChicklet = new GameObject();
		myCommanderChicklet.layer = gameObject.layer;
		myCommanderChicklet.transform.parent = PlayerContainer.transform;
		myCommanderChicklet.transform.localPosition = new Vector3(0f, 0f, -30f);
		HeroChickletButton myChicklet = myCommanderChicklet.AddComponent<HeroChickletButton>();
		myChicklet.Card = myCommander;
		myChicklet.ClassTextMeshVisible = false;
		myChicklet.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
		myChicklet.Layout();
		myChicklet.BackgroundContainer.renderer.enabled = false;
		
		GameObject oppCommander = ServiceLocator.PvpManager.currentOpponent.Squad.Commander;
		GameObject oppCommanderChiclet = new GameObject();
		oppCommanderChiclet.layer = gameObject.layer;
		oppCommanderChiclet.transform.parent = OpponentContainer.transform;
		oppCommanderChiclet.transform.localPosition = new Vector3(0f, 0f, -30f);
		HeroChickletButton oppChicklet = oppCommanderChiclet.AddComponent<HeroChickletButton>();
		oppChicklet.Card = oppCommander;
		oppChicklet.ClassTextMeshVisible = false;
		oppChicklet.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
		// The opponent's chiclet matches mine except that it is turned 180 degrees.
		oppChicklet.Rotation = 180;
		oppChicklet.Layout();
		oppChicklet.BackgroundContainer.renderer.enabled = false;
		
		Dictionary<string, object> battleStakes = ServiceLocator.PvpManager.currentOpponent.battleStakes;
		// Each reward label is filled only when its key exists; otherwise it keeps its scene text.
		if (battleStakes.ContainsKey("xpReward"))
		{
			string xpText = battleStakes["xpReward"].ToString();
			XPRewardNum.GetComponent<tk2dTextMesh>().text = xpText;
			XPRewardNum.GetComponent<tk2dTextMesh>().Commit();
		}
		
		if (battleStakes.ContainsKey("goldReward"))
		{
			string goldText = battleStakes["goldReward"].ToString();
			CoinRewardNum.GetComponent<tk2dTextMesh>().text = goldText;
			CoinRewardNum.GetComponent<tk2dTextMesh>().Commit();
		}
		
	}
	
	public void OnBattleClicked() 
	{ 	
		Controller.AbilityBarLeft.gameObject.SetActive(true);
		ServiceLocator.Stats.Count("PVPmap.Fight");
		ServiceLocator.PvpManager.FightMapOpponent();
		Controller.StartMapPvP();
	}
	/// <summary>
	/// Destroy(this) removes only this component, not its game object, after the scene has handled
	/// the flee.
	/// </summary>
	public void OnFleeClicked()
	{
		Controller.Flee();
		ServiceLocator.Stats.Count("PVPmap.Flee");
		Destroy (this);
	}
}
