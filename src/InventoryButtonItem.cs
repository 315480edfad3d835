/*
 * Sets up one inventory button for an entity template: it shows the template's friendly name, an
 * "x"-prefixed quantity badge and an icon that is fetched asynchronously. When the template has a
 * GearComponent and an equip popup is assigned, clicks go to that popup's SelectGear with the
 * button passed as the argument. The button also grays out if the Equip requirements fail for the
 * popup's current actor. Setup must run before SetupIcon or UpdateQuantity, because it stores the
 * template id that both of them read. shouldGrayOut carries the requirement result to the icon
 * callback, which may finish after Setup returns.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryButtonItem : MonoBehaviour
{

    public GameObject Icon;
    public GameObject TitleText;
    public GameObject NumberBackground;
    public GameObject NumberText;
    public GameObject ActiveOverlay;
    public GameObject SelectedHighlight;
    public GearComponent gc;
    /// <summary>
    /// Assigned only when the template has a GearComponent.
    /// </summary>
    public Dictionary<string, object> PersistentData = null;

    private bool shouldGrayOut = false;
    private bool loadingAsset = false;
	
    private EquipGearPopup _equipPopup = null;
    public EquipGearPopup equipPopup {
        get {return _equipPopup;}
        set {_equipPopup = value;}
    }
    private string etId;
	
	public void Setup(string entityTemplateId, string quantity, Dictionary<string, object> data)
	{
        etId = entityTemplateId;
        var entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        if (entityTemplate.HasComponent<GearComponent>())
        {
            gc = entityTemplate.GetComponent<GearComponent>();
            this.PersistentData = data;
        }
        // The badge is hidden for non-gear items and for an empty or "1" quantity; for example,
        // gear with quantity "3" shows "x3".
        if (gc == null || string.IsNullOrEmpty(quantity) || quantity == "1")
	    {
            NumberBackground.SetActive(false);
            NumberText.GetComponent<tk2dTextMesh>().text = string.Empty;
            NumberText.GetComponent<tk2dTextMesh>().Commit();
        }
        else
	    {
            NumberText.GetComponent<tk2dTextMesh>().text = "x" + quantity;
            NumberText.GetComponent<tk2dTextMesh>().Commit();
        }
        SetupIcon();

        TitleText.GetComponent<tk2dTextMesh>().text = entityTemplate.GetFriendlyName();
        TitleText.GetComponent<tk2dTextMesh>().Commit();
		
        RequirementCollection reqs = new RequirementCollection();
        // equipPopup must be assigned before Setup, or no click routing or requirement check
        // happens.
        if (gc != null && equipPopup != null)
        {
            gameObject.GetComponent<tk2dButton>().messageName = "SelectGear";
            gameObject.GetComponent<tk2dButton>().targetObject = equipPopup.gameObject;
            gameObject.GetComponent<tk2dButton>().PastSelfAsArg = true;

            reqs = gc.Requirements;

            var parameters = new Dictionary<string, object>();
            // The requirement check receives the popup actor's entity instance under the "slot"
            // key.
            parameters["slot"] = equipPopup.CurrentActor.EntityInstance;

            var check = reqs.Check("Equip", null, parameters);
            if (!check.Success)
            {
                // A failed check sets the indent sprite for every button state, so pressing the
                // button does not restore the normal look.
                gameObject.GetComponent<tk2dSprite>().SetSprite("Item_Indent");

                gameObject.GetComponent<tk2dButton>().buttonDownSprite = "Item_Indent";
                gameObject.GetComponent<tk2dButton>().buttonUpSprite = "Item_Indent";
                gameObject.GetComponent<tk2dButton>().buttonPressedSprite = "Item_Indent";

                shouldGrayOut = true;

                // If the icon child already exists, it is grayed now; an icon still loading is
                // grayed in the fetch callback instead.
                if (Icon && Icon.GetComponentInChildren<tk2dSprite>() != null)
                {
                    Icon.GetComponentInChildren<tk2dSprite>().LightGrayOut();
                }
            }
        }
	}
    public int UpdateQuantity()
    {
        // Reads the live count from the player inventory by template id; a missing entry clears
        // the text and returns 0.
        if (GameState.Player.Inventory.Values.ContainsKey(etId))
        {
            NumberText.GetComponent<tk2dTextMesh>().text = "x" + GameState.Player.Inventory.Values[etId].Quantity.ToString();
            NumberText.GetComponent<tk2dTextMesh>().Commit();
            return (int)GameState.Player.Inventory.Values[etId].Quantity;
            
        }
        else
        {
            NumberText.GetComponent<tk2dTextMesh>().text = string.Empty;
            NumberText.GetComponent<tk2dTextMesh>().Commit();
            return 0;
        }
    }
    public void SetupIcon()
    {
        // Skips fetching only when an icon child exists and no fetch is pending.
        if (Icon.transform.childCount > 0 && !loadingAsset)
            return;
        loadingAsset = true;
        var entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(etId);
        var iconComponent = entityTemplate.GetComponent<IconComponent>();
        var small = iconComponent.Small;
        // Falls back to the Default icon when Small is null or empty.
        if (string.IsNullOrEmpty(small))
        {
            small = iconComponent.Default;
        }
        ServiceLocator.ResourceCache.FetchIconComponentAsset(small, Icon.gameObject, delegate(GameObject inventoryItemIcon)
        {
            // Keeps the icon only if the button's x lies in [-SCREEN_WIDTH/2, 1.5*SCREEN_WIDTH];
            // with a width of 960 that is -480 to 1440. Otherwise the icon and any existing
            // children are destroyed.
            if (this.gameObject.transform.position.x >= -GameConstants.SCREEN_WIDTH / 2 && this.gameObject.transform.position.x <= GameConstants.SCREEN_WIDTH * 1.5)
            {
                Icon.AddChild(inventoryItemIcon);
                inventoryItemIcon.transform.localPosition = Vector3.zero;
                if (shouldGrayOut)
                    inventoryItemIcon.GetComponent<tk2dSprite>().LightGrayOut();
                loadingAsset = false;
            }
            else
            {
                Destroy(inventoryItemIcon);
                this.CleanupIcon();
                loadingAsset = false;
            }
        });
    }
    public void CleanupIcon()
    {
        Icon.DestroyAllChildren();
    }

    public void ToggleSelect()
    {
        // Flips the current state, so two calls restore the original.
        SelectedHighlight.SetActive(!SelectedHighlight.activeSelf);
    }
}
