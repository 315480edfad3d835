/*
 * Store popup offering eight fixed premium-gem packs, where each button passes its id, gem count
 * and price to StartPurchase. When purchases are enabled, StartPurchase shows a confirmation
 * popup, queues an AdminGrantPremiumCurrencyTransaction and grants the gems at once; otherwise it
 * shows a disabled notice. The OK callbacks and the close button send OnCloseTarget the success or
 * did-nothing message name, then close.
 */
using UnityEngine;

public class PremiumCurrencyStorePopupBehavior : PopupBehavior {
	public GameObject OnCloseTarget;
	public string OnPurchaseSuccessfulMessage;
	public string OnPurchaseDidNothingMessage;
	public GameObject CloseButtonGo;

	public void OnPackOption1Clicked() {
		StartPurchase(1, 5, 0.99f);
	}

	public void OnPackOption2Clicked() {
		StartPurchase(2, 10, 1.99f);
	}

	public void OnPackOption3Clicked() {
		StartPurchase(3, 30, 4.99f);
	}
	
	public void OnPackOption4Clicked() {
		StartPurchase(4, 50, 7.99f);
	}
	
	public void OnPackOption5Clicked() {
		StartPurchase(5, 100, 14.99f);
	}
	
	public void OnPackOption6Clicked() {
		StartPurchase(6, 250, 29.99f);
	}
	
	public void OnPackOption7Clicked() {
		StartPurchase(7, 600, 49.99f);
	}
	
	public void OnPackOption8Clicked() {
		StartPurchase(8, 1000, 99.99f);
	}

	/// <summary>
	/// Gems are granted before the OK popup is dismissed, so that OK only notifies OnCloseTarget
	/// and closes. For example, pack 3 queues (3, 30, 4.99) and adds 30 e_resource_premiumgem.
	/// </summary>
	protected void StartPurchase(int packageId, int amountPurchased, float price) {

		if (!GameConstants.ENABLE_PREMIUM_PURCHASES)
		{
			// Returns before any transaction or grant, and this popup's OK routes to the
			// did-nothing message.
			OKPopupBehavior.Open("IAP Disabled", "In app purchases are currently disabled!", gameObject, "OnDevPopupPurchaseDisabledOkayClicked");
			return;
		}

		// dev popup

		OKPopupBehavior.Open ("Dev Purchase!", "You Just Bought " + amountPurchased + " for $" + price, gameObject, "OnDevPopupOkayClicked");

		GameLog.info("Starting purchase for package id " + packageId + " : " + amountPurchased + " for $" + price);

		AdminGrantPremiumCurrencyTransaction transaction = new AdminGrantPremiumCurrencyTransaction (packageId, amountPurchased, price);
		transaction.queue ();

		// update resource
		GameState.Player.GrantResource("e_resource_premiumgem", amountPurchased);
	}

	// callbacks from okay popups in subcalls

	protected void OnDevPopupPurchaseDisabledOkayClicked() {
		if (OnCloseTarget != null) {
			OnCloseTarget.SendMessage(OnPurchaseDidNothingMessage);
		}

		Close();
	}

	protected void OnDevPopupOkayClicked() {
		if (OnCloseTarget != null) {
			OnCloseTarget.SendMessage(OnPurchaseSuccessfulMessage);
		}
		
		Close();
	}
	
	void Start() {

	}

	void OnCloseClicked() {
		if (OnCloseTarget != null) {
			OnCloseTarget.SendMessage(OnPurchaseDidNothingMessage);
		}
		
		Close();
	}

	#region Popup behavior

	public override void CleanUp() {
		//Get rid of the popup
		GameObject.DestroyObject(gameObject);
	}

	#region Public Properties
	public override string PopupName {
		get {
			return "PremiunCurrencyStorePopup";
		}
	}
	#endregion

	/// <summary>
	/// Instantiates the BuyPremiumCurrencyPopup prefab from the resource cache and hands its
	/// component to the popup service, so the prefab must carry this component.
	/// </summary>
	public static PremiumCurrencyStorePopupBehavior Open() {
		GameObject popupGo = ServiceLocator.ResourceCache.Create("BuyPremiumCurrencyPopup");
		PremiumCurrencyStorePopupBehavior popup = popupGo.GetComponent<PremiumCurrencyStorePopupBehavior>();
		ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}
	#endregion
}
