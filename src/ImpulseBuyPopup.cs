/*
 * Offers one consumable for immediate purchase. Open creates the popup, fills its texts from the
 * item's template, stores a callback and opens it. On buy, the item is bought if its costs are
 * met; otherwise an out-of-currency popup asks for the shortfall. Either way this popup then
 * closes, and CleanUp sends the stored callback message before destroying the object.
 */
using System;
using UnityEngine;

public class ImpulseBuyPopup : PopupBehavior
{
    protected string _consumableName;
    protected GameObject _consumableObject;
    public GameObject BuyButton;
    public GameObject PriceTextObject;
    public GameObject TitleTextObject;
    public GameObject BodyTextObject;
    public GameObject CallbackObject;
    public string CallbackString;
    /// <summary>
    /// Empty means use the default; SetupUI replaces an empty header or body with generated text.
    /// </summary>
    protected string headerText = string.Empty;
    protected string bodyText = string.Empty;




    public override string PopupName => "ImpulseBuyPopup";

    private void Start()
    {
    }

    public void SetupUI(string itemToBuy)
    {
        this._consumableName = itemToBuy;
        this._consumableObject = ServiceLocator.EntityTemplates.getEntityTemplateByName(this._consumableName);
        // If no template has this name, the texts are left as they were and _consumableObject
        // stays null.
        if (this._consumableObject != null)
        {
            var marketPurchaseValue = this._consumableObject.GetComponent<MarketComponent>().GetMarketPurchaseValue();
            // Default body is "More " plus the item's market name, unless SetupCustomStrings
            // already supplied a body.
            this.bodyText = ((this.bodyText == string.Empty) ? ("More " + this._consumableObject.GetMarketName()) : this.bodyText);
            this.headerText = ((this.headerText == string.Empty) ? "Buy it now" : this.headerText);
            this.PriceTextObject.GetComponent<tk2dTextMesh>().text = marketPurchaseValue.ToString();
            this.PriceTextObject.GetComponent<tk2dTextMesh>().Commit();
            this.TitleTextObject.GetComponent<tk2dTextMesh>().text = this.headerText;
            this.TitleTextObject.GetComponent<tk2dTextMesh>().Commit();
            this.BodyTextObject.GetComponent<tk2dTextMesh>().text = this.bodyText;
            this.BodyTextObject.GetComponent<tk2dTextMesh>().Commit();
        }
    }

    public void SetupCustomStrings(string header, string body)
    {
        this.headerText = header;
        this.bodyText = body;
    }

    public void SetupCallback(GameObject obj, string msg)
    {
        this.CallbackObject = obj;
        this.CallbackString = msg;
    }

    /// <summary>
    /// The currency counter comes from the first requirement of the "Purchase" set. The amount
    /// required is the shortfall, price minus balance: a balance of 30 and a price of 50 give 20,
    /// and the int cast truncates fractions.
    /// </summary>
    public void PopCurrencyBuy()
    {
        var close = this._consumableObject.GetComponent<MarketComponent>().GetMarketPurchaseValue();
        var counterName = this._consumableObject.GetComponent<MarketComponent>().ComputedCosts.GetRequirementSetByName("Purchase").Requirements[0].CounterName;
        var resourceValue = GameState.Player.GetResourceValue(counterName, true);
        var num = close - resourceValue;
        var popupObject = ServiceLocator.ResourceCache.Create("OutOfCurrencyPopup");
        var outOfResourcePopupBehavior = popupObject.GetComponent<OutOfResourcePopupBehavior>();
        // Anchors the out-of-currency popup to the gameboard camera.
        outOfResourcePopupBehavior.GetComponent<tk2dCameraAnchor>().tk2dCamera = ServiceLocator.GameboardCamera;
        ServiceLocator.Popups.OpenPopup(outOfResourcePopupBehavior);
        outOfResourcePopupBehavior.OnCloseTarget = base.gameObject;
        // When that popup closes, it reports back to this object through these two messages. Both
        // handlers only log.
        outOfResourcePopupBehavior.OnClosePurchaseSuccessfulMessageName = "OnSuccessfulOORPurchase";
        outOfResourcePopupBehavior.OnClosePurchaseDidNothingMessageName = "OnDismissOORPopup";
        outOfResourcePopupBehavior.AmountRequired = (int)num;
        outOfResourcePopupBehavior.ResourceRequired = counterName;
        outOfResourcePopupBehavior.SetBodyText(string.Empty);
    }

    public void OnSuccessfulOORPurchase()
    {
        GameLog.debug("Successful");
    }

    public void OnDismissOORPopup()
    {
        GameLog.debug("Dismissed");
    }

    /// <summary>
    /// Closes in both branches, so when currency is short the out-of-currency popup is left open
    /// after this one closes.
    /// </summary>
    public void OnBuyClicked()
    {
        if (!this._consumableObject.GetComponent<MarketComponent>().CostsMet)
        {
            this.PopCurrencyBuy();
        }
        else
        {
            GameLog.debug("You got it");
            this.BuyConsumable();
        }
        this.Close();
    }

    protected void BuyConsumable()
    {
        // Creates an entity instance only to read its market costs and resource contents.
        var consumable = ServiceLocator.EntityTemplates.createEntityByName(this._consumableName);

        var market = consumable.GetComponent<MarketComponent>();
        // Costs are paid before anything is granted.
        market.DoCosts();

        var resource = consumable.GetComponent<ResourceComponent>();
        // Wallet items grant each content entry. Inventory items grant one of the consumable
        // itself per content entry, so an entry list of two grants two.
        foreach (var grant in resource.OnOpen.Contents)
        {
            if (resource.Storage == "wallet")
            {
                grant.DoGrant("ImpulseBuy");
            }
            else if (resource.Storage == "inventory")
            {
                GameState.Player.GrantResource(this._consumableName, 1.0);
            }
        }

        // Records the purchase as a queued transaction of quantity 1 after the local grants.
        var transaction = new BuyConsumableTransaction(this._consumableName, 1);
        transaction.queue();
    }

    public void onExitClicked()
    {
        this.Close();
    }

    public override void CleanUp()
    {
        if (this.CallbackObject != null)
        {
            // The stored message goes out before the popup object is destroyed.
            this.CallbackObject.SendMessage(this.CallbackString);
        }
        UnityEngine.Object.DestroyObject(base.gameObject);
    }

    public static ImpulseBuyPopup Open(string itemToBuy, GameObject callbackObj, string callbackMsg)
    {
        GameLog.debug("Open ImpulseBuyPopup with ");
        var popupObject = ServiceLocator.ResourceCache.Create("ImpulseBuyPopup");
        var popup = popupObject.GetComponent<ImpulseBuyPopup>();
        popup.SetupUI(itemToBuy);
        popup.SetupCallback(callbackObj, callbackMsg);
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    /// <summary>
    /// Custom strings must be set before SetupUI, which fills in defaults only where the header or
    /// body is still empty.
    /// </summary>
    public static ImpulseBuyPopup Open(string itemToBuy, GameObject callbackObj, string callbackMsg, string header, string body)
    {
        GameLog.debug("Open ImpulseBuyPopup with ");
        var popupObject = ServiceLocator.ResourceCache.Create("ImpulseBuyPopup");
        var popup = popupObject.GetComponent<ImpulseBuyPopup>();
        popup.SetupCustomStrings(header, body);
        popup.SetupUI(itemToBuy);
        popup.SetupCallback(callbackObj, callbackMsg);
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }
}
