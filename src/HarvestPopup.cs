/*
 * Shows the state of one harvester (production rate, capacity, time until full, fill level) and
 * lets the player collect it, or switches to a reclaim view when the harvest entity's mission
 * requirements say harvesting is possible but not yet allowed. Open builds the popup from the
 * resource cache and registers it with the popup service. InitWithHarvester must follow: it stores
 * the harvester, receiver and message, then schedules SetupView to run every second. SetupView
 * either refreshes the harvest view or stops its own repetition and hands over to SetupAttackView,
 * which rewires the action button to onReclaimClicked. Collect, exit and reclaim end in Close, and
 * CleanUp notifies the receiver before destroying the popup.
 */
using System;
using System.Collections;
using UnityEngine;
using Hashtable = Hash;

public class HarvestPopup : PopupBehavior
{
	public GameObject HarvestContainer;
	public GameObject AttackContainer;
	public GameObject ActionButton;
	public tk2dTextMesh AttackLabel;
	public GameObject TitleText;
	public GameObject Background;
	public GameObject HarvestFullInText;
	public GameObject HarvestRateText;
	public GameObject HarvestProdRateRoot;
	public GameObject HarvestMaxText;
	public GameObject VipBonusHarvestProdRateRoot;
	public GameObject VipBonusHarvestRateText;
	public GameObject[] VipIcons;
	public GameObject TotalHarvestableText;
	public GameObject ResourceIcon;
	public GameObject CollectText;
	public GameObject FillBar;
	public GameObject FillPercent;
	protected HarvestComponent Harvester;
	protected GameObject Receiver;
	/// <summary>
	/// Null until the first refresh. It limits the NPC sprite and flavor text to one change per
	/// 5*Util.SECONDS_PER_MINUTE seconds of Time.time, even though SetupView runs every second.
	/// </summary>
	protected float? LastMessageUpdate;
	public GameObject GoldMineNPC;
	public GameObject EmberBaronNPC;
	public GameObject HarvestNPC;
	public GameObject BackgroundHeader;
	public GameObject DescriptionText;
	/// <summary>
	/// Sent to Receiver by onReclaimClicked. SetupAttackView replaces the value given to
	/// InitWithHarvester with "OnMineReclaimClicked".
	/// </summary>
	protected string Message;
	/// <summary>
	/// Passed as the argument of checkForAnimatedHarvestButton when CleanUp notifies Receiver.
	/// </summary>
	public GameObject callbackGO;
	/// <summary>
	/// Used in stat keys and looked up as an entity template in SetupAttackView, which needs a
	/// MapComponent on that template.
	/// </summary>
	public string dungeonName;
	public GameObject FlavorText;
	public GameObject RecommendedLevelText;
	public GameObject IconGameObject;
	public GameObject DifficultyBar;

	public static HarvestPopup Open()
	{
		GameObject go = ServiceLocator.ResourceCache.Create("HarvestPopup");

		HarvestPopup result = go.GetComponent<HarvestPopup>();
		ServiceLocator.Popups.OpenPopup(result);

		return result;
	}

	void Start()
	{
		GameLog.info("Start called...");
	}

	public override void HandleEscapeIntent() 
	{
		this.OnExitClicked();
	}

	public void InitWithHarvester(HarvestComponent harvester, GameObject receiver, string message)
	{
		Receiver = receiver;
		this.Message = message;
		this.Harvester = harvester;
		// A delay of 0 and a period of 1 start the refresh at once and repeat it every second
		// until CancelInvoke in SetupView or destruction of the popup.
		InvokeRepeating("SetupView", 0, 1);
	}

	public void SetupView()
	{

		int seconds = this.Harvester.secondsSinceLastHarvest();
		int minutes = this.Harvester.minutesSinceLastHarvest();
        // Less than one whole minute since the last harvest tints the collect text red, and
        // otherwise white.
        if (minutes < 1)
        {
            DisableCollectButton();
        }
        else
        {
            EnableCollectButton();
        }

		// The chosen NPC's name is the prefix for every sprite and text key built below and in
		// SetupAttackView, e.g. name + "_headerBG".
		if (this.Harvester.ResourceName == "e_resource_ember")
		{
			HarvestNPC = EmberBaronNPC;
			FillBar.GetComponent<tk2dClippedSprite>().SetSprite("EmberTube");
			GoldMineNPC.SetActive(false);
		}
		else
		{
			HarvestNPC = GoldMineNPC;
			FillBar.GetComponent<tk2dClippedSprite>().SetSprite("CoinTube");
			EmberBaronNPC.SetActive(false);
			ResourceIcon.GetComponent<tk2dSprite>().SetSprite("Icon_Coin");
		}

		BackgroundHeader.GetComponent<tk2dSprite>().SetSprite(HarvestNPC.name + "_headerBG");
		TitleText.GetComponent<tk2dTextMesh>().text = HB.Loc(HarvestNPC.name+"_title");
		TitleText.GetComponent<tk2dTextMesh>().Commit();

		if(!String.IsNullOrEmpty(this.Harvester.HarvestEntity))
		{
			var entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Harvester.HarvestEntity);
			if(entityTemplate.HasComponent<MissionComponent>()) 
			{
				var missionRequirements = entityTemplate.GetComponent<MissionComponent>().Requirements;
				var canHarvest = missionRequirements.CheckPossible("Harvest").Success;
				var harvestAllowed = missionRequirements.Check("Harvest").Success;

				// Possible but not yet allowed is treated as a captured mine. The repeat is
				// cancelled so the next tick does not redraw the harvest view over the attack
				// view.
				if(canHarvest && !harvestAllowed)
				{
					CancelInvoke("SetupView");
					SetupAttackView();
					return;
				}
			}
		}

		float nowTime = Time.time;
		// Always passes on the first call because LastMessageUpdate is null.
		if (!LastMessageUpdate.HasValue || (nowTime - LastMessageUpdate.Value > 5*Util.SECONDS_PER_MINUTE))
		{
			LastMessageUpdate = nowTime;

			if (minutes < 10)
			{
				HarvestNPC.GetComponent<tk2dSprite>().SetSprite(HarvestNPC.name + "_empty");
				DescriptionText.GetComponent<tk2dTextMesh>().text = HB.Loc(HarvestNPC.name+"_flavor_text_empty");
				DescriptionText.GetComponent<tk2dTextMesh>().Commit();
			}
			else
			{
				HarvestNPC.GetComponent<tk2dSprite>().SetSprite(HarvestNPC.name + "_full");
				// Random.Range with int bounds excludes the upper bound, so the keys run from
				// _flavor_text_1 to _flavor_text_9.
				DescriptionText.GetComponent<tk2dTextMesh>().text = HB.Loc(HarvestNPC.name + "_flavor_text_" + UnityEngine.Random.Range(1,10));
				DescriptionText.GetComponent<tk2dTextMesh>().Commit();
			}
		}

		// Unlike the throttled text above, this runs on every tick and overrides the description
		// text and its color. VipIcons needs an entry at every index GetCurrentLevel can return.
		if (ServiceLocator.VipManager.IsVipActive () && ServiceLocator.VipManager.GetValueForField("emberTimer") > 0)
		{
			DescriptionText.GetComponent<tk2dTextMesh>().text =  HB.Loc("vip_phasmer_alt_text");
			DescriptionText.GetComponent<tk2dTextMesh>().color = new Color(96/255f, 155/255f, 19/255f);
			DescriptionText.GetComponent<tk2dTextMesh>().Commit();
			HarvestProdRateRoot.SetActive(false);
			VipBonusHarvestProdRateRoot.SetActive(true);
			VipBonusHarvestRateText.GetComponent<tk2dTextMesh>().text = HB.LocWithParams("harvest_per_min", Hash.Create("0", Harvester.GetProductionRate().ToString()));
			VipBonusHarvestRateText.GetComponent<tk2dTextMesh>().Commit();
			VipIcons[ServiceLocator.VipManager.GetCurrentLevel()].SetActive(true);
		}
		else
		{

			HarvestProdRateRoot.SetActive(true);
			VipBonusHarvestProdRateRoot.SetActive(false);
			var hrtmesh = HarvestRateText.GetComponent<tk2dTextMesh>();
			hrtmesh.text = HB.LocWithParams("harvest_per_min", Hash.Create("0", Harvester.GetProductionRate().ToString()));
			hrtmesh.Commit();
		}

		var hmtmesh = HarvestMaxText.GetComponent<tk2dTextMesh>();
		hmtmesh.text = HB.LocWithParams(Harvester.ResourceName+"_amountPlural", "Resources", Hash.Create("amount", Harvester.ProductionCapacity.ToString()));
		hmtmesh.Commit();

		var hfitmesh = HarvestFullInText.GetComponent<tk2dTextMesh>();
		var untilFull = Harvester.secondsUntilFull();
		// A result of 0 seconds shows the harvest_now text instead of a formatted time.
		hfitmesh.text = untilFull == 0 ? HB.Loc("harvest_now") : Util.FormatTime(untilFull);
		hfitmesh.Commit();

		double resources = this.Harvester.numberOfHarvestableResources();
		var ttmesh = TotalHarvestableText.GetComponent<tk2dTextMesh>();
		ttmesh.text = resources.ToString();
		ttmesh.Commit();

		double producedPercent = this.Harvester.GetPercentFull();
		
		// The clip width is in normalized units, so GetPercentFull is used as a 0–1 fraction. For
		// example, 0.4 shows 40% of the tube.
		FillBar.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0f, 0f, (float)producedPercent, 1f);
		
		var fptmesh = FillPercent.GetComponent<tk2dTextMesh>();
		// Example: 0.4567 rounds to 0.457, and times 100 gives about 45.7. "G15" trims the
		// floating-point tail so the text reads 45.7.
		fptmesh.text = HB.LocWithParams("harvest_percent_full", Hash.Create("0", (Math.Round(producedPercent, 3) * 100).ToString("G15")));
		fptmesh.Commit();
	}

	public void SetupAttackView()
	{
		// Relies on SetupView having already set HarvestNPC, because the sprite names below are
		// built from it.
		ServiceLocator.Stats.Count("Mine."+dungeonName+".TapCaptured");
		AttackContainer.SetActive(true);
		HarvestContainer.SetActive(false);
		
		BackgroundHeader.GetComponent<tk2dSprite>().SetSprite(HarvestNPC.name + "_capturedBG");
		HarvestNPC.GetComponent<tk2dSprite>().SetSprite(HarvestNPC.name + "_attack");
		// Re-targets the same button, so a tap now calls onReclaimClicked rather than the collect
		// handler.
		ActionButton.GetComponent<tk2dButton>().messageName = "onReclaimClicked";
		Message = "OnMineReclaimClicked";

		DescriptionText.GetComponent<tk2dTextMesh>().text = HB.Loc(HarvestNPC.name + "_bandit_attack");
		DescriptionText.GetComponent<tk2dTextMesh>().Commit();

		FlavorText.GetComponent<tk2dTextMesh>().text = HB.Loc(HarvestNPC.name + "_bandit_attack_body");
		FlavorText.GetComponent<tk2dTextMesh>().Commit();

		var dungeonTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(dungeonName);

		var mapComponent = dungeonTemplate.GetComponent<MapComponent>();
		var commanderLevel = GameState.Deck.Commander.GetLevel();

		var minLevel = mapComponent.MinLevelRecommended;
 		var maxLevel = mapComponent.MaxLevelRecommended;

 		// A zero in either bound hides the recommended-level text and leaves the difficulty bar
 		// color unchanged.
 		if(minLevel == 0 || maxLevel == 0)
 		{
 			RecommendedLevelText.SetActive(false);
 		}
 		else{

			RecommendedLevelText.SetActive(true);
			// Example with minLevel 20 and maxLevel 25: level 14 is impossible, 17 is hard, 22 is
			// normal, 28 is easy and 31 is trivial.
			if (commanderLevel < (minLevel - 5))
			{
				DifficultyBar.GetComponent<tk2dSprite>().color = DungeonDetailsPopup.IMPOSSIBLE_COLOR;
			}
			else if (commanderLevel < minLevel)
			{
				DifficultyBar.GetComponent<tk2dSprite>().color =  DungeonDetailsPopup.HARD_COLOR;
			}
			else if (commanderLevel > (maxLevel + 5))
			{
				DifficultyBar.GetComponent<tk2dSprite>().color =  DungeonDetailsPopup.TRIVIAL_COLOR;
			}
			else if (commanderLevel > maxLevel)
			{
				DifficultyBar.GetComponent<tk2dSprite>().color = DungeonDetailsPopup.EASY_COLOR;
			}
			else
			{
				DifficultyBar.GetComponent<tk2dSprite>().color = DungeonDetailsPopup.NORMAL_COLOR;
			}


			// Equal bounds show one level, such as "20". Otherwise the text shows a range, such as
			// "20-25".
			if(minLevel == maxLevel)
			{
				RecommendedLevelText.GetComponent<tk2dTextMesh>().text = HB.LocWithParams("dungeon_recommended_level", Hash.Create("0", minLevel.ToString()));							
			}else
			{
				RecommendedLevelText.GetComponent<tk2dTextMesh>().text = HB.LocWithParams("dungeon_recommended_level", Hash.Create("0", minLevel + "-" + maxLevel));							
			}	
			RecommendedLevelText.GetComponent<tk2dTextMesh>().Commit();	
 		}

	}

	public string ToHumanTime(int seconds)
	{
		return Util.FormatTime(seconds) + " ago";
	}

	public void DisableCollectButton()
	{
		var collectTextMesh = CollectText.GetComponent<tk2dTextMesh>();
        collectTextMesh.color = new Color(1, 0, 0, 1f);
		collectTextMesh.Commit();
	}

    public void EnableCollectButton()
    {
        var collectTextMesh = CollectText.GetComponent<tk2dTextMesh>();
        collectTextMesh.color = new Color(1, 1, 1, 1f);
        collectTextMesh.Commit();
    }

	public override string PopupName 
	{
		get {return "HarvestPopup";}
	}

	/// <summary>
	/// Receiver is told to re-check its harvest button, passing callbackGO, before the popup's
	/// GameObject is destroyed.
	/// </summary>
	public override void CleanUp()
	{
		if (Receiver != null)
		{	
			Receiver.SendMessage("checkForAnimatedHarvestButton", callbackGO);
		}

		GameObject.DestroyObject(this.gameObject);
	}

    public void OnExitClicked()
	{
        Close();
	}

    /// <summary>
    /// Named as the close callback of the capacity-full prompt opened in OnCollectClicked, so
    /// dismissing that prompt also closes this popup.
    /// </summary>
    public void OKPopupClosed()
    {
        OnExitClicked();
    }

	public void OnCollectClicked()
	{
		
		GameLog.info("----------- BEGINNING HARVEST -------------");
		// A non-null result leads to the capacity-full prompt for ember or coin, and this popup
		// stays open until that prompt closes. A null result counts the harvest stat when
		// dungeonName is set, then closes.
		string harvestedResource = Harvester.HarvestResource();

		if (harvestedResource != null)
		{
            var resourceTypeToUpgrade = Harvester.ResourceName == "e_resource_ember" ? "ember" : "coin";
            var harvestFullPopup =
                OKPopupBehavior.Open(
                HB.Loc("e_upgrade_" + resourceTypeToUpgrade + "_capacity_full_prompt_title", "General"),
                HB.Loc("e_upgrade_" + resourceTypeToUpgrade + "_capacity_full_prompt_body", "General"),
                this.gameObject,
                "OKPopupClosed");
		}
		else
		{
			if(!string.IsNullOrEmpty(dungeonName))
		    {
				ServiceLocator.Stats.Count("Mine."+dungeonName+".TapHarvest");
			}
			this.OnExitClicked ();
		}
	}

	public void onReclaimClicked()
	{
		// The stat is counted and the popup closed even when there is no Receiver to notify.
		if (Receiver != null)
		{
			Receiver.SendMessage(Message, Harvester.HarvestEntity);
		}
		ServiceLocator.Stats.Count("Mine."+dungeonName+".TapFight");
		Close();
	}
}
