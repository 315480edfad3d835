/*
 * Runs the rest stop between horde waves. Setup hides the battle's characters and buff icons,
 * starts loading a background bundle and shows a "Rest Area" marquee. The treasure row and squad
 * HUD are built only after the bundle callback and the marquee's hide timeout have both fired.
 * SetupBonusSection lays out one item per available bonus: locked until HasSelectedFirstBuff is
 * true, unlocked after that, and the chosen item animates to the HUD once. OnContinue starts the
 * next wave and OnExit ends the horde; both destroy the popup. While the continue button is
 * active, two iTween callbacks restart each other to pulse its scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HordeRestAreaPopup : MonoBehaviour
{
    public BattleScene ParentScene;
    public DungeonExplorerHUD DungeonExplorerHUD;
    public GameObject RestAreaTitle;
    public GameObject CurrentWaveTitle;
    public GameObject CurrentWaveNumber;
    public GameObject MaxWaveTitle;
    public GameObject MaxWaveValue;
    public GameObject CurrentCurrencyEarnedTitle;
    public GameObject CurrentCurrencyEarned;
    public GameObject TotalCurrencyEarnedTitle;
    public GameObject TotalCurrencyEarned;
    public GameObject BonusContainer;
    public GameObject ChooseTreasureText;
    public GameObject ContinueButton;
    public GameObject ExitButton;
    public GameObject Background;
    public GameObject HealSquadContainer;
    public GameObject HealSquadCalloutText;
    public GameObject MarqueeBackround;
    /// <summary>
    /// Assigned by ShowMarquee; its callback opens the marquee gate that MarqueeHiddenDelay waits
    /// on.
    /// </summary>
    protected MarqueeTextBehavior MarqueeText;
    /// <summary>
    /// One of the two gates, set 0.5 s after the marquee reports hidden; backgroundLoaded is the
    /// other.
    /// </summary>
    protected bool marqueeDelayed;
    /// <summary>
    /// Picks the layout in SetupBonusSection: false builds locked items with the continue button
    /// hidden, true builds unlocked items and shows the button.
    /// </summary>
    public bool HasSelectedFirstBuff;
    /// <summary>
    /// Zero-based slot of the chosen treasure. The first unlocked item is placed there, and
    /// CloseNonSelectedBonuses spares the item at this index.
    /// </summary>
    public float FirstBuffLocation;
    public List<float> PurchasedBuffLocations;
    public List<GameObject> BonusItems;
    public tk2dTextMesh ContinueButtonText;
    public tk2dTextMesh BonusesText;
    /// <summary>
    /// Makes the jump to FirstBuffLocation, the start of the pulse and the HUD animation happen
    /// only on the first unlocked build.
    /// </summary>
    private bool firstBuffSet;
    private bool isPulsing;
    /// <summary>
    /// Width plus padding gives 300 units between neighbouring bonus items.
    /// </summary>
    private float RewardPixelWidth = 250f;
    private float RewardPixelPadding = 50f;
    protected bool hasRendered;
    protected bool backgroundLoaded;



    /// <summary>
    /// Must run first. It hides the battle elements that OnContinue restores and starts both gates
    /// (bundle load and marquee) that MarqueeHiddenDelay polls.
    /// </summary>
    public void Setup()
    {
        this.ParentScene.CharactersContainer.SetActive(false);
        this.ParentScene.PlayerBuffIcons.SetActive(false);
        this.MarqueeBackround.SetActive(true);
        this.PurchasedBuffLocations = new List<float>();
        this.ChooseTreasureText.SetActive(false);
        this.ContinueButton.SetActive(false);
        this.HealSquadContainer.SetActive(false);
        var backgroundAsset = "Horde1-Background6:Background";
        var compositeBundle = new CompositeBundle();
        compositeBundle.bundleName = StringExtensions2.GetBundleName(backgroundAsset);
        // The callback sets backgroundLoaded; until it runs, the treasure row is never built.
        compositeBundle.Load(onBackgroundBundleLoaded);
        this.ShowMarquee();
    }

    protected void ShowMarquee()
    {
        this.MarqueeText = MarqueeTextBehavior.Show("Rest Area");
        this.MarqueeText.PlaySound = false;
        this.MarqueeText.Delay = 0.5f;
        this.MarqueeText.FadeDelay = 1.15f;
        // The marquee calls this method name back on this object. If onHideMarquee never runs,
        // marqueeDelayed stays false and MarqueeHiddenDelay keeps polling every 0.1 s without ever
        // building the row.
        this.MarqueeText.CallbackMessage = "onHideMarquee";
        this.MarqueeText.CallbackObject = base.gameObject;
    }

    protected void onHideMarquee()
    {
        // Because of this timeout, the row appears no sooner than 0.5 s after the marquee reports
        // hidden.
        this.SetTimeout(0.5f, () =>
        {
            this.marqueeDelayed = true;
            this.MarqueeHiddenDelay();
        });
    }

    public void onBackgroundBundleLoaded(CompositeBundle cb)
    {
        var background = cb.CreateObject("Background", false);
        background.transform.parent = this.Background.transform;
        // Keeps the Background holder's x and y but forces z to -10 for the loaded object.
        background.transform.position = new Vector3(this.Background.transform.position.x, this.Background.transform.position.y, -10f);
        // Prepares the scene's background for the next battle from NextBattleBG while the rest
        // area is open.
        this.ParentScene.SetupNewHordeBackground(GameState.Player.CurrentHorde.NextBattleBG);
        this.backgroundLoaded = true;
        this.MarqueeHiddenDelay();
    }

    /// <summary>
    /// Called from the bundle callback and from the marquee timeout. It polls every 0.1 s until
    /// marqueeDelayed is set and the background has loaded, and hasRendered makes the body run
    /// only once even when both polling chains arrive.
    /// </summary>
    protected void MarqueeHiddenDelay()
    {
        if (!this.marqueeDelayed || !this.backgroundLoaded)
        {
            this.SetTimeout(0.1f, this.MarqueeHiddenDelay);
            return;
        }
        if (!this.hasRendered)
        {
            this.hasRendered = true;
            // Runs once both gates are open: drops the marquee backdrop, shows premium currency,
            // builds the bonus row, then the squad HUD, then labels the continue button.
            this.MarqueeBackround.SetActive(false);
            ServiceLocator.HordeHUD.ShowPremiumCurrency(true);
            this.SetupBonusSection();
            this.SetupChiclets();
            this.ContinueButtonText.text = HB.Loc("e_events_horde1_rest_button_text", "Events");
            this.ContinueButtonText.Commit();
        }
    }

    /// <summary>
    /// Schedules each old item's destruction after delay1 and the rebuild after delay2.
    /// SetupBonusSection also destroys any children still present, so if delay2 is shorter than
    /// delay1 the old items go at rebuild time.
    /// </summary>
    public void ClearOldBonusItems(float delay1, float delay2)
    {
        this.BonusItems = new List<GameObject>();
        foreach (Transform child in this.BonusContainer.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject, delay1);
        }
        this.SetTimeout(delay2, this.SetupBonusSection);
    }

    /// <summary>
    /// Rebuilds the row from scratch. Slots run 0 up to the bonus count minus one, and the slot
    /// counter wraps back to 0 when it reaches the count. In the first unlocked build, the first
    /// bonus starts at FirstBuffLocation, so the others fill the remaining slots.
    /// </summary>
    public void SetupBonusSection()
    {
        this.BonusItems = new List<GameObject>();
        foreach (Transform child in this.BonusContainer.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
        this.BonusContainer.SetActive(true);
        this.ChooseTreasureText.SetActive(true);
        var availableBonuses = GameState.Player.CurrentHorde.AvailableBonuses;
        var slot = 0f;
        // Held as a float so the wrap test against slot compares like types.
        float bonusCount = availableBonuses.Count;
        foreach (var bonus in availableBonuses)
        {
            var bonusItem = ServiceLocator.ResourceCache.Create("HordeBonusItem");
            bonusItem.GetComponent<HordeBonusItem>().ParentPopup = this;
            if (this.HasSelectedFirstBuff)
            {
                this.BonusesText.text = HB.Loc("e_events_horde1_rest_more_treasure", "Events");
                this.BonusesText.Commit();
                // Activated before StartPulseConfirmButton is called, because the pulse only
                // starts while the button is active.
                this.ContinueButton.SetActive(true);
                if (!this.firstBuffSet)
                {
                    // Example with three bonuses and FirstBuffLocation 2: the items go to slots 2,
                    // then 0 (3 wraps to 0), then 1.
                    slot = this.FirstBuffLocation;
                    this.StartPulseConfirmButton();
                }
                bonusItem.GetComponent<HordeBonusItem>().LocationInContainer = slot;
                bonusItem.GetComponent<HordeBonusItem>().isLockedState = false;
                bonusItem.GetComponent<HordeBonusItem>().Setup(bonus);
                if (!this.firstBuffSet)
                {
                    this.firstBuffSet = true;
                    bonusItem.GetComponent<HordeBonusItem>().StartAnimateToHud();
                }
            }
            else
            {
                this.BonusesText.text = HB.Loc("e_events_horde1_rest_choose_treasure", "Events");
                this.BonusesText.Commit();
                this.ContinueButton.SetActive(false);
                bonusItem.GetComponent<HordeBonusItem>().LocationInContainer = slot;
                bonusItem.GetComponent<HordeBonusItem>().isLockedState = true;
                bonusItem.GetComponent<HordeBonusItem>().SetupLocked();
            }
            // Centres the row on slot 1: slots 0, 1 and 2 give x = -300, 0 and 300.
            var slotFromCentre = slot - 1f;
            var x = (this.RewardPixelWidth + this.RewardPixelPadding) * slotFromCentre;
            bonusItem.transform.parent = this.BonusContainer.transform;
            bonusItem.transform.localPosition = new Vector3(x, 0f, -10f);
            slot += 1f;
            if (slot >= bonusCount)
            {
                slot = 0f;
            }
            this.BonusItems.Add(bonusItem);
        }
    }

    /// <summary>
    /// The counter here is each item's list index. It equals the item's slot in the locked layout,
    /// where slots follow list order, and the item whose index equals FirstBuffLocation keeps its
    /// box open.
    /// </summary>
    public void CloseNonSelectedBonuses()
    {
        var slot = 0f;
        foreach (var item in this.BonusItems)
        {
            if (slot != this.FirstBuffLocation)
            {
                item.GetComponent<HordeBonusItem>().RunCloseBoxAnimations();
            }
            slot += 1f;
        }
    }

    public void SetupChiclets()
    {
        // The HUD is parented to this popup and moved onto its layer, so it draws with the popup
        // and is destroyed along with it in CleanUp.
        this.DungeonExplorerHUD = global::DungeonExplorerHUD.Show(true);
        this.DungeonExplorerHUD.transform.parent = base.gameObject.transform;
        this.DungeonExplorerHUD.Target = base.gameObject;
        this.DungeonExplorerHUD.SetupForHordeRestArea();
        this.DungeonExplorerHUD.Layout();
        this.DungeonExplorerHUD.HordeBattleScene = this.ParentScene;
        GameObjectExtensions.SetLayerRecursively(this.DungeonExplorerHUD.gameObject, base.gameObject.layer);
        this.HealSquadContainer.SetActive(true);
        // The callout text is localized, then has its macros expanded before display.
        this.HealSquadCalloutText.GetComponent<tk2dTextMesh>().text = HB.Loc("e_events_horde1_rest_heal_callout", "Events").ApplyMacros();
        this.HealSquadCalloutText.GetComponent<tk2dTextMesh>().Commit();
    }

    /// <summary>
    /// Undoes Setup's hidden elements, completes the wave, clears the scene's rest state before
    /// asking for the next wave, then puts the HUD back on the HUD layer and hides premium
    /// currency.
    /// </summary>
    public void OnContinue()
    {
        this.ParentScene.CharactersContainer.SetActive(true);
        this.ParentScene.PlayerBuffIcons.SetActive(true);
        GameState.Player.CurrentHorde.WaveComplete(null);
        this.ParentScene.HordeRestState = false;
        this.ParentScene.nextHordeWave(true);
        this.ParentScene.AbilityBarLeft.gameObject.SetActive(true);
        ServiceLocator.HordeHUD.SetupBuffs();
        ServiceLocator.HordeHUD.ShowPremiumCurrency(false);
        ServiceLocator.HordeHUD.gameObject.SetLayerRecursively(GameConstants.HUD_LAYER);
        this.CleanUp();
    }

    public void OnExit()
    {
        // Hands the horde-lost flow to the scene, then removes the popup.
        this.ParentScene.handleHordeLost();
        this.CleanUp();
    }

    public void CleanUp()
    {
        // The HUD's object was parented under this popup in SetupChiclets, so destroying the
        // popup's object below also removes it.
        UnityEngine.Object.Destroy(this.DungeonExplorerHUD);
        UnityEngine.Object.Destroy(base.gameObject);
    }

    /// <summary>
    /// Together with PulseConfirmIn this forms a loop: scale goes from 1 to 1.15 over 0.5 s, then
    /// back to 1 over 0.5 s, for a 1 s cycle.
    /// </summary>
    protected void StartPulseConfirmButton()
    {
        this.isPulsing = true;
        // When the button is inactive, no tween starts and the loop ends. SetupBonusSection
        // restarts it only on the first unlocked build.
        if (this.ContinueButton.activeSelf)
        {
            var hashtable = new Hashtable();
            hashtable["from"] = 1f;
            hashtable["to"] = 1.15f;
            hashtable["time"] = 0.5f;
            hashtable["OnUpdate"] = "PulseConfirm";
            hashtable["OnComplete"] = "PulseConfirmIn";
            hashtable["easetype"] = iTween.EaseType.linear;
            iTween.ValueTo(base.gameObject, hashtable);
        }
    }

    protected void PulseConfirmIn()
    {
        // Checks again at each half cycle, so hiding the button stops the pulse within 0.5 s.
        if (this.ContinueButton.activeSelf)
        {
            var hashtable = new Hashtable();
            hashtable["from"] = 1.15f;
            hashtable["to"] = 1f;
            hashtable["time"] = 0.5f;
            hashtable["OnUpdate"] = "PulseConfirm";
            hashtable["OnComplete"] = "StartPulseConfirmButton";
            hashtable["easetype"] = iTween.EaseType.linear;
            iTween.ValueTo(base.gameObject, hashtable);
        }
    }

    protected void PulseConfirm(float scale)
    {
        // Called on each tween update; skipping it while the button is hidden leaves the last
        // scale in place.
        if (this.ContinueButton.activeSelf)
        {
            this.ContinueButton.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
