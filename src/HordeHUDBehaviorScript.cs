/*
 * Drives the in-run horde HUD: currency counters, a level progress bar, bonus icons,
 * treasure-chest icons with a scale animation, and the exit flow. SetupHud creates the HordeHUD
 * object through ResourceCache, publishes it as ServiceLocator.HordeHUD, hides it and calls Init.
 * Start calls Init again; the hasInit guard limits camera anchoring and currency registration to
 * one pass, while buff clearing and BattleScene event wiring repeat on every call. Update calls
 * Sync on a half-second throttle. iTween calls back into this component by method name
 * (UpdateProgressBarClipping, ProgressBarUpdateComplete, AnimInventoryLoot, FinishLootAnim), so
 * renaming those methods breaks the animation chains.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HordeHUDBehaviorScript : MonoBehaviour
{
    public GameObject ProgressPanel;
    public GameObject BuffPanel;
    public GameObject ProgressBar;
    public GameObject ProgressBarFill;
    public GameObject ProgressBarText;
    public GameObject RightPanel;
    public GameObject Background;
    public GameObject HordeCurrency;
    public GameObject PremiumCurrency;

    /// <summary>
    /// Maps a resource entity name to the element that displays it. Init fills it once and leaves
    /// it empty for skirmish runs, so Sync and SyncImmediate then do nothing and GetHudElement
    /// returns null for every key.
    /// </summary>
    protected Dictionary<string, CurrencyHUDElementBehavior> Currencies = new Dictionary<string, CurrencyHUDElementBehavior>();
       
    public const int HUD_LAYER = 21;

    /// <summary>
    /// SetupBuffs spaces bonus icons by width plus padding, 70 units per slot.
    /// </summary>
    private float RewardPixelWidth = 55f;
    private float RewardPixelPadding = 15f;
    /// <summary>
    /// Time.time of the last Sync; because it starts at 0, the first Sync happens once Time.time
    /// passes 0.5.
    /// </summary>
    protected float lastUpdate = 0f;

    public bool hasInit = false;

    public tk2dSprite ExitBubbleBar;
    public tk2dClippedSprite ProgressBubbleFill;
    public tk2dSprite ProgressIconSprite;
    public tk2dSprite RightPanelIconSprite;

    public GameObject CommonTreasureIcon;
    public GameObject RareTreasureIcon;
    public GameObject EventTreasureIcon;

    /// <summary>
    /// Chest icon chosen by the last UpdateLootIcon. OnLootFound animates it, so a non-null loot
    /// type must have been set first.
    /// </summary>
    private GameObject activeChestIcon;

    public tk2dSpriteCollectionData DungeonCollection;

    /// <summary>
    /// Init is called explicitly because the HUD is deactivated right away, and Start only runs
    /// once the object is active.
    /// </summary>
    public static void SetupHud()
    {
        GameObject hudHB = ServiceLocator.ResourceCache.Create("HordeHUD");
        hudHB.name = "HordeHUD";
        ServiceLocator.HordeHUD = hudHB.GetComponent<HordeHUDBehaviorScript>();
        ServiceLocator.HordeHUD.HUDEnabled = false;
        ServiceLocator.HordeHUD.Init();
    }

    /// <summary>
    /// Sets the layer on root and, depth-first, on every descendant reached by iterating the
    /// Transform.
    /// </summary>
    public void MoveToLayer(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        foreach(Transform child in root)
        {
            MoveToLayer(child, layer);
        }
    }

    void Start()
    {        
        Init();
    }

    /// <summary>
    /// Only the block under hasInit is one-time; every call still clears the buff panel and rebinds
    /// the BattleScene handlers.
    /// </summary>
    public void Init()
    {
        if (!hasInit)
        {
            // Each camera whose upper-cased name contains HUD is assigned to both anchors, so with
            // several such cameras the last one in Camera.allCameras wins.
            foreach (Camera c in Camera.allCameras)
            {
                if (c.name.ToUpper().Contains("HUD"))
                {
                    ProgressPanel.GetComponent<tk2dCameraAnchor>().tk2dCamera = c.GetComponent<tk2dCamera>();
                    RightPanel.GetComponent<tk2dCameraAnchor>().tk2dCamera = c.GetComponent<tk2dCamera>();
                }
            }                  

            hasInit = true;

            // Skirmish runs hide the horde currency and the progress icon and register no
            // currencies. Other runs register the horde's own currency under its entity name, plus
            // the premium gem.
            if (GameState.Player.CurrentHorde.IsSkirmish)
            {
                HordeCurrency.SetActive(false);
                ProgressIconSprite.gameObject.SetActive(false);
            }
            else
            {
                Currencies[GameState.Player.CurrentHorde.HordeCurrencyEntityName] = HordeCurrency.GetComponent<CurrencyHUDElementBehavior>();
                Currencies["e_resource_premiumgem"] = PremiumCurrency.GetComponent<CurrencyHUDElementBehavior>();
            }
        }
        
        // Destroy is deferred to the end of the frame, so the old children still sit under
        // BuffPanel until then.
        foreach (Transform child in BuffPanel.transform)
        {
            Destroy(child.gameObject);
        }

        // The death and revive handlers are subscribed only when a BattleScene is active, once
        // however often Init runs. OnExitConfirm removes them.
        if (ServiceLocator.SceneManager != null && ServiceLocator.SceneManager.getActiveScene() != null && ServiceLocator.SceneManager.getActiveScene() is BattleScene)
        {
            BattleScene bs = ServiceLocator.SceneManager.getActiveScene() as BattleScene;
            bs.OnPlayerDeath -= handlePlayerDeath;
            bs.OnPlayerDeath += handlePlayerDeath;
            bs.OnPlayerRevive -= handlePlayerRevive;
            bs.OnPlayerRevive += handlePlayerRevive;
        }        
    }

    public void Sync()
    {
        foreach (KeyValuePair<string, CurrencyHUDElementBehavior> kvp in Currencies)                        
            kvp.Value.SyncValue(kvp.Key);                                    
    }

    public void SyncImmediate()
    {
        foreach (KeyValuePair<string, CurrencyHUDElementBehavior> kvp in Currencies)                        
            kvp.Value.SyncImmediate(kvp.Key);                                    
    }

    void Update()
    {
        // Throttles currency syncing: at 0.1 s per frame, Sync runs about every sixth frame.
        if (Time.time - lastUpdate > 0.5)
        {
            lastUpdate = Time.time;
            Sync();
        }
    }

    public CurrencyHUDElementBehavior GetHudElement(string resourceName)
    {
        return Currencies.ContainsKey(resourceName) ? Currencies[resourceName] : null;
    }

    /// <summary>
    /// Reads and writes activeSelf on this GameObject. Disabling it stops Update, so currency
    /// syncing pauses, and re-enabling it runs OnEnable's gray reset.
    /// </summary>
    public bool HUDEnabled
    {
        get { return this.gameObject.activeSelf; }
        set { this.gameObject.SetActive(value); }            
    }

    /// <summary>
    /// Sets the bar instantly, with no tween, and needs the keys start, end and current. Equal
    /// start and end shows 'current / endless' at full width. Otherwise the fill shows the position
    /// within a block of five: current 7 gives 7 % 5 = 2 and a fill of 0.4, while current 10 gives
    /// 0, which is remapped to 5 for a full bar.
    /// </summary>
    public void SetProgressbar(Dictionary<string, int> CurrentProgress)
    {
        string progressString = string.Empty;
        float endValue = 1.0f;

        if (CurrentProgress["start"] == CurrentProgress["end"])
        {
            progressString = CurrentProgress["current"] + " / endless";
            endValue = 1f;                        
        }
        else
        {
            progressString = CurrentProgress["current"] + " / " + CurrentProgress["end"];
            float currLevel = CurrentProgress["current"];
            float endLevel = CurrentProgress["end"];

            float diff = currLevel % 5;            
            if (diff == 0)
            {
                diff = 5;
            }

            float denominator = 5;

            endValue = diff / denominator;            
        }       

        ProgressBarFill.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0, 0, endValue, 1);
        ProgressBarText.GetComponent<tk2dTextMesh>().text = progressString;
        ProgressBarText.GetComponent<tk2dTextMesh>().Commit();
    }

    /// <summary>
    /// Hides all three chest icons, then shows the one matching lootType. A null lootType leaves
    /// all three hidden and clears activeChestIcon; unknown types fall back to the common icon.
    /// </summary>
    public void UpdateLootIcon(string lootType)
    {
        activeChestIcon = null;
        CommonTreasureIcon.SetActive(false);
        RareTreasureIcon.SetActive(false);
        EventTreasureIcon.SetActive(false);

        if (lootType != null)
        {
            activeChestIcon = GetChestIconFromChestType(lootType);
            activeChestIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Callback for the end of the loot chain; each OnLootFound overwrites it, so only the latest
    /// caller is notified.
    /// </summary>
    private LootAnimCompleteCallback lootAnimComplete;

    /// <summary>
    /// Starts a two-stage chain: this HUD's chest icon pulses to 1.2x, then AnimInventoryLoot
    /// pulses the DungeonExplorerHUD's icon to 1.4x, and finally FinishLootAnim runs the stored
    /// callback.
    /// </summary>
    public void OnLootFound(string lootType, LootAnimCompleteCallback callback = null)
    {
        lootAnimComplete = callback;

        performLootAnim(activeChestIcon, 1.2f, "AnimInventoryLoot", lootType);
    }    

    /// <summary>
    /// Called by iTween with lootType passed as oncompleteparams. The active scene must be a
    /// BattleScene, because the cast result is dereferenced directly.
    /// </summary>
    public void AnimInventoryLoot(string lootType)
    {
        BattleScene bs = ServiceLocator.SceneManager.getActiveScene() as BattleScene;
        bs.DungeonExplorerHUD.OnLootFound(lootType);

        // No lootType is passed here, so iTween calls FinishLootAnim without parameters.
        performLootAnim(bs.DungeonExplorerHUD.GetChestIconFromChestType(lootType), 1.4f, "FinishLootAnim", null);
    }

    public void FinishLootAnim()
    {
        if (lootAnimComplete != null)
            lootAnimComplete();
    }

    /// <summary>
    /// Scales go up to scale over 0.35 s. A second tween, delayed by the same 0.35 s, bounces it
    /// back to the scale captured before the first tween, then sends onComplete to this GameObject,
    /// with lootType as its argument when one is given.
    /// </summary>
    private void performLootAnim(GameObject go, float scale, string onComplete, string lootType = null)
    {        
        float animTime = 0.35f;        
        Vector3 originalScale = go.transform.localScale;

        Hashtable args = new Hashtable();
        args.Add("time", animTime);
        args.Add("scale", new Vector3(scale, scale, scale));
        
        iTween.ScaleTo(go, args);

        Hashtable args2 = new Hashtable();
        args2.Add("delay", animTime);
        args2.Add("time", animTime);
        args2.Add("scale", originalScale);
        args2.Add("easetype", iTween.EaseType.easeOutBounce);
        args2.Add("oncompletetarget", this.gameObject);
        args2.Add("oncomplete", onComplete);
        if (lootType != null)        
            args2.Add("oncompleteparams", lootType);        

        iTween.ScaleTo(go, args2);
    }

    /// <summary>
    /// Label text applied only when the tween completes, so the label changes after the fill
    /// settles; a newer UpdateProgressBar call overwrites it.
    /// </summary>
    private string nextProgressString;

    /// <summary>
    /// Animates the fill toward the player's place within the last distance levels before end, and
    /// needs the keys current, end and distance. When IsEncounterEnding is true it increments
    /// current inside the caller's dictionary, so the caller sees the new value afterwards.
    /// </summary>
    public void UpdateProgressBar(Dictionary<string, int> CurrentProgress, bool IsEncounterEnding)
    {        
        string progressString = string.Empty;
        float endValue = 1.0f;
        float startValue = 0f;

        // An end of 0 marks an endless run: the bar tweens from full to full and shows 'current /
        // endless'.
        if (CurrentProgress["end"] == 0)
        {
            progressString = CurrentProgress["current"] + " / endless";
            startValue = 1f;
            endValue = 1f;            
        }
        else
        {   
            if (IsEncounterEnding)                            
                CurrentProgress["current"]++;
            
            progressString = CurrentProgress["current"] + " / " + CurrentProgress["end"];
            float currLevel = CurrentProgress["current"];
            float endLevel = CurrentProgress["end"];
            int distanceToCover = CurrentProgress["distance"];
            // Levels covered inside the window. With end 20, distance 5 and current 17 after the
            // increment, this gives 17 - 15 = 2: an ending encounter tweens from 1/5 = 0.2 to 2/5
            // = 0.4, and a non-ending one holds at 0.4.
            float relativeDist = currLevel - (endLevel - distanceToCover);

            if (IsEncounterEnding)
            {
                startValue = (relativeDist - 1) / distanceToCover;
                endValue = (relativeDist) / distanceToCover;
            }
            else
            {
                startValue = (relativeDist) / distanceToCover;
                endValue = startValue;
            }
        }

        nextProgressString = progressString;

        // run the ITween
        Hashtable args = new Hashtable();
        // After a 0.5 s delay, the value runs from start to end over 0.75 s, and each step goes to
        // UpdateProgressBarClipping; ProgressBarUpdateComplete then sets the label.
        args.Add("from", startValue);
        args.Add("to", endValue);
        args.Add("time", 0.75f);
        args.Add("delay", 0.5f);
        args.Add("onupdatetarget", this.gameObject);
        args.Add("onupdate", "UpdateProgressBarClipping");
        args.Add("oncompletetarget", this.gameObject);
        args.Add("oncomplete", "ProgressBarUpdateComplete");
        iTween.ValueTo(gameObject, args);
    }

    public void UpdateProgressBarClipping(float newVal)
    {
        ProgressBarFill.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0, 0, newVal, 1);
    }

    public void ProgressBarUpdateComplete()
    {
        ProgressBarText.GetComponent<tk2dTextMesh>().text = nextProgressString;
        ProgressBarText.GetComponent<tk2dTextMesh>().Commit();
    }

    public void ShowPremiumCurrency(bool show)
    {
        PremiumCurrency.SetActive(show);
    }

    /// <summary>
    /// Rebuilds the bonus row from the current horde's bonus ids, one HordeBonusItem per id, laid
    /// out left to right: slot 0 at x 0, slot 1 at 70, slot 2 at 140, all at z -10. A null horde or
    /// bonus list leaves the row empty.
    /// </summary>
    public void SetupBuffs()
    {
        foreach (Transform child in BuffPanel.transform)
        {
            Destroy(child.gameObject);
        }

        if (GameState.Player.CurrentHorde != null && GameState.Player.CurrentHorde.CurrentBonuses != null)
        {
            List<string> bonusIds = GameState.Player.CurrentHorde.CurrentBonuses;
            int position = 0;
            foreach (string bonusId in bonusIds)
            {
                GameObject hordeBonusItem = ServiceLocator.ResourceCache.Create("HordeBonusItem");
                hordeBonusItem.GetComponent<HordeBonusItem>().SetupForHUD(bonusId);

                hordeBonusItem.transform.parent = BuffPanel.transform;
                float currXpos = (RewardPixelWidth + RewardPixelPadding) * position;
                hordeBonusItem.transform.localPosition = new Vector3(currXpos, 0, -10f);
                position++;
            }            
        }
    }

    /// <summary>
    /// Opens a confirmation popup that sends OnExitConfirm to this GameObject when accepted.
    /// Skirmish text comes from General keys; otherwise the keys are built from the event entity
    /// name in the Events table.
    /// </summary>
    public void OnExitPressed()
    {
        string eventID = GameState.Player.CurrentHorde.EventEntityName;

        OKPopupBehavior popup;

        if (GameState.Player.CurrentHorde.IsSkirmish)
        {            
            popup = OKPopupBehavior.Open(HB.Loc("skirmish_exit_area_title", "General"), HB.Loc("skirmish_exit_text", "General"), this.gameObject, "OnExitConfirm", true, HB.Loc("exit_label", "General"));
        }
        else
        {
            popup = OKPopupBehavior.Open(HB.Loc(eventID + "_exit_area_title", "Events"), HB.Loc(eventID + "_exit_text", "Events"), this.gameObject, "OnExitConfirm", true, HB.Loc("exit_label", "General"));
        }
                        
        // Restyles the OK button; UpdateSpriteIds runs after the sprite names change so the button
        // resolves the new names.
        popup.OkButtonGO.GetComponent<tk2dSprite>().SetSprite("UI_BigButtonO_Up");
        tk2dButton okButton = popup.OkButtonGO.GetComponent<tk2dButton>();
        okButton.buttonUpSprite = "UI_BigButtonO_Up";
        okButton.buttonDownSprite = "UI_BigButtonO_Down";
        okButton.buttonPressedSprite = "UI_BigButtonO_Down";
        okButton.UpdateSpriteIds();
    }

    /// <summary>
    /// Unhooks the death and revive handlers if a BattleScene is active, then reports the horde as
    /// lost in every case, through the battle scene held in CrossSceneState.
    /// </summary>
    public void OnExitConfirm()
    {
        if (ServiceLocator.SceneManager.getActiveScene() != null && ServiceLocator.SceneManager.getActiveScene() is BattleScene)
        {
            this.ShowPremiumCurrency(false);
            BattleScene bs = ServiceLocator.SceneManager.getActiveScene() as BattleScene;
            bs.OnPlayerDeath -= handlePlayerDeath;
            bs.OnPlayerRevive -= handlePlayerRevive;
        }
        GameState.CrossSceneState.CurrentBattleScene.handleHordeLost();       
    }

    /// <summary>
    /// Opens the shop only when premium gems can be bought. In a DungeonExplorerScene with HUD
    /// interaction disabled, the currency shakes instead.
    /// </summary>
    public void OnPremiumCurrencyClicked()
    {
        if(GameConstants.CAN_BUY_PREMIUMGEMS) 
        {   
            BaseScene bs = ServiceLocator.SceneManager.getActiveScene();
            if (bs is DungeonExplorerScene && !(bs as DungeonExplorerScene).HUDInteractionEnabled)
            {
                PremiumCurrency.Shake();
                return;
            }

            ShopPopup.Open("Treasures");
        }
    }

    /// <summary>
    /// Re-enables ServiceLocator.HUD, not this HordeHUD instance; the cancel path below does the
    /// same.
    /// </summary>
    public void OnPremiumCurrencyPurchaseSuccessful()
    {
        ServiceLocator.HUD.HUDEnabled = true;
    }

    public void OnUserCancelledPremiumPurchase()
    {
        ServiceLocator.HUD.HUDEnabled = true;
    }

    public void handlePlayerDeath()
    {
        grayOutHUD();
    }

    public void handlePlayerRevive()
    {
        resetGrayHUD();
    }

    /// <summary>
    /// Grays every bonus icon and each of the four optional sprites that is assigned. resetGrayHUD
    /// undoes this with the same null checks, plus one on BuffIcon.
    /// </summary>
    private void grayOutHUD()
    {
        foreach (Transform child in BuffPanel.transform)
        {
            if (child != null)
            {
                HordeBonusItem item = child.gameObject.GetComponent<HordeBonusItem>();
                if (item != null)
                {
                    tk2dSprite icon = item.BuffIcon.GetComponent<tk2dSprite>();
                    if (icon != null)
                    {
                        icon.GrayOut();
                    }
                }
            }
        }
        if (ExitBubbleBar != null)
        {
            ExitBubbleBar.GrayOut();
        }
        if (ProgressBubbleFill != null)
        {
            ProgressBubbleFill.GrayOut();
        }
        if (ProgressIconSprite != null)
        {
            ProgressIconSprite.GrayOut();
        }
        if (RightPanelIconSprite != null)
        {
            RightPanelIconSprite.GrayOut();
        }
    }

    private void resetGrayHUD()
    {
        foreach (Transform child in BuffPanel.transform)
        {
            if (child != null)
            {
                HordeBonusItem item = child.gameObject.GetComponent<HordeBonusItem>();
                if (item != null && item.BuffIcon != null)
                {
                    tk2dSprite icon = item.BuffIcon.GetComponent<tk2dSprite>();
                    if (icon != null)
                    {
                        icon.ResetGray();
                    }
                }
            }
        }
        if (ExitBubbleBar != null)
        {
            ExitBubbleBar.ResetGray();
        }
        if (ProgressBubbleFill != null)
        {
            ProgressBubbleFill.ResetGray();
        }
        if (ProgressIconSprite != null)
        {
            ProgressIconSprite.ResetGray();
        }
        if (RightPanelIconSprite != null)
        {
            RightPanelIconSprite.ResetGray();
        }
    }

    /// <summary>
    /// Clears any gray left over from a death whenever the HUD is re-enabled.
    /// </summary>
    public void OnEnable()
    {
        resetGrayHUD();
    }

    /// <summary>
    /// Unrecognized or null chest types map to the common icon.
    /// </summary>
    public GameObject GetChestIconFromChestType(string chestType)
    {
        switch (chestType)
        {
            case "TreasureChest": 
                return CommonTreasureIcon;            
                
            case "TreasureChestUber":
                return RareTreasureIcon;
                
            case "EventTreasureChest": 
                return EventTreasureIcon;
                
            default: 
                return CommonTreasureIcon;            
        }
    }
}
