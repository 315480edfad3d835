using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Slot for one hero: portrait chiclet, health and XP bars, and level badge. It also holds a bubble
/// that either uses an inventory item on the hero or, when none are left, opens a purchase popup.
/// </summary>
public class DungeonProgressionSlot : MonoBehaviour
{
    //////////////////
    // Variables    //
    /////////////////

    public GameObject Background;
    public GameObject HealthBarBackground;
    public GameObject HealthBarFill;
    public tk2dClippedSprite XPBarFill;
    public GameObject Chiclet;
    public GameObject Target;
    public Slot CurrentActor;
    public GameObject DeathText;
    public GameObject DeathIcon;
    public GameObject Bubble;
    public bool IsTweening = false;
    public bool BubbleEnabled =true;
    public InventoryItem CurrentInventoryItem;
    public tk2dTextMesh BubbleText;
    public LevelIndicatorBehavior LevelIndicator;
    public tk2dSprite PortraitBackground;
    public tk2dSprite DeathOverlay;

    ///////////////////
    // Unity Methods //
    ///////////////////

    public void Start()
    {
        //set up particles so they are ready to play
        ReviveChicletPFX.Stop ();
        ReviveChicletPFX.Clear ();
        // Kept inactive until a heal or revive; every path that plays one of these sets it active
        // first.
        ReviveChicletPFX.gameObject.SetActive (false);

        HealChicletPFX.Stop ();
        HealChicletPFX.Clear ();
        HealChicletPFX.gameObject.SetActive (false);
    }

    /// <summary>
    /// The chiclet arrives later through OnChicletReady. The level badge, portrait background and
    /// bars are set up right away.
    /// </summary>
    public void LoadChiclet()
    {
        GameObject entityGO = CurrentActor.EntityInstance;

        if (entityGO != null)
        {
            AnimationComponent ac = entityGO.GetAnimation();
            ac.createChiclet(OnChicletReady);
        }

        LevelIndicator = ServiceLocator.ResourceCache.Create("LevelIndicator").GetComponent<LevelIndicatorBehavior>();

        LevelIndicator.gameObject.AnchorTo(this.transform);
        // Local offset puts the badge left of and below the slot centre. Its z of -2 keeps it off
        // the chiclet's depth of -1.
        LevelIndicator.gameObject.transform.localPosition = new Vector3(-29, -44.5f, -2.0f);
        LevelIndicator.gameObject.SetActive(true);

        if (CurrentActor.EntityInstance != null)
        {
            // The affinity string is used directly as the sprite name.
            PortraitBackground.SetSprite(CurrentActor.EntityInstance.GetComponent<StatisticsComponent>().Affinity);
        } else {
            PortraitBackground.SetSprite("chiclet_empty");
        }

        PortraitBackground.gameObject.transform.localPosition = new Vector3(0.0f, 15, 0f);
        DeathOverlay.gameObject.SetActive (false);
        UpdateSlot();
    }
    /*
     * This function pulls the current and max HP values from the CurrentActor Slot
     * and  uses the percent to clip the HealthBarFill sprite
     */
    
    public void SetHealthBar()
    {
        // HP is max minus damage taken, e.g. max 200 with 50 damage gives 150. Any result at or
        // below 0 counts as dead, so overkill damage also shows the death state.
        int maxHp = CurrentActor.DerivedMaxHp;
        int currentHp = maxHp - CurrentActor.DamageTaken;
        Debug.Log("SetHealthBar +++/--- (currentHP/maxHP) "+currentHp+" / "+maxHp);
        bool isActorDead = currentHp <= 0;

        // Text, icon and overlay all follow one flag, so a revive hides all three through this
        // same call.
        DeathText.SetActive(isActorDead);
        DeathIcon.SetActive(isActorDead);
        DeathOverlay.gameObject.SetActive(isActorDead);

        // ClipRect width is the fraction kept from the left: 150 / 200 gives 0.75, three quarters
        // of the bar.
        float percent = (float) currentHp / maxHp;
        HealthBarFill.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0.0f, 0.0f, percent, 1.0f); 
    }
    
    /*
     * This functions pulls XP percent from the actor in the CurrentActor Slot
     * and uses that percent to clip the Experience Bar sprite to show progress.
     */ 
    public void SetXPBar()
    {
        // Without a LevelUpComponent (or without an entity, an empty slot) the bar is drawn full.
        double xpRatio = 1.0;
        LevelUpComponent lc = CurrentActor.EntityInstance != null ? CurrentActor.EntityInstance.GetComponent<LevelUpComponent>() : null;
        if (lc != null)
        {
            xpRatio = lc.XPRatio;
        }
        XPBarFill.ClipRect = 
            new Rect(0.0f, 0.0f, (float)xpRatio, 1.0f);
    }
    /*
     * This function just pulls the level from the CurrentActor Slot
     * and sets the LevelIndicator text to show the level...
     */
    public void SetLevelIndicator()
    {
        LevelUpComponent lc = CurrentActor.EntityInstance != null ? CurrentActor.EntityInstance.GetComponent<LevelUpComponent>() : null;
        // Nothing changes unless both the badge and a LevelUpComponent exist.
        if (LevelIndicator != null && lc != null)
        {
            StatisticsComponent sc = CurrentActor.EntityInstance.GetComponent<StatisticsComponent>();
            LevelIndicator.SetFrameRarity(sc.RarityAbbrev);
            LevelIndicator.level = lc.CurrentLevel;

            int cardMaxLevel = lc.GetCardMaxLevel ();
            int trueMaxLevel = lc.GetTrueMaxLevel ();
            // Red marks a hero at its card cap that could still go higher, e.g. card max 30, true
            // max 40, level 30.
            if (lc.CurrentLevel >= cardMaxLevel && trueMaxLevel > cardMaxLevel) {
                LevelIndicator.LevelColor = Color.red;
            }
            LevelIndicator.update();
        }
    }

    /// <summary>
    /// Callback from createChiclet; it can arrive after the slot is gone, or more than once.
    /// </summary>
    protected virtual void OnChicletReady(GameObject chiclet, AnimationComponent ac)
    {
        // Unity's overloaded == treats a destroyed object as null, so the chiclet goes back to the
        // pool instead of under a dead parent.
        if (this == null)
        {
            chiclet.ReturnToPool();
            return;
        }

        //if for some reason it is called more than once... need to return to the pool and replace
        if (Chiclet != null)
        {
            Chiclet.ReturnToPool();
        }

        Chiclet = chiclet;
        // Same layer as the slot, so cameras that draw the slot by layer also draw the chiclet.
        Chiclet.layer = this.gameObject.layer;
        Chiclet.transform.parent = this.gameObject.transform;
        // One factor on both axes keeps the chiclet's aspect at 0.68 of its pixel-perfect size.
        Chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleY = Chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleX = 0.68f;
        Chiclet.GetComponent<tk2dSprite>().MakePixelPerfect();
        Chiclet.transform.localPosition = new Vector3(0.0f, 15f, -1.0f);
    }

    /// <summary>
    /// A click passes in a horde rest area, when there is no Des, or when Des allows HUD
    /// interaction. Otherwise it is dropped with a shake.
    /// </summary>
    public void OnChicletClicked()
    {
        //ignore clicks while the guard is up... unless it's a hordes dungeon
        if (this.Target.GetComponent<DungeonExplorerHUD>().isHordeRestArea == true           ||
            this.Target.GetComponent<DungeonExplorerHUD>().Des == null                       || 
            this.Target.GetComponent<DungeonExplorerHUD>().Des.HUDInteractionEnabled == true)
        {
            //all systems are go (don't ignore the click)
        } else
        {
            //ignore the click (shake the chiclet so they get the message)
            this.gameObject.Shake();
            return;
        }

        Target.GetComponent<DungeonExplorerHUD>().OnChicletClicked(this.CurrentActor);

    }

    /// <summary>
    /// Waits one short delay if a tween is running, not until it ends, then claims IsTweening.
    /// HideBubble releases it on completion.
    /// </summary>
    protected IEnumerator AnimateHideBubble()
    {
        //wait until the tween is available before kicking off the next animation
        if (IsTweening == true)
        {
            GameLog.info("Waiting for .2 seconds");
            yield return new WaitForSeconds(.1f);
            
        }else{
            yield return new WaitForSeconds(0);
        }

        IsTweening = true;

        Hashtable options = new Hashtable();
        options.Add("position", new Vector3(Bubble.transform.localPosition.x, 0.0f, Bubble.transform.localPosition.z));
        options.Add("time", 0.2f);
        options.Add("islocal", true);
        options.Add("oncompletetarget", this.gameObject);
        // iTween calls HideBubble by name on this object once the bubble reaches local y 0. That
        // deactivates the bubble and clears IsTweening.
        options.Add("oncomplete", "HideBubble");
        iTween.MoveTo(Bubble, options);
        
    }
    
    protected IEnumerator AnimateShowBubble()
    {
        //wait until the tween is available before kicking off the next animation
        if(IsTweening == true){
            GameLog.info("Waiting for .2 seconds");
            yield return new WaitForSeconds(.1f);
            
        }else{
            yield return new WaitForSeconds(0);
        }
        
        IsTweening = true;

        Hashtable options = new Hashtable();
        // Rises from its current x and z to local y 60 over 0.5 s. TweenFinished then clears
        // IsTweening.
        options.Add("position", new Vector3(Bubble.transform.localPosition.x, 60f, Bubble.transform.localPosition.z));
        options.Add("time", 0.5f);	
        options.Add("isLocal", true);
        options.Add("oncompletetarget", this.gameObject);
        options.Add("oncomplete", "TweenFinished");
        iTween.MoveTo(Bubble, options);
    }

    public void HideBubble()
    {
        Bubble.SetActive(false);
        IsTweening = false;
    }
    
    public void TweenFinished()
    {
        GameLog.info("Tween finished...");
        IsTweening = false;
    }

    /// <summary>
    /// Plays the revive effect, drops the bubble, and redraws the bar so the death text and overlay
    /// hide.
    /// </summary>
    public void HeroRevivedExternally()
    {
        ReviveChicletPFX.gameObject.SetActive (true);
        this.ReviveChicletPFX.Play ();

        StartCoroutine (this.AnimateHideBubble ());
        this.SetHealthBar ();
    }
    /// <summary>
    /// Non-null and applicable shows the bubble for that item. Non-null and not applicable hides
    /// it, and so does null, which toggles a showing bubble off.
    /// </summary>
    public void InventoryItemHit(InventoryItem ii)
    {
        //set the current inventory item and activate the balloon
        if (ii != null) {

            if (ii.CanApply(this.CurrentActor)){
                CurrentInventoryItem = ii;
                if(Bubble != null)
                {
                    // The bubble is moved under this slot and reset to y 0 before rising to 60.
                    Bubble.layer = this.gameObject.layer;
                    Bubble.transform.parent = this.gameObject.transform;
                    Bubble.transform.localPosition = new Vector3(0f, 0f, -10f);

                    //set the inventory item
                    Bubble.SetActive(true);
                    setBubbleText();
                    
                    AddIconToBubble(ii);
                    AddBubbleButton();

                    // Stops a running hide tween so its HideBubble callback cannot deactivate the
                    // bubble just shown.
                    iTween.Stop(Bubble);

                    // Coroutines cannot start on an inactive object, so an inactive slot just
                    // places the bubble at its shown height.
                    if(this.gameObject.activeInHierarchy){
                        StartCoroutine(this.AnimateShowBubble());
                    }else{
                        Bubble.transform.setLocalY(60f);
                    }
                }
            } else {
                //not applicable to this actor, hide the bubble
                if (Bubble != null) {
                    iTween.Stop(Bubble);
                    StartCoroutine(AnimateHideBubble());
                }
            }
        } else {
            //taps on already showing health bubble (toggle Bubble state)
            if (Bubble != null) {
                iTween.Stop(Bubble);
                StartCoroutine(AnimateHideBubble());
            }
        }
    }
    
    /// <summary>
    /// The button is added and routed only once (a bubble may already carry an unrouted button),
    /// and later calls keep it. A tap sends "BubbleHit" to this slot.
    /// </summary>
    public void AddBubbleButton()
    {
        if(this.Bubble.GetComponent<tk2dButton>() == null){
            this.Bubble.AddComponent<tk2dButton>();
        }
        if(this.Bubble.GetComponent<tk2dButton>().targetObject == null){
            this.Bubble.GetComponent<tk2dButton>().targetObject = this.gameObject;
            this.Bubble.GetComponent<tk2dButton>().messageName = "BubbleHit";
            this.Bubble.GetComponent<tk2dButton>().PastSelfAsArg = true;
            this.Bubble.GetComponent<tk2dButton>().targetScale = 1.1f;
            this.Bubble.GetComponent<tk2dButton>().buttonDownSprite = "UI_UseItemBubble";
            this.Bubble.GetComponent<tk2dButton>().buttonUpSprite = "UI_UseItemBubble";
            this.Bubble.GetComponent<tk2dButton>().buttonPressedSprite = "UI_UseItemBubble";
        }
    }
    public ParticleSystem ReviveChicletPFX,HealChicletPFX;
    public void BubbleHit()
    {
        // BubbleEnabled is false while a purchase popup opened from this slot is up, outside horde
        // rest areas.
        if (!BubbleEnabled)
        {
            return;
        }


        //ignore clicks while the guard is up unless it's a hordes dungeon
        if (this.Target.GetComponent<DungeonExplorerHUD>().isHordeRestArea == true ||
            this.Target.GetComponent<DungeonExplorerHUD>().Des == null ||
            this.Target.GetComponent<DungeonExplorerHUD>().Des.HUDInteractionEnabled == true)
        {
            //on systems are go (don't ignore the click)
        } else 
        {
            //ignore the click (shake the chiclet so they get the message)
            this.Bubble.Shake();
            return;
        }

        //if the player has a positive quantity of this inventory item then just consume it
        if (CurrentInventoryItem != null)
        {
            GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(CurrentInventoryItem.Resource);
            // Quantity is read before Consume runs. A value of 1 or less means this use empties
            // the stack.
            if (CurrentInventoryItem.Quantity > 0)
            {
                int quantity = (int)CurrentInventoryItem.Quantity;
                // Counted before the template lookup, so the stat is recorded even if the item
                // cannot be applied.
                ServiceLocator.Stats.Count("Consumables." + CurrentInventoryItem.Resource);

                if (itemTemplate != null)
                {
                    ResourceComponent rc = itemTemplate.GetComponent<ResourceComponent>();
                    if (rc != null)
                    {
                        rc.Consume(this.CurrentActor.EntityId);

                        // switch to the effect hud here
                        if (rc.WillReviveOnOpen())
                        {
                            ReviveChicletPFX.gameObject.SetActive (true);
                            this.ReviveChicletPFX.Play ();
                        } else {
                            HealChicletPFX.gameObject.SetActive (true);
                            this.HealChicletPFX.Play ();
                        }

                    } else
                    {
                        GameLog.info("Couldn't get the resource component for "+CurrentInventoryItem.Resource);
                    }
                } else {
                    GameLog.info("Couldn't find the entity template for "+CurrentInventoryItem.Resource);
                }

                StartCoroutine(this.AnimateHideBubble());
                this.SetHealthBar();
                bool causedConsumption = false;

                if(quantity <= 1)
                {
                    causedConsumption = true;
                }

                // True tells Target the last one was just used.
                Target.SendMessage("ItemConsumed", causedConsumption);
            } else
            {
                //open the purchase popup.
                ConfirmPurchasePopupBehavior cpp = ConfirmPurchasePopupBehavior.Open();                    
                //set the data for the popup to display
                //kick off the interaction.
                cpp.ObjectToBuy = itemTemplate;
                cpp.CallBackTarget = this.gameObject;
                cpp.SuccessMessage = "PurchaseSuccess";
                cpp.FailMessage = "PurchaseFailed";
                cpp.Layout();

                //disable touch so people don't touch the ground while using the popup
                if (!this.Target.GetComponent<DungeonExplorerHUD>().isHordeRestArea)
                {
                    if (this.Target.GetComponent<DungeonExplorerHUD>().Des != null)
                    {
                        this.Target.GetComponent<DungeonExplorerHUD>().Des.UserInteractionEnabled = false;
                    }
                    // Taps stay blocked until PurchaseSuccess or PurchaseFailed, which check the
                    // same horde-rest condition before re-enabling.
                    BubbleEnabled = false;
                }

            }
        }

    }

    /// <summary>
    /// Named as SuccessMessage for the purchase popup. It applies the bought item at once, the same
    /// way BubbleHit does for owned items.
    /// </summary>
    public void PurchaseSuccess(ResourceComponent resourceCom)
    {
        if (CurrentInventoryItem != null)
        {
            GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName (CurrentInventoryItem.Resource);
            if (itemTemplate != null) {
                ResourceComponent rc = itemTemplate.GetComponent<ResourceComponent> ();
                if (rc != null) {
                    rc.Consume (this.CurrentActor.EntityId);

                    // switch to the effect hud here
                    if (rc.WillReviveOnOpen ()) {
                        ReviveChicletPFX.gameObject.SetActive (true);
                        this.ReviveChicletPFX.Play ();
                    } else {
                        HealChicletPFX.gameObject.SetActive (true);
                        this.HealChicletPFX.Play ();
                    }
                } else {
                    GameLog.info("Couldn't get the resource component for "+CurrentInventoryItem.Resource);
                }
            } else {
                GameLog.info("Couldn't find the entity template for "+CurrentInventoryItem.Resource);
            }
            
            StartCoroutine(this.AnimateHideBubble());
            this.SetHealthBar();
            
            //always true because they just bought one
            Target.SendMessage("ItemConsumed", true);
            
        }

        //re-enable touch now that the popup is closed
        if (!this.Target.GetComponent<DungeonExplorerHUD>().isHordeRestArea)
        {
            if (this.Target.GetComponent<DungeonExplorerHUD>().Des != null)
            {
                this.Target.GetComponent<DungeonExplorerHUD>().Des.UserInteractionEnabled = true;
            }
            BubbleEnabled = true;
        }
    }

    public void PurchaseFailed()
    {
        //re-enable touch now that the popup is closed
        if (!this.Target.GetComponent<DungeonExplorerHUD>().isHordeRestArea)
        {
            if (this.Target.GetComponent<DungeonExplorerHUD>().Des != null)
            {
                this.Target.GetComponent<DungeonExplorerHUD>().Des.UserInteractionEnabled = true;
            }
            BubbleEnabled = true;
        }
    }
    
    /// <summary>
    /// Old icons are removed so only one shows; children without a tk2dSprite stay. Destroy is
    /// deferred to the end of the frame, so the loop is not disturbed.
    /// </summary>
    protected void AddIconToBubble(InventoryItem ii) 
    {
        //if there are any current items in the Bubble object then remove them...
        foreach (Transform child in Bubble.transform) {
            if(child.gameObject.GetComponent<tk2dSprite>()){
                GameObject.Destroy(child.gameObject);
            }
        }

        GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ii.Resource);
        string iconAssetName = itemTemplate.GetComponent<IconComponent>().Default;
        
        //request that the resource cache produce and return an iconComponent sprite set to its smallest size
        //the callback will be called when the next iconcomponent is ready to be consumed
        ServiceLocator.ResourceCache.FetchIconComponentAsset(iconAssetName, this.Bubble.gameObject, delegate(GameObject inventoryItemIcon){
            inventoryItemIcon.transform.parent = Bubble.transform;
            inventoryItemIcon.layer = Bubble.layer;
            inventoryItemIcon.transform.localPosition = new Vector3(0.0f, 0.0f, -2.0f);
            inventoryItemIcon.GetComponent<tk2dSprite>().pixelPerfectScaleY = inventoryItemIcon.GetComponent<tk2dSprite>().pixelPerfectScaleX = 0.55f;
            inventoryItemIcon.GetComponent<tk2dSprite>().MakePixelPerfect();
        });
    }

    //////////////////////
    // View Mutation    //
    //////////////////////

    public void UpdateSlot()
    {
        this.SetHealthBar();
        this.SetXPBar();
        this.SetLevelIndicator();
    }
    /// <summary>
    /// The stored value is cut to an int first. 0 or less hides the count, 1 to 99 shows the
    /// number, and 100 or more shows "99+": 37 gives "37", 250 gives "99+".
    /// </summary>
    private void setBubbleText()
    {
        if(!String.IsNullOrEmpty(CurrentInventoryItem.Resource) && BubbleText != null)
        {
            double value = GameState.Player.GetResourceValue(CurrentInventoryItem.Resource);

            //for now zeroed bubbles will not be displayed. In the future, let the player open the potion 
            BubbleText.gameObject.SetActive(true);
            if ((int)value <= 0) {
                BubbleText.text = "0";
                BubbleText.gameObject.SetActive(false);
            } else if ((int)value < 100) {
                BubbleText.text = ((int)value).ToString();
                BubbleText.gameObject.SetActive(true);
                BubbleText.Commit(false);
            } else if ((int)value >= 100) {
                BubbleText.text = "99+";
                BubbleText.gameObject.SetActive(true);
                BubbleText.Commit(false);
            }
        }
    }
}
