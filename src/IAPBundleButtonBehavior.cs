/*
 * Fills a purchase button from an in-app purchase entry: its icon, a dollar price from
 * DefaultMSRP, a gem count from the first content entry, and a localized package name.
 */
using UnityEngine;

public class IAPBundleButtonBehavior : MonoBehaviour
{
    public InAppPurchaseComponent Item;
    public GameObject IconSprite;
    public GameObject MSRPTextMesh;
    public GameObject PackageNameTextMesh;
    public GameObject GemAmountTextMesh;

    public void Show(InAppPurchaseComponent iap)
    {
        this.Item = iap;
        this.IconSprite.GetComponent<tk2dSprite>().SetSprite(iap.IconName);
        this.MSRPTextMesh.GetComponent<tk2dTextMesh>().text = "$" + iap.DefaultMSRP;
        this.MSRPTextMesh.GetComponent<tk2dTextMesh>().Commit();
        // Reads only the first content entry, so the entry must have at least one. Any further
        // entries are not shown.
        this.GemAmountTextMesh.GetComponent<tk2dTextMesh>().text = iap.Contents[0].Quantity + " Gems";
        this.GemAmountTextMesh.GetComponent<tk2dTextMesh>().Commit();
        // The name is looked up as "entity_" plus the template id plus "_MarketName" in the
        // "MarketItems" table.
        this.PackageNameTextMesh.GetComponent<tk2dTextMesh>().text = HB.Loc("entity_" + iap.gameObject.GetEntityTemplateId() + "_MarketName", "MarketItems");
        this.PackageNameTextMesh.GetComponent<tk2dTextMesh>().Commit();
    }
}
