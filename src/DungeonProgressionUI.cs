/*
 * Drives the in-dungeon HUD: a lazily created instance shows a status bar per occupied squad slot,
 * tracks which bar is selected, and applies healing or revive consumables to that hero. Button
 * clicks are relayed as SendMessage calls to MessageTarget, which must be set before Show.
 * Selecting a bar hides the move button; deselecting restores it and destroys the spotlight popup.
 * Hide tears down the bars and destroys the object, so the next Instance read builds a fresh one.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonProgressionUI : MonoBehaviour 
{
    #region internal

	/// <summary>
	/// Horizontal spacing between status bars; the outer pair sits at twice this, 280.
	/// </summary>
	const float m_hsbWidth = 140.0f;
	const float m_hsbHeight = 0.0f;
	const float m_hsbChicletScaleFactor = 0.9f;
	const int   m_consumablesPerPage = 3;
	const float m_consumableUIElementPadding = 90.0f;

	static DungeonProgressionUI m_Instance;
	
	public static DungeonProgressionUI Instance
	{
		get 
		{
			if(m_Instance == null)
			{
				GameObject dpuiInst = ServiceLocator.ResourceCache.Create("DungeonProgressionUI");
				dpuiInst.SetActive(false);
				dpuiInst.transform.parent = ServiceLocator.HUD.transform;

				m_Instance = dpuiInst.GetComponent<DungeonProgressionUI>();
			}

			// Child references are looked up by name on every read, not only on creation, so
			// renaming these children breaks every caller.
			m_Instance.BackFrame = m_Instance.transform.Find("BackFrame").gameObject;
			m_Instance.ChicletAnchor = m_Instance.transform.Find("ChicletAnchor").gameObject;
			m_Instance.ExitButton = m_Instance.transform.Find("ExitButton").gameObject;
			m_Instance.HomeButton = m_Instance.transform.Find("HomeButton").gameObject;
			m_Instance.MoveButton = m_Instance.transform.Find("MoveButton").gameObject;

			return m_Instance;
		}
	}


	#endregion
	
	public SpotlightMaskPopup SpotlightMaskPopup = null;
	public GameObject BackFrame = null;
	public GameObject ChicletAnchor = null;
	public GameObject InventoryPopup = null;
	public GameObject ExitButton = null;
	public GameObject HomeButton = null;
	public GameObject MoveButton = null;
	public GameObject MessageTarget = null;

	private List<HeroStatusBar> m_heroStatusBars = null;
	private HeroStatusBar m_selectedHSB = null;

	private List<ConsumableUIElement> m_consumableUIElements = null;
	private List<ConsumableUIElement> m_healPotionUIElements = null;
	private List<ConsumableUIElement> m_revivePotionUIElements = null;
	private int m_healPotionsPage = 0;
	private int m_revivePotionsPage = 0;
	private bool m_showingHealConsumables = false;
	private bool m_showingReviveConsumables = false;
    private HeroDetailsPopup m_heroDetailsPopup;

    #region assets

	public void Show()
	{
		GameLog.assert(MessageTarget != null, "DungeonProgressionUI.Show() : Error: MessageTarget was not set before calling Show()");
		
		// The bar list is recreated here, so Hide and the per-bar methods rely on Show having run
		// first.
		m_heroStatusBars = new List<HeroStatusBar>();

		gameObject.SetActive(true);
		gameObject.transform.parent = ServiceLocator.HUD.gameObject.transform;

		Vector3 parentPosition = ChicletAnchor.transform.localPosition;

		List<Slot> heroSlots = new List<Slot>();

		// Null slots are skipped, so heroes are packed into positions in order regardless of gaps
		// in the squad.
		foreach (Slot s in GameState.Deck.Squad.Slots)
		{
			if (s != null)
			{
				heroSlots.Add(s);
			}
		}

		// ok now add the hsb's
		if (heroSlots.Count >= 1)
		{
			// Bars fan out from the anchor: the first at centre, the second and third at -140 and
			// +140, the fourth and fifth at -280 and +280; a sixth hero or later gets no bar.
			addHeroStatusBar(new Vector3(parentPosition.x, parentPosition.y, parentPosition.z), heroSlots[0]);
		}
		if (heroSlots.Count >= 2)
		{
			addHeroStatusBar(new Vector3(parentPosition.x - m_hsbWidth, parentPosition.y, parentPosition.z), heroSlots[1]);
		}
		if (heroSlots.Count >= 3)
		{
			addHeroStatusBar(new Vector3(parentPosition.x + m_hsbWidth, parentPosition.y, parentPosition.z), heroSlots[2]);
		}
		if (heroSlots.Count >= 4)
		{
			addHeroStatusBar(new Vector3(parentPosition.x - (280.0f), parentPosition.y, parentPosition.z), heroSlots[3]);
		}
		if (heroSlots.Count >= 5)
		{
			addHeroStatusBar(new Vector3(parentPosition.x + (280.0f), parentPosition.y, parentPosition.z), heroSlots[4]);
		}

	}
	public void Hide()
	{
		// first remove all the heros in the slots
		while(m_heroStatusBars.Count > 0)
		{
			// Each call removes the bar from the list, so index 0 always holds the next bar and
			// the loop ends once the list is empty.
			removeHeroStatusBar(m_heroStatusBars[0]);
		}

		gameObject.SetActive(true);
		Destroy(gameObject);
	}
    #endregion

	public void OnMoveButtonClicked()
	{
		foreach(Transform child in MoveButton.transform)
		{
			if(child.tag == "Spotlight")
			{
				child.gameObject.GetComponent<SpotlightMaskPopup>().Hide(true);
			}
		}

		MessageTarget.SendMessage("OnMoveButtonClicked");
	}

	#region clicks
	public void OnHomeButtonClicked()
	{
		MessageTarget.SendMessage("OnHomeButtonClicked");
	}

	public void OnExitButtonClicked()
	{
		MessageTarget.SendMessage("OnExitButtonClicked");
	}

	private void addHeroStatusBar(Vector3 position, Slot slot)
	{
		HeroStatusBar newHsb = HeroStatusBar.Create(slot);
		newHsb.ChicletPortrait.gameObject.transform.localScale = new Vector3(m_hsbChicletScaleFactor, m_hsbChicletScaleFactor, m_hsbChicletScaleFactor);
		newHsb.gameObject.transform.parent = gameObject.transform;
		newHsb.gameObject.transform.localPosition = position;

		setupClickListeners(newHsb.ChicletPortrait);
		newHsb.gameObject.SetActive(true);
		newHsb.UpdateHeroStatusBar();

		m_heroStatusBars.Add(newHsb);
	}

	public void removeHeroStatusBar(HeroStatusBar hsb)
	{
		clearClickListeners(hsb.ChicletPortrait);
		m_heroStatusBars.Remove(hsb);
		Destroy(hsb.gameObject);
	}

	public void refreshHeroStatusBar()
	{
		m_selectedHSB.updateHeroHealthBar();
	}

	void selectHeroStatusBar(HeroStatusBar hsb)
	{
		// Picking a bar resets both potion pages to the first and hides the move button until
		// deselectHeroStatusBar.
		m_selectedHSB = hsb;
		m_healPotionsPage = 0;
		m_revivePotionsPage = 0;

		MoveButton.SetActive(false);
	}

	public void deselectHeroStatusBar()
	{
		GameLog.info("deselectHeroStatusBar Called");
        // SpotlightMaskPopup must be assigned here, since its game object is destroyed on every
        // deselect.
        Destroy(SpotlightMaskPopup.gameObject);
		MoveButton.SetActive(true);
		m_selectedHSB = null;
	}



	#endregion

	private void updateCardSelection(SquadDragElement sde)
	{
		GameObject card = sde.Card;
		GameObject HSBCard = null;
		if(m_selectedHSB != null)
		{
			HSBCard = m_selectedHSB.ChicletPortrait.Card;
		}

		// A bar is selected only when nothing is selected or the tapped card differs, so tapping
		// the selected card again keeps the selection; the bar is found as the drag element's
		// parent.
		if ((HSBCard == null) || (HSBCard != card))
		{
			HeroStatusBar parentHsb = sde.gameObject.transform.parent.gameObject.GetComponent<HeroStatusBar>();
			selectHeroStatusBar(parentHsb);

		}
	}

	private void onCardClicked(DraggableElement elem)
	{
		updateCardSelection(elem as SquadDragElement);
	}
	private void onCardDoubleClicked(DraggableElement elem)
	{
		updateCardSelection(elem as SquadDragElement);
	}

	public void setupClickListeners(SquadDragElement sde)
	{
		sde.OnDoubleTap += new DraggableElementEventHandler(onCardDoubleClicked);
	}

	public void clearClickListeners(SquadDragElement sde)
	{
		// Removing with a new delegate matches the one added in setupClickListeners, since C#
		// delegates compare equal by target and method.
		sde.OnDoubleTap -= new DraggableElementEventHandler(onCardDoubleClicked);
	}

    #region Potion Selection Messages

	public void OnConsumablePopupCloseClicked()
	{
    }

	public void OnSuccessfulPurchase()
	{
		foreach (ConsumableUIElement cuie in m_consumableUIElements)
		{
			cuie.UpdateConsumableUIElement();
		}
	}

	public void OnDismissOORPopup()
	{
		deselectHeroStatusBar();
	}

	public void OnPurchaseDidNothingMessage()
	{
		// nothing
	}

    #endregion

	public void Update()
	{
		// Key D takes 10 HP from the selected hero, K drops it to 0, U refreshes every bar without
		// changing HP, and E calls DebugPrintHeroHP.
		if(Input.GetKeyDown(KeyCode.D) && m_selectedHSB != null)
		{
			m_selectedHSB.Slot.CurrentHp -= 10;
			updateHeroStatusBars();
		}

		if(Input.GetKeyDown(KeyCode.E) && m_selectedHSB != null)
		{
			DebugPrintHeroHP(m_selectedHSB);
		}

		if(Input.GetKeyDown(KeyCode.U))
		{
			updateHeroStatusBars();
		}

		if(Input.GetKeyDown(KeyCode.K) && m_selectedHSB != null)
		{
			m_selectedHSB.Slot.CurrentHp -= m_selectedHSB.Slot.CurrentHp;
			updateHeroStatusBars();
		}
	}

	private void DebugPrintHeroHP(HeroStatusBar hsb)
	{
		StatisticsComponent hpBreakdown = hsb.Slot.EntityInstance.GetComponent<StatisticsComponent>();
	}
	// Out of Resource popup stuff
	private void showOutOfResourcePopup(string resourceName)
	{
		// Offers to buy one unit of the resource. The popup reports back to this object, calling
		// OnSuccessfulPurchase after a purchase and otherwise OnDismissOORPopup, which deselects
		// the hero.
		GameObject popupObj = ServiceLocator.ResourceCache.Create("OutOfCurrencyPopup");
		OutOfResourcePopupBehavior popup = popupObj.GetComponent<OutOfResourcePopupBehavior>();
		popup.GetComponent<tk2dCameraAnchor>().tk2dCamera = ServiceLocator.GameboardCamera;
		ServiceLocator.Popups.OpenPopup(popup);
		popup.OnCloseTarget = gameObject;
		popup.OnClosePurchaseSuccessfulMessageName = "OnSuccessfulPurchase";
		popup.OnClosePurchaseDidNothingMessageName = "OnDismissOORPopup";
		popup.SetTitleText("You need more currency!");
		popup.SetBodyText("Buy the missing 1?");
		popup.AmountRequired = 1;
		popup.ResourceRequired = resourceName;
	}

	public void OnConsumableClicked(string resourceName)
	{
		// If we're out of this item, open the shop
		int quantity = (int)GameState.Player.GetResourceValue(resourceName);
		// Zero or negative stock opens the Items shop and returns before any hero is touched.
		if (quantity <= 0)
		{
			ShopPopup.Open("Items");
			return;
		}

		else if (m_showingHealConsumables)
		{
			// Otherwise the item goes to the selected hero as a heal or a revive, depending on
			// which consumable set is showing; the counts then refresh and the hero is deselected.
			m_selectedHSB.UseHealingPotion(resourceName);
			updateConsumableUIElements();
			deselectHeroStatusBar();
		}
		else if (m_showingReviveConsumables)
		{
			m_selectedHSB.UseReviveScroll(resourceName);
			updateConsumableUIElements();
			deselectHeroStatusBar();
		}
	}

	// updates the values on the heroStatusBar boxes
	// so that if/when we come back to this screen
	// we don't see erroneous hp values
	private void updateHeroStatusBars()
	{
		foreach (HeroStatusBar hsb in m_heroStatusBars)
		{
			hsb.UpdateHeroStatusBar();
		}
	}

	private void updateConsumableUIElements()
	{
		foreach (ConsumableUIElement cuie in m_consumableUIElements)
		{
			cuie.UpdateConsumableUIElement();
		}
	}

	private int getPageCount(List<ConsumableUIElement> consumables)
	{
		// Gives the page count at three per page, e.g. 4 elements give 3/3 + 1 = 2 pages and 3
		// give 2/3 + 1 = 1; Abs makes an empty list count as 1 page.
		return ((Mathf.Abs(consumables.Count - 1) / m_consumablesPerPage) + 1);
	}

    public void OnHeroDetailsClicked()
    {
        // The popup is created only while no earlier one is held, and it shows the selected hero,
        // so a bar must be selected first.
        if (m_heroDetailsPopup == null)
        {
            var prefab = ServiceLocator.ResourceCache.Create("HeroDetailsPopup");
            prefab.GetComponent<tk2dCameraAnchor>().tk2dCamera = ServiceLocator.HUDCamera;
            m_heroDetailsPopup = prefab.GetComponent<HeroDetailsPopup>();
            m_heroDetailsPopup.actor = m_selectedHSB.Slot;
            ServiceLocator.Popups.OpenPopup(m_heroDetailsPopup);
            m_heroDetailsPopup.startAnimation();
        }
    }
}
