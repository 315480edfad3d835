/*
 * Shows one dungeon reward from a chest. Instance lazily creates a single inactive popup, and Show
 * pauses the map's ticker before running PumpRewardsQueue twice. The first pass plays the chest
 * animation and schedules the second pass 1.2 s later. The second pass applies event and VIP
 * bonuses to ThisGrant, grants it, shows its icon and text, then fades and raises them over 0.5 s.
 * Taps on the underlay are ignored until the fade finishes; the next tap destroys the popup and
 * clears the shared instance, and CleanUp resumes the ticker.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class InstantTreasureOpenPopup : PopupBehavior
{
    private const float ENTRY_WIDTH = 165f;
    private const float ICON_SIZE = 88f;
    public DungeonExplorerScene ParentDungeonExplorer;
    public GameObject AlphaUnderlay;
    public GameObject NextButton;
    public GameObject ChestFx;
    public GameObject ItemNameText;
    public GameObject ItemDescText;
    public GameObject ChestItemIcon;
    public GameObject ExitTarget;
    public bool isRare;
    public string ExitMessage;
    /// <summary>
    /// Shared instance; cleared by OnNextClicked and OnOkayClicked so the next access creates a
    /// fresh popup.
    /// </summary>
    private static InstantTreasureOpenPopup m_Instance;
    /// <summary>
    /// Marks that the chest sequence has played, for both chest types, so the second
    /// PumpRewardsQueue call goes straight to the reward.
    /// </summary>
    private bool TweenedCommonChest;
    private bool CleanedUpCommonChest;
    public Grant ThisGrant;
    private ParticleSystem starBurst;

    public override string PopupName => "InstantTreasureOpenPopup";

    public static InstantTreasureOpenPopup Instance
    {
        get
        {
            if (m_Instance == null)
            {
                var popupObject = ServiceLocator.ResourceCache.Create("InstantTreasureOpenPopup");
                // Created inactive; nothing appears until the popup is opened.
                popupObject.SetActive(false);
                m_Instance = popupObject.GetComponent<InstantTreasureOpenPopup>();
            }
            return m_Instance;
        }
    }

    public override void Show()
    {
        // The map's ticker is paused only if the player has one under this map name; CleanUp makes
        // the matching check before unpausing.
        if (GameState.Player.Tickers.ContainsKey(this.ParentDungeonExplorer.CurrentMap.MapName))
        {
            GameState.Player.PauseTicker(this.ParentDungeonExplorer.CurrentMap.MapName);
        }
        this.Populate();
        this.PumpRewardsQueue();
    }

    public void Populate()
    {
        // Routes underlay taps to the empty NoOp handler until TweenFinished switches them to
        // OnNextClicked.
        this.AlphaUnderlay.GetComponent<tk2dButton>().messageName = "NoOp";
        this.ItemDescText.SetActive(false);
        this.ItemNameText.SetActive(false);
    }

    public void PumpRewardsQueue()
    {
        if (!this.TweenedCommonChest)
        {
            var resourcePath = "Fx/DungeonCompleteUIAnims/InstantChest1OpenSequence";
            if (this.isRare)
            {
                // Rare chests use the second sequence; every other chest uses the first.
                resourcePath = "Fx/DungeonCompleteUIAnims/InstantChest2OpenSequence";
            }
            var chestSequence = ServiceLocator.ResourceCache.Create(resourcePath);
            this.ChestFx.AddChild(chestSequence);
            chestSequence.transform.localPosition = Vector3.zero;
            this.ChestFx.SetLayerRecursively(this.ChestFx.layer);
            // The star burst plays only when the chest prefab has this child.
            var starBurstChild = chestSequence.transform.FindChild("cheststillwhiteopen 1/starexplosion");
            this.starBurst = starBurstChild != null ? starBurstChild.gameObject.GetComponent<ParticleSystem>() : null;
            this.TweenedCommonChest = true;
            ServiceLocator.SoundManager.PlayClip("UI_collect_treasure_chest_02");
            // Calls this method again after 1.2 s, and the flag set above sends that call into the
            // grant branch.
            iTween.DelayedCall(base.gameObject, 1.2f, "PumpRewardsQueue");
            return;
        }
        var grant = this.ThisGrant;
        var eventsComponent = this.ParentDungeonExplorer.CurrentMap.GetLinkedEvent();
        var awardClientSide = false;
        if (eventsComponent != null && eventsComponent.EventCurrencyId != null)
        {
            // Only event currency gets the event multiplier. In guild events it is also not
            // granted here through DoGrant.
            if (eventsComponent.EventCurrencyId == grant.GetEntityTemplateId())
            {
                var eventBonusMultiplier = GameState.Player.GetEventBonusMultiplier(eventsComponent);
                // Example: a quantity of 10 with a multiplier of 1.5 becomes 15.
                grant.Quantity *= eventBonusMultiplier;
                if (eventsComponent.EventType == "guild")
                {
                    awardClientSide = true;
                }
            }
            var eventCurrencyId = eventsComponent.EventCurrencyId;
            if (grant.EntityTemplateId == eventCurrencyId)
            {
                GameState.Player.incrementCounter("genericEventCurrencyRun", (int)grant.Quantity);
            }
            // Whenever the linked event has a currency id, map tracking and the guild update run
            // for any grant, not only event currency. The int casts truncate, so 15.5 is counted
            // as 15.
            if (GameState.Player.CurrentMap != null)
            {
                GameState.Player.CurrentMap.TrackCollectedResource(grant.EntityTemplateId, (int)grant.Quantity);
            }
            if (GameState.Player.Guild != null)
            {
                GameState.Player.Guild.liveUpdateMyPerformance(grant.EntityTemplateId, (int)grant.Quantity);
            }
        }
        if (ServiceLocator.VipManager.IsVipActive())
        {
            // The VIP bonus is added after the event multiplier, so it is worked out from the
            // already multiplied quantity.
            var vipBonus = ServiceLocator.VipManager.RunVipCheck(grant.EntityTemplateId, grant.Quantity);
            GameLog.warn("Starting: " + grant.Quantity);
            grant.Quantity += vipBonus;
            GameLog.warn("With Bonus: " + grant.Quantity);
        }
        if (!awardClientSide)
        {
            grant.DoGrant("DungeonRewardsInstant");
        }
        var grantTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(grant.EntityTemplateId);
        var iconName = grantTemplate.GetComponent<IconComponent>().Default;
        // A non-empty Large icon takes precedence over Default.
        if (!string.IsNullOrEmpty(grantTemplate.GetComponent<IconComponent>().Large))
        {
            iconName = grantTemplate.GetComponent<IconComponent>().Large;
        }
        this.ChestItemIcon.SetActive(true);
        this.ChestItemIcon.transform.localPosition = new Vector3(0f, 25f, -15f);
        if (iconName.Contains(":"))
        {
            // Names containing a colon are taken from the map's prefetched loot for that name;
            // other names are fetched and passed to addItemIcon through a callback.
            var itemIcon = GameState.Player.CurrentMap.PrefetchedLoot[iconName].Pop();
            this.addItemIcon(itemIcon);
        }
        else
        {
            ServiceLocator.ResourceCache.FetchIconComponentAsset(iconName, this.ChestItemIcon, addItemIcon);
        }
        this.ItemNameText.SetActive(true);
        this.ItemDescText.SetActive(true);
        // Rounds up for display, so 15.2 shows as 16 even though the counters above recorded 15.
        this.ItemNameText.GetComponent<tk2dTextMesh>().text = grantTemplate.FormatResourceAmount((int)Math.Ceiling(grant.Quantity));
        this.ItemNameText.GetComponent<tk2dTextMesh>().Commit();
        // Uses a short description only when its localization key exists; otherwise the text is
        // empty.
        this.ItemDescText.GetComponent<tk2dTextMesh>().text = ((!HB.HasKey("entity_" + grantTemplate.GetLocId() + "_MarketShortDescription", "MarketItems")) ? string.Empty : grantTemplate.GetMarketShortDescription());
        this.ItemDescText.GetComponent<tk2dTextMesh>().Commit();
        if (this.starBurst != null && !this.starBurst.isPlaying)
        {
            // Advances the particles 0.7 s, restarting first, so the burst starts partway through
            // when it plays.
            this.starBurst.Simulate(0.7f, false, true);
            this.starBurst.Play();
        }
        ServiceLocator.SoundManager.PlayClip("UI_chest_loot_item_01");
        // Starts everything fully transparent and at zero scale before the 0.5 s fade-in.
        this.TweenTreasure(0f);
        var hashtable = new Hashtable();
        hashtable.Add("from", 0f);
        hashtable.Add("to", 1f);
        hashtable.Add("time", 0.5f);
        hashtable.Add("oncompletetarget", base.gameObject);
        hashtable.Add("oncomplete", "TweenFinished");
        hashtable.Add("onupdatetarget", base.gameObject);
        hashtable.Add("onupdate", "TweenTreasure");
        // Raises the icon 60 units in world space over the same 0.5 s as the fade.
        var raisedPosition = new Vector3(this.ChestItemIcon.transform.position.x, this.ChestItemIcon.transform.position.y + 60f, this.ChestItemIcon.transform.position.z);
        iTween.MoveTo(this.ChestItemIcon, iTween.Hash(new object[]
        {
            "position",
            raisedPosition,
            "time",
            0.5f,
            "easeType",
            "linear"
        }));
        iTween.ValueTo(base.gameObject, hashtable);
    }

    public void addItemIcon(GameObject itemIcon)
    {
        // Clears any earlier icon so only one is shown.
        foreach (Transform child in this.ChestItemIcon.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
        itemIcon.SetActive(true);
        itemIcon.transform.parent = this.ChestItemIcon.transform;
        itemIcon.layer = this.ChestItemIcon.layer;
        // Fits the longest side to ICON_SIZE: bounds of 44 by 22 give a scale of 88 / 44 = 2.
        var scale = ICON_SIZE / Math.Max(itemIcon.renderer.bounds.size.x, itemIcon.renderer.bounds.size.y);
        itemIcon.transform.localScale = new Vector3(scale, scale, 1f);
        itemIcon.transform.localPosition = new Vector3(0f, 0f, -5f);
    }

    /// <summary>
    /// progress drives alpha on the text and icons and the scale of the text parents together; 0 hides
    /// them and 1 shows them fully.
    /// </summary>
    public void TweenTreasure(float progress)
    {
        var nameColor = this.ItemNameText.GetComponent<tk2dTextMesh>().color;
        var descColor = this.ItemDescText.GetComponent<tk2dTextMesh>().color;
        this.ItemNameText.GetComponent<tk2dTextMesh>().color = new Color(nameColor.r, nameColor.g, nameColor.b, progress);
        this.ItemDescText.GetComponent<tk2dTextMesh>().color = new Color(descColor.r, descColor.g, descColor.b, progress);
        this.ItemNameText.GetComponent<tk2dTextMesh>().Commit();
        this.ItemDescText.GetComponent<tk2dTextMesh>().Commit();
        this.ItemNameText.transform.parent.localScale = new Vector3(progress, progress, progress);
        this.ItemDescText.transform.parent.localScale = new Vector3(progress, progress, progress);
        var sprites = this.ChestItemIcon.GetComponentsInChildren<tk2dSprite>();
        foreach (var sprite in sprites)
        {
            var spriteColor = sprite.color;
            sprite.color = new Color(spriteColor.r, spriteColor.g, spriteColor.b, progress);
        }
        var iconColor = this.ChestItemIcon.GetComponent<tk2dSprite>().color;
        this.ChestItemIcon.GetComponent<tk2dSprite>().color = new Color(iconColor.r, iconColor.g, iconColor.b, progress);
    }

    public void TweenFinished()
    {
        // Taps on the underlay now close the popup.
        this.AlphaUnderlay.GetComponent<tk2dButton>().messageName = "OnNextClicked";
    }

    public void OnNextClicked()
    {
        this.Close();
        base.gameObject.SetActive(true);
        UnityEngine.Object.DestroyObject(base.gameObject);
        // Clearing the shared reference makes the next Instance access create a new popup instead
        // of returning the destroyed one.
        m_Instance = null;
    }

    public void NoOp()
    {
    }

    public void OnOkayClicked()
    {
        this.Close();
        base.gameObject.SetActive(true);
        UnityEngine.Object.DestroyObject(base.gameObject);
        // Same teardown as OnNextClicked.
        m_Instance = null;
    }

    public override void CleanUp()
    {
        // Unpauses only when the ticker exists under the map name, matching the pause in Show.
        if (GameState.Player.Tickers.ContainsKey(this.ParentDungeonExplorer.CurrentMap.MapName))
        {
            GameState.Player.UnpauseTicker(this.ParentDungeonExplorer.CurrentMap.MapName);
        }
    }
}
