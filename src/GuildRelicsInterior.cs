/*
 * Builds the guild relic tab, which has five slot frames for equipped, empty or locked relics, a
 * horizontal row of relic entries and the aether counters. Setup turns each frame into a button,
 * draws the slot states and aether amounts, then sorts every relic template and creates an entry
 * for each one whose visibility requirements are met. Equipping takes two picks: SwapRelics stores
 * a relic id in RelicToEquip and OnActiveRelicSlotClicked stores a slot index in RelicToSwapOut.
 * When both are set and the slot holds a relic, DoSwap queues the transaction, updates local guild
 * state and redraws. ShowRelicState also redraws the owner's overview tab, so Owner must be
 * assigned before Start runs Setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildRelicsInterior : PopupBehavior
{
    private const float ButtonWidth = 244.0f;
    private const float PaddingRight = 8.0f;
    /// <summary>
    /// Assigned only by Create, and kept out of Unity serialization so that a prefab never carries
    /// a stale reference.
    /// </summary>
    [System.NonSerialized]
    public GuildManagementPopup Owner;

    /// <summary>
    /// Filled by Setup in sorted display order; SwapRelics and DoSwap find entries by matching
    /// their GameObject name against relic template ids.
    /// </summary>
    public List<GuildRelicEntry> VisibleRelics = new List<GuildRelicEntry>();
    /// <summary>
    /// Indexed in step with AetherManager.aetherOrder; the tweened path parses each mesh's current
    /// text as its start value.
    /// </summary>
    public List<tk2dTextMesh> currentAetherAmounts;

    public tk2dUIScrollableArea ScrollPanel;
    /// <summary>
    /// These four lists are parallel and indexed by slot, from 0 up to relicOrder.Length - 1.
    /// </summary>
    public List<tk2dSprite> RelicBackgrounds;
    public List<tk2dSprite> RelicStates;
    public List<GameObject> RelicAnchors;
    public List<tk2dTextMesh> RelicDescriptions;

    /// <summary>
    /// Base sprite name for each slot frame, with "_active" or "_locked" appended in
    /// ShowRelicState; its length sets the slot count.
    /// </summary>
    public static string[] relicOrder = new string[] { "frame_relic_left", "frame_relic_mid", "frame_relic_mid", "frame_relic_mid", "frame_relic_right" };
    /// <summary>
    /// Template id of the relic picked in the list, or empty when no relic is picked.
    /// </summary>
    public string RelicToEquip = string.Empty;
    /// <summary>
    /// Index of the slot picked for replacement, or -1 when no slot is picked.
    /// </summary>
    public int RelicToSwapOut = -1;

    public static GuildRelicsInterior Create(GuildManagementPopup owner)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("GuildRelicsInterior");
        go.transform.localPosition = Vector3.zero;
        GuildRelicsInterior popup = go.GetComponent<GuildRelicsInterior>();
        popup.Owner = owner;
        return popup;
    }

    private void Start()
    {
        Setup();
    }

    public void Setup()
    {
        // Captured so that the sort comparator below can rank equipped relics first.
        List<GearComponent> relics_equipped = GameState.Player.Guild.ActiveRelics;

        // Each slot's frame is its button, named by its index for OnActiveRelicSlotClicked.
        for (int i = 0; i < GuildRelicsInterior.relicOrder.Length; i++)
        {
            RelicBackgrounds[i].name = i.ToString();
            tk2dButton slotButton = RelicBackgrounds[i].gameObject.AddComponent<tk2dButton>();
            slotButton.targetObject = gameObject;
            slotButton.messageName = "OnActiveRelicSlotClicked";
            // The handler receives the button itself and reads the slot index back from its name.
            slotButton.PastSelfAsArg = true;
        }

        ShowRelicState();
        DisplayAetherValues(false);

        List<GameObject> relics = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("relic");

        // Order is equipped first, then relics held in the guild inventory, then, for relics that
        // are neither, those whose requirements are met, then lower "Purchase" level, then
        // template id.
        relics.Sort((GameObject A, GameObject B) =>
        {
            GearComponent A_gc = A.GetComponent<GearComponent>();
            GearComponent B_gc = B.GetComponent<GearComponent>();

            bool A_equipped = relics_equipped.Contains(A_gc);
            bool B_equipped = relics_equipped.Contains(B_gc);

            if (A_equipped && !B_equipped)
            {
                return -1;
            }
            else if (B_equipped && !A_equipped)
            {
                return 1;
            }

            bool A_claimed = GameState.Player.Guild.Inventory.Values.ContainsKey(A_gc.GetEntityTemplateId());
            bool B_claimed = GameState.Player.Guild.Inventory.Values.ContainsKey(B_gc.GetEntityTemplateId());

            if (A_claimed && !B_claimed)
            {
                return -1;
            }
            else if (B_claimed && !A_claimed)
            {
                return 1;
            }

            MarketComponent A_mc = A.GetComponent<MarketComponent>();
            MarketComponent B_mc = B.GetComponent<MarketComponent>();

            // The requirements test applies only when both relics are unowned; two equipped or two
            // claimed relics go straight to the level comparison.
            if (!A_equipped && !A_claimed && !B_equipped && !B_claimed )
            {
                if (A_mc.RequirementsMet && !B_mc.RequirementsMet)
                {
                    return -1;
                }
                else if (B_mc.RequirementsMet && !A_mc.RequirementsMet)
                {
                    return 1;
                }
            }

            // Example: purchase levels 3 and 5 put the level-3 relic first; equal levels fall
            // through to the id comparison.
            if (A_mc.Requirements.GetRequiredLevel("Purchase") < B_mc.Requirements.GetRequiredLevel("Purchase"))
            {
                return -1;
            }
            else if (B_mc.Requirements.GetRequiredLevel("Purchase") < A_mc.Requirements.GetRequiredLevel("Purchase"))
            {
                return 1;
            }

            // The id comparison is the final tiebreak, which gives a fixed order whenever all
            // earlier keys are equal.
            return A_gc.GetEntityTemplateId().CompareTo(B_gc.GetEntityTemplateId());
        });

        string myRole = GameState.Player.Guild.getMemberRole(GameState.Authentication.PlatformUserId);
        bool isOfficer = (myRole == "MASTER" || myRole == "OFFICER" || myRole == "SECRETMASTER");

        int visRelics = 0;

        for (int i = 0; i < relics.Count; ++i)
        {
            GameObject visibleRelic = relics[i];
            // Filtering happens after sorting, so the entries that are shown keep the sorted
            // order.
            if (visibleRelic.GetComponent<MarketComponent>().VisibleRequirementsMet)
            {
                GameObject entryGameObject = ServiceLocator.ResourceCache.Create("GuildRelicEntry");

                entryGameObject.transform.parent = ScrollPanel.contentContainer.transform;
                // visRelics grows only for shown entries, so there are no gaps: x is -336, -84,
                // 168 and so on, 252 apart.
                entryGameObject.transform.localPosition = new Vector3(visRelics++ * 252.0f - 336.0f, -130.0f);
                entryGameObject.SetLayerRecursively(ScrollPanel.gameObject.layer);

                GuildRelicEntry entry = entryGameObject.GetComponent<GuildRelicEntry>();
                entry.parentTab = this;
                entry.Setup(visibleRelic, isOfficer);
                VisibleRelics.Add(entry);
            }
        }

        // Scroll length matches the spacing; for example, 6 entries give 1512.
        ScrollPanel.ContentLength = visRelics * 252.0f;
    }

    public void ShowRelicState()
    {
        var relics_equipped = GameState.Player.Guild.ActiveRelics;
        var relic_slots = GameState.Player.Guild.GetRelicCapacity();
        var guild_level = GameState.Player.Guild.Level;
        // The search for locked-slot unlock levels starts one level above the guild's current
        // level.
        var next_relic_unlock = guild_level + 1;
        for (int i = 0; i < GuildRelicsInterior.relicOrder.Length; i++)
        {
            // Example: with capacity 3, slots 0 to 2 get the active frame and slots 3 and 4 get
            // the locked frame.
            var suffix = (i < relic_slots) ? "_active" : "_locked";
            RelicBackgrounds[i].SetSprite(GuildRelicsInterior.relicOrder[i] + suffix);
            // Equipped relics are mapped onto slots by their position in ActiveRelics, starting at
            // slot 0.
            if (i < relics_equipped.Count)
            {
                var relicName = relics_equipped[i].GetEntityTemplateId();
                var relic = relics_equipped[i].gameObject;
                RelicDescriptions[i].text = HB.Loc(relicName + "fxDesc", "Gear");
                RelicStates[i].SetSprite("relic_slot_enabled");
                var icon_component = relic.GetComponent<IconComponent>();
                var smallIcon = icon_component.Small;
                if (string.IsNullOrEmpty(smallIcon))
                {
                    smallIcon = icon_component.Default;
                }

                // Old anchor children are removed before the new icon is fetched, so redraws do
                // not stack icons.
                foreach (Transform child in RelicAnchors[i].transform)
                {
                    GameObject.Destroy(child.gameObject);
                }

                // The icon arrives after the loop has moved on, so it keeps its own slot.
                int slot = i;
                // The icon is parented to the anchor, placed one unit toward the camera and scaled
                // to 70%.
                ServiceLocator.ResourceCache.FetchIconComponentAsset(smallIcon, gameObject, new AssetReady((GameObject inventoryItemIcon) =>
                {
                    inventoryItemIcon.transform.parent = RelicAnchors[slot].gameObject.transform;
                    inventoryItemIcon.layer = RelicAnchors[slot].gameObject.layer;
                    inventoryItemIcon.transform.localPosition = Vector3.back;
                    inventoryItemIcon.GetComponent<tk2dSprite>().scale = 0.7f * Vector3.one;
                }));
            }
            else if (i < relic_slots)
            {
                RelicDescriptions[i].text = HB.Loc("guild_relic_slot_equip");
                RelicStates[i].SetSprite("relic_slot_disabled");

                // An empty slot removes only sprite children from its anchor.
                foreach (Transform child in RelicAnchors[i].transform)
                {
                    if (child.gameObject.HasComponent<tk2dSprite>())
                    {
                        GameObject.Destroy(child.gameObject);
                    }
                }
            }
            else
            {
                // Each locked slot asks for the next unlock level from the running value and then
                // steps past it. Example: at guild level 10 the search starts at 11, and if it
                // returns 15, the slot shows 15 and the next locked slot searches from 16.
                next_relic_unlock = ServiceLocator.GuildLevelCurveManager.GetNextRelicUnlock(next_relic_unlock);

                RelicDescriptions[i].text = HB.LocWithParams("guild_relic_slot_unlock", Hash.Create("level", next_relic_unlock.ToString("N0")));
                next_relic_unlock++;
                RelicStates[i].SetSprite("relic_slot_disabled");

                // A locked slot removes only text-mesh children from its anchor.
                foreach (Transform child in RelicAnchors[i].transform)
                {
                    if (child.gameObject.HasComponent<tk2dTextMesh>())
                    {
                        GameObject.Destroy(child.gameObject);
                    }
                }
            }

            RelicDescriptions[i].Commit();
        }
        // Keeps the overview tab's relic display in step with this tab.
        Owner.OverviewTab.GuildToShow = GameState.Player.Guild;
        Owner.OverviewTab.ShowRelics();
    }

    public void UpdateRelicAvailability()
    {
        // Entry buttons are refreshed first, then the slots are redrawn from the current guild
        // state.
        VisibleRelics.ForEach(x => x.SetButtonState());
        ShowRelicState();
    }

    public void DisplayAetherValues(bool tween = false)
    {
        for (int i = 0; i < AetherManager.aetherOrder.Length; i++)
        {
            // Captured per iteration so that each tween's update callback writes to its own mesh.
            tk2dTextMesh tm = currentAetherAmounts[i];
            if (tween)
            {
                float from = float.Parse(currentAetherAmounts[i].text);
                float to = (float)GameState.Player.Guild.GetResourceValue(AetherManager.aetherOrder[i]);

                Hashtable hash = new Hashtable();
                hash["from"] = from;
                hash["to"] = to;
                hash["delay"] = 0.25f;
                // Duration is 10% of the change, capped at one second. Example: 100 to 105 takes
                // 0.5 s, and 100 to 200 takes 1 s; each tween starts after a 0.25 s delay.
                hash["time"] = Math.Min(Math.Abs((from - to) * 0.1f), 1.0f);
                hash["OnUpdate"] = (Action<object>)((newVal) =>
                {
                    tm.text = ((float)newVal).ToString("N0");
                    tm.Commit();
                });
                hash["OnUpdateTarget"] = this.gameObject;
                hash["easetype"] = iTween.EaseType.linear;
                iTween.ValueTo(this.gameObject, hash);
            }
            else
            {
                tk2dTextMesh textMesh = currentAetherAmounts[i];
                textMesh.text = GameState.Player.Guild.GetResourceValue(AetherManager.aetherOrder[i]).ToString("N0");
                textMesh.Commit();
            }
        }
        // The overview tab's aether display is refreshed only on the tweened path.
        if (tween)
            Owner.OverviewTab.DisplayAetherValues();
    }

    public void OnActiveRelicSlotClicked(tk2dButton relicSlot)
    {
        // The index comes from the name that Setup gave the frame.
        int slotIndex = short.Parse(relicSlot.name);
        // Clicks on locked slots are ignored.
        if (slotIndex >= GameState.Player.Guild.GetRelicCapacity())
        {
            return;
        }
        // Clicking the selected slot again deselects it and restores its enabled or disabled
        // sprite, depending on whether it holds a relic.
        if (RelicToSwapOut == slotIndex)
        {
            RelicToSwapOut = -1;
            RelicStates[slotIndex].SetSprite(slotIndex < GameState.Player.Guild.ActiveRelics.Count ? "relic_slot_enabled" : "relic_slot_disabled");
            RelicStates[slotIndex].transform.setLocalZ(1f);
        } 
        else
        {
            RelicToSwapOut = slotIndex;
            RelicStates[slotIndex].SetSprite("relic_slot_equipped_overlay");
            // If a relic was chosen first, picking a filled slot completes the swap at once.
            if (!string.IsNullOrEmpty(RelicToEquip) && slotIndex < GameState.Player.Guild.ActiveRelics.Count)
            {
                DoSwap();
            }
        }
    }

    public void SwapRelics(string relicId)
    {
        if (!string.IsNullOrEmpty(RelicToEquip))
        {
            // Clears the highlight on the entry of the previously chosen relic.
            VisibleRelics.Find(x => x.name == RelicToEquip).Overlay.SetActive(false);
        }
        var equippedSlotSprite = "relic_slot_enabled";
        // Picking the same relic again cancels the choice.
        if (RelicToEquip == relicId)
        {
            RelicToEquip = String.Empty;
        }
        else
        {
            RelicToEquip = relicId;
            // The swap runs at once only if the chosen slot already holds a relic; otherwise the
            // relic is highlighted and each filled slot gets the overlay to prompt a slot pick.
            if (RelicToSwapOut >= 0 && RelicToSwapOut < GameState.Player.Guild.ActiveRelics.Count)
            {
                DoSwap();
            }
            else
            {
                VisibleRelics.Find(x => x.name == RelicToEquip).Overlay.SetActive(true);
                equippedSlotSprite = "relic_slot_equipped_overlay";
            }
        }
        // Only filled slots are restyled: they show the overlay while waiting for a slot, and the
        // enabled sprite after a cancel or a swap.
        for (int i = 0; i < GameState.Player.Guild.ActiveRelics.Count; ++i)
        {
            RelicStates[i].SetSprite(equippedSlotSprite);
        }
    }

    protected void DoSwap()
    {
        // Needs RelicToSwapOut to index a filled slot and RelicToEquip to have a guild inventory
        // entry. The transaction is queued, and local state is changed immediately without waiting
        // for it.
        var relicSwap = GameState.Player.Guild.ActiveRelics[RelicToSwapOut];
        var relicSwapId = relicSwap.GetEntityTemplateId();
        var trans = new GuildEquipRelicTransaction(RelicToEquip, relicSwapId);
        trans.queue();
        var relicEquipped_GO = ServiceLocator.EntityTemplates.getEntityTemplateByName(RelicToEquip);
        // The slot takes the template's GearComponent, the newly equipped relic's inventory
        // quantity drops to zero, and the replaced relic is granted back as one unit.
        GameState.Player.Guild.ActiveRelics[RelicToSwapOut] = relicEquipped_GO.GetComponent<GearComponent>();
        GameState.Player.Guild.Inventory.Values[RelicToEquip].Quantity = 0.0;
        GameState.Player.Guild.GrantResource(relicSwapId, 1);
        GameState.Player.Guild.ResetRelicBuffs();

        // Both affected entries recompute their button state from the updated inventory.
        VisibleRelics.Find(x => x.name == relicSwapId).SetButtonState();
        VisibleRelics.Find(x => x.name == RelicToEquip).SetButtonState();
        GameState.Player.Guild.SendSystemMessage(HB.LocWithParams("guild_chat_relic_equipped", Hash.Create("relic", HB.Loc(RelicToEquip, "Gear"))));
        GameState.Player.Guild.BroadcastRelicUpdate();
        // Both picks are cleared before the redraw, so the slots show no pending selection.
        RelicToEquip = String.Empty;
        RelicToSwapOut = -1;
        ShowRelicState();
    }
}
