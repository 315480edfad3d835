/*
 * One offer row in a flash sale. SetLto resolves the offer's linked in-app purchase template,
 * fills the name, amount, price and discount texts from it, and wires the buy button. Buying goes
 * through the LTO manager, and the button stays off until the purchase result comes back.
 */
using UnityEngine;

/// <summary>
/// One offer of the flash sale window: what it sells, its price and discount, and its own buy
/// button.
/// </summary>
public class LtoFlashSaleItem : MonoBehaviour
{
    public tk2dTextMesh NameText;
    public tk2dTextMesh AmountText;
    public tk2dTextMesh PriceText;
    public tk2dTextMesh DiscountText;
    public tk2dButton BuyButton;

    private LimitedTimeOfferComponent m_lto;
    private InAppPurchaseComponent m_iap;

    public void SetLto(LimitedTimeOfferComponent lto)
    {
        m_lto = lto;
        // The IAP template must exist and carry an InAppPurchaseComponent; only its first grant is
        // displayed.
        m_iap = ServiceLocator.EntityTemplates.getEntityTemplateByName(lto.LinkedIap).GetComponent<InAppPurchaseComponent>();

        if (m_iap.Contents.Count > 0)
        {
            Grant grant = m_iap.Contents[0];
            GameObject grantEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(grant.EntityTemplateId);
            NameText.text = grantEntity.GetFriendlyName();
            // Example: a quantity of 1500 shows as "1,500x", with separators from the current
            // culture.
            AmountText.text = grant.Quantity.ToString("N0") + "x";
        }
        else
        {
            // Offers that grant nothing show their own name and no amount.
            NameText.text = lto.ltoName;
            AmountText.text = string.Empty;
        }
        NameText.Commit();
        AmountText.Commit();
        PriceText.text = m_iap.FormattedPrice;
        PriceText.Commit();
        // The discount percentage replaces "{amount}" in the localized text.
        DiscountText.text = HB.LocWithParams("lto_popup_discount_off", "General", Hash.Create("amount", lto.DiscountPercentage.ToString()));
        DiscountText.Commit();

        BuyButton.targetObject = gameObject;
        BuyButton.messageName = "OnBuyClicked";
    }

    public void OnBuyClicked()
    {
        // One purchase at a time: the button stays off until the store answers.
        BuyButton.enabled = false;
        ServiceLocator.LtoManager.PurchaseLto(m_lto, OnPurchaseComplete);
    }

    private void OnPurchaseComplete(IAPResult result)
    {
        // Guards against a result arriving after the row was destroyed.
        if (this == null)
        {
            return;
        }
        if (result.Successful)
        {
            ServiceLocator.SoundManager.PlayClip("HB Store Purchase Stinger");
            // The flyup reuses the texts shown on the row, and after a success the button stays
            // off.
            FlyupStatusText.Show(AmountText.text + " " + NameText.text, string.Empty, transform.position);
        }
        else
        {
            // A failure re-enables the button so the player can retry.
            BuyButton.enabled = true;
        }
    }
}
