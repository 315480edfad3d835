/*
 * Fills one inventory row with a resource's friendly name and quantity, and dims or restores its
 * use button. SetDisabled and SetEnabled change the button's tint and its enabled flag together,
 * so its look matches whether it accepts input.
 */
using UnityEngine;

public class InventoryItemBehavior : MonoBehaviour 
{
	public GameObject UseButton;
	public GameObject UseText;
	public GameObject InventoryItemNameText;
	public GameObject InventoryItemIcon;
	public InventoryPopupBehavior ipb;
	public GameObject InventoryItemQuantity;
	
	public void UpdateForItem(InventoryItem item)
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.Resource);
		tk2dTextMesh itemName = InventoryItemNameText.GetComponent<tk2dTextMesh>();
		itemName.text = entityTemplate.GetResourceFriendlyName();
		itemName.Commit();
		
		tk2dTextMesh quantity = InventoryItemQuantity.GetComponent<tk2dTextMesh>();
		// Shown as a bare number, without the "x" prefix.
		quantity.text = item.Quantity.ToString();
		quantity.Commit();
	}
	
	public void SetDisabled()
	{
		GameLog.info("Dimming the button...");
		tk2dSprite buttonSprite = UseButton.GetComponent<tk2dSprite>();
		buttonSprite.color = new Color(0.3529412f, 0.3529412f, 0.3529412f, 255f);
		
		tk2dButton button = UseButton.GetComponent<tk2dButton>();
		button.enabled = false;
	}
	
	public void SetEnabled()
	{
		tk2dSprite buttonSprite = UseButton.GetComponent<tk2dSprite>();
		buttonSprite.color = new Color(1f, 1f, 1f, 1f);
		
		
		tk2dButton button = UseButton.GetComponent<tk2dButton>();
		button.enabled = true;
	}
}
