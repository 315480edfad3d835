/*
 * Shows one limited-time offer in the shop with its price, usual price, discount, granted quantity
 * and a countdown to expiry. SetLto must run before Unity calls Start, because the text setup
 * reads the offer and the purchase item that SetLto resolves. Buying goes through the LTO manager,
 * and only a successful result plays a fly-up of the granted quantity. Update redraws the
 * countdown at most every half second.
 */
using UnityEngine;
using System.Collections.Generic;

public class LtoTreasureItemEntry : MonoBehaviour
{
	public tk2dTextMesh Diamonds;
	public tk2dTextMesh ExpiryText;
	public List<string> FlyupIcons;
	public List<string> FlyUpText;
	public tk2dTextMesh Price;
	public ShopPopup ParentPopup;
	public tk2dTextMesh OldPrice;
	public tk2dTextMesh DiscountPercentageText;
	string m_ltoID;

	/// <summary>
	/// Seconds left until the next countdown redraw; it starts at zero, so the first Update draws
	/// at once.
	/// </summary>
	double m_updateCooldown = 0.0;

	InAppPurchaseComponent m_iap = null;
	LimitedTimeOfferComponent m_lto = null;
	GameObject m_cardEntity = null;

	public void Start()
	{
		initLocalization();
	}

	private void initLocalization()
	{
		if(Price != null)
		{
			Price.text = m_iap.FormattedPrice;
			Price.Commit();
		}

		if(DiscountPercentageText != null)
		{
			DiscountPercentageText.text = HB.LocWithParams("lto_popup_discount_off", "General", Hash.Create("amount", m_lto.DiscountPercentage.ToString()));
			DiscountPercentageText.Commit();
		}

		// With no usual price, the old-price label is hidden and the current price moves to local
		// x 0.
		string oldPrice = m_lto.GetOfferUsualPrice();
		if(string.IsNullOrEmpty(oldPrice))
		{
			Price.transform.setLocalX(0f);
			OldPrice.gameObject.SetActive(false);
		}
		else
		{
			OldPrice.text = oldPrice;
			OldPrice.Commit();
		}
	}
	
	public void SetLto(LimitedTimeOfferComponent lto)
	{
		// Routes this object's tk2dUIItem messages, such as the buy click, to its own scripts.
		this.gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		m_lto = lto;
		
		// LinkedIap names an entity template whose InAppPurchaseComponent supplies the price and
		// the granted contents.
		GameObject iapEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(m_lto.LinkedIap);
		m_iap = iapEntity.GetComponent<InAppPurchaseComponent>();
		
		FlyupIcons = new List<string>();
		FlyUpText = new List<string>();
		// Fly-up data and the diamond count are filled only for exactly one grant; otherwise the
		// lists stay empty. Under a comma-grouping culture, a quantity of 1500 becomes "+1,500".
		if(m_iap.Contents.Count == 1)
		{
			Grant grant = m_iap.Contents[0];
			GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(grant.EntityTemplateId);
			FlyupIcons.Add(go.GetComponent<IconComponent>().Default);
			FlyUpText.Add("+"+grant.Quantity.ToString("N0"));
			this.Diamonds.text = grant.Quantity.ToString("N0");
		}
	}
	
	// Called By UI
	public void OnBuyButtonClicked()
	{
		ServiceLocator.LtoManager.PurchaseLto(m_lto, delegate(IAPResult result)
		{
			// The fly-up plays only once the store has charged for the offer.
			if(result.Successful)
			{
				ShowFlyupText();
			}
		});
	}
	
	public void Update()
	{
		if(m_updateCooldown > 0)
		{
			m_updateCooldown -= Time.deltaTime;
		}
		if(m_updateCooldown <= 0)
		{
			// A positive remaining time gives a countdown; zero or less shows the generic
			// limited-time text.
			double timeRemaining = ServiceLocator.LtoExpiryObserver.LtoAvailableUntil(m_lto);
			if(timeRemaining > 0)
			{
				ExpiryText.text = Util.FormatTime(timeRemaining, true, true);
			}
			else
			{
				ExpiryText.text = HB.Loc("limited_time");
			}
			ExpiryText.Commit();
			m_updateCooldown = 0.5;		// update every 500ms so we don't waste cpu cycles
		}
	}
	
	public void ShowFlyupText()
	{
		FlyupStatusText.MultiShow(FlyUpText, FlyupIcons, new Vector3(GameConstants.SCREEN_CENTER, GameConstants.SCREEN_CENTERY, -1500));
		ServiceLocator.SoundManager.StopClip ("HB Store Purchase Stinger");
		ServiceLocator.SoundManager.PlayClip ("HB Store Purchase Stinger");
	}
}
