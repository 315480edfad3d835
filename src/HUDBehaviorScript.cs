/*
 * Manages the always-on HUD that shows currencies, energy and capacity caps. SetupHud creates the
 * HUD object, registers it in ServiceLocator, hides it and initializes it. Init binds the side
 * panels to a HUD camera and fills a map from resource name to display element. Update then
 * refreshes every mapped element and both cap displays about twice a second. HUDEnabled shows or
 * hides the whole HUD and decides whether the premium plus button and energy are visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUDBehaviorScript : MonoBehaviour {
	public const int HUD_LAYER = 21;    // layer to display on
	public GameObject LeftPanel = null;
	public GameObject RightPanel = null;
	public GameObject Background = null;
	public GameObject Embers = null;
	public GameObject Gold = null;
	public GameObject Embercap = null;
	public GameObject Goldcap = null;
	public GameObject PremiumCurrency = null;
	public GameObject Energy = null;
	public GameObject CountdownClock = null;
	public GameObject PlusButton = null;
	protected float lastUpdate = 0.0f; 			// the last time the HUD elements were updated.
	protected Dictionary<string, CurrencyHUDElementBehavior> Currencies = new Dictionary<string, CurrencyHUDElementBehavior>();	// map of HUD elements to update.
	public bool hasInit;
	
	/// <summary>
	/// The HUD starts hidden, and Init runs here before Unity's Start. The hasInit guard makes the
	/// later Start call do nothing.
	/// </summary>
	public static void SetupHud() {
		GameObject hudObject = ServiceLocator.ResourceCache.Create("HUD");
		hudObject.name = "HUD";
		ServiceLocator.HUD = (HUDBehaviorScript)hudObject.GetComponent(typeof(HUDBehaviorScript));
		ServiceLocator.HUD.HUDEnabled = false;
		ServiceLocator.HUD.Init();
	}

	/// <summary>
	/// Sets the layer on the given transform and, depth-first, on every descendant.
	/// </summary>
	public void MoveToLayer(Transform root, int layer) {
		root.gameObject.layer = layer;
		
		// recurse
		foreach (Transform child in root)
			MoveToLayer(child, layer);
	}

	public void UpdateZValue (float newZ) {
	}
	
	// Use this for initialization
	private void Start () {
		Init();
	}
	
	public void Init() {
		if(!hasInit) {
			// Matches any camera whose name contains HUD, ignoring case. If several match, the
			// last one in Camera.allCameras order is the one the panels keep.
			foreach(Camera camera in Camera.allCameras) {
				if(camera.name.ToUpper().Contains("HUD")) {
					this.LeftPanel.GetComponent<tk2dCameraAnchor>().tk2dCamera = camera.GetComponent<tk2dCamera>();
					this.RightPanel.GetComponent<tk2dCameraAnchor>().tk2dCamera = camera.GetComponent<tk2dCamera>();
				}
			}

			hasInit = true;
			Currencies["e_resource_ember"] = this.Embers.GetComponent<CurrencyHUDElementBehavior>();
			// Energy sits in the same map as the currencies, so EnergyHUDElementBehavior must
			// derive from CurrencyHUDElementBehavior, and each Sync pass updates it too.
			Currencies["e_resource_energy"] = this.Energy.GetComponent<EnergyHUDElementBehavior>();
			Currencies["e_resource_coin"] = this.Gold.GetComponent<CurrencyHUDElementBehavior>();
			Currencies["e_resource_premiumgem"] = this.PremiumCurrency.GetComponent<CurrencyHUDElementBehavior>();
			this.Goldcap.GetComponent<CurrencyCapBehavior>().sync("e_resource_coin_capacity");
			this.Embercap.GetComponent<CurrencyCapBehavior>().sync("e_resource_ember_capacity");
		}
	}

	/// <summary>
	/// Sync and SyncImmediate each pass every element its own resource name and re-read both
	/// capacity caps. They differ only in which element method they call.
	/// </summary>
	public void Sync() {
		foreach (KeyValuePair<string, CurrencyHUDElementBehavior> pair in Currencies) {
			pair.Value.SyncValue(pair.Key);
		}	
		this.Goldcap.GetComponent<CurrencyCapBehavior>().sync("e_resource_coin_capacity");
		this.Embercap.GetComponent<CurrencyCapBehavior>().sync("e_resource_ember_capacity");
	}

	public void SyncImmediate() {
		foreach (KeyValuePair<string, CurrencyHUDElementBehavior> pair in Currencies) {
			pair.Value.SyncImmediate(pair.Key);
		}	
		this.Goldcap.GetComponent<CurrencyCapBehavior>().sync("e_resource_coin_capacity");
		this.Embercap.GetComponent<CurrencyCapBehavior>().sync("e_resource_ember_capacity");
	}
		
	public void OnPremiumCurrencyClicked() {
		if(GameConstants.CAN_BUY_PREMIUMGEMS) {
			BaseScene scene = ServiceLocator.SceneManager.getActiveScene();
			// In a dungeon explorer scene with HUD interaction turned off, the gem counter shakes
			// instead of opening the shop.
			if((scene as DungeonExplorerScene) != null && !(scene as DungeonExplorerScene).HUDInteractionEnabled) {
				this.PremiumCurrency.Shake();
				return;
			}
			ShopPopup.Open("Treasures");
		}
	}
	
	public void OnPremiumCurrencyPurchaseSuccessful() {
		ServiceLocator.HUD.HUDEnabled = true;
	}
	
	public void OnUserCancelledPremiumPurchase() {
		ServiceLocator.HUD.HUDEnabled = true;
	}

	private void Update() {
		// lastUpdate starts at 0, so the first Sync happens once Time.time passes 0.5. After that
		// Sync runs at most once every half second, not every frame.
		if(Time.time - lastUpdate > 0.5) {
			lastUpdate = Time.time;
			this.Sync();
		}
	}

	/// <summary>
	/// Returns null for any name not in the map, including the capacity resource names, which are
	/// handled only by the cap displays.
	/// </summary>
	public CurrencyHUDElementBehavior GetHudElement(string resourceName) {
		return Currencies.ContainsKey(resourceName) ? Currencies[resourceName] : null;
	}

	public bool CurrencyHUDEnabled {
		set
		{
			this.RightPanel.SetActive(value);
			this.LeftPanel.SetActive(value);
		}
	}

	public bool HUDEnabled
	{
		get
		{
			return this.gameObject.activeSelf;
		}
		set
		{
			this.gameObject.SetActive(value);
			
			// With no player loaded, only the HUD's own active state changes. Otherwise energy is
			// hidden on the e_map_ftue_1 map, and the plus button also needs gem buying turned on
			// and neither DungeonExplorerScene nor BattleScene active.
			if (GameState.Player != null) {
				this.PlusButton.SetActive((GameState.Player.CurrentMap == null || GameState.Player.CurrentMap.MapName != "e_map_ftue_1") && GameConstants.CAN_BUY_PREMIUMGEMS && ServiceLocator.SceneManager.ActiveScene != "DungeonExplorerScene" && ServiceLocator.SceneManager.ActiveScene != "BattleScene" );
				this.Energy.SetActive(GameState.Player.CurrentMap == null || GameState.Player.CurrentMap.MapName != "e_map_ftue_1");
					
			}
		}
	}
}
