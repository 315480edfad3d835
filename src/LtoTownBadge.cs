/*
 * Shows a town badge for a limited-time offer. SetLto stores the offer and styles the badge,
 * turning on one animation and a label chosen by the offer's Config. Update keeps a countdown, and
 * a click opens LtoPopup or the shop. Start styles the badge again and reads lto, so SetLto must
 * run before Start.
 */
using UnityEngine;

public class LtoTownBadge: MonoBehaviour 
{  
    public TownElementsBehavior parent;
    public tk2dTextMesh ExpiryText;
	public tk2dTextMesh BadgeText;
    /// <summary>
    /// Seconds until Update next rewrites the countdown; refreshes happen every half second.
    /// </summary>
    private double m_updateCooldown;
    private LimitedTimeOfferComponent lto;

    public GameObject NewBuyerAnim;
    public GameObject StarterPackAnim;
    public GameObject WeeklyBundleAnim;
    public GameObject EventArrowAnim;
    public GameObject FlashSaleAnim;

    public void Start() {
        initLocalization();
    }

    /// <summary>
    /// Hides all five animations first so only the one for the current Config stays on. Configs not
    /// listed show none and keep the prefab's label.
    /// </summary>
    private void initLocalization() {
        StarterPackAnim.SetActive(false);
        NewBuyerAnim.SetActive(false);
        EventArrowAnim.SetActive(false);
        WeeklyBundleAnim.SetActive(false);
        FlashSaleAnim.SetActive(false);
        
        switch (lto.Config) {
            case "newbuyer": {
                    BadgeText.FontSize = 19;
                    BadgeText.transform.setLocalY(22);
                    BadgeText.text = HB.LocWithParams("lto_popup_discount_off", 
                            "General", 
                            Hash.Create("amount", lto.DiscountPercentage.ToString()));
                    NewBuyerAnim.SetActive(true);
                    break;
                }
            case "starter": {
                    BadgeText.FontSize = 23;
                    BadgeText.transform.setLocalY(-28);
                    BadgeText.text = "Starter!";
                    StarterPackAnim.SetActive(true);
                    break;
                }
            case "bundle": {
                    BadgeText.FontSize = 19;
                    BadgeText.transform.setLocalY (22);
                    BadgeText.text = "BUNDLE!";
                    WeeklyBundleAnim.SetActive(true);
                    break;
                }
            case "eventbundle": {
                BadgeText.FontSize = 23;
                BadgeText.transform.setLocalY (-6);
                BadgeText.maxLines = 3;
                // Two newlines with maxLines of 3 leave a blank line between the two words.
                BadgeText.text = "EVENT\n\nPOWERUP";
                EventArrowAnim.SetActive(true);
                break;
            }
            case "flashsale": {
                    FlashSaleAnim.SetActive(true);
                    BadgeText.text = HB.Loc("lto_bundle_sale", "General");
                    break;
            }
            case "runtime_sale": {
                FlashSaleAnim.SetActive(true);
                BadgeText.text = HB.LocWithParams("lto_popup_discount_off", 
                            "General", 
                            Hash.Create("amount", lto.DiscountPercentage.ToString()));
                break;
            }
        }

        BadgeText.Commit();
    }


    public void SetLto(LimitedTimeOfferComponent thislto) {
        lto = thislto;
        initLocalization();
    }

    /// <summary>
    /// Offers with town_popup art open the popup. Offers with only shop_storefront art go to the
    /// shop through the parent town elements. Any other offer does nothing.
    /// </summary>
    public void OnBadgeClicked()
    {
        if (lto.SurfacingSpriteNames.ContainsKey("town_popup")){
            LtoPopup.Open(lto);

        } else if (lto.SurfacingSpriteNames.ContainsKey("shop_storefront")) {
            parent.OnShopClicked(GetComponent<tk2dButton>());
        }
    }

    /// <summary>
    /// Same half-second cooldown as the popup. Runtime sales use a different last FormatTime flag,
    /// and once the offer expires the countdown's parent object is hidden instead of the text being
    /// cleared.
    /// </summary>
    public void Update() {
        if (m_updateCooldown > 0) { 
            m_updateCooldown -= Time.deltaTime;
        }
        if (m_updateCooldown <= 0) {
            double offerRemainingInSec = ServiceLocator.LtoExpiryObserver.LtoAvailableUntil(lto);
            if (offerRemainingInSec > 0)
            {                
                if (lto.Config == "runtime_sale") {
                    ExpiryText.text = Util.FormatTime(offerRemainingInSec, true, false);
                }
                else
                {
                    ExpiryText.text = Util.FormatTime(offerRemainingInSec, true, true);
                }
                
            }
            else
            {
                ExpiryText.gameObject.transform.parent.gameObject.SetActive(false);
            }
            ExpiryText.Commit();
            m_updateCooldown = 0.5d;
        }
    }
}
