/*
 * Popup built from the "BattleInventoryPopup" resource and opened through the popup service. Its
 * exit button closes it, cleanup destroys its object, and the HUD is hidden while it is open.
 */
using UnityEngine;

public class BattleInventoryPopup : PopupBehavior
{
    public static BattleInventoryPopup Open()
    {
        GameObject popupObject = ServiceLocator.ResourceCache.Create("BattleInventoryPopup");
        BattleInventoryPopup popup = popupObject.GetComponent<BattleInventoryPopup>();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public void onExitClicked()
    {
        Close();
    }

    public override void CleanUp()
    {
        Destroy(this.gameObject);
    }

    public override string PopupName
    {
        get { return "BattleInventoryPopup"; }
    }

    public override bool ShowHUD
    {
        get { return false; }
    }
}
