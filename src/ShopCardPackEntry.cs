using UnityEngine;

/// <summary>
/// A card pack's row on the shop's heroes page: name, price, how much of the paying currency the
/// player holds, and a buy button. Buying takes the pack's cost and opens the reveal; with too
/// little currency it opens the out-of-resource popup. A pack that would overfill the library
/// offers the library expansion instead.
/// </summary>
public class ShopCardPackEntry : MonoBehaviour
{
    public tk2dTextMesh NameText;
    public tk2dTextMesh CostText;
    public tk2dTextMesh AvailableText;
    public tk2dButton BuyButton;

    public bool usePremiumCurrencyIcon;

    private GameObject m_cardPack;

    public ShopPopup ParentPopup { get; set; }

    public void Setup(GameObject cardPack, ShopPopup parentPopup)
    {
        m_cardPack = cardPack;
        ParentPopup = parentPopup;
        usePremiumCurrencyIcon = costCurrency() == "e_resource_premiumgem";
        NameText.text = cardPack.GetMarketName();
        NameText.Commit();
        BuyButton.targetObject = gameObject;
        BuyButton.messageName = "OnBuyClicked";
        refreshPlayerInventory(false);
    }

    private string costCurrency()
    {
        RequirementSet purchase = m_cardPack.GetComponent<MarketComponent>().ComputedCosts.GetRequirementSetByName(MarketComponent.PURCHASE);
        return purchase != null && purchase.Requirements.Length > 0 ? purchase.Requirements[0].CounterName : null;
    }

    public string getCurrentCost()
    {
        return m_cardPack.GetComponent<MarketComponent>().GetMarketPurchaseValue().ToString("N0");
    }

    /// <summary>
    /// How much of the pack's paying currency (its runes, or gems) the player holds.
    /// </summary>
    public double getNumAvailable()
    {
        string currency = costCurrency();
        return currency == null ? 0 : GameState.Player.GetResourceValue(currency);
    }

    /// <summary>
    /// Rereads the price and the player's holdings; animate pulses the holdings text.
    /// </summary>
    public void refreshPlayerInventory(bool animate)
    {
        CostText.text = getCurrentCost();
        CostText.Commit();
        AvailableText.text = HB.LocWithParams("number_available", "General", Hash.Create(new object[] { "num", ((int)getNumAvailable()).ToString() }));
        AvailableText.Commit();
        if (animate)
        {
            iTween.PunchScale(AvailableText.gameObject, iTween.Hash("amount", new Vector3(0.3f, 0.3f, 0f), "time", 0.5f));
        }
    }

    public void OnBuyClicked()
    {
        MarketComponent market = m_cardPack.GetComponent<MarketComponent>();
        if (!HeroRevealPopup.PackFitsLibrary(m_cardPack, null, null))
        {
            return;
        }
        if (market.CanPurchase)
        {
            market.DoCosts();
            refreshPlayerInventory(false);
            HeroRevealPopup.Open(market.MarketFrame, m_cardPack, this, false);
        }
        else if (!market.CostsMet)
        {
            string currency = costCurrency();
            int shortage = market.GetMarketPurchaseValue() - (int)GameState.Player.GetResourceValue(currency);
            OutOfResourcePopupBehavior.Open(currency, shortage);
        }
    }
}
