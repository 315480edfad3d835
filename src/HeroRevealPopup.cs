/*
 * Plays the card-pack opening sequence, then shows the opened hero's details, event buffs and
 * buy-again controls. A static Open sets up the popup. Start either queues a pack-open or
 * collection-claim transaction, whose onPackTransactionDone records and sorts the cards, or shows
 * a card that was handed in. A single card goes from renderHero through character creation,
 * onActorPrefabCreated, startHeroIntro and a chain of iTween value tweens that ends in
 * titleTweenComplete. Several cards become a shuffled grid of chiclets that onAllChicletsLoaded
 * flips one after another and that open a hero view when clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class HeroRevealPopup : PopupBehavior
{
	/// <summary>
	/// Start parks the character description and the rarity header at this x, off to the left.
	/// startStatsTween slides the header to 0, and updateStatsTween moves the description to 0 in
	/// step with the stats panel.
	/// </summary>
	protected const float X_STARTING_OFFSET = -400f;
	/// <summary>
	/// The stats panel starts at 1620 and startStatsTween moves it to 420 over 0.25 s after a 2.5 s
	/// delay. setStatsUI(false) skips the slide and places it at 420 directly.
	/// </summary>
	protected const float X_STATS_STARTING_OFFSET = 1620f;
	protected const float X_STATS_FINAL_OFFSET = 420f;

	/// <summary>
	/// The letterboxes start 200 units out, top at +200 and bottom at -200, and
	/// updateLetterboxTween closes both to 0. startTitleTween also starts from this value.
	/// </summary>
	protected const float Y_STARTING_OFFSET = 200f;

	public GameObject TopLetterbox;
	public GameObject BottomLetterbox;
	public tk2dSprite Background;
	public GameObject BGOverlay;
	public GameObject RevealFlash;
	/// <summary>
	/// Every setStatsUI call deactivates this object. When the pack holds more than one card,
	/// showRevealAnimation replaces the reference with a newly created multi-card effect.
	/// </summary>
	public GameObject MultiReveal;
	public ParticleSystem CommonPackReveal;
	public ParticleSystem UncommonPackReveal;
	public ParticleSystem RarePackReveal;
	public GameObject BasicEventCardPackReveal;
	public GameObject PremiumEventCardPackReveal;
	public GameObject CharacterAnchor;
	public StatsUI statsUI;
	public AbilitiesUI abilitiesUI;
	public tk2dTextMesh CharacterName;
	public GameObject CharacterDescription;
	public SimpleIconPopup infoPopup;

	public tk2dButton BackButton;

	public tk2dButton HomeButton;

	public GameObject BuyMorePanel;
	public tk2dSprite CostCurrencyIcon;
	public tk2dSprite PremiumCurrencyIcon;
	public tk2dTextMesh CostText;
	public tk2dTextMesh InventoryText;
	public GameObject InventoryContainer;
	public GameObject SummonMore;
	public GameObject DiscountLabel;
	public GameObject OldPrice;
	/// <summary>
	/// Set by setBuyMoreUI only in its branch where the available amount is below the cost. When
	/// true, ShowOORPopup passes the pack's template id to the out-of-resource popup, so the
	/// discount can apply there.
	/// </summary>
	protected bool useDiscountRate;

	public GameObject TitleObject;
	public GameObject flavorText;
	public GameObject rarityHeader;
	public GameObject rarityText;

	public GameObject EventBuffRoot;
	public GameObject SigilRoot;
	public tk2dTextMesh SigilText;
	public GameObject StatsBoostRoot;
	public tk2dTextMesh StatsBoostText;
	public GameObject TimeBoostRoot;
	public tk2dTextMesh TimeBoostText;

	public GameObject ModifiersPanel;
	public List<GameObject> Modifiers;
	public List<GameObject> ModifierIcons;
	public List<tk2dTextMesh> ModifierLabels;

	public GameObject classText;
	public GameObject classIcon;
	public GameObject affinityText;
	public GameObject affinityIcon;
	public GameObject evolveText;
	public List<GameObject> ActiveStars;
	public List<GameObject> BackgroundStars;

	protected TK2DSkeletonController characterSkeletonController;
	protected AnimationComponent characterAnimationComponent;
	protected List<string> characterAnimations = new List<string>();

	public GameObject ChicletAnchor;
	public GameObject MultiNavContainer;
	public GameObject ArrowBack;
	public GameObject ArrowNext;
	/// <summary>
	/// CardEntities, CardChiclets and CardNavPips share indices, and CardAnimations is keyed by the
	/// same index. CardNavPips must hold at least as many entries as the pack has cards.
	/// </summary>
	// The opened cards and their chiclets are made at run time; the prefab holds none.
	[NonSerialized]
	public List<GameObject> CardEntities = new List<GameObject>();
	/// <summary>
	/// The hero currently shown. When it is set before Start, as the single-card Open overload
	/// does, no transaction runs. Otherwise onPackTransactionDone fills it, and navigation keeps it
	/// equal to CardEntities[CardEntityIndex].
	/// </summary>
	public GameObject CardEntity;
	/// <summary>
	/// Shared index into CardEntities, CardNavPips and CardAnimations. updateChicletNav wraps it
	/// into 0..Count-1.
	/// </summary>
	public int CardEntityIndex;
	/// <summary>
	/// Counts chiclet load callbacks plus one extra tick from renderHero's 2.5 s timeout.
	/// onAllChicletsLoaded fires when it reaches CardEntities.Count + 1, meaning every chiclet has
	/// loaded and the intro timing has elapsed, whichever comes last.
	/// </summary>
	protected int chicletsLoaded;
	[NonSerialized]
	public List<GameObject> CardChiclets = new List<GameObject>();
	public List<GameObject> CardNavPips = new List<GameObject>();
	public Dictionary<int, AnimationComponent> CardAnimations = new Dictionary<int, AnimationComponent>();

	public GameObject CardPackEntity;
	public ShopCardPackEntry parentPackEntry;
	/// <summary>
	/// Display rarity name of the hero shown, written into the rarity label by setStatsUI.
	/// </summary>
	protected string cardEntityRarity;
	/// <summary>
	/// Holds the rarity passed to Open at first, which is used in achievement and stats keys and to
	/// look up reveal bundles. setBuyMoreUI overwrites it with the pack's MarketFrame whenever a
	/// pack entity exists, so later code such as BuyCardPack sees that value.
	/// </summary>
	protected string cardPackRarity;
	
	/// <summary>
	/// Becomes true only in titleTweenComplete. Until then HandleEscapeIntent ignores escape, so
	/// the reveal cannot be cut short with it.
	/// </summary>
	protected bool m_LoadComplete = false;
	public GameObject ViewCollectionButton;
	/// <summary>
	/// Makes Start queue ClaimCardCollectionTransaction instead of OpenCardPackTransaction. It is
	/// cleared once a successful claim has been counted.
	/// </summary>
	protected bool IsCollectionClaim = false;

	/// <summary>
	/// Copied from setStatsUI's argument. True means the first reveal with slide-in tweens. False
	/// means the details are placed directly, as when navigating a multi-card pack, and
	/// CharTweenComplete then goes straight to titleTweenComplete.
	/// </summary>
	protected bool initialSetup = true;

	/// <summary>
	/// Loaded by BGBundleInit. setupEventBox builds the stats-boost icon from it and skips that
	/// icon when it is null.
	/// </summary>
	private CompositeBundle GeneralBundle;

	private string GeneralEventsBundleName = "Events-General";

	/// <summary>
	/// Bonus grants that come back with the pack transaction. RenderExtraGrants applies them and
	/// lists them in a reward popup.
	/// </summary>
	public List<Grant> ExtraGrants = new List<Grant>();

	/// <summary>
	/// Guards RenderExtraGrants. That method is reached from onAllChicletsLoaded and again from
	/// each titleTweenComplete, including every hero navigated to, so grants are applied at most
	/// once per popup.
	/// </summary>
	protected bool extraRewardsGranted = false;

	/// <summary>
	/// First active event whose script includes the shown hero, set by setupEventBox and read by
	/// onEventInfoClicked. When no event matches, it keeps whatever value it had before.
	/// </summary>
	protected EventsComponent m_RelevantEvent;

    /// <summary>
    /// Hides the result controls and parks the animated parts at their start offsets, so the later
    /// tweens have a known origin. With no preset CardEntity the cards come from a queued
    /// transaction, and everything after that happens in onPackTransactionDone.
    /// </summary>
    void Start()
	{
		BGBundleInit();
        abilitiesUI.gameObject.SetActive(false);
        flavorText.SetActive(false);
        TitleObject.SetActive(false);
        InventoryContainer.SetActive(false);
        BuyMorePanel.SetActive(false);
        HomeButton.gameObject.SetActive(false);
        BackButton.gameObject.SetActive(false);

		TopLetterbox.transform.setLocalY(Y_STARTING_OFFSET);
		BottomLetterbox.transform.setLocalY(-Y_STARTING_OFFSET);
		statsUI.transform.setLocalX(X_STATS_STARTING_OFFSET);
		CharacterDescription.transform.setLocalX(X_STARTING_OFFSET);
        rarityHeader.transform.setLocalX(X_STARTING_OFFSET);

		m_LoadComplete = false;
		
        // The dim overlay behind the chiclet grid is turned on only for packs of more than one
        // card. OnChicletClicked hides it again when a hero is opened.
        if (CardPackEntity != null && CardPackEntity.GetComponent<CardPackComponent>().Quantity > 1 && !IsCollectionClaim) {
			BGOverlay.SetActive(true);
        }

		if (CardEntity == null) {
            if (!IsCollectionClaim) {
                new OpenCardPackTransaction(CardPackEntity.GetEntityTemplateId()) {
                    SuccessCallback = onPackTransactionDone
                }.queue();
            } else {
                new ClaimCardCollectionTransaction(CardPackEntity.GetEntityTemplateId()) {
                    SuccessCallback = onPackTransactionDone
                }.queue();
            }
        } else {
			//This only fires if CardEntity is preset, which means someone else
			//opened the cards, not the card pack opening transaction
			GameState.Player.RecordCardOpened(CardEntity.GetEntityTemplateId());

			renderHero();
			setStatsUI();
			showRevealAnimation();
        }
	}

	/// <summary>
	/// Starts loading the general events bundle that setupEventBox uses for the stats-boost icon.
	/// The load callback below is empty.
	/// </summary>
	private void BGBundleInit()
	{		
		GeneralBundle = new CompositeBundle();
		GeneralBundle.bundleName = GeneralEventsBundleName;
		GeneralBundle.Load(BasicBundleLoadCallback);
	}

	public void BasicBundleLoadCallback(CompositeBundle bundle) {

	}

    /// <summary>
    /// Only an OpenCardPackTransaction with at least one card counts as success; anything else ends
    /// in the purchase-failure popup. On success each card is recorded, counted for achievements
    /// and stats, and added to the bench before the reveal starts.
    /// </summary>
    public void onPackTransactionDone(BaseTransaction transaction)
    {
		bool success = false;
		GameState.Player.setFlag("HasSeenLibraryCapacityNag", 0);

        if (transaction is OpenCardPackTransaction) {
            OpenCardPackTransaction pack = transaction as OpenCardPackTransaction;

            if (pack.cards.Count > 0) {
				success = true;

                for (int i = 0; i < pack.cards.Count; i++) {
					GameObject card = pack.cards[i];
					GameState.Player.RecordCardOpened(card.GetEntityTemplateId());
					// On this path setBuyMoreUI has not run yet, so cardPackRarity still holds the
					// value given to Open. The achievement key is OPEN_PACKTYPE plus its
					// lower-case form, and it is advanced once per card.
					ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.OPEN_PACKTYPE + cardPackRarity.ToLower(), 1, 0);
					ServiceLocator.Stats.Count("Heroes."+cardPackRarity+"Pack", card.GetEntityTemplateId(), card.GetComponent<StatisticsComponent>().RarityAbbrevFull);

                    GameState.Deck.Bench.Add(card);
                    GameLog.debug("Card named: " + card.GetEntityTemplateId());
                    if (card.GetComponent<StatisticsComponent>().RarityAbbrev == "H") {
						ServiceLocator.Stats.Count("Commander.Grant", card.GetEntityTemplateId());
					}
				}

                // CardEntities becomes the same list object as pack.cards, so the in-place sort
                // reorders both. pack.cards[0] below is therefore the card with the lowest Rarity
                // value. onAllChicletsLoaded flips chiclets in this sorted order, while their grid
                // places are shuffled separately.
                CardEntities = pack.cards;
                CardEntities.Sort((cardA, cardB) => {
                    return cardA.GetComponent<StatisticsComponent>().Rarity.CompareTo(cardB.GetComponent<StatisticsComponent>().Rarity);
                });
                CardEntity = pack.cards[0];

				this.ExtraGrants = pack.grants;

				if (IsCollectionClaim) {
					// The _multi suffix is removed before the counter name is built, so an id
					// ending in _multi increments the counter named by its base id plus
					// _collection.
					string entityTemplateId = CardPackEntity.GetEntityTemplateId().Replace("_multi", string.Empty);
					GameState.Player.incrementCounter(entityTemplateId + "_collection");

					IsCollectionClaim = false;
					parentPackEntry.refreshPlayerInventory(true);
				}

				// If the pack's Visible requirement now fails, the parent popup's heroes page is
				// rebuilt.
				if (CardPackEntity != null && CardPackEntity.GetComponent<MarketComponent>() != null && CardPackEntity.GetComponent<MarketComponent>().Requirements.HasRequirements("Visible") && !CardPackEntity.GetComponent<MarketComponent>().Requirements.Check("Visible").Success) {
					if (CardPackEntity != null && parentPackEntry != null && parentPackEntry.ParentPopup != null) {
						parentPackEntry.ParentPopup.SetupHeroesPage();
					}
				}

				renderHero();
				showRevealAnimation();
            }
        }

		if (!success) {
			OKPopupBehavior.Open(HB.Loc("error_purchase_failure_title", "General"), HB.Loc("error_message_card_pack_fail", "General"), ServiceLocator.MainGame.gameObject, HB.Loc("button_label_restart"));
		}
    }

    public override void HandleEscapeIntent()
    {
        // m_LoadComplete is set only in titleTweenComplete, so escape does nothing while the
        // reveal is still playing.
        if (m_LoadComplete) {
            OnCloseButtonClicked();
        }
    }

	/// <summary>
	/// Fills every detail element from CardEntity. With initial true, the panels stay off screen
	/// for startStatsTween and startTitleTween to bring in. With false, they are placed at their
	/// final positions, the letterboxes are closed, and the event and modifier boxes are filled at
	/// once.
	/// </summary>
	protected void setStatsUI(bool initial=true)
	{
		initialSetup = initial;
		statsUI.EntityInstance = CardEntity;
		abilitiesUI.EntityInstance = CardEntity;

		statsUI.setup();
		statsUI.transform.setLocalX(initialSetup ? X_STATS_STARTING_OFFSET : X_STATS_FINAL_OFFSET);

		abilitiesUI.setup(false);
		
		List<AbilityInstanceConfiguration> abilities = CardEntity.GetComponent<ActionComponent>().GetAbilitiesFromScript();
        abilitiesUI.gameObject.SetActive(!initialSetup);

		StatisticsComponent statsComp = CardEntity.GetComponent<StatisticsComponent>();
					
		CharacterName.text = CardEntity.GetCardName();
		CharacterName.Commit(false);

        // Runs on every call, so navigating to an L, H or M hero in a multi-card pack vibrates
        // again.
        if (statsComp.RarityAbbrev == "L" || statsComp.RarityAbbrev == "H" || statsComp.RarityAbbrev == "M"){
			Handheld.Vibrate();
		}

        cardEntityRarity = statsComp.RarityName;
		string rarityNameInternal = statsComp.RarityNameInternal;
		// Rarities without a matching HeaderTag sprite fall back to the Common header.
		if (rarityHeader.GetComponent<tk2dSprite>().Collection.ContainsSprite("HeaderTag_" + rarityNameInternal)) {
            rarityHeader.GetComponent<tk2dSprite>().SetSprite("HeaderTag_" + rarityNameInternal);
        }
		else {
            rarityHeader.GetComponent<tk2dSprite>().SetSprite("HeaderTag_Common");
        }
        rarityText.GetComponent<tk2dTextMesh>().text = cardEntityRarity;
        rarityText.GetComponent<tk2dTextMesh>().Commit(false);

		// Flavor text is filled only for English. Other languages get an empty string, so text
		// from a previously shown hero is not left in the reused label.
		if (GameConstants.CurrentLanguage == LanguageCode.EN) {
            flavorText.GetComponent<tk2dTextMesh>().text = HB.Loc(CardEntity.GetEntityTemplateId(), "Card Descriptions").ApplyMacros();
        }
        else {
            flavorText.GetComponent<tk2dTextMesh>().text = String.Empty;
        }
        flavorText.GetComponent<tk2dTextMesh>().Commit(false);
        flavorText.SetActive(!initialSetup);

        // Commanders show their card name where other heroes show their class name. The class icon
        // still comes from ClassFriendlyName.
        if (statsComp.IsCommander) {
            classText.GetComponent<tk2dTextMesh>().text = CardEntity.GetCardName();
        }
        else {
            classText.GetComponent<tk2dTextMesh>().text = statsComp.ClassFriendlyName;
        }
        classText.GetComponent<tk2dTextMesh>().Commit(false);
        classIcon.SetActive(true);
        classIcon.GetComponent<tk2dSprite>().SetSprite("Chicklet_" + statsComp.ClassFriendlyName + "Icon");

        affinityText.GetComponent<tk2dTextMesh>().text = HB.Loc(statsComp.Affinity, "General");
        affinityText.GetComponent<tk2dTextMesh>().Commit(false);
        affinityIcon.SetActive(true);
        affinityIcon.GetComponent<tk2dSprite>().SetSprite("AffinityIcon_" + statsComp.Affinity);

        int curEvolve = statsComp.CurEvolve;
        int maxEvolve = statsComp.MaxEvolve;

        // Example: curEvolve 2 and maxEvolve 4 turn on active stars 0 and 1 and background stars 2
        // and 3, and hide every index from 4 up. BackgroundStars needs at least as many entries as
        // ActiveStars.
        for (int i = 0; i < ActiveStars.Count; i++) {
            ActiveStars[i].SetActive(i < curEvolve && i < maxEvolve);
            BackgroundStars[i].SetActive(i >= curEvolve && i < maxEvolve);

            // Small star rows are shifted: maxEvolve 1 gives (8, -7), maxEvolve 2 gives (0, -7),
            // and 3 or more gives (0, 0). Active stars sit one unit in front of the background
            // stars.
            var yOffset = maxEvolve < 3 ? -7 : 0;
            var xOffset = maxEvolve < 2 ? 8 : 0;
            ActiveStars[i].transform.localPosition = new Vector3(xOffset, yOffset, -1);
            BackgroundStars[i].transform.localPosition = new Vector3(xOffset, yOffset, 0);
        }

        if (curEvolve == maxEvolve) {
            evolveText.GetComponent<tk2dTextMesh>().text = HB.Loc("CardDetails_MaxEvolve", "General");
        }
        else {
            evolveText.GetComponent<tk2dTextMesh>().text = HB.LocWithParams("CardDetails_EvolveLevel", "General", Hash.Create(new object[] { "currentEvolve", curEvolve.ToString() }));
        }
        evolveText.GetComponent<tk2dTextMesh>().Commit(false);

        CharacterDescription.transform.setLocalX(initialSetup ? X_STARTING_OFFSET : 0);
        TitleObject.SetActive(!initial);

        rarityHeader.transform.setLocalX(initialSetup ? X_STARTING_OFFSET : 0);

		if (MultiReveal != null) {
			MultiReveal.SetActive(false);
		}

		// In the initial pass the buy-more panel is prepared but kept hidden, along with both
		// buttons. titleTweenComplete or onAllChicletsLoaded shows them later.
		if (initialSetup) {
            setBuyMoreUI();
            BuyMorePanel.SetActive(false);
            HomeButton.gameObject.SetActive(false);
            BackButton.gameObject.SetActive(false);
        }
		else {
			TopLetterbox.transform.setLocalY(0);
			BottomLetterbox.transform.setLocalY(0);

            // setupEventBox must run before setupModifiers, which shows modifiers only when the
            // event box ended up inactive.
            setupEventBox();
            setupModifiers();
        }
	}

	/// <summary>
	/// Applies each grant immediately, then opens the reward popup after one second. The delay is
	/// scheduled on the main game object, not on this popup.
	/// </summary>
	public void RenderExtraGrants() {
		if (extraRewardsGranted) {
			return;
		}

		extraRewardsGranted = true;

		List<Grant> usedExtraGrants = new List<Grant>();

		foreach(Grant grant in ExtraGrants) {
			usedExtraGrants.Add(grant);
			grant.DoGrant(null, "Unknown");
		}

		ServiceLocator.MainGame.SetTimeout(1f, () => {
			GenericRewardPopup.Open("Bonus Rewards", string.Empty, ExtraGrants);
		});
	}

	/// <summary>
	/// Fills the buy-again panel from the parent shop entry. The cost icon is a rune sprite when
	/// one exists for the pack, otherwise the currency's own icon. Inventory text and the discount
	/// box are also set here. Without a parent entry, only the view-collection button is set.
	/// </summary>
	public void setBuyMoreUI()
	{
		List<string> PackCollection = null;

        if (CardPackEntity != null) {
			// This overwrites the rarity given to Open with the pack's MarketFrame, so every later
			// use of cardPackRarity sees the market value.
			cardPackRarity = CardPackEntity.GetComponent<MarketComponent>().MarketFrame;
            PackCollection = CardPackEntity.GetComponent<CardPackComponent>().Collection;
        }

        // View Collection appears only for packs whose Collection list is non-empty.
        ViewCollectionButton.SetActive(PackCollection != null && PackCollection.Count > 0);

        if (parentPackEntry != null) {
            CostText.text = parentPackEntry.getCurrentCost();
            CostText.Commit(false);

			MarketComponent market = CardPackEntity.GetComponent<MarketComponent>();

            RequirementCollection costs = market.Costs;

            int inventory = (int)parentPackEntry.getNumAvailable();

            // The discount box starts hidden and is shown only in the discounted branch below.
            DiscountLabel.transform.parent.gameObject.SetActive(false);

			if (costs.HasRequirements("Purchase")) {
                string currencyId = costs.GetRequirementSetByName("Purchase").Requirements[0].CounterName;
                GameObject currencyTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(currencyId, false);
				// The cost compared here comes from ComputedCosts, while the shortage below is
				// worked out from the base Costs.
				int reqCost = Convert.ToInt32(market.ComputedCosts.GetRequirementSetByName("Purchase").Requirements[0].Value);
				// The icon is set up when the available amount covers the cost or the entry uses
				// the premium icon. So the short-of-cost branch inside can only be reached with
				// the premium icon.
				if (inventory >= reqCost || parentPackEntry.usePremiumCurrencyIcon) {

					string cardPackRune = market.RuneName;
					if (string.IsNullOrEmpty(cardPackRune)) {
						// Without a RuneName, a trailing 10 is stripped from the rarity, so Rare10
						// and Rare both give the rune sprite Store_Currency_RuneRare.
						cardPackRune = cardPackRarity.EndsWith("10") ? cardPackRarity.Substring(0, cardPackRarity.Length - 2) : cardPackRarity;
					}

					// If the cost icon's collection has no such rune sprite, the currency's
					// default icon is fetched. It is put in the old sprite's place, the old object
					// is destroyed, and CostCurrencyIcon then refers to the new sprite.
					if (CostCurrencyIcon.Collection.GetSpriteIdByName("Store_Currency_Rune" + cardPackRune) == -1) {
                        ServiceLocator.ResourceCache.FetchIconComponentAsset(currencyTemplate.GetComponent<IconComponent>().Default, CostCurrencyIcon.gameObject, (icon) => {
                            CostCurrencyIcon.transform.parent.gameObject.AddChild(icon);
                            icon.transform.localPosition = CostCurrencyIcon.transform.localPosition;
                            icon.layer = CostCurrencyIcon.gameObject.layer;
                            Destroy(CostCurrencyIcon.gameObject);
                            CostCurrencyIcon = icon.GetComponent<tk2dSprite>();
                        });
					}
					else {
						CostCurrencyIcon.SetSprite("Store_Currency_Rune"+cardPackRune);
					}

					if (inventory < reqCost) {
						ResourceComponent resource = currencyTemplate.GetComponent<ResourceComponent>();

						RequirementCollection DiscountRequirements = CardPackEntity.GetComponent<MarketComponent>().DiscountRequirements;

                        useDiscountRate = DiscountRequirements.HasRequirements("Visible") && DiscountRequirements.Check("Visible").Success;

						if (useDiscountRate) {
							DiscountLabel.transform.parent.gameObject.SetActive(true);

							// Example: a base cost of 10 with 4 available leaves a shortage of 6.
							// At a premium conversion rate of 25, 150 is shown, with any fraction
							// truncated by the int cast.
							double shortageAmount = costs.GetRequirementSetByName("Purchase").Requirements[0].Value - inventory;
							int discountedPrice = (int)(resource.getPremiumConversionRate() * shortageAmount);

							DiscountLabel.GetComponent<tk2dTextMesh>().text = HB.Loc("shop_card_discount_daily", "General");
                            DiscountLabel.GetComponent<tk2dTextMesh>().Commit(false);
                            
                            OldPrice.GetComponent<tk2dTextMesh>().text = "<red>"+discountedPrice.ToString("N0");
                            OldPrice.GetComponent<tk2dTextMesh>().Commit(false);

							// The Summon More label sits a little lower (32 instead of 44) when
							// the discount box is shown for a multi-card pack.
							SummonMore.transform.setLocalY(CardEntities.Count > 1 ? 32 : 44);
						}
					}
				}
			}

			// Exactly one of the two currency icons is shown, chosen by the entry's
			// usePremiumCurrencyIcon.
			CostCurrencyIcon.gameObject.SetActive(!parentPackEntry.usePremiumCurrencyIcon);
			PremiumCurrencyIcon.gameObject.SetActive(parentPackEntry.usePremiumCurrencyIcon);
			
			InventoryText.text = HB.LocWithParams("number_available", "General", Hash.Create(new object[] { "num",  inventory.ToString()}));
            InventoryText.Commit(false);

            // The inventory line is hidden when the available amount is 0.
            InventoryContainer.SetActive(!(inventory == 0));
        }
	}

    /// <summary>
    /// pvp, horde, resistance, guild and bounty events use the newer info popup, or the generic one
    /// for generic events. Every other event type uses EventPackInfoPopup. Nothing happens before
    /// setupEventBox has found an event.
    /// </summary>
    public void onEventInfoClicked() {
		if (m_RelevantEvent != null) {
			if (m_RelevantEvent.EventType == "pvp" || m_RelevantEvent.EventType == "horde" || m_RelevantEvent.EventType == "resistance" || m_RelevantEvent.EventType == "guild" || m_RelevantEvent.EventType == "bounty") {
				if (m_RelevantEvent.IsGeneric) {
					GenericEventPackInfoPopup.Open(m_RelevantEvent.GetEntityTemplateId());
				} else {
					EventPackInfoPopupv2.Open(m_RelevantEvent.GetEntityTemplateId());
				}
			} else {
				EventPackInfoPopup.Open(m_RelevantEvent.GetEntityTemplateId());
			}
		}
    }

    /// <summary>
    /// Scans the player's active events for the first whose script includes this hero and fills the
    /// buff box from it. Icons come from the event's promo bundle, except the stats-boost icon,
    /// which comes from GeneralBundle.
    /// </summary>
    protected void setupEventBox() {
        EventBuffRoot.SetActive(false);

        if (GameState.Player.HasActiveEvents) {
            List<String> eventList = GameState.Player.GetActiveEvents();
            foreach (String eventId in eventList) {
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventId, false);
                string templateId = CardEntity.GetEntityTemplateId();
                if (eventTemplate.GetComponent<EventsComponent>().IsHeroInEventScript(templateId)) {
					List<EventScriptMemberAbilityConfiguration> combatBuffs = eventTemplate.GetComponent<EventsComponent>().GetEventCombatBuffsForHero(templateId);
					List<Buff> staticBuffs = eventTemplate.GetComponent<EventsComponent>().GetEventStaticBuffsForHero(templateId);

                    CompositeBundle EventPromoBundle = GameState.CrossSceneState.EventPromoBundles[eventId];

					m_RelevantEvent = eventTemplate.GetComponent<EventsComponent>();

					if (EventPromoBundle != null) {
						if (combatBuffs != null) {
							foreach (EventScriptMemberAbilityConfiguration buff in combatBuffs) {
								// A TargetStat of All is shown as a stats boost, with the amount
								// followed by x, so an Amount of 2 reads 2x.
								if(buff.TargetStat == "All") {
									//Stats Boost
									if (GeneralBundle == null) { continue; }

									GameObject icon = GeneralBundle.CreateObject("events_general_attributes_icon", false);
									icon.transform.parent = StatsBoostRoot.transform;
									icon.transform.localPosition = Vector3.zero;
									icon.SetLayerRecursively(StatsBoostRoot.layer);

									StatsBoostText.text = string.Concat(buff.Amount.ToString(), "x");
									StatsBoostText.Commit(false);

									StatsBoostText.gameObject.SetActive(true);
								} else if (buff.TargetStat == "EventResourceMultiplier") {
									//Sigils
									GameObject icon = EventPromoBundle.CreateObject(m_RelevantEvent.Leaderboard1Icon.Split(':')[1], false);
									// The sigil icon is named by the second colon-separated part
									// of the event's Leaderboard1Icon, so a:b gives b. It is shown
									// at three-quarter scale.
									icon.transform.parent = SigilRoot.transform;
									icon.transform.localPosition = Vector3.zero;
									icon.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
									icon.SetLayerRecursively(SigilRoot.layer);


									SigilText.text = string.Concat(buff.Amount.ToString(), "x");
									SigilText.Commit(false);

									SigilText.gameObject.SetActive(true);
								} else if (buff.TargetStat == "EventCommanderLevel") {
									//Commander Levels
									GameObject icon = EventPromoBundle.CreateObject("icon_commander_buff", false);
									icon.transform.parent = TimeBoostRoot.transform;
									icon.transform.localPosition = Vector3.zero;
									icon.SetLayerRecursively(TimeBoostRoot.layer);
									// Two lines are allowed because the commander text includes
									// the player's current commander level, read from the live
									// deck.
									TimeBoostText.maxLines = 2;

									int livePlayerCommanderLevel = GameState.Deck.Commander.GetComponent<LevelUpComponent>().CurrentLevel;

									TimeBoostText.text = HB.LocWithParams("e_events_pvp_flash_commander_buff", "Events", Hash.Create(new object[]{"commanderLevel", livePlayerCommanderLevel.ToString()}));
									TimeBoostText.Commit(false);

									TimeBoostText.gameObject.SetActive(true);
								}
							}
						}
						if (staticBuffs != null) {
							foreach (Buff buff in staticBuffs) {
								// Only EventTime static buffs are shown. They share TimeBoostRoot
								// and its text with the commander-level buff, so whichever is
								// written last is the one displayed.
								if (buff.TargetStat == "EventTime") {
									//Event Time
									GameObject icon =EventPromoBundle.CreateObject("Info_TimerIcon_L", false);
									icon.transform.parent = TimeBoostRoot.transform;
									icon.transform.localPosition = Vector3.zero;
									icon.SetLayerRecursively(TimeBoostRoot.layer);

									// Example: an Amount of 15 shows +15s.
									TimeBoostText.text = "+" + buff.Amount.ToString() + "s";
									TimeBoostText.Commit(false);

									TimeBoostText.gameObject.SetActive(true);
								}
							}
						}
						// The box is shown whenever the event has a promo bundle, even if none of
						// its buffs matched a handled TargetStat.
						EventBuffRoot.SetActive(true);
					}

                    // Stops after the first event that lists this hero; any later matching events
                    // are not shown.
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The modifier panel and the event box are not shown together. Modifiers appear only when
    /// setupEventBox left the event box inactive and the hero has at least one modifier.
    /// </summary>
    protected void setupModifiers() {
        ModifiersPanel.SetActive(false);

        if (!EventBuffRoot.activeSelf) {
            StatisticsComponent statComp = CardEntity.GetComponent<StatisticsComponent>();
            if (statComp.Modifiers.Count > 0) {
                ModifiersPanel.SetActive(true);

                // Slots beyond the hero's modifier count are hidden, and modifiers beyond the slot
                // count are not shown. ModifierLabels needs at least as many entries as Modifiers.
                for (int i = 0; i < Modifiers.Count; i++) {
                    if (i < statComp.Modifiers.Count) {
                        Modifiers[i].SetActive(true);

                        ModifierLabels[i].text = HB.Loc(statComp.Modifiers[i], "General");
                        ModifierLabels[i].Commit(false);
                    }
                    else {
                        Modifiers[i].SetActive(false);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Picks one reveal effect. First choice is a bundle animation named after cardPackRarity from
	/// the parent popup. Next is the multi-card effect for packs of several cards. Otherwise an
	/// event or bounty object, or a rarity particle system chosen by RuneName or cardPackRarity.
	/// </summary>
	protected void showRevealAnimation()
	{
        ServiceLocator.SoundManager.AddBackgroundMusic("UI_card_pack_open_anim_01", false, 0.25f);
		//If we have this reveal animation and this bundle was successfully loaded, show it
		if (parentPackEntry != null && parentPackEntry.ParentPopup.Bundles != null && parentPackEntry.ParentPopup.Bundles.ContainsKey(cardPackRarity)) {
			CompositeBundle RevealBundle = parentPackEntry.ParentPopup.Bundles[cardPackRarity];
			string revealObjectName = cardPackRarity+"RevealAnimation";
			if (RevealBundle.HasObject(revealObjectName)) {
				GameObject revealObject = RevealBundle.CreateObject(revealObjectName, false);
				revealObject.SetLayerRecursively(CharacterAnchor.layer);
				CharacterAnchor.AddChild(revealObject);
				revealObject.transform.localPosition = new Vector3(0, 140, -150);

				return;
			}
		}

		if (CardEntities.Count > 1) {
			MultiReveal = ServiceLocator.ResourceCache.Create("Fx/UI-Anims/Elite10XCardReveal");
			MultiReveal.transform.parent = base.gameObject.transform;
			MultiReveal.transform.localPosition = new Vector3(0, 400, -1000);

			ServiceLocator.SoundManager.AddBackgroundMusic("multi_card_pack_open_bed_stinger_01", false);
		}
		else {
			ParticleSystem rarityReveal = null;

            string rarity = string.Empty;
            if (CardPackEntity != null) {
                rarity = CardPackEntity.GetComponent<MarketComponent>().RuneName;
            }
            // RuneName takes precedence, and cardPackRarity is used only when the pack has none or
            // there is no pack.
            if (string.IsNullOrEmpty(rarity)) {
                rarity = cardPackRarity;
            }
			// Standard event and bounty packs use BasicEventCardPackReveal, premium ones
			// PremiumEventCardPackReveal. These are existing objects moved under CharacterAnchor,
			// not new ones.
			if (rarity == "BountyStandard" || rarity == "BountyPremium" || rarity == "EventStandard" || rarity == "EventPremium") {
				GameObject cardRevealToUse = null;
				if (rarity == "BountyStandard" || rarity == "EventStandard") {
					cardRevealToUse = BasicEventCardPackReveal;
				}
				if (rarity == "BountyPremium" || rarity == "EventPremium") {
					cardRevealToUse = PremiumEventCardPackReveal;
				}

                cardRevealToUse.SetActive(true);
                cardRevealToUse.SetLayerRecursively(CharacterAnchor.layer);
                CharacterAnchor.AddChild(cardRevealToUse);
                cardRevealToUse.transform.localPosition = new Vector3(0, 140, -150);

				return;
			}

            // A rarity that begins with Single is reduced to its base, so SingleUncommon picks the
            // Uncommon particles.
            if (rarity.IndexOf("Single") == 0) {
                rarity = rarity.Replace("Single", string.Empty);
            }

			switch (rarity) {
			case "Common":
				rarityReveal = CommonPackReveal;
				break;
			case "Uncommon":
				rarityReveal = UncommonPackReveal;
				break;
			case "Rare":
				rarityReveal = RarePackReveal;
				break;
			case "BountyStandard":
				rarityReveal = RarePackReveal;
				break;
			case "BountyPremium":
				rarityReveal = RarePackReveal;
				break;
            // Unrecognised rarities log a warning and use the Rare particles.
            default:
                GameLog.warn("Unknown rarity: " + rarity);
                rarityReveal = RarePackReveal;
                break;
			}

			rarityReveal.GetComponent<RevealAnimationComponent>().Setup(rarity);
			rarityReveal.gameObject.SetActive(true);
			rarityReveal.Play();
		}
	}
	
	/// <summary>
	/// For several cards, creates one chiclet per card and schedules the camera shake, the flash,
	/// and the shuffled fly-out into a grid. onAllChicletsLoaded then flips them. For one card,
	/// lays out the details and starts creating the hero character, whose callback continues the
	/// reveal.
	/// </summary>
	protected void renderHero() {
		if (CardEntities.Count > 1) {
			ChicletAnchor.SetActive(true);
			
            for (int i = 0; i < CardEntities.Count; i++) {
                GameObject card = CardEntities[i];

				GameObject newChiclet = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
				newChiclet.GetComponent<CardPreviewChiclet>().BlackMask.SetActive(true);
				newChiclet.GetComponent<CardPreviewChiclet>().LoadChiclet(card.GetEntityTemplateId(), delegate() {
					chicletsLoaded++;
					// The target is Count + 1 because the 2.5 s timeout below adds one more tick.
					// Flipping therefore waits for both every chiclet load and that timeout.
					if (chicletsLoaded == CardEntities.Count + 1) {
						onAllChicletsLoaded();
					}
				});
				newChiclet.SetLayerRecursively(gameObject.layer);
				newChiclet.transform.parent = ChicletAnchor.transform;
				newChiclet.transform.localPosition = -10f * Vector3.forward;
				newChiclet.layer = ChicletAnchor.layer;
				CardChiclets.Add(newChiclet);

				// CardNavPips[i] must exist for every card. Each pip gets a button that sends
				// onPipClicked with itself, and onPipClicked parses the pip's name as the card
				// index.
				CardNavPips[i].AddComponent<tk2dButton>();
				CardNavPips[i].GetComponent<tk2dButton>().PastSelfAsArg = true;
				CardNavPips[i].GetComponent<tk2dButton>().targetObject = gameObject;
				CardNavPips[i].GetComponent<tk2dButton>().messageName = "onPipClicked";
				CardNavPips[i].GetComponent<tk2dButton>().buttonDownSprite = "img_pip_selected";
				CardNavPips[i].GetComponent<tk2dButton>().buttonPressedSprite = "img_pip_selected";
				CardNavPips[i].GetComponent<tk2dButton>().buttonUpSprite = "img_pip";
				
                // Pip tint follows rarity: R, E and H, and L each get their listed RGB value.
                // Other abbreviations keep new Color(), whose four components are all zero.
                Color pipColor = new Color();
                switch (card.GetComponent<StatisticsComponent>().RarityAbbrev) {
                case "R":
                    pipColor = new Color(1, 185f / 255f, 34f / 255f);
                    break;
                case "E":
                case "H":
                    pipColor = new Color(174f / 255f, 0, 1);
                    break;
                case "L":
                    pipColor = new Color(1, 90f / 255f, 0);
                    break;
                default:
                    break;
                }
				
				CardNavPips[i].GetComponent<tk2dSprite>().color = pipColor;
			}
			
			// All four cameras shake 50 units on x and y for 0.35 s at 1.4 s. The flash is on from
			// 1.8 s to 1.85 s.
			this.SetTimeout(1.4f, () => {
				Hashtable shakeTable = new Hashtable();
				shakeTable["x"] = 50f;
				shakeTable["y"] = 50f;
				shakeTable["time"] = 0.35f;
					
				iTween.ShakePosition(ServiceLocator.GameboardCamera.camera.gameObject, shakeTable);
				iTween.ShakePosition(ServiceLocator.DialogCamera.camera.gameObject, shakeTable);
				iTween.ShakePosition(ServiceLocator.Dialog2Camera.camera.gameObject, shakeTable);
				iTween.ShakePosition(ServiceLocator.Dialog3Camera.camera.gameObject, shakeTable);
			});
			
			this.SetTimeout(1.8f, () => {
				RevealFlash.SetActive(true);
			});
			
			this.SetTimeout(1.85f, () => {
				RevealFlash.SetActive(false);
			});
			
			this.SetTimeout(2.5f, () => {
				//This is only for tweening
				chicletsLoaded++;
				if (chicletsLoaded == CardEntities.Count + 1) {
					onAllChicletsLoaded();
				}
			});
			
			// Each chiclet index is paired with a random key and the pairs are sorted by that key.
			// orderedChiclets[i].Key is then a random permutation of the indices, which gives
			// chiclet i its grid slot.
			List<KeyValuePair<int, float>> orderedChiclets = new List<KeyValuePair<int, float>>();
			
			for (int i = 0; i < CardChiclets.Count; i++) {
				orderedChiclets.Add(new KeyValuePair<int, float>(i, UnityEngine.Random.value));
			}
			
			orderedChiclets.Sort((a, b) => {
				return a.Value.CompareTo(b.Value);
			});
			
			float startingDelay = 1.75f;
			float timePerCard = 0.25f;
			for (int i = 0; i < CardChiclets.Count; i++) {
				GameObject chiclet = CardChiclets[i];
					
				this.SetTimeout(startingDelay, () => {
					GameObject glow = chiclet.GetComponent<CardPreviewChiclet>().BlueGlow;
					glow.SetActive(true);
					glow.AddComponent<AlphaFlasher>();
					glow.GetComponent<AlphaFlasher>().Target = glow;
					glow.GetComponent<AlphaFlasher>().TargetColor = new Color(1, 1, 1, 0.6f);
					glow.GetComponent<AlphaFlasher>().OriginalColor = Color.white;
					glow.GetComponent<AlphaFlasher>().NumTimes = -1;
					glow.GetComponent<AlphaFlasher>().Duration = 0.9f;
				});
						
				int posIndex = orderedChiclets[i].Key;
				// The grid has 5 columns, 132 apart, centred on x 0, and rows 180 apart starting
				// at y 120. Example: slot 7 is column 2 and row 1, so it lands at (0, -60).
				float newX = (posIndex % 5) * 132 - 264;
				float newY = (float)(120 - (180 * Math.Floor((double)posIndex / 5)));
				Hashtable MoveChicletTable = new Hashtable();
				MoveChicletTable["time"] = timePerCard;
				MoveChicletTable["islocal"] = true;
				MoveChicletTable["delay"] = startingDelay;
				// z steps by -30 per chiclet in list order, not slot order: chiclet 0 at -10,
				// chiclet 1 at -40.
				MoveChicletTable["position"] = new Vector3(newX, newY, -10f + (-10*3*i));
				iTween.MoveTo(chiclet, MoveChicletTable);
						
				// Each chiclet tilts 10 to 20 degrees in a random direction while it flies and
				// grows to 1.4 times. It then straightens and shrinks back over the next 0.25 s.
				float newRotz = (10 + (10 * UnityEngine.Random.value)) * (UnityEngine.Random.value > 0.5 ? 1 : -1);
			 	Hashtable RotateChicletTable1 = new Hashtable();
			 	RotateChicletTable1["time"] = timePerCard;
				RotateChicletTable1["delay"] = startingDelay;
				RotateChicletTable1["rotation"] = new Vector3(0, 0, newRotz);
			 	iTween.RotateTo(chiclet, RotateChicletTable1);
						
			 	Hashtable RotateChicletTable2 = new Hashtable();
			 	RotateChicletTable2["time"] = timePerCard;
				RotateChicletTable2["delay"] = timePerCard + startingDelay;
				RotateChicletTable2["rotation"] = Vector3.zero;
			 	iTween.RotateTo(chiclet, RotateChicletTable2);
						
			 	Hashtable ScaleChicletTable1 = new Hashtable();
			 	ScaleChicletTable1["time"] = timePerCard;
				ScaleChicletTable1["delay"] = startingDelay;
				ScaleChicletTable1["scale"] = 1.4f * Vector3.one;
			 	iTween.ScaleTo(chiclet, ScaleChicletTable1);
						
			 	Hashtable ScaleChicletTable2 = new Hashtable();
			 	ScaleChicletTable2["time"] = timePerCard;
				ScaleChicletTable2["delay"] = timePerCard + startingDelay;
				ScaleChicletTable2["scale"] = Vector3.one;
			 	iTween.ScaleTo(chiclet, ScaleChicletTable2);
						
				// The acquire animation ripples across the grid by column plus row. Example: slot
				// 7 starts at 0.1 × 3 + 1.75 + 0.5 = 2.55 s.
				this.SetTimeout(0.1f * ((posIndex % 5) + (float)Math.Floor((double)posIndex / 5)) + startingDelay + 2*timePerCard, () => {
					GameObject animation = chiclet.GetComponent<CardPreviewChiclet>().AcquireAnimation;
					animation.transform.setLocalY(-16);
					animation.transform.localScale = new Vector3(1, 1.3f, 1);
					animation.SetActive(true);
					animation.GetComponent<tk2dSpriteAnimator>().Play();
				});
			}
		}
		else {
			// A single card skips the chiclets. Its AnimationComponent is cached under the current
			// index, which lets onActorPrefabCreated check that the character it receives still
			// belongs to the hero being shown.
			setStatsUI();

			AnimationComponent ac = CardEntity.GetComponent<AnimationComponent>();
			CardAnimations[CardEntityIndex] = ac;
			ac.createCharacterWithSize(ac.RigScaleX * 1.6f, 1, AnimationComponent.BigCharacterSize, onActorPrefabCreated);
		}
	}
	
	/// <summary>
	/// Flips the chiclets in CardEntities order, which is ascending Rarity, queuing each card's
	/// tweens after the previous one's with a running delay. Per card, C, U and R take 0.5 s, E
	/// takes 1.0 s and L, H and M take 1.8 s, so three commons then one legendary finish after 3.3
	/// s. Any other abbreviation only adds 0.2 s and gets no flip.
	/// </summary>
	protected void onAllChicletsLoaded()
	{
		setBuyMoreUI();

		float flipTime = 0.2f;
		float shakeTime = 0.15f;
		float longShakeTime = 0.4f;
		float smallFlipTime = 0.15f;
		float longPause = 0.5f;

		float timer = 0;

		for (int i = 0; i < CardChiclets.Count; i++) {
			GameObject chiclet = CardChiclets[i];
			StatisticsComponent stats = CardEntities[i].GetComponent<StatisticsComponent>();

			timer += flipTime;

			// Common tiers squeeze to zero width and back over 0.15 s each way. The unsqueeze
			// calls chicletRevealFlip at its start and chicletShowLabel at its end.
			if (stats.RarityAbbrev == "R" || stats.RarityAbbrev == "U" || stats.RarityAbbrev == "C") {
				Hashtable scaleTable1 = new Hashtable();
				scaleTable1["scale"] = new Vector3(0, 1, 1);
				scaleTable1["time"] = smallFlipTime;
				scaleTable1["delay"] = timer;
				iTween.ScaleTo(chiclet, scaleTable1);

				timer += smallFlipTime;

				Hashtable scaleTable2 = new Hashtable();
				scaleTable2["scale"] = new Vector3(1, 1, 1);
				scaleTable2["time"] = smallFlipTime;
				scaleTable2["delay"] = timer;
				scaleTable2["onstart"] = "chicletRevealFlip";
				scaleTable2["onstarttarget"] = gameObject;
				scaleTable2["onstartparams"] = i;
				scaleTable2["oncomplete"] = "chicletShowLabel";
				scaleTable2["oncompletetarget"] = gameObject;
				scaleTable2["oncompleteparams"] = i;
				iTween.ScaleTo(chiclet, scaleTable2);

				timer += smallFlipTime;
			}
			else if (stats.RarityAbbrev == "E") {
				// Epic chiclets shake for 0.4 s, then a 0.4 s tween to scale 1 carries the reveal
				// and label callbacks.
				Hashtable shakeTable = new Hashtable();
				shakeTable["amount"] = new Vector3(0, 0, 20);
				shakeTable["time"] = longShakeTime;
				shakeTable["delay"] = timer;
				iTween.ShakeRotation(chiclet, shakeTable);

				timer += longShakeTime;

				Hashtable scaleTable2 = new Hashtable();
				scaleTable2["scale"] = new Vector3(1, 1, 1);
				scaleTable2["time"] = longShakeTime;
				scaleTable2["delay"] = timer;
				scaleTable2["onstart"] = "chicletRevealFlip";
				scaleTable2["onstarttarget"] = gameObject;
				scaleTable2["onstartparams"] = i;
				scaleTable2["oncomplete"] = "chicletShowLabel";
				scaleTable2["oncompletetarget"] = gameObject;
				scaleTable2["oncompleteparams"] = i;
				iTween.ScaleTo(chiclet, scaleTable2);

				timer += longShakeTime;
			}
			else if (stats.RarityAbbrev == "L" || stats.RarityAbbrev == "H" || stats.RarityAbbrev == "M") {
				// Legendary tiers wait an extra 0.4 s and shake for 0.4 s. They then pop to double
				// size with the callbacks, hold 0.5 s, and return to scale 1.
				timer += flipTime * 2;

				Hashtable shakeTable = new Hashtable();
				shakeTable["amount"] = new Vector3(0, 0, 20);
				shakeTable["time"] = longShakeTime;
				shakeTable["delay"] = timer;
				iTween.ShakeRotation(chiclet, shakeTable);

				timer += longShakeTime;

				Hashtable scaleTable1 = new Hashtable();
				scaleTable1["scale"] = new Vector3(2, 2, 1);
				scaleTable1["time"] = shakeTime;
				scaleTable1["delay"] = timer;
				scaleTable1["onstart"] = "chicletRevealFlip";
				scaleTable1["onstarttarget"] = gameObject;
				scaleTable1["onstartparams"] = i;
				scaleTable1["oncomplete"] = "chicletShowLabel";
				scaleTable1["oncompletetarget"] = gameObject;
				scaleTable1["oncompleteparams"] = i;
				iTween.ScaleTo(chiclet, scaleTable1);

				timer += shakeTime;

				timer += longPause;

				Hashtable scaleTable2 = new Hashtable();
				scaleTable2["scale"] = new Vector3(1, 1, 1);
				scaleTable2["time"] = shakeTime;
				scaleTable2["delay"] = timer;
				iTween.ScaleTo(chiclet, scaleTable2);

				timer += shakeTime;
			}
		}

		// Only when the last flip is done are bonus grants given, the buy panel and back button
		// shown, and the chiclets made clickable.
		this.SetTimeout(timer, () => {
			if (ExtraGrants != null && ExtraGrants.Count > 0) {
				RenderExtraGrants();
			}

			BuyMorePanel.SetActive(true);
			BackButton.gameObject.SetActive(true);

            for (int i = 0; i < CardChiclets.Count; i++) {
				GameObject chiclet = CardChiclets[i];
				// The chiclet's name is set to its index so OnChicletClicked can parse it back.
				// The 100 by 132 collider makes the chiclet clickable.
				chiclet.name = i.ToString();

				chiclet.AddComponent<tk2dButton>();
				chiclet.GetComponent<tk2dButton>().targetObject = gameObject;
				chiclet.GetComponent<tk2dButton>().PastSelfAsArg = true;
				chiclet.GetComponent<tk2dButton>().messageName = "OnChicletClicked";
				chiclet.AddComponent<BoxCollider>();
				chiclet.GetComponent<BoxCollider>().size = new Vector3(100, 132, 1);
			}
        });
	}
	
	/// <summary>
	/// iTween passes the chiclet index as onstartparams; it is read back through ToString and
	/// int.Parse. Removing the black mask shows the card, and E, L, H and M also get a burst effect
	/// with its own sound.
	/// </summary>
	public void chicletRevealFlip(object tweenParams) {
		int index = int.Parse(tweenParams.ToString());

		GameObject chiclet = CardChiclets[index];
		chiclet.GetComponent<CardPreviewChiclet>().BlackMask.SetActive(false);
		// The inner chiclet takes the outer one's current rotation and has its scale reset, so the
		// uncovered card matches the outer tween's pose.
		chiclet.GetComponent<CardPreviewChiclet>().Chiclet.transform.localRotation = chiclet.transform.localRotation;
		GameObjectExtensions.ResetScale(chiclet.GetComponent<CardPreviewChiclet>().Chiclet);

        StatisticsComponent stats = CardEntities[index].GetComponent<StatisticsComponent>();
		GameObject reveal = null;
		Vector3 offsetPos = Vector3.zero;
        if (stats.RarityAbbrev == "E") {
			reveal = ServiceLocator.ResourceCache.Create( "Fx/UI-Anims/Epic10XCardReveal");
			ServiceLocator.SoundManager.PlayClip("multi_card_pack_turn_epic_01");
		}
        else if (stats.RarityAbbrev == "L") {
			reveal = ServiceLocator.ResourceCache.Create( "Fx/UI-Anims/Legendary10XCardReveal");
			ServiceLocator.SoundManager.PlayClip("multi_card_pack_turn_legendary_01");
		}
        else if (stats.RarityAbbrev == "H") {
			reveal = ServiceLocator.ResourceCache.Create("Fx/UI-Anims/CommanderRevealFireworks");
			ServiceLocator.SoundManager.PlayClip("multi_card_pack_turn_legendary_01");
			offsetPos = new Vector3(-60, 30, 0);
		}
        else if (stats.RarityAbbrev == "M") {
			reveal = ServiceLocator.ResourceCache.Create("Fx/UI-Anims/CommanderRevealFireworks");
			ServiceLocator.SoundManager.PlayClip("multi_card_pack_turn_legendary_01");
			offsetPos = new Vector3(-60, 30, 0);
		}
        else {
			ServiceLocator.SoundManager.PlayClip("multi_card_pack_turn_basic_01");
		}
		
		if (reveal != null) {
			reveal.transform.parent = chiclet.transform;
			reveal.transform.localPosition = 20f * Vector3.forward;
			reveal.transform.localPosition += offsetPos;
		}
	}
	
	/// <summary>
	/// Stops the glow's endless flashing and fades it out. Only E, L, H and M cards get a fire
	/// burst and a rarity label under the chiclet; any other card shows nothing more.
	/// </summary>
	public void chicletShowLabel(object tweenParams) {
		int index = int.Parse(tweenParams.ToString());

		GameObject chiclet = CardChiclets[index];
        StatisticsComponent stats = CardEntities[index].GetComponent<StatisticsComponent>();

		GameObject blueGlow = chiclet.GetComponent<CardPreviewChiclet>().BlueGlow;
		if (blueGlow.HasComponent<AlphaFlasher>()) {
			blueGlow.GetComponent<AlphaFlasher>().Clear();
		}
		AlphaFlasher.FadeOut(blueGlow, 0.25f);

		GameObject fire = null;
		GameObject label = null;

        if (stats.RarityAbbrev == "E") {
			fire = ServiceLocator.ResourceCache.Create("Fx/UI-Anims/ChickletFireBurstEpic");
			label = ServiceLocator.ResourceCache.Create("MultiRevealRarityLabel");
			label.GetComponent<tk2dTextMesh>().text = HB.Loc("hero_reveal_epic_card");
			label.GetComponent<tk2dTextMesh>().color = ColorUtil.FromRGBString("221,191,242");
			label.GetComponent<tk2dTextMesh>().color2 = ColorUtil.FromRGBString("192,122,241");
			label.GetComponent<tk2dTextMesh>().Commit(false);

			this.SetTimeout(0.25f, () => {
				ScalePulser.Attach(label, 0.8f, 0.9f, 1.0f);
			});
		}
        else if (stats.RarityAbbrev == "L" || stats.RarityAbbrev == "H" || stats.RarityAbbrev == "M") {
			fire = ServiceLocator.ResourceCache.Create("Fx/UI-Anims/ChickletFireBurstLegendary");
			label = ServiceLocator.ResourceCache.Create("MultiRevealRarityLabel");
			label.GetComponent<tk2dTextMesh>().text = HB.Loc("hero_reveal_legendary_card");
			label.GetComponent<tk2dTextMesh>().color = ColorUtil.FromRGBString("255,255,127");
			label.GetComponent<tk2dTextMesh>().color2 = ColorUtil.FromRGBString("255,132,0");
			label.GetComponent<tk2dTextMesh>().Commit(false);

			this.SetTimeout(0.25f, () => {
				ScalePulser.Attach(label, 0.7f, 0.9f, 0.8f);
			});

			Handheld.Vibrate();
		}

        // Mythic and commander cards first pass through the legendary branch and then replace its
        // text and colors here. So they vibrate twice.
        if (stats.RarityAbbrev == "M") {
            label.GetComponent<tk2dTextMesh>().text = HB.Loc("hero_reveal_mythic_card");
            label.GetComponent<tk2dTextMesh>().color = ColorUtil.FromRGBString("255,255,255");
            label.GetComponent<tk2dTextMesh>().color2 = ColorUtil.FromRGBString("0,255,255");
            label.GetComponent<tk2dTextMesh>().Commit(false);

            Handheld.Vibrate();
        }

        if (stats.RarityAbbrev == "H") {
			label.GetComponent<tk2dTextMesh>().text = HB.Loc("hero_reveal_commander_card");
			label.GetComponent<tk2dTextMesh>().color = ColorUtil.FromRGBString("255,255,127");
			label.GetComponent<tk2dTextMesh>().color2 = ColorUtil.FromRGBString("255,132,0");
			label.GetComponent<tk2dTextMesh>().Commit(false);

			Handheld.Vibrate();
		}

		// The label starts transparent at double size and settles at scale 1 while fading in. The
		// fire sits behind it at z 20.
		if (label != null) {
			label.layer = chiclet.layer;
			label.transform.parent = chiclet.transform;
			label.transform.localPosition = new Vector3(0, -88, -1);
			label.transform.localScale = 2 * Vector3.one;
			label.SetAlpha(0);
			AlphaFlasher.FadeIn(label, 0.15f);

			iTween.ScaleTo(label, Vector3.one, 0.25f);

			fire.SetLayerRecursively(chiclet.layer);
			fire.transform.parent = chiclet.transform;
			fire.transform.localPosition = new Vector3(0, -72, 20);
		}
	}
	
	/// <summary>
	/// Opens the hero view for the clicked chiclet. Its name holds the index set in
	/// onAllChicletsLoaded, and the grid and overlay are swapped for the arrow and pip navigation.
	/// </summary>
	public void OnChicletClicked(tk2dButton chiclet)
	{
		updateChicletNav(short.Parse(chiclet.name));
		showHero(false);

		ChicletAnchor.SetActive(false);
		BGOverlay.SetActive(false);
		MultiNavContainer.SetActive(true);
	}
	
	public void onPipClicked(tk2dButton pip) {
		updateChicletNav(short.Parse(pip.name));
		showHero(false);
	}
	
	public void OnArrowClicked(tk2dButton arrow) {
		// Arrows step by one. updateChicletNav wraps the result, so Back from the first card goes
		// to the last.
		int step = arrow.gameObject == ArrowNext ? 1 : -1;
		updateChicletNav(CardEntityIndex + step);
		showHero(false);
	}
	
	/// <summary>
	/// Hides the current hero's character and clears its pip before switching. The new pip is
	/// marked selected through a zero-delay SetTimeout rather than in this call.
	/// </summary>
	protected void updateChicletNav(int newIndex)
	{
		if (CardAnimations.ContainsKey(CardEntityIndex) && CardAnimations[CardEntityIndex].Character != null) {
			CardAnimations[CardEntityIndex].Character.gameObject.SetActive(false);
		}
		CardNavPips[CardEntityIndex].GetComponent<tk2dSprite>().SetSprite("img_pip");
		// Adding Count before the modulo keeps -1 in range: with 10 cards, -1 becomes 9 and 10
		// becomes 0.
		CardEntityIndex = (newIndex + CardEntities.Count) % CardEntities.Count;
		CardEntity = CardEntities[CardEntityIndex];
		
		ArrowBack.SetActive(true);
		ArrowNext.SetActive(true);
		
		this.SetTimeout(0, () => {
			CardNavPips[CardEntityIndex].GetComponent<tk2dSprite>().SetSprite("img_pip_selected");
		});
	}

	/// <summary>
	/// Rebuilds the details and shows the hero's character, creating it on first visit. Later
	/// visits reuse the cached AnimationComponent and just reactivate its character.
	/// </summary>
	public void showHero(bool initialSetup=true)
	{
		setStatsUI(initialSetup);
		if (!CardAnimations.ContainsKey(CardEntityIndex)) {
			AnimationComponent ac = CardEntity.GetComponent<AnimationComponent>();
			CardAnimations[CardEntityIndex] = ac;
			ac.createCharacterWithSize(ac.RigScaleX * 1.6f, 1, AnimationComponent.BigCharacterSize, onActorPrefabCreated);
		}
		else if (CardAnimations[CardEntityIndex].Character != null) {
			CardAnimations[CardEntityIndex].Character.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Character creation completes asynchronously. If the player navigated on before it finished,
	/// the cached component for the current index no longer owns this character, so it is parented
	/// but left hidden.
	/// </summary>
	protected void onActorPrefabCreated(AnimationComponent ac)
	{
		characterAnimationComponent = ac;
		characterSkeletonController = characterAnimationComponent.Character;
		characterAnimationComponent.playAnimation(characterAnimationComponent.IdleState, true);
		characterSkeletonController.transform.parent = CharacterAnchor.transform;
		characterSkeletonController.gameObject.SetLayerRecursively(gameObject.layer);
		characterSkeletonController.transform.localPosition = new Vector3(0, 0, -100);
		
		if (CardAnimations.ContainsKey(CardEntityIndex) && CardAnimations[CardEntityIndex].Character == characterSkeletonController) {
			// The new character starts as a silhouette. CharTweenComplete restores its shader once
			// the intro value tween ends.
			characterSkeletonController.Silhouette();
			startHeroIntro();

		}
		else {
			characterSkeletonController.gameObject.SetActive(false);
		}
	}
	
	protected void startHeroIntro()
	{
		Hashtable revealTable = new Hashtable();
		revealTable["from"] = 0f;
		revealTable["to"] = 1f;
		// The intro value tween lasts 2 s for a single card and 0 s when there are chiclets. Its
		// update handler is empty, so only its completion matters.
		revealTable["time"] = CardChiclets.Count > 1 ? 0f : 2f;
		revealTable["OnUpdate"] = "UpdateCharTween";
		revealTable["oncomplete"] = "CharTweenComplete";

		characterSkeletonController.DoHeroRevealIdleAnimation = true;
		
		iTween.ValueTo(this.gameObject, revealTable);
	}

	private void UpdateCharTween(float val) {
	}

	/// <summary>
	/// Restores the character's normal shader. In the first reveal it starts the slide-in tweens;
	/// otherwise it goes straight to the end-of-load handling.
	/// </summary>
	private void CharTweenComplete() {
		characterSkeletonController.ResetShader();

		if (initialSetup) {
			startStatsTween();
			startTitleTween();
		}
		else {
			titleTweenComplete();
		}
	}

	/// <summary>
	/// Timeline from here: rarity header slides in at 1.5 s, letterboxes close at 2 s, and stats
	/// and flavor text arrive at 2.5 s. Each tween takes 0.25 s.
	/// </summary>
	private void startStatsTween() {
		Hashtable rarityTable = new Hashtable();
		rarityTable["from"] = X_STARTING_OFFSET;
		rarityTable["delay"] = 1.5f;
		rarityTable["to"] = 0f;
		rarityTable["time"] = 0.25f;
		rarityTable["OnUpdate"] = "updateRarityTween";
		iTween.ValueTo(this.gameObject, rarityTable);

		Hashtable letterBoxTable = new Hashtable();
		letterBoxTable["from"] = Y_STARTING_OFFSET;
		letterBoxTable["delay"] = 2f;
		letterBoxTable["to"] = 0f;
		letterBoxTable["time"] = 0.25f;
		letterBoxTable["OnUpdate"] = "updateLetterboxTween";
		iTween.ValueTo(this.gameObject, letterBoxTable);
		
		Hashtable statsTable = new Hashtable();
		statsTable["from"] = X_STATS_STARTING_OFFSET;
		statsTable["delay"] = 2.5f;
		statsTable["to"] = X_STATS_FINAL_OFFSET;
		statsTable["time"] = 0.25f;
		statsTable["OnUpdate"] = "updateStatsTween";
		iTween.ValueTo(this.gameObject, statsTable);
		
		UpdateFlavorAlpha(0);
		flavorText.SetActive(true);
		
		Hashtable flavorTable = new Hashtable();
		flavorTable.Add("from", 0f);
		flavorTable.Add("to", 1f);
		flavorTable.Add("delay", 2.5f);
		flavorTable.Add("time", 0.25f);
		flavorTable.Add("onupdatetarget", this.gameObject);
		flavorTable.Add("onupdate", "UpdateFlavorAlpha");
		iTween.ValueTo(this.gameObject, flavorTable);
	}

	private void updateRarityTween(float val) {
		rarityHeader.transform.setLocalX(val);
	}

	private void updateLetterboxTween(float val) {
		TopLetterbox.transform.setLocalY(val);
		BottomLetterbox.transform.setLocalY(-val);
	}
	
    private void updateStatsTween(float val) {
        statsUI.transform.setLocalX(val);
		// The description moves with the stats, from its start -400 when the stats are at 1620 to
		// its final place 0 at 420.
		CharacterDescription.transform.setLocalX(X_STARTING_OFFSET * (val - X_STATS_FINAL_OFFSET) / (X_STATS_STARTING_OFFSET - X_STATS_FINAL_OFFSET));
    }

	protected void UpdateFlavorAlpha(float alpha) {
        Color color = flavorText.GetComponent<tk2dTextMesh>().color;
		flavorText.GetComponent<tk2dTextMesh>().color = new Color(color.r, color.g, color.b, alpha);
        flavorText.GetComponent<tk2dTextMesh>().Commit(false);
	}

	/// <summary>
	/// The title tween's update handler is empty. Its completion at about 2.25 s runs
	/// titleTweenComplete, which is what sets m_LoadComplete.
	/// </summary>
	private void startTitleTween() {
		Hashtable titleTable = new Hashtable();
		titleTable["from"] = Y_STARTING_OFFSET;
		titleTable["delay"] = 2f;
		titleTable["to"] = 0f;
		titleTable["time"] = 0.25f;
		titleTable["OnUpdate"] = "updateTitleTween";
		titleTable["oncomplete"] = "titleTweenComplete";
		iTween.ValueTo(this.gameObject, titleTable);
	}

	private void updateTitleTween(float val) {

	}

	/// <summary>
	/// Ends the reveal. Escape is enabled, the title and abilities are shown, event buffs and
	/// modifiers are filled, and bonus grants are given if not given already.
	/// </summary>
	private void titleTweenComplete() {
		m_LoadComplete = true;
		TitleObject.SetActive(true);
        abilitiesUI.gameObject.SetActive(true);
		
		if (parentPackEntry != null) {
			// Buy More is shown only if there is something available or the premium icon is used,
			// and the pack is still visible. In every other case the Home button is shown in its
			// place.
			if (parentPackEntry.getNumAvailable() > 0 || parentPackEntry.usePremiumCurrencyIcon) {
				if (isCardPackETStillVisible()) {
					BuyMorePanel.SetActive(true);
					HomeButton.gameObject.SetActive(false);
				} else {
					BuyMorePanel.SetActive(false);
					HomeButton.gameObject.SetActive(true);
				}
			} else {
				BuyMorePanel.SetActive(false);
				HomeButton.gameObject.SetActive(true);
			}
		} else {
			BuyMorePanel.SetActive(false);
			HomeButton.gameObject.SetActive(true);
		}
		BackButton.gameObject.SetActive(true);

		TriggerAction.Check("SummonHeroComplete");

        setupEventBox();
        setupModifiers();

		if (ExtraGrants != null && ExtraGrants.Count > 0) {
			RenderExtraGrants();
		}
	}

	public void OnViewCollectionClicked() {
		Close();
		CardCollectionPopup.Open(cardPackRarity, CardPackEntity, parentPackEntry);
	}
	
	/// <summary>
	/// Buying again first needs room in the library for the whole pack. If there is none,
	/// PackFitsLibrary offers the expansion and onImpulseBuyClosed continues once that popup
	/// closes.
	/// </summary>
	public void OnBuyMoreClicked()
	{
		ServiceLocator.Stats.Count("Packs."+cardPackRarity+".BuyMore");

		if (PackFitsLibrary(CardPackEntity, gameObject, "onImpulseBuyClosed")) {
			BuyMorePanel.SetActive(false);
			BackButton.gameObject.SetActive(false);
            HomeButton.gameObject.SetActive(false);

			BuyCardPack();
		}
	}

	/// <summary>
	/// The whole pack must fit. With 95 cards, a 10-card pack and capacity 100, the library
	/// expansion is offered instead (its popup sends closedMessage to target) and this is false.
	/// </summary>
	public static bool PackFitsLibrary(GameObject cardPack, GameObject target, string closedMessage)
	{
		int packQuantity = cardPack.GetComponent<CardPackComponent>().Quantity;
		int libraryCapacity = (int)GameState.Player.GetResourceValue("e_resource_library_capacity");
		if (GameState.Deck.CardCount() + packQuantity <= libraryCapacity) {
			return true;
		}
		// If the 10-slot expansion can be bought, an impulse-buy popup offers it and will send
		// closedMessage. Otherwise an OK popup says the maximum is reached, and no closedMessage
		// is sent.
		GameObject expand_library = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_consumable_library_capacity_10", false);
		if (expand_library.GetComponent<MarketComponent>().RequirementsMet) {
			ImpulseBuyPopup.Open("e_consumable_library_capacity_10", target, closedMessage, HB.Loc("expand_library_standard_title", "General"),HB.Loc("expand_library_standard_body", "General"));
		}
		else {
			OKPopupBehavior.Open(HB.Loc("expand_library_max_title", "General"), HB.Loc("expand_library_max_body","General"));
		}
		return false;
	}

	protected void onImpulseBuyClosed()
	{
		// Runs when the expansion popup closes, bought or not. If the whole pack still does not
		// fit, the buttons are restored.
		if (GameState.Deck.CardCount() + CardPackEntity.GetComponent<CardPackComponent>().Quantity <= (int)GameState.Player.GetResourceValue("e_resource_library_capacity")) {
			BuyCardPack();
		} else {
			BuyMorePanel.SetActive(true);
			BackButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// If the market allows it, pays the costs and refreshes any linked drop tables. It then closes
	/// this popup and opens a fresh one for the same pack, which runs a new transaction. When the
	/// purchase is not possible, the out-of-resource popup is shown.
	/// </summary>
	protected void BuyCardPack()
	{
		MarketComponent market = CardPackEntity.GetComponent<MarketComponent>();

		if(market.CanPurchase) {
			market.DoCosts();

			if (infoPopup) {
				infoPopup.onCloseClicked();
			}

			CardPackComponent cardPackComp = CardPackEntity.GetComponent<CardPackComponent>();
			if (cardPackComp.LinkedDropTables != null) {
				parentPackEntry.ParentPopup.RefreshCardPacks(cardPackComp.LinkedDropTables);
			}

			Close();

            // cardPackRarity may by now be the MarketFrame written by setBuyMoreUI, and the new
            // popup starts from that value.
            Open(cardPackRarity, CardPackEntity, parentPackEntry, false);
		}
		else {
			ShowOORPopup();
		}
	}

	/// <summary>
	/// Shows an info popup for the tapped ability icon. Locked abilities get the training text they
	/// need, and the damage-type resistance icon is added in a corner.
	/// </summary>
	public void onAbilityClicked(tk2dButton abilityIcon) {
		GameObject MaskObj = GameObject.FindWithTag("Spotlight");
		if (MaskObj != null) {
			MaskObj.GetComponent<SpotlightMaskPopup>().Hide(true);
		}

		if (infoPopup) {
			infoPopup.onCloseClicked();
		}

		List<AbilityInstanceConfiguration> abilities = CardEntity.GetComponent<ActionComponent>().GetAbilitiesFromScript();

		// The ability index comes from the last character of the button name, so a name ending in
		// 3 gives index 2. A name that does not end in a digit makes int.Parse throw.
		int index = int.Parse(abilityIcon.name.Substring(abilityIcon.name.Length -1, 1)) - 1;

		// Tapping a slot the hero has no ability for shows a locked message for slots 2 and 3.
		// Slot 1 returns silently.
		if (index >= abilities.Count) {
			if (index == 1) {
				OKPopupBehavior.Open(HB.Loc("hero_details_ability_locked_title"), HB.Loc("hero_details_ability_2_locked"));
			}
			else if (index == 2) {
				OKPopupBehavior.Open(HB.Loc("hero_details_ability_locked_title"), HB.Loc("hero_details_ability_3_locked"));
			}
			return;
		}

		int trainLevel = abilities[index].researchRequired;
		StatisticsComponent statComp = CardEntity.GetComponent<StatisticsComponent>();

		// Example: ClassAbrv x with trainLevel 2 gives e_research_class_x_ability_2. A commander
		// instead gives e_research_cmd_leadership_2.
		string research_name = "e_research_class_" + statComp.ClassAbrv + "_ability_" + trainLevel;
		if (statComp.IsCommander) {
			research_name = "e_research_cmd_leadership_" + trainLevel;
		}

		string train_name = HB.Loc(research_name, "Research");
		
		string abilityNameLocID = abilities[index].AbilityName;
		string abilityName = HB.Loc(abilityNameLocID, "Abilities");
		string abilityDesc = HB.Loc(abilityNameLocID, "Ability Descriptions");

		ServiceLocator.ResourceCache.FetchIconComponentAsset(abilities[index].Ability.Icon, base.gameObject, (icon) => {
			Shader shader = Shader.Find("tk2d/BlendVertexColor");
			// The popup icon uses the same shader as the matching ability icon in abilitiesUI,
			// when that icon exists. Otherwise it uses tk2d/BlendVertexColor.
			switch(index) {
			case 0:
				if (abilitiesUI.ability1Icon != null) {
					shader = abilitiesUI.ability1Icon.GetComponent<MeshRenderer>().material.shader;
				}
				break;
			case 1:
				if (abilitiesUI.ability2Icon != null) {
					shader = abilitiesUI.ability2Icon.GetComponent<MeshRenderer>().material.shader;
				}
				break;
			case 2:
				if (abilitiesUI.ability3Icon != null) {
					shader = abilitiesUI.ability3Icon.GetComponent<MeshRenderer>().material.shader;
				}
				break;
			default:
				shader = Shader.Find("tk2d/BlendVertexColor");
				break;
			}
			icon.GetComponent<MeshRenderer>().material.shader = shader;

			// Locked abilities explain what is still needed. If the research is done, the text
			// names the required ability level; if not, it names the training to research.
			if (!abilities[index].Unlocked) {
                if(GameState.Player.IsResearchUnlocked(research_name)) {
                    abilityDesc += "\n"+HB.LocWithParams("training_required_researchdone_body", "General", Hash.Create(new object[]{"Abilitylevel", trainLevel.ToString()}));
                    infoPopup = SimpleIconPopup.Open(abilityName, abilityDesc, icon);
                }
                else {
                    abilityDesc += "\n"+HB.LocWithParams("training_required_body", "General", Hash.Create(new object[]{"training_name", train_name}));
                    infoPopup = SimpleIconPopup.Open(abilityName, abilityDesc, icon);
                }									
			}
			else {
				infoPopup = SimpleIconPopup.Open(abilityName, abilityDesc, icon);
				infoPopup.addConfirm("", base.gameObject, "", "");
			}
			
			// The popup is moved to the Dialogs3 layer, and its resistance icon below takes the
			// popup's layer.
			infoPopup.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Dialogs3"));

			ServiceLocator.ResourceCache.FetchIconComponentAsset("Resistance"+abilities[index].Ability.DamageType+"Icon", infoPopup.IconAnchor.gameObject, (resistanceIcon) => {
				if (resistanceIcon != null) {
					if (!abilities[index].Unlocked && resistanceIcon.GetComponent<tk2dSprite>() != null) {
						resistanceIcon.GetComponent<tk2dSprite>().LightGrayOut();
					}
					resistanceIcon.layer = infoPopup.gameObject.layer;
					resistanceIcon.transform.parent = infoPopup.IconAnchor.transform;
					resistanceIcon.transform.localPosition = new Vector3(42, 43, -10);
				}
			});
		});
	}
	
    public void ShowOORPopup()
	{
		// Example: a computed cost of 300 with 120 held gives a shortage of 180. OnOORSuccess
		// retries BuyCardPack, and OnOORFail puts the buy controls back.
		string currencyId = CardPackEntity.GetComponent<MarketComponent>().ComputedCosts.GetRequirementSetByName("Purchase").Requirements[0].CounterName;
		int reqCost = Convert.ToInt32(CardPackEntity.GetComponent<MarketComponent>().ComputedCosts.GetRequirementSetByName("Purchase").Requirements[0].Value);
		int shortage = reqCost - (int)GameState.Player.GetResourceValue(currencyId);
		OutOfResourcePopupBehavior oor = OutOfResourcePopupBehavior.Open(currencyId, shortage, useDiscountRate ? CardPackEntity.GetEntityTemplateId() : string.Empty);
		oor.OnCloseTarget = base.gameObject;
		oor.OnClosePurchaseSuccessfulMessageName = "OnOORSuccess";
		oor.OnClosePurchaseDidNothingMessageName = "OnOORFail";
	}

	protected void OnOORSuccess()
	{
		BuyCardPack();
	}

	protected void OnOORFail()
	{
		GameLog.debug("failed OOR");
		BuyMorePanel.SetActive(true);
		BackButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Opens the popup for a pack. CardEntity is cleared so that Start queues the open or claim
	/// transaction; claim picks which one.
	/// </summary>
	public static HeroRevealPopup Open(string rarity, GameObject cardPackEntity, ShopCardPackEntry parentPack, bool claim=false)
	{
		GameObject heroPopup = ServiceLocator.ResourceCache.Create("HeroRevealPopup");
		HeroRevealPopup heroRevealPopup = heroPopup.GetComponent<HeroRevealPopup>();
		heroRevealPopup.CardEntity = null;
		// setBuyMoreUI shows or hides the discount label's parent, which is a box of its own
		// in the buy-more panel, not the popup.
		if (heroRevealPopup.DiscountLabel.transform.parent == heroRevealPopup.transform) {
			GameObject discountBox = new GameObject("DiscountBox");
			heroRevealPopup.BuyMorePanel.AddChild(discountBox);
			discountBox.AddChild(heroRevealPopup.DiscountLabel);
			discountBox.AddChild(heroRevealPopup.OldPrice);
		}
		heroRevealPopup.cardPackRarity = rarity;
		heroRevealPopup.CardPackEntity = cardPackEntity;
		heroRevealPopup.parentPackEntry = parentPack;
		heroRevealPopup.IsCollectionClaim = claim;
		ServiceLocator.Popups.OpenPopup(heroRevealPopup);
		return heroRevealPopup;
	}
	
	/// <summary>
	/// Shows an already-granted card with no pack or shop entry, so Start skips the transaction.
	/// With no pack, showRevealAnimation falls back to the Rare particles through the fixed rarity
	/// below.
	/// </summary>
	public static HeroRevealPopup Open(GameObject CardEntity)
	{
		GameObject heroPopup = ServiceLocator.ResourceCache.Create("HeroRevealPopup");
		HeroRevealPopup heroRevealPopup = heroPopup.GetComponent<HeroRevealPopup>();
		heroRevealPopup.CardEntity = CardEntity;
		heroRevealPopup.cardPackRarity = "Rare";
		heroRevealPopup.CardPackEntity = null;
		heroRevealPopup.parentPackEntry = null;
		heroRevealPopup.IsCollectionClaim = false;
		ServiceLocator.Popups.OpenPopup(heroRevealPopup);
		return heroRevealPopup;
	}

	/// <summary>
	/// Restores the town music and updates or closes the parent shop popup. It then clears every
	/// character rig made for this popup before destroying it.
	/// </summary>
	public override void CleanUp()
	{
        ServiceLocator.SoundManager.AddBackgroundMusic("town_menu_music");

		if (parentPackEntry != null){
			// While this flag is still 0, the parent shop popup is closed along with this one.
			// Once it is set, the shop stays open and only its badges and inventory are refreshed.
			if (GameState.Player.GetFlagValue("FTUE_sent_to_squad_management_complete") == 0) {
				ServiceLocator.Popups.ClosePopup(parentPackEntry.ParentPopup);
			} else {
				parentPackEntry.ParentPopup.CheckForIconBadges();
				parentPackEntry.refreshPlayerInventory(false);
			}
		}

		foreach (KeyValuePair<int, AnimationComponent> pair in CardAnimations) {
			pair.Value.ClearCharacterRig();
		}
		if (CardEntity != null) {
			CardEntity.GetComponent<AnimationComponent>().ClearCharacterRig();
		}

		Destroy(gameObject);
	}

    public void OnCloseButtonClicked() {
        Close();
    }

    public override string PopupName
    {
        get { return "HeroRevealPopup"; }
    }

	public override bool ShowHUD
	{
		get {
			return false;
		}
	}
	
	/// <summary>
	/// True when there is no pack, no market component, or no Visible requirement. Otherwise it is
	/// the current result of the Visible check.
	/// </summary>
	private bool isCardPackETStillVisible() {
		if (CardPackEntity != null && CardPackEntity.GetComponent<MarketComponent>() != null && CardPackEntity.GetComponent<MarketComponent>().Requirements != null && CardPackEntity.GetComponent<MarketComponent>().Requirements.HasRequirements("Visible")) {
			RequirementCheckResult visible = CardPackEntity.GetComponent<MarketComponent>().Requirements.Check("Visible");
			return visible.Success;
		}
		
		return true;	
	}

    public void onModifiersInfoClicked() {
        ModifiersInfoPopup.Open();
    }
}
