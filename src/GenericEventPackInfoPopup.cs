/*
 * Fills the title and body from localized keys built on the event's LocPrefix, and shows the
 * market name of the event's primary card pack. Open stores the event id; Show resolves it.
 */
using UnityEngine;

/// <summary>
/// Pack details of a generic event: its texts under the event's LocPrefix and the name of the
/// event's primary card pack.
/// </summary>
public class GenericEventPackInfoPopup : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dTextMesh PackNameText;
    public tk2dButton OkButton;

    public string EventName;

    public static GenericEventPackInfoPopup Open(string eventId)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("GenericEventPackInfoPopup");
        GenericEventPackInfoPopup popup = go.GetComponent<GenericEventPackInfoPopup>();
        popup.EventName = eventId;
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void Show()
    {
        EventsComponent ec = ServiceLocator.EntityTemplates.getEntityTemplateByName(EventName).GetComponent<EventsComponent>();
        // Each key is the prefix plus a suffix, so "ev1" gives "ev1_packinfo_title".
        TitleText.text = HB.Loc(ec.LocPrefix + "_packinfo_title", "Events");
        TitleText.Commit();
        BodyText.text = HB.Loc(ec.LocPrefix + "_packinfo_body", "Events");
        BodyText.Commit();
        // With no pack id, or an id that has no template, the pack name is left blank instead of
        // failing.
        GameObject pack = string.IsNullOrEmpty(ec.PrimaryCardPack) ? null : ServiceLocator.EntityTemplates.getEntityTemplateByName(ec.PrimaryCardPack, true);
        PackNameText.text = pack != null ? pack.GetMarketName() : string.Empty;
        PackNameText.Commit();
        // OK sends OnOkClicked to this object, which closes the popup.
        OkButton.targetObject = gameObject;
        OkButton.messageName = "OnOkClicked";
    }

    public void OnOkClicked()
    {
        Close();
    }
}
