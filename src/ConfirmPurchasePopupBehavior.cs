/*
 * The caller opens the popup, sets ObjectToBuy, the callback target and the message names, then
 * calls Layout to wire the buttons and show the item's name and price. Buying applies the market
 * component's costs, adds one of the item to the player's resources, queues a server transaction
 * and logs stats before answering and closing; escape behaves like cancel.
 */
using UnityEngine;

/// <summary>
/// Offers to buy one of an item at its market price. Buying takes the cost, grants the item and
/// sends SuccessMessage (with the item's ResourceComponent) to CallBackTarget; cancelling, or a
/// price the player cannot pay, sends FailMessage.
/// </summary>
public class ConfirmPurchasePopupBehavior : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh CostText;
    public tk2dButton BuyButton;
    public tk2dButton CancelButton;

    public GameObject ObjectToBuy;
    public GameObject CallBackTarget;
    public string SuccessMessage;
    public string FailMessage;

    private bool m_Answered;

    public static ConfirmPurchasePopupBehavior Open()
    {
        GameObject go = ServiceLocator.ResourceCache.Create("ConfirmPurchasePopup");
        ConfirmPurchasePopupBehavior popup = go.GetComponent<ConfirmPurchasePopupBehavior>();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public void Layout()
    {
        BuyButton.targetObject = gameObject;
        BuyButton.messageName = "OnBuyClicked";
        CancelButton.targetObject = gameObject;
        CancelButton.messageName = "OnCancelClicked";
        TitleText.text = HB.LocWithParams("confirm_purchase_title", Hash.Create("item", ObjectToBuy.GetResourceFriendlyName()));
        TitleText.Commit();
        MarketComponent market = ObjectToBuy.GetComponent<MarketComponent>();
        // An item without a market component shows a price of 0, yet buying it still fails.
        CostText.text = market != null ? market.GetMarketPurchaseValue().ToString() : "0";
        CostText.Commit();
    }

    public void OnBuyClicked()
    {
        MarketComponent market = ObjectToBuy.GetComponent<MarketComponent>();
        // Checked again at click time, so the costs are applied only when they can be met.
        if (market == null || !market.CostsMet)
        {
            StatsLogCancel();
            Answer(false);
            Close();
            return;
        }
        string itemId = ObjectToBuy.GetEntityTemplateId();
        market.DoCosts();
        GameState.Player.GrantResource(itemId, 1);
        new BuyConsumableTransaction(itemId, 1).queue();
        ServiceLocator.Stats.Count("Consumables.Buy", itemId);
        StatsLogOk();
        Answer(true);
        Close();
    }

    public void OnCancelClicked()
    {
        StatsLogCancel();
        Answer(false);
        Close();
    }

    public override void HandleEscapeIntent()
    {
        OnCancelClicked();
    }

    private void Answer(bool bought)
    {
        // The answer goes out at most once, even if buy and cancel both fire, and nothing is sent
        // without a target.
        if (m_Answered || CallBackTarget == null)
        {
            return;
        }
        m_Answered = true;
        if (bought)
        {
            // The success message carries the item's ResourceComponent as its argument; neither
            // message requires a receiver.
            CallBackTarget.SendMessage(SuccessMessage, ObjectToBuy.GetComponent<ResourceComponent>(), SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            CallBackTarget.SendMessage(FailMessage, SendMessageOptions.DontRequireReceiver);
        }
    }
}
