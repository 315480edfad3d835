/*
 * Builds the pre-fight screen for an event PvP battle and then hands control to the battle scene.
 * Setup must be called first: it wires the two buttons to this object, fills the name, rank,
 * currency and reward labels from the player state and the opponent's battleStakes, and places
 * squad chiclets for both sides through setCommSquadSlotChiclet and setSquadSlotChiclet. The
 * opponent's commander rig loads first, and its callback starts loading the player's commander;
 * once both are in, the two containers slide in. Battle, or a boost that ends in a chain of iTween
 * callbacks, destroys the chiclets, unloads the card assets and starts the fight.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PreEventPvpCombatSceneElements : MonoBehaviour
{
	public BattleScene Controller;
	public GameObject BattleButton;
	public GameObject BoostButton;
	public GameObject ValorRewardNum;
	public GameObject PlayerContainer;
	public GameObject OpponentContainer;
	public GameObject EnergyLeftText;
	public GameObject MyName;
	public GameObject OppName;
	public GameObject Background;
	public GameObject BoostedText;
	public GameObject MyRankName;
	public GameObject OppRankName;
	public GameObject MyRankValue;
	public GameObject OppRankValue;
	public GameObject MyEventCurrency;
	public GameObject OppEventCurrency;
	public GameObject StreakBonusValue;
	public GameObject FighterBonusValue;
	public GameObject NumPacksAvailable;
	public GameObject BaseRewardValue;
	public GameObject VsText;
	public GameObject AvailableBG;
	public GameObject RewardsContainer;
	/// <summary>
	/// Not serialized by Unity, so it is never filled from the scene and starts null.
	/// </summary>
	[System.NonSerialized]
	public OutOfResourcePopupBehavior oorPopup;

	protected float lastUpdate;

	/// <summary>
	/// Every chiclet placed by either chiclet method is kept here so OnBattleClicked can destroy
	/// it.
	/// </summary>
	public List<GameObject> LoadedChiclets = new List<GameObject>();

	//my data
	public GameObject MyRigContainer;
	public GameObject[] MySquadSlotRoots;
	public tk2dSprite[] MyBackgroundAffinitySprites;
	public tk2dSprite[] MySlotClassSprites;
	public LevelIndicatorBehavior[] MySquadSlotLevels;
	/// <summary>
	/// cards and OppCards hold the entities behind the placed chiclets for my side and the
	/// opponent's; Setup replaces both with empty lists and OnBattleClicked unloads their assets.
	/// </summary>
	public List<GameObject> cards;

	public GameObject[] DoubleBoostText;

	public GameObject ComChicletRoot;
	public tk2dSprite ComBGAffinity;
	public tk2dSprite ComClassSprite;
	public LevelIndicatorBehavior CommSlotLevel;

	//opp data
	public GameObject OppRigContainer;
	public GameObject[] OppSquadSlotRoots;
	public tk2dSprite[] OppBackgroundAffinitySprites;
	public tk2dSprite[] OppSlotClassSprites;
	public LevelIndicatorBehavior[] OppSquadSlotLevels;
	public List<GameObject> OppCards;

	public GameObject OppComChicletRoot;
	public tk2dSprite OppComBGAffinity;
	public tk2dSprite OppComClassSprite;
	public LevelIndicatorBehavior OppCommSlotLevel;

	/// <summary>
	/// Set by the two rig-loaded callbacks; the container tween-in starts only when both are true,
	/// and ContainerTweenInStarted keeps it from starting twice.
	/// </summary>
	private bool MyCommanderLoaded;
	private bool OppCommanderLoaded;
	private bool ContainerTweenInStarted;

	protected List<GameObject> AllButtons;

	protected double BoostCost = 3;

	public void Setup(BattleScene currentScene)
	{
		Controller = currentScene;

		// Both buttons send their clicks to this object and get the gameboard camera as their view
		// camera; a button without a tk2dButton component is left as it is.
		AllButtons = new List<GameObject>();
		AllButtons.Add (BoostButton);
		AllButtons.Add (BattleButton);

		BoostedText.SetActive(false);

		cards = new List<GameObject>();
		OppCards = new List<GameObject>();

		foreach (GameObject b in AllButtons) 
		{	
			tk2dButton button = b.GetComponent<tk2dButton>();
			 if(button != null) 
			 {
					button.targetObject = gameObject;
					button.viewCamera = ServiceLocator.GameboardCamera.camera;
			 }
		}

		// Number of fights the token balance pays for, rounded down: 7 tokens at a megaBattleCost
		// of 3 gives 2.
		double totalNumPacks = Math.Floor(GameState.Player.GetResourceValue("e_resource_mega_battle_token") / ServiceLocator.GameTuningManager.megaBattleCost);

		if(totalNumPacks < 1) // If we're at the point where we can't fight, do this.
		{
			// Below one fight the count, its label and its background are hidden rather than
			// showing 0.
			EnergyLeftText.SetActive(false);
			NumPacksAvailable.SetActive(false);
			AvailableBG.SetActive(false);		
		}
		else
		{
			EnergyLeftText.GetComponent<tk2dTextMesh>().text = HB.Loc ("e_events_pvp1_pvp_packs_left", "Events");
			EnergyLeftText.GetComponent<tk2dTextMesh>().Commit();
			NumPacksAvailable.GetComponent<tk2dTextMesh>().text = totalNumPacks.ToString();
			NumPacksAvailable.GetComponent<tk2dTextMesh>().Commit();
		}

		string oppName = ServiceLocator.PvpManager.currentOpponent.ScreenName;
		// A missing opponent name only logs a warning and leaves the label's existing text.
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

		EventsComponent currentEvent = GameState.Player.CurrentPVPEvent; // Get the current PVP event.
		GameState.CrossSceneState.CurrentBattleScene.CurrentEvent = currentEvent; // Set this event to be the currently running event.

		// The {0:n0} format adds group separators and no decimals, so 12345 shows as 12,345 in an
		// English culture.
		MyEventCurrency.GetComponent<tk2dTextMesh>().text = String.Format("{0:n0}", GameState.Player.GetResourceValue(currentEvent.EventCurrencyId));
		MyEventCurrency.GetComponent<tk2dTextMesh>().Commit();

		Dictionary<string, object> battleStakes = ServiceLocator.PvpManager.currentOpponent.battleStakes; // Get the stakes.

		// valorRewards is optional; the keys read below have no check, so each must be present in
		// battleStakes or the indexer throws.
		if (battleStakes.ContainsKey("valorRewards"))
		{
			string valorText = battleStakes["valorRewards"].ToString();
			ValorRewardNum.GetComponent<tk2dTextMesh>().text = valorText;
			ValorRewardNum.GetComponent<tk2dTextMesh>().Commit();
		}

		BaseRewardValue.GetComponent<tk2dTextMesh>().text = battleStakes["startingValorRewards"].ToString(); // Set the number of packs gain.
		BaseRewardValue.GetComponent<tk2dTextMesh>().Commit();

		StreakBonusValue.GetComponent<tk2dTextMesh>().text = battleStakes["streakBonus"].ToString(); // Set the streak number. (Always 0 on your own turn).
		StreakBonusValue.GetComponent<tk2dTextMesh>().Commit();

		FighterBonusValue.GetComponent<tk2dTextMesh>().text = battleStakes["fighterBonus"].ToString(); // Set the fighter bonus number.
		FighterBonusValue.GetComponent<tk2dTextMesh>().Commit();

		MyRankValue.GetComponent<tk2dTextMesh>().text = battleStakes["myRank"].ToString(); // Set my rank.
		MyRankValue.GetComponent<tk2dTextMesh>().Commit();

		OppRankValue.GetComponent<tk2dTextMesh>().text = battleStakes["oppRank"].ToString(); // Set their rank.
		OppRankValue.GetComponent<tk2dTextMesh>().Commit();

		OppEventCurrency.GetComponent<tk2dTextMesh>().text = battleStakes["oppTotalCurrency"].ToString(); // Set their total event currency.
		OppEventCurrency.GetComponent<tk2dTextMesh>().Commit();

		// Set up squad data.
		PvpPlayerData oppData = ServiceLocator.PvpManager.currentOpponent;
		// The opponent's squad comes from the deck data tree: cards is a list of card
		// dictionaries, and entries that are not dictionaries are skipped in both passes.
		Dictionary<string, object> squadData = oppData.deckData.GetSubtree("squad");
		List<object> squadCards = squadData["cards"] as List<object>;
		List<object> slots = squadData["slots"] as List<object>;

		// commanderLevel stays 1 if no card matches the commander id. The commander pass runs first so the
		// hero pass below can copy its level.
		int squadIndex = 0;
		int commanderLevel = 1;
		for (int i = 0; i < squadCards.Count; i++)
		{
			Dictionary<string, object> card = squadCards[i] as Dictionary<string, object>;
			if(card == null) continue;

			if(card["id"].ToString() == oppData.CommanderEntityId)
			{
				// Comm first.
				Dictionary<string, object> persistentData = card.GetSubtree("persistentData");
				Dictionary<string, object> levelUp = persistentData.GetSubtree("LevelUp");

				// The unboxing cast needs currentLevel to be stored as a boxed int. The level is
				// written back into the opponent's card dictionary, which setCommSquadSlotChiclet
				// then reads.
				commanderLevel = (int)levelUp["currentLevel"];
				card["currentLevel"] = commanderLevel;

				string templateName = card["template_name"].ToString();

				// Load model
				GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(templateName);
				
				// The rig is built at 1.1 times the template's RigScaleX; OnCharacterLoaded places
				// it and then starts loading my commander.
				entityTemplate.GetComponent<AnimationComponent>().createCharacter(
					(float)(1.1 * entityTemplate.GetComponent<AnimationComponent>().RigScaleX),
					1,
					new ActorPrefabCreatedCallback(OnCharacterLoaded)
					);

				setCommSquadSlotChiclet(card, false);
			}
		}

		for (int i = 0; i < squadCards.Count; i++)
		{
			Dictionary<string, object> card = squadCards[i] as Dictionary<string, object>;
			if(card == null) continue;

			if(card["id"].ToString() != oppData.CommanderEntityId)
			{
				// Hero second.
				Dictionary<string, object> persistentData = card.GetSubtree("persistentData");
				Dictionary<string, object> levelUp = persistentData.GetSubtree("LevelUp");

				// Copies the stored level object as is; setSquadSlotChiclet later unboxes it to
				// int.
				card["currentLevel"] = levelUp["currentLevel"];

				List<EventScriptMemberAbilityConfiguration> memberBuffs = currentEvent.GetEventCombatBuffsForHero(card["template_name"].ToString()); // Get a list of the opponent's active combat buffs.

				if(memberBuffs != null)
				{
					// If the hero has a buff that raises it to its commander's level, use the commander level.
					foreach(EventScriptMemberAbilityConfiguration buff in memberBuffs)
					{
						// Example: a level 5 hero with this buff beside a level 12 commander is
						// shown as level 12; other buffs leave the level unchanged.
						if(buff.TargetStat == "EventCommanderLevel") card["currentLevel"] = commanderLevel;
					}
				}

				// Load model.
				setSquadSlotChiclet(card, squadIndex, false);

				// Only non-commander cards advance squadIndex, so heroes fill the opponent slots
				// in list order from 0; it must stay below the length of the Opp slot arrays.
				squadIndex++;	
			}

		}

		// Disable extra rigs.
		for(int i = squadIndex; i < OppSquadSlotRoots.Length; i++)
		{
			// With 4 slot roots and 2 heroes, roots 2 and 3 are hidden.
			OppSquadSlotRoots[i].SetActive(false);
		}

		// The promo background and vs symbol arrive asynchronously through onPromoBundleLoaded.
		CompositeBundle bg = new CompositeBundle() {bundleName = "Events-PvP-Promo"};
		bg.Load(this.onPromoBundleLoaded);

		//my pull in!!!!
		int squadSlot = 0;
		
		// Read once so any buffed hero below can take my commander's level.
		int myCommanderLevel = GameState.Deck.Commander.GetComponent<LevelUpComponent>().CurrentLevel;
		
		// Empty slots are skipped and heroes are packed into consecutive MySquadSlotRoots by
		// squadSlot, so a gap in the deck leaves no gap on screen.
		for (int i = 0; i < GameState.Deck.Squad.Slots.Count; i++)
		{
			
			Slot slot = GameState.Deck.Squad.Slots[i];
			GameObject card = slot.EntityInstance;
			
			// Parse Commander Model
			if (card != null && card.GetComponent<StatisticsComponent>().IsCommander)
			{
				
				// Built from the live entity, with the same two keys the chiclet methods read:
				// template_name and an int currentLevel.
				Dictionary<string, object> cardData = new Dictionary<string, object>();
				
				cardData["template_name"] = slot.EntityInstance.GetEntityTemplateId();
				
				cardData["currentLevel"] = card.GetComponent<LevelUpComponent>().CurrentLevel;
				
				setCommSquadSlotChiclet(cardData, true);
			}
			else if (card != null)
			{
				Dictionary<string, object> cardData = new Dictionary<string, object>();
				
				cardData["template_name"] = slot.EntityInstance.GetEntityTemplateId();
				cardData["currentLevel"] = card.GetComponent<LevelUpComponent>().CurrentLevel;

				List<EventScriptMemberAbilityConfiguration> memberBuffs = currentEvent.GetEventCombatBuffsForHero(cardData["template_name"].ToString()); // Get a list of my active combat buffs.
				if(memberBuffs != null)
				{
					// If the hero has a buff that raises it to its commander's level, use the commander level.
					foreach(EventScriptMemberAbilityConfiguration buff in memberBuffs)
					{
						if(buff.TargetStat == "EventCommanderLevel") cardData["currentLevel"] = myCommanderLevel; 
					}
				}
							
				setSquadSlotChiclet(cardData, squadSlot, true);
					
				squadSlot++;
			}
		}
		
		// Disable extra rigs.
		for(int i = squadSlot; i < MySquadSlotRoots.Length; i++)
		{
			MySquadSlotRoots[i].SetActive(false);
		}
	}
		
	/// <summary>
	/// Runs when the opponent's commander rig is ready: parents it under OppRigContainer at the
	/// origin, loops its idle animation, moves the whole container to the dialog layer and mirrors
	/// it on x. Only then does it start building my commander's rig, once for each slot holding a
	/// commander, so the two loads run one after the other.
	/// </summary>
	protected void OnCharacterLoaded(AnimationComponent ac)
	{
		OppCommanderLoaded = true;
		
		ac.AnimationContainer.transform.parent = OppRigContainer.transform;
		ac.AnimationContainer.transform.localPosition = Vector3.zero;
		ac.playAnimation(ac.IdleState, true);
		OppRigContainer.SetLayerRecursively(GameConstants.DIALOG_LAYER);
		OppRigContainer.transform.localScale = new Vector3(-1f, 1f, 1f);
		
		for (int iter = 0; iter < GameState.Deck.Squad.Slots.Count; iter++)
		{
			Slot slot = GameState.Deck.Squad.Slots[iter];
			GameObject card = slot.EntityInstance;
			
			if (card != null && card.GetComponent<StatisticsComponent>().IsCommander)
			{		
				string templateName = card.gameObject.GetEntityTemplateId();
				GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(templateName);
	
				entityTemplate.GetComponent<AnimationComponent>().createCharacter(
					(float)(1.1 * entityTemplate.GetComponent<AnimationComponent>().RigScaleX),
					1,
					new ActorPrefabCreatedCallback(OnMyCharacterLoaded)
					);		
			}
		}
	}
	
		
		
	/// <summary>
	/// Places my commander's rig like the opponent's, without the mirror. Because this load starts
	/// only from OnCharacterLoaded, OppCommanderLoaded is already set here, and the flag check
	/// starts the tween-in once.
	/// </summary>
	protected void OnMyCharacterLoaded(AnimationComponent ac)
	{
		MyCommanderLoaded = true;
		
		ac.AnimationContainer.transform.parent = MyRigContainer.transform;
		ac.AnimationContainer.transform.localPosition = Vector3.zero;
		ac.playAnimation(ac.IdleState, true);
		MyRigContainer.SetLayerRecursively(GameConstants.DIALOG_LAYER);
		
		if(OppCommanderLoaded && MyCommanderLoaded && !ContainerTweenInStarted)
		{
			ContainerTweenInStarted = true;
			StartContainerTweenIn();
		}
	}
		
	/// <summary>
	/// Two 0.5 s value tweens, both after a 0.25 s delay, slide the anchor offsets: mine from
	/// -680.73 to -342.9 and the opponent's from -580 to -937.6. iTween calls the onupdate methods
	/// by name on this object each frame with the current value, so the names must match the
	/// methods below exactly.
	/// </summary>
	private void StartContainerTweenIn()
	{
		Hashtable Args = new Hashtable();
		Args.Add("from", -680.73f);
		Args.Add("to", -342.9f);
		Args.Add("time", 0.5f);
		Args.Add("delay", 0.25f);
		Args.Add("onupdatetarget", this.gameObject);
		Args.Add("onupdate", "UpdateMyContinerPosition");			
		iTween.ValueTo(gameObject, Args);
		
		Hashtable Args2 = new Hashtable();
		Args2.Add("from", -580.0f);
		Args2.Add("to", -937.6f);
		Args2.Add("time", 0.5f);
		Args2.Add("delay", 0.25f);
		Args2.Add("onupdatetarget", this.gameObject);
		Args2.Add("onupdate", "UpdateOppContinerPosition");			
		iTween.ValueTo(gameObject, Args2);
	}
	
	/// <summary>
	/// Writes straight into the anchor's offset.x; no other axis changes.
	/// </summary>
	public void UpdateMyContinerPosition(float value)
	{
		PlayerContainer.GetComponent<tk2dCameraAnchor>().offset.x = value;
	}
	
	public void UpdateOppContinerPosition(float value)
	{
		OpponentContainer.GetComponent<tk2dCameraAnchor>().offset.x = value;
	}
		
		
	/// <summary>
	/// Builds a rig for a card at 1.2 times its RigScaleX and, once it is loaded, binds the slot,
	/// parents it under my or the opponent's rig container by isMe, sets the dialog layer and loops
	/// idle.
	/// </summary>
	protected void LoadAnimation(Slot slot, GameObject card, bool isMe)
	{		
		AnimationComponent ac = card.GetAnimation();
		ac.slot = slot;
		ac.createCharacter(
			ac.RigScaleX * 1.2f,
			1,
			new ActorPrefabCreatedCallback((AnimationComponent loaded) =>
		{
			loaded.Character.Slot = slot;
			if(isMe)
			{				
				loaded.AnimationContainer.transform.parent = MyRigContainer.transform;
				loaded.AnimationContainer.transform.localPosition = Vector3.zero;
				MyRigContainer.SetLayerRecursively(GameConstants.DIALOG_LAYER);
			}
			else
			{
				loaded.AnimationContainer.transform.parent = OppRigContainer.transform;
				loaded.AnimationContainer.transform.localPosition = Vector3.zero;
				OppRigContainer.SetLayerRecursively(GameConstants.DIALOG_LAYER);
			}
			loaded.playAnimation(loaded.IdleState, true);
		}));
	}
		
	/// <summary>
	/// Unity's overloaded null test is true once this component is destroyed, so a bundle that
	/// finishes after the screen is gone is ejected instead of adding objects. Otherwise the swipe
	/// background goes under Background at its origin, scaled, with its colour kept and alpha set
	/// to 243/255, and the vs symbol goes under VsText.
	/// </summary>
	public void onPromoBundleLoaded(CompositeBundle bundle)
	{
		if(this != null)
		{
			GameObject PromoBG = bundle.CreateObject("events_pvp_promo_bg_swipe");
			this.Background.AddChild(PromoBG);
			PromoBG.transform.localPosition = Vector3.zero;
			PromoBG.layer = Background.layer;
			PromoBG.GetComponent<tk2dSprite>().scale = new Vector3(159.14f, 129.58f, 1f);
			PromoBG.GetComponent<tk2dSprite>().color = new Color(PromoBG.GetComponent<tk2dSprite>().color.r, PromoBG.GetComponent<tk2dSprite>().color.g, PromoBG.GetComponent<tk2dSprite>().color.b, 243f / 255f);
			
			GameObject vsSymbol = bundle.CreateObject("events_pvp_vs_symbol");
			this.VsText.AddChild(vsSymbol);
			vsSymbol.transform.localPosition = Vector3.zero;
			vsSymbol.layer = VsText.layer;
		}
		else
		{
			bundle.Eject();
		}
	}
	
	/// <summary>
	/// Fills the commander chiclet for one side: the opponent's widgets are the default and isMe
	/// swaps in mine. The entity is created from the template, and if that fails nothing is shown.
	/// The chiclet image arrives through a callback, while the affinity background and level
	/// indicator are set at once from the new entity.
	/// </summary>
	protected void setCommSquadSlotChiclet(Dictionary<string, object> cardData, bool isMe)
	{
		GameObject slotRoot = this.OppComChicletRoot;
		LevelIndicatorBehavior commanderLevel = this.OppCommSlotLevel;
		tk2dSprite bgAffinitySprite = OppComBGAffinity;
		tk2dSprite classIcon = OppComClassSprite;
		
		if(isMe)
		{
			slotRoot = this.ComChicletRoot;
			commanderLevel = this.CommSlotLevel;
			bgAffinitySprite = this.ComBGAffinity;
			classIcon = ComClassSprite;
		}
		
		string templateName = cardData["template_name"].ToString();
		
		GameObject card = ServiceLocator.EntityTemplates.createEntityByName(templateName);
		
		if(card == null) return;

		card.GetComponent<AnimationComponent>().createChiclet((chiclet, ac) =>
		{		
			// A destroyed slot root means the screen is gone; the card's assets are unloaded and
			// nothing is recorded.
			if(slotRoot == null)
			{
				card.GetComponent<AnimationComponent>().UnloadAssets();
				return;
			}

			LoadedChiclets.Add(chiclet); // Add it for deletion.

			// The card is recorded so OnBattleClicked can unload its assets.
			if(isMe) cards.Add(card);
			else OppCards.Add(card);
			
			chiclet.layer = slotRoot.layer;
			chiclet.transform.parent = slotRoot.transform;
			// Sits 15 units up and 1 unit forward within the slot, at a pixel-perfect scale of
			// 0.45.
			chiclet.transform.localPosition = new Vector3(0, 15, -1);
			chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleX = chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleY = 0.45f;				
			chiclet.GetComponent<tk2dSprite>().MakePixelPerfect();
			
			classIcon.SetSprite(card.GetComponent<StatisticsComponent>().ClassIcon);
		});

		bgAffinitySprite.SetSprite(card.GetComponent<StatisticsComponent>().Affinity);
		
		int level = (int)cardData["currentLevel"];
		
		commanderLevel.SetupWithStats(card.GetStats());
		commanderLevel.level = level;
		commanderLevel.update();
	}

	/// <summary>
	/// Same steps as setCommSquadSlotChiclet, but for the hero slot at squadSlotIndex, which must
	/// be a valid index into all four arrays of the chosen side.
	/// </summary>
	protected void setSquadSlotChiclet(Dictionary<string, object> cardData, int squadSlotIndex, bool isMe)
	{
		GameObject slotRoot = this.OppSquadSlotRoots[squadSlotIndex];
		LevelIndicatorBehavior levelIndicator = this.OppSquadSlotLevels[squadSlotIndex];
		tk2dSprite bgAffinitySprite = OppBackgroundAffinitySprites[squadSlotIndex];
		tk2dSprite classIcon = OppSlotClassSprites[squadSlotIndex];

		if(isMe)
		{
			slotRoot = this.MySquadSlotRoots[squadSlotIndex];
			levelIndicator = this.MySquadSlotLevels[squadSlotIndex];
			bgAffinitySprite = this.MyBackgroundAffinitySprites[squadSlotIndex];
			classIcon = MySlotClassSprites[squadSlotIndex];
		}

		string templateName = cardData["template_name"].ToString();
		
		GameObject card = ServiceLocator.EntityTemplates.createEntityByName(templateName);
		
		if(card == null) return;
		
		card.GetComponent<AnimationComponent>().createChiclet((chiclet, ac) =>
		{
			if(slotRoot == null)
			{
				card.GetComponent<AnimationComponent>().UnloadAssets();
				return;
			}

			LoadedChiclets.Add(chiclet); // Add it for deletion.

			if(isMe) cards.Add(card);
			else OppCards.Add(card);

			chiclet.layer = slotRoot.layer;
			chiclet.transform.parent = slotRoot.transform;
			chiclet.transform.localPosition = new Vector3(0, 15, -1);
			chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleX = chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleY = 0.45f;				
			chiclet.GetComponent<tk2dSprite>().MakePixelPerfect();
			
			classIcon.SetSprite(card.GetComponent<StatisticsComponent>().ClassIcon);
		});
		
		bgAffinitySprite.SetSprite(card.GetComponent<StatisticsComponent>().Affinity);
		
		int level = (int)cardData["currentLevel"];
		
		levelIndicator.SetupWithStats(card.GetStats());
		levelIndicator.level = level;
		levelIndicator.update();
	}
	
	/// <summary>
	/// Cleans up, then starts the fight: destroys every recorded chiclet, unloads assets for every
	/// recorded card on both sides, shows the left ability bar, counts the stat, tells PvpManager
	/// to fight the event opponent and starts event PvP in the battle scene. DoPurchaseBoost also
	/// ends here.
	/// </summary>
	public void OnBattleClicked() 
	{ 	
		foreach(GameObject chiclet in LoadedChiclets)
		{
			Destroy(chiclet);
		}

		foreach(GameObject card in cards)
		{
			card.GetComponent<AnimationComponent>().UnloadAssets();
		}
		foreach(GameObject card in OppCards)
		{
			card.GetComponent<AnimationComponent>().UnloadAssets();
		}

		Controller.AbilityBarLeft.gameObject.SetActive(true);
		ServiceLocator.Stats.Count("PVPevent.Fight");
		ServiceLocator.PvpManager.FightEventOpponent();
		Controller.StartEventPvP();
	}
	
	/// <summary>
	/// A boost needs megaBattleCost tokens. With enough, the boost animation chain begins;
	/// otherwise the out-of-resource popup asks for the shortfall, for example 2 tokens when
	/// holding 1 at a cost of 3, and messages this object by name when it closes.
	/// </summary>
	public void OnBoostClicked() 
	{
		int battleTokens = (int)GameState.Player.GetResourceValue("e_resource_mega_battle_token");
		int needed = ServiceLocator.GameTuningManager.megaBattleCost;		
		

		if(battleTokens >= needed)
		{
			GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_consumable_pvpenergypack");
			PurchaseBoost();
		}
		else
		{
			OutOfResourcePopupBehavior popup = OutOfResourcePopupBehavior.Open("e_resource_mega_battle_token", needed - battleTokens, string.Empty);
			popup.OnCloseTarget = gameObject;
			popup.OnClosePurchaseSuccessfulMessageName = "OnSuccessfulPurchase";
			popup.OnClosePurchaseDidNothingMessageName = "OnDismissOORPopup";
		}

	}
	
	/// <summary>
	/// Sent by the popup after a purchase; re-checks the balance, so the boost runs only if the
	/// tokens now cover the cost.
	/// </summary>
	public void OnSuccessfulPurchase() 
	{ 		
		OnBoostClicked();
	}	
	
	/// <summary>
	/// Target of the popup's did-nothing message; a dismissal leaves the screen as it was.
	/// </summary>
	public void OnDismissOORPopup() { }
	
	/// <summary>
	/// First step of the boost chain: both buttons are disabled so neither fires during the
	/// animation, the rewards are hidden, and BoostedText scales from 2 to 1 over 0.25 s after 0.05
	/// s before ShakeScreen runs by name.
	/// </summary>
	private void PurchaseBoost()
	{
		BoostButton.GetComponent<tk2dButton>().enabled = false;
		BattleButton.GetComponent<tk2dButton>().enabled = false;
		RewardsContainer.SetActive(false);
		
		Hashtable Args = new Hashtable();
		Args.Add("from", 2.0f);
		Args.Add("to", 1.0f);
		Args.Add("time", 0.25f);
		Args.Add("delay", 0.05f);
		Args.Add("onupdatetarget", this.gameObject);
		Args.Add("onupdate", "ScaleInBoostText");
		
		Args.Add("oncompletetarget", this.gameObject);
		Args.Add("oncomplete", "ShakeScreen");
		
		iTween.ValueTo(gameObject, Args);
	}
	
	public void ScaleInBoostText(float value)
	{
		BoostedText.transform.localScale = new Vector3(value, value, value);
		// Activated on each update, so the text appears with the tween's first scale value.
		BoostedText.SetActive(true);
	}
	
	/// <summary>
	/// Plays the boost sound and shakes all four cameras by up to 50 units on x and y for 0.35 s,
	/// then pulses DoubleBoostText from 1.55 to 1 over 0.2 s after 0.3 s, and calls
	/// TransitionToPurchase when done.
	/// </summary>
	public void ShakeScreen()
	{
		ServiceLocator.SoundManager.PlayClip("mega_battle_01");
		
		Hashtable Args = new Hashtable();
		Args.Add("x", 50.0f);
		Args.Add("y", 50.0f);
		Args.Add("time", 0.35f);
		iTween.ShakePosition(ServiceLocator.GameboardCamera.camera.gameObject, Args);
		iTween.ShakePosition(ServiceLocator.DialogCamera.camera.gameObject, Args);
		iTween.ShakePosition(ServiceLocator.Dialog2Camera.camera.gameObject, Args);
		iTween.ShakePosition(ServiceLocator.Dialog3Camera.camera.gameObject, Args);
		
		Hashtable Args2 = new Hashtable();
		Args2.Add("from", 1.55f);
		Args2.Add("to", 1.0f);
		Args2.Add("time", 0.2f);
		Args2.Add("delay", 0.3f);
		Args2.Add("onupdatetarget", this.gameObject);
		Args2.Add("onupdate", "PulseDoubleBoostText");
		
		Args2.Add("oncompletetarget", this.gameObject);
		Args2.Add("oncomplete", "TransitionToPurchase");
		
		iTween.ValueTo(gameObject, Args2);
	}
	
	public void PulseDoubleBoostText(float value)
	{
		foreach(GameObject g in DoubleBoostText)
		{
			g.transform.localScale = new Vector3(value, value, value);
			g.SetActive(true);
		}
	}
	
	public void TransitionToPurchase()
	{
		// Waits 0.35 s more after the pulse before the purchase and the fight start.
		this.SetTimeout(0.35f, DoPurchaseBoost);	
	}
	
	
	/// <summary>
	/// Last step: queues the boost transaction and deducts megaBattleCost tokens from the local
	/// balance straight away. The stat name carries the win streak, for example
	/// Event.PVP.MegaUse.3. The battle scene is boosted before OnBattleClicked starts the fight.
	/// </summary>
	private void DoPurchaseBoost()
	{
		PvPEventBoostTransaction pvpEventBoost = new PvPEventBoostTransaction();
		pvpEventBoost.queue();
		GameState.Player.GrantResource("e_resource_mega_battle_token", -1 * ServiceLocator.GameTuningManager.megaBattleCost);
		
		double streakCount = GameState.Player.GetCounterValue("eventPvpWinStreak");
		ServiceLocator.Stats.Count("Event.PVP.MegaUse." + streakCount.ToString());
		
		Controller.PvPEventBoost();
		BoostButton.SetActive(false);
		BoostedText.SetActive(true);
		
		OnBattleClicked();
	}
	
}
