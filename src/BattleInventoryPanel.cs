/*
 * Shows up to three capture-tagged buff items as entries on a battle panel, and passes clicks and
 * availability checks on to the battle scene controller. Setup fills BuffItems from entity
 * templates tagged "capture", sets up the matching entries and leaves every entry hidden. FadeIn
 * then tweens the background alpha from 0 to 1 and shows the filled entries only once that tween
 * finishes. FadeOut hides the underlay and entries at once and fades the background out, turning
 * it off at the end. Reset, onFadedIn and FadeOut all index ItemEntries by BuffItems.Count, so
 * ItemEntries must hold at least that many entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleInventoryPanel : MonoBehaviour
{

    public BattleScene controller;
    public tk2dSprite Background;
    public tk2dSprite AlphaUnderlay;
    public List<BattleInventoryEntry> ItemEntries;

    /// <summary>
    /// Template ids of the buff items in the order the tag lookup returned them; entry i shows
    /// BuffItems[i].
    /// </summary>
    protected List<string> BuffItems = new List<string>();

	public void Setup() {
        GetItemBuffs();

        // Entries past BuffItems.Count are not set up but are still hidden. For example, 5 entries
        // and 2 items leave entries 2 to 4 without an item.
        for (int itemIndex = 0; itemIndex < ItemEntries.Count; itemIndex++) {
            if (itemIndex < BuffItems.Count) {
                ItemEntries[itemIndex].Setup(BuffItems[itemIndex]);
            }

            // Don't want to play animation on initial drop since it's swapped out it'll play strangely
            ItemEntries[itemIndex].gameObject.SetActive(false);
        }
	}

    protected void GetItemBuffs() {
        List<GameObject> items = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("capture");

        for (int itemIndex = 0; itemIndex < items.Count; itemIndex++) {
            // Caps the list at three: with five tagged templates, only the first three ids are
            // added.
            if (itemIndex >= 3) {
                break;
            }

            BuffItems.Add(items[itemIndex].GetEntityTemplateId());
        }
    }

    public void Reset() {
        for (int entryIndex = 0; entryIndex < BuffItems.Count; entryIndex++) {
            ItemEntries[entryIndex].Reset();
        }
    }

    public bool HasCapturableTarget() {
        return controller.HasCapturableTarget();
    }

    public bool CanAddBuffItem() {
        return controller.CanAddBuffItem();
    }

    public void OnItemClicked(string itemName) {
        controller.OnBuffItemClicked(itemName);
    }

    /// <summary>
    /// Only the first entry whose itemName matches is incremented. A name with no matching entry
    /// changes nothing.
    /// </summary>
    public void UpdatePending(string itemName) {
        for (int entryIndex = 0; entryIndex < ItemEntries.Count; entryIndex++) {
            if (ItemEntries[entryIndex].itemName == itemName) {
                ItemEntries[entryIndex].IncrementPending();
                break;
            }
        }

    }

    public void FadeIn() {
        AlphaUnderlay.gameObject.SetActive(true);
        // Alpha is set to 0 before the object is turned on, so the background does not show at
        // full opacity before the tween starts.
        var col = Background.color;
        Background.color = new Color(col.r, col.g, col.b, 0);
        Background.gameObject.SetActive(true);

        Hashtable t = new Hashtable();
        t["from"] = 0f;
        t["to"] = 1f;
        t["time"] = 0.25f;
        // iTween calls these handlers by name on this gameObject, so renaming
        // onBackgroundAlphaUpdate, onFadedIn or onFadedOut stops the fade callbacks without a
        // compile error.
        t["OnUpdate"] = "onBackgroundAlphaUpdate";
        t["oncomplete"] = "onFadedIn";

        iTween.ValueTo(gameObject, t);
    }

    /// <summary>
    /// Gets each tweened value from 0 to 1, or from 1 to 0, and changes only the background's
    /// alpha, keeping its RGB.
    /// </summary>
    protected void onBackgroundAlphaUpdate(float alpha) {
        Color col = Background.color;
        Background.color = new Color(col.r, col.g, col.b, alpha);
    }

    protected void onFadedIn() {
       for (int entryIndex = 0; entryIndex < BuffItems.Count; entryIndex++) {
            ItemEntries[entryIndex].gameObject.SetActive(true);
       }
    }

    protected void onFadedOut() {
        Background.gameObject.SetActive(false);
    }

    public void FadeOut() {
        AlphaUnderlay.gameObject.SetActive(false);
        // The entries and their click effects vanish at once instead of fading with the
        // background.
        for (int entryIndex = 0; entryIndex < BuffItems.Count; entryIndex++) {
            ItemEntries[entryIndex].ClickEffect.gameObject.SetActive(false);
            ItemEntries[entryIndex].gameObject.SetActive(false);
        }

        Hashtable t = new Hashtable();
        t["from"] = 1f;
        t["to"] = 0f;
        t["time"] = 0.25f;
        t["OnUpdate"] = "onBackgroundAlphaUpdate";
        t["oncomplete"] = "onFadedOut";

        iTween.ValueTo(gameObject, t);
    }
}
