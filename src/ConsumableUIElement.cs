/*
 * Builds one consumable tile from the cached ConsumableUIElement prefab, showing the player's
 * current count of a resource, its friendly name and its icon. Create wires up the child text
 * meshes, button and anchor by name, then requests the icon through a callback. Clicks are
 * forwarded to the message target with the resource name, and UpdateConsumableUIElement re-reads
 * the count.
 */
using System;
using UnityEngine;

public class ConsumableUIElement : MonoBehaviour
{
	private string m_resourceName = null;
	private GameObject m_messageTarget = null;
	private tk2dTextMesh m_quantityText = null;
	private tk2dTextMesh m_friendlyName = null;
	private tk2dButton m_button = null;
	private tk2dSprite m_sprite = null;
	private Transform m_spriteAnchor = null;

	public static ConsumableUIElement Create(string resourceName, GameObject messageTarget)
	{
		// Create the entity
		GameObject entityPrefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceName);
		GameObject elementObject = ServiceLocator.ResourceCache.Create("ConsumableUIElement");

		ConsumableUIElement cuieComp = elementObject.GetComponent<ConsumableUIElement>();
		cuieComp.m_messageTarget = messageTarget;
		cuieComp.m_resourceName = resourceName;

		// Get the UI elements
		cuieComp.m_quantityText = elementObject.transform.Find("QuantityText").gameObject.GetComponent<tk2dTextMesh>();
		cuieComp.m_button = elementObject.transform.Find("Button").gameObject.GetComponent<tk2dButton>();
		cuieComp.m_spriteAnchor = elementObject.transform.Find("SpriteAnchor");
		cuieComp.m_friendlyName = elementObject.transform.Find("FriendlyName").gameObject.GetComponent<tk2dTextMesh>();

		// retrieve the icon component
		IconComponent icon = entityPrefab.GetComponent<IconComponent>();
		// The icon arrives through this callback, so m_sprite stays null until it fires; the
		// sprite is then parented to SpriteAnchor and pushed to z -2 so it draws in front.
		ServiceLocator.ResourceCache.FetchIconComponentAsset(icon.Default, cuieComp.gameObject, delegate(GameObject prefab)
		{
			// Grab the sprite
			cuieComp.m_sprite = prefab.GetComponent<tk2dSprite>();
			cuieComp.m_sprite.transform.parent = cuieComp.m_spriteAnchor;
			cuieComp.m_sprite.transform.localPosition = new Vector3(0, 0, -2.0f); // move it in front of the sprite anchor! z
		});

		// update the text
		cuieComp.m_quantityText.text = ((int)GameState.Player.GetResourceValue(resourceName)).ToString();
		cuieComp.m_quantityText.Commit();

		// update the friendly name					
		string friendlyName = entityPrefab.GetResourceFriendlyName();
		// Each space-separated word goes on its own line with a trailing newline, e.g. "Small
		// Potion" becomes "Small\nPotion\n".
		string[] names = friendlyName.Split(' ');
		string formattedName = string.Empty;
		foreach (string name in names)
		{
			formattedName = formattedName + name + "\n";
		}
		
		cuieComp.m_friendlyName.text = formattedName;
		cuieComp.m_friendlyName.Commit();
		
		return cuieComp;
	}

	public void OnConsumableClicked()
	{
		if (String.IsNullOrEmpty(m_resourceName) == false)
		{
			m_messageTarget.SendMessage("OnConsumableClicked", m_resourceName.ToString());
		}
	}
    #region internal

	private void updateText()
	{
		int quantity = (int)GameState.Player.GetResourceValue(m_resourceName);
		m_quantityText.text = quantity.ToString();
		m_quantityText.Commit();
	}

    #endregion

	/// <summary>
	/// Call only after the icon callback has assigned m_sprite.
	/// </summary>
	public void SetLayer(int layer)
	{
		gameObject.layer = layer;
		m_quantityText.gameObject.layer = layer;
		m_button.gameObject.layer = layer;
		m_sprite.gameObject.layer = layer;
		m_spriteAnchor.gameObject.layer = layer;
		m_friendlyName.gameObject.layer = layer;
	}

	public void UpdateConsumableUIElement()
	{
		updateText();
	}
}
