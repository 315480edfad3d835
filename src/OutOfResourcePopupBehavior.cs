using UnityEngine;

/// <summary>
/// "Not enough X" (prefab "OutOfCurrencyPopup"): offers the missing amount of a resource for gems.
/// Buying sends OnClosePurchaseSuccessfulMessageName to OnCloseTarget; closing or failing to buy
/// sends OnClosePurchaseDidNothingMessageName. Short of gems themselves, it leads to the gem shop.
/// Callers may set the amount, resource and texts right after opening; the texts are filled on the
/// first frame.
/// </summary>
public class OutOfResourcePopupBehavior : PopupBehavior
{
    public const string PREMIUM_RESOURCE = "e_resource_premiumgem";

    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dTextMesh CostText;
    public tk2dButton OkButton;
    public tk2dButton CloseButton;

    public GameObject OnCloseTarget;
    public string OnClosePurchaseSuccessfulMessageName;
    public string OnClosePurchaseDidNothingMessageName;
    public int AmountRequired;
    public string ResourceRequired;
    // The entity whose bulk prices apply (e.g. an event card pack's rune currency); empty for none.
    public string DiscountEntityId;
    public double GemCost;

    private string m_Title;
    private string m_Body;
    private bool m_Started;

    public override string PopupName { get { return "OutOfCurrencyPopup"; } }

    void Start()
    {
        OkButton.targetObject = gameObject;
        OkButton.messageName = "OnOkClicked";
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        m_Started = true;
        Refresh();
    }

    public void SetTitleText(string text)
    {
        m_Title = text;
        if (m_Started)
        {
            Refresh();
        }
    }

    public void SetBodyText(string text)
    {
        m_Body = text;
        if (m_Started)
        {
            Refresh();
        }
    }

    private bool IsPremium
    {
        get { return ResourceRequired == PREMIUM_RESOURCE; }
    }

    private void Refresh()
    {
        GameObject resource = ServiceLocator.EntityTemplates.getEntityTemplateByName(ResourceRequired);
        string resourceName = resource != null ? resource.GetResourceFriendlyName() : ResourceRequired;
        GemCost = IsPremium ? AmountRequired : ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(ResourceRequired, AmountRequired, !string.IsNullOrEmpty(DiscountEntityId));

        TitleText.text = string.IsNullOrEmpty(m_Title) ? HB.LocWithParams("oor_title", "General", Hash.Create("resource", resourceName)) : m_Title;
        TitleText.Commit();
        if (!string.IsNullOrEmpty(m_Body))
        {
            BodyText.text = m_Body;
        }
        else if (IsPremium)
        {
            BodyText.text = HB.LocWithParams("oor_body_premium", "General", Hash.Create("amount", AmountRequired.ToString(), "resource", resourceName));
        }
        else
        {
            BodyText.text = HB.LocWithParams("oor_body", "General", Hash.Create("amount", AmountRequired.ToString(), "resource", resourceName, "cost", GemCost.ToString()));
        }
        BodyText.Commit();
        CostText.text = IsPremium ? string.Empty : GemCost.ToString();
        CostText.Commit();
    }

    /// <summary>
    /// Buys the missing amount for gems when the player has them; otherwise (or when gems are what
    /// is missing) closes and opens the gem shop, or this popup for the missing gems.
    /// </summary>
    public void OnOkClicked()
    {
        StatsLogOk();
        double gems = GameState.Player.GetResourceValue(PREMIUM_RESOURCE);
        // A resource without a gem price (GemCost 0) cannot be bought here.
        if (!IsPremium && AmountRequired > 0 && GemCost > 0 && gems >= GemCost)
        {
            GameState.Player.GrantResource(PREMIUM_RESOURCE, -GemCost);
            GameState.Player.GrantResource(ResourceRequired, AmountRequired);
            new BuyConsumableTransaction(ResourceRequired, AmountRequired).queue();
            ServiceLocator.SoundManager.PlayClip("coin_drop");
            Close();
            SendToTarget(OnClosePurchaseSuccessfulMessageName);
            return;
        }
        Close();
        SendToTarget(OnClosePurchaseDidNothingMessageName);
        if (GameConstants.CAN_BUY_PREMIUMGEMS)
        {
            ShopPopup.Open("Treasures");
        }
        else if (!IsPremium)
        {
            Open(PREMIUM_RESOURCE, (int)(GemCost - gems));
        }
    }

    public void OnCloseClicked()
    {
        StatsLogCancel();
        Close();
        SendToTarget(OnClosePurchaseDidNothingMessageName);
    }

    public override void HandleEscapeIntent()
    {
        OnCloseClicked();
    }

    private void SendToTarget(string messageName)
    {
        if (OnCloseTarget != null && !string.IsNullOrEmpty(messageName))
        {
            OnCloseTarget.SendMessage(messageName, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static OutOfResourcePopupBehavior Open(string resourceId, int amountRequired)
    {
        return Open(resourceId, amountRequired, string.Empty);
    }

    public static OutOfResourcePopupBehavior Open(string resourceId, int amountRequired, string discountEntityId)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("OutOfCurrencyPopup");
        OutOfResourcePopupBehavior popup = go.GetComponent<OutOfResourcePopupBehavior>();
        popup.ResourceRequired = resourceId;
        popup.AmountRequired = amountRequired;
        popup.DiscountEntityId = discountEntityId;
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }
}
