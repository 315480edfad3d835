/*
 * Asks the player to confirm spending premium gems for an amount of some resource. Open sets
 * AmountRequired before Unity calls Start, which fills in default title and body text, converts
 * the amount into a gem cost and checks whether the gem wallet has room. OnOkayClicked then takes
 * one of three paths. It closes when the wallet is full. It notifies OnCloseTarget with the
 * success message when enough gems are held. Otherwise it sends the player to the shop or to an
 * out-of-resource popup.
 */
using UnityEngine;

public class PremiumSpendPopup : PopupBehavior {

	public GameObject OnCloseTarget;
	public string OnClosePurchaseSuccessfulMessageName;
	public string OnClosePurchaseDidNothingMessageName;
	/// <summary>
	/// Set in Start; SetTitleText reads it when given an empty text, so it must not be called that
	/// way before Start.
	/// </summary>
	protected GameObject ResourceEntity;
	public GameObject CurrencyRequiredTextGO;
	public int AmountRequired;
	public string BodyText;
	public string TitleText;
	/// <summary>
	/// Derived in Start from AmountRequired and the conversion rate; OnOkayClicked compares the
	/// player's gems against it.
	/// </summary>
	public int PremiumCurrencyRequired;
	public GameObject TitleTextGO;
	public GameObject BodyTextGO;
	public GameObject OkButtonGO;
	public GameObject CloseButtonGo;
	public GameObject PremiumCurrencySprite;
	/// <summary>
	/// False when the wallet lacks room, in which case OK only closes.
	/// </summary>
	public bool WalletHasSpace = true;
	
	void Start() {
		ResourceEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_resource_premiumgem", false);

		if (string.IsNullOrEmpty(TitleText)) {
			TitleText = "Use your " + ResourceEntity.GetResourceFriendlyName();
		}

		TitleTextGO.GetComponent<tk2dTextMesh>().text = TitleText;
		TitleTextGO.GetComponent<tk2dTextMesh>().Commit();

		if (string.IsNullOrEmpty(BodyText)) {
			BodyText = "Spend " + AmountRequired.ToString() + "?";
		}

		BodyTextGO.GetComponent<tk2dTextMesh>().text = BodyText;
		BodyTextGO.GetComponent<tk2dTextMesh>().Commit();

		ResourceComponent rc = ResourceEntity.GetComponent<ResourceComponent>();
		// Rounds the absolute product up; for example, a rate of 0.3 and AmountRequired of 25 give
		// 7.5, shown as 8.
		PremiumCurrencyRequired = Mathf.CeilToInt(Mathf.Abs((float)rc.getPremiumConversionRate() * AmountRequired));
		
		CurrencyRequiredTextGO.GetComponent<tk2dTextMesh>().text = PremiumCurrencyRequired.ToString();
		CurrencyRequiredTextGO.GetComponent<tk2dTextMesh>().Commit();

		// -1 means no capacity limit: capacity is read only when MaxQuantityResource is set, and
		// the check below ignores -1. With capacity 100, 90 held and AmountRequired 20, the sum of
		// 110 exceeds 100, so the full-wallet texts are shown.
		double walletMax = -1;
		if (!string.IsNullOrEmpty(ResourceEntity.GetComponent<ResourceComponent>().MaxQuantityResource) ) {
			walletMax = GameState.Player.GetResourceValue("e_resource_premiumgem_capacity");
		}
		double currentAmount = GameState.Player.GetResourceValue("e_resource_premiumgem");

		if(AmountRequired + currentAmount > walletMax && walletMax != -1) {
			WalletHasSpace = false;
			PremiumCurrencySprite.active = false;

			TitleTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("premiumspend_wallet_title");
			TitleTextGO.GetComponent<tk2dTextMesh>().Commit();

			CurrencyRequiredTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("close_app_prompt_ok");
			CurrencyRequiredTextGO.GetComponent<tk2dTextMesh>().Commit();

			BodyTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("premiumspend_wallet_body");
			BodyTextGO.GetComponent<tk2dTextMesh>().Commit();

			// With the gem sprite hidden, the label moves left by a fixed offset.
			CurrencyRequiredTextGO.transform.Translate(new Vector3(-24.93f, 0, 0));

		} else {
			WalletHasSpace = true;
			PremiumCurrencySprite.active = true;
		}
	}

	public override void HandleEscapeIntent() {
		OnCloseClicked();
	}
	
	/// <summary>
	/// Both branches call Close before notifying. When gems are short, the shop's Treasures tab
	/// opens if CAN_BUY_PREMIUMGEMS is set; otherwise an out-of-resource popup opens for the full
	/// PremiumCurrencyRequired.
	/// </summary>
	void OnOkayClicked() {
		if (!WalletHasSpace) {
			Close();
		} else {

			StatsLogOk();

			if (GameState.Player.GetResourceValue("e_resource_premiumgem") >= PremiumCurrencyRequired) {
				ServiceLocator.SoundManager.PlayClip("coin_drop");

				Close();
				if (OnCloseTarget != null) {
					OnCloseTarget.SendMessage(OnClosePurchaseSuccessfulMessageName);
				}

			} else {
				// open up premium currency store popup
				Close();

				if (GameConstants.CAN_BUY_PREMIUMGEMS) {
					ShopPopup.Open("Treasures");
				} else {
					OutOfResourcePopupBehavior.Open ("e_resource_premiumgem", PremiumCurrencyRequired, "");
				}
			}
		}
	}
	
	/// <summary>
	/// Retries the confirmation only when the player now holds enough gems; otherwise nothing
	/// happens.
	/// </summary>
	void OnPremiumCurrencyPurchaseSuccessful() {
		if (GameState.Player.GetResourceValue("e_resource_premiumgem") >= PremiumCurrencyRequired) {
			// user has enough to purchase... 
			OnOkayClicked();
		}
	}
	
	void OnUserCancelledPremiumPurchase() {
		GameLog.info("User cancelled a premium purchase");
	}
	
	void OnCloseClicked() {

		StatsLogCancel();

		// The did-nothing message is sent only when a name is set, unlike the success path, which
		// does not check the name.
		if (OnCloseTarget != null && !string.IsNullOrEmpty( OnClosePurchaseDidNothingMessageName )  ) {
			OnCloseTarget.SendMessage(OnClosePurchaseDidNothingMessageName);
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
			return "PremiumSpendPopup";
		}
	}
	#endregion

	/// <summary>
	/// Start derives every text and the gem cost from AmountRequired, so it is assigned here,
	/// before Start runs.
	/// </summary>
	public static PremiumSpendPopup Open(string resourceEntityName, int amountRequired) {
		GameObject popupGo = ServiceLocator.ResourceCache.Create("PremiumSpendPopup");
		PremiumSpendPopup popup = popupGo.GetComponent<PremiumSpendPopup>();
		popup.AmountRequired = amountRequired;
		ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}

	/// <summary>
	/// Calling this after Start overwrites the text Start set, including the full-wallet title.
	/// </summary>
	public void SetTitleText(string text) {
		TitleText = text;

		if (string.IsNullOrEmpty(TitleText)) {
			TitleText = "Use your " + ResourceEntity.GetResourceFriendlyName();
		}
		
		TitleTextGO.GetComponent<tk2dTextMesh>().text = TitleText;
		TitleTextGO.GetComponent<tk2dTextMesh>().Commit();
	}

	public void SetBodyText(string text) {
		BodyText = text;

		if (string.IsNullOrEmpty(BodyText)) {
			BodyText = "Spend " + AmountRequired.ToString() + "?";
		}

		BodyTextGO.GetComponent<tk2dTextMesh>().text = BodyText;
		BodyTextGO.GetComponent<tk2dTextMesh>().Commit();
	}
	#endregion

	#region stats logging

	/// <summary>
	/// All four stats calls tag the sample with the popup name and the gem resource.
	/// </summary>
	public override void StatsLogShow() {
		ServiceLocator.Stats.CountSample("Dialogs.Show", PopupName, "e_resource_premiumgem");
	}
	public override void StatsLogClose() {
		ServiceLocator.Stats.CountSample("Dialogs.Close", PopupName, "e_resource_premiumgem");
	}
	public override void StatsLogCancel() {
		ServiceLocator.Stats.CountSample("Dialogs.Cancel", PopupName, "e_resource_premiumgem");
	}
	public override void StatsLogOk() {
		ServiceLocator.Stats.CountSample("Dialogs.Ok", PopupName, "e_resource_premiumgem");
	}

	#endregion
}
