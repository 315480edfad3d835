/*
 * Fills one row of a threshold reward list: the amount needed, the prize picture and name, a
 * currency icon, and a checkmark when the reward is earned. SetupForQuestRegion takes a renown
 * value and a reward template name, while Setup takes an event streak and a Grant. Both start the
 * shared Events-General bundle load, which adds the background and checkmark. The prize is shown
 * either as a fetched icon asset or as a card preview chiclet, and earned rows are drawn at
 * ALPHA_LEVEL alpha. Setup also loads the event's own bundle for the currency icon and any prize
 * asset kept there.
 */
using System;
using UnityEngine;

public class ThresholdRewardItem : MonoBehaviour 
{

	public GameObject Background;
	public GameObject PrizeIcon;
	public GameObject ThresholdNumber;
	public GameObject ThresholdCurrencyIcon;
	public GameObject PrizeName;
	public GameObject EarnedCheckmark;
    public int MyLayer = GameConstants.DIALOG_2_LAYER;
	private string EventEntityId;
	/// <summary>
	/// Alpha given to an earned row's sprites and texts; their RGB is kept.
	/// </summary>
	private float ALPHA_LEVEL = 0.5f;
	private bool HaveIEarned = false;
	/// <summary>
	/// Asset name inside the event's bundle. Setup sets it when the prize icon lives there and
	/// onPromoBundleLoaded reads it later; it stays null otherwise.
	/// </summary>
	private string bundledAssetName;

    protected string RegionName;
    protected int Renown;
    protected int Quantity;

    public void SetupForQuestRegion(string regionName, int renown, string rewardEt, int quantity, bool earned)
    {
        Renown = renown;
        RegionName = regionName;
        HaveIEarned = earned;
        Quantity = quantity;

        // Must be set before the bundle load below, because onBundleLoaded reads MyLayer.
        MyLayer = GameConstants.DIALOG_3_LAYER;

        CompositeBundle bundle = new CompositeBundle { bundleName = "Events-General" };
        bundle.Load(onBundleLoaded);

        GameObject regionTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(RegionName);
        GameObject EntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(rewardEt);

        // A missing reward template ends setup here, after the bundle load has started. The
        // background and checkmark still appear, while the prize, number and name stay as the
        // prefab had them.
        if (EntityTemplate == null)
        {
            return;
        }

        string prizeIconLocation = EntityTemplate.GetComponent<IconComponent>().Default;
        string prizeName = HB.Loc("entity_" + rewardEt + "_MarketName", "MarketItems");

        // Templates without a LevelUpComponent show their icon. Those with one are shown as a card
        // chiclet, and their name comes from the rewardEt key with "Cards".
        if (EntityTemplate.GetComponent<LevelUpComponent>() == null)
        {
            prizeIconLocation = EntityTemplate.GetComponent<IconComponent>().Default;
            ServiceLocator.ResourceCache.FetchIconComponentAsset(prizeIconLocation, PrizeIcon, prefab =>
            {
                PrizeIcon.AddChild(prefab);
                // The prize sits at z -10 within PrizeIcon at three-quarter scale; the chiclet
                // branch uses the same placement.
                prefab.gameObject.transform.localPosition = new Vector3(0, 0, -10);
                prefab.gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
                if (HaveIEarned)
                {
                    SetObjectTransparent(prefab);
                }
            });
        }
        else
        {
            const bool showStats = false;
            GameObject prizeGO = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
            prizeGO.GetComponent<CardPreviewChiclet>().ShowStats = showStats;
            // A positive player history value for the id plus "_owned" marks the chiclet as owned
            // before.
            if (GameState.Player.GetPlayerHistoryValue(rewardEt + "_owned") > 0)
            {
                prizeGO.GetComponent<CardPreviewChiclet>().HasOwnedBefore = true;
            }
            prizeGO.GetComponent<CardPreviewChiclet>().LoadChiclet(rewardEt, () =>
            {
                if (HaveIEarned)
                {
                    SetObjectTransparent(prizeGO.GetComponent<CardPreviewChiclet>().Chiclet);
                    SetObjectTransparent(prizeGO.GetComponent<CardPreviewChiclet>().RarityRim);
                }

                PrizeIcon.AddChild(prizeGO);
                prizeGO.gameObject.transform.localPosition = new Vector3(0, 0, -10);
                prizeGO.gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
            });

            // The layer is set right away from this row's object, before the chiclet finishes
            // loading and is parented.
            prizeGO.SetLayerRecursively(gameObject.layer);
            prizeName = HB.Loc(rewardEt, "Cards");
        }

        // The "n0" format adds group separators and no decimals; for example, 12500 shows as
        // 12,500 under a culture that groups with commas.
        ThresholdNumber.GetComponent<tk2dTextMesh>().text = renown.ToString("n0");
        ThresholdNumber.GetComponent<tk2dTextMesh>().Commit();
        // Only quantities above 1 get a suffix; for example, 3 appends " x3".
        if (Quantity > 1)
        {
            prizeName += " x" + Quantity.ToString();
        }
        PrizeName.GetComponent<tk2dTextMesh>().text = prizeName;
        PrizeName.GetComponent<tk2dTextMesh>().Commit();

        if (HaveIEarned)
        {
            SetTextTransparent(PrizeName);
            SetTextTransparent(ThresholdNumber);
        }
    }



	public void Setup(int streakNum , Grant Reward, string EventName, bool earned){
		EventEntityId = EventName;
		HaveIEarned = earned;
		CompositeBundle bundle = new CompositeBundle{bundleName="Events-General"};
		bundle.Load(onBundleLoaded);
		GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(EventEntityId);
		GameObject EntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Reward.GetEntityTemplateId());
		string prizeIconLocation = EntityTemplate.GetComponent<IconComponent>().Default;
		string prizeName = HB.Loc("entity_" + EntityTemplate.GetLocId() +  "_MarketName" , "MarketItems");


		// These four grant types show an icon and CardGrant shows a chiclet. Any other type gets
		// no prize picture but still sets the number and name.
		if(Reward.GrantType == "ResourceGrant" || Reward.GrantType == "LootTableGrant" || Reward.GrantType == "EventPackCurrencyGrant" || Reward.GrantType == "EventEntryKeyGrant"){

			// The Large icon is preferred when it is not empty.
			prizeIconLocation = (string.IsNullOrEmpty(EntityTemplate.GetComponent<IconComponent>().Large)) ? EntityTemplate.GetComponent<IconComponent>().Default : EntityTemplate.GetComponent<IconComponent>().Large;
			// An icon written as bundle, colon, asset whose bundle part equals the event's
			// BundleName is not fetched now. Its asset part goes into bundledAssetName and is
			// created once the event bundle loads; with BundleName "B", "B:prize" stores "prize".
			if(prizeIconLocation.Contains(GameConstants.COLON) && prizeIconLocation.Split(GameConstants.COLON_CHAR)[0]==eventTemplate.GetComponent<EventsComponent>().BundleName){
				string[] iconLocationArray = prizeIconLocation.Split(GameConstants.COLON_CHAR);
				bundledAssetName = iconLocationArray[1];
			}
			else{
				ServiceLocator.ResourceCache.FetchIconComponentAsset(prizeIconLocation, PrizeIcon, prefab =>
				                                                                           {
							PrizeIcon.AddChild(prefab);
							prefab.gameObject.transform.localPosition = new Vector3(0, 0, -10);
							prefab.gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
							if(HaveIEarned){
								SetObjectTransparent(prefab);
							}
					
					});
			}
		}
		
		if(Reward.GrantType == "CardGrant"){

			const bool showStats = false;
			string cardName = Reward.EntityTemplateId;

			GameObject prizeGO = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
			prizeGO.GetComponent<CardPreviewChiclet>().ShowStats = showStats;
			if(GameState.Player.GetPlayerHistoryValue(cardName + "_owned") > 0)
			{
				prizeGO.GetComponent<CardPreviewChiclet>().HasOwnedBefore = true;
			}
			prizeGO.GetComponent<CardPreviewChiclet>().LoadChiclet(cardName, () =>
			                                                       {
				if(HaveIEarned)
				{
					SetObjectTransparent( prizeGO.GetComponent<CardPreviewChiclet>().Chiclet);
					SetObjectTransparent(prizeGO.GetComponent<CardPreviewChiclet>().RarityRim);
				}
				
				PrizeIcon.AddChild(prizeGO);
				prizeGO.gameObject.transform.localPosition = new Vector3(0, 0, -10);
				prizeGO.gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
			});
			
			prizeGO.SetLayerRecursively(gameObject.layer);
			prizeName = HB.Loc(cardName, "Cards"); 
		}
		
		ThresholdNumber.GetComponent<tk2dTextMesh>().text = streakNum.ToString("n0");
		ThresholdNumber.GetComponent<tk2dTextMesh>().Commit();
		if(Reward.Quantity > 1)
				{
					prizeName += " x" + Reward.Quantity.ToString();
				}
				PrizeName.GetComponent<tk2dTextMesh>().text = prizeName;
				PrizeName.GetComponent<tk2dTextMesh>().Commit();
				
				if(HaveIEarned){
					SetTextTransparent(PrizeName);
					SetTextTransparent(ThresholdNumber);
				}

		// This load starts last, after bundledAssetName may have been set above, so
		// onPromoBundleLoaded can read it.
		CompositeBundle promoBundle = new CompositeBundle {bundleName = eventTemplate.GetComponent<EventsComponent>().BundleName};
		promoBundle.Load(onPromoBundleLoaded);
	}
	
	/// <summary>
	/// Runs when Events-General loads, for either setup path. It adds the background and moves it
	/// to MyLayer; for earned rows it also adds the checkmark and fades the background.
	/// </summary>
	public void onBundleLoaded(CompositeBundle bundle){

		//if a bundle gets loaded after this item is gone, eject it instead of using it
		if(this != null){
		GameObject bg = bundle.CreateObject("events_general_threshold_prize_background");
		Background.AddChild(bg);

		bg.transform.localPosition = Vector3.zero;
		// Moves the whole Background subtree to MyLayer, including the newly added bg.
		Background.SetLayerRecursively(MyLayer);
		
		
		

		if(HaveIEarned){
			GameObject checkMark = bundle.CreateObject("events_general_checkmark");
			EarnedCheckmark.AddChild(checkMark);
			checkMark.transform.localPosition = Vector3.zero;
				checkMark.SetLayerRecursively(MyLayer);
				SetObjectTransparent(bg);
			}
		}
else{
			bundle.Eject();
		}
	}


	void SetObjectTransparent(GameObject obj){
		// Keeps RGB and replaces alpha with ALPHA_LEVEL, so white becomes (1, 1, 1, 0.5).
		obj.GetComponent<tk2dSprite>().color = new Color(obj.GetComponent<tk2dSprite>().color.r, obj.GetComponent<tk2dSprite>().color.g, obj.GetComponent<tk2dSprite>().color.b, ALPHA_LEVEL);
	}
	void SetTextTransparent(GameObject obj){
		obj.GetComponent<tk2dTextMesh>().color = new Color(obj.GetComponent<tk2dTextMesh>().color.r, obj.GetComponent<tk2dTextMesh>().color.g, obj.GetComponent<tk2dTextMesh>().color.b, ALPHA_LEVEL);
		obj.GetComponent<tk2dTextMesh>().Commit();
	}

	public void onPromoBundleLoaded(CompositeBundle bundle){
		if(this != null){
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(EventEntityId);
		// Only the second colon-separated part of Leaderboard1Icon is used, as the asset name to
		// create from this bundle.
		string iconLocation = entityTemplate.GetComponent<EventsComponent>().Leaderboard1Icon.Split(GameConstants.COLON_CHAR)[1];
		GameObject thresholdCurrencyIcon = bundle.CreateObject(iconLocation);
		ThresholdCurrencyIcon.AddChild(thresholdCurrencyIcon);
		thresholdCurrencyIcon.transform.localPosition = Vector3.zero;
		thresholdCurrencyIcon.layer = ThresholdCurrencyIcon.layer;
		thresholdCurrencyIcon.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
		
		if(HaveIEarned){
			SetObjectTransparent(thresholdCurrencyIcon);
		}
		// A non-null bundledAssetName means Setup left the prize icon to this bundle.
		if(bundledAssetName != null){
			GameObject promoAsset = bundle.CreateObject(bundledAssetName);
			PrizeIcon.AddChild(promoAsset);
			promoAsset.transform.localPosition = new Vector3(0,0,-10);
			if(HaveIEarned){
				SetObjectTransparent(promoAsset);
			}
		}
		}
		else{
			bundle.Eject();
		}
	}

}
