/*
 * Popup that promotes the bounty hunters card pack. Open creates it and runs SetupUI, which looks
 * up the pack template. Clicking the pack opens a hero reveal popup for that template with the
 * "epic" argument.
 */
using UnityEngine;

public class BountyEventPopup : PopupBehavior
{
    private GameObject cardPackEntity;

    private void SetupUI() {
       
        cardPackEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_card_pack_expansion_bountyhunters", false);
    }

    public void OnCardPackClick()
    {
        HeroRevealPopup.Open("epic",cardPackEntity , null, false);
    }

    public void onExitClicked() {
        Close();
    }

    public override void CleanUp()
    {
        Destroy(this.gameObject);
    }

    public static BountyEventPopup Open()
    {
        GameObject popupObject = ServiceLocator.ResourceCache.Create("BountyEventPopup");
        BountyEventPopup popup = popupObject.GetComponent<BountyEventPopup>();
        // SetupUI runs before OpenPopup, so cardPackEntity is set before a click can happen.
        popup.SetupUI();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override string PopupName
    {
        get { return "BountyEventPopup"; }
    }
    
}
