/*
 * Fills three text meshes with localized strings whose keys come from the event template's
 * EventsComponent, and closes on OK. Open only stores the event id; Show resolves it.
 */
using UnityEngine;

/// <summary>
/// Pack details of an event (older events): title, body and flavour from the Events table under
/// the event's LocPrefix.
/// </summary>
public class EventPackInfoPopup : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dTextMesh FlavorText;
    public tk2dButton OkButton;

    public string EventName;

    public static EventPackInfoPopup Open(string eventId)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("EventPackInfoPopup");
        EventPackInfoPopup popup = go.GetComponent<EventPackInfoPopup>();
        popup.EventName = eventId;
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void Show()
    {
        string locPrefix = ServiceLocator.EntityTemplates.getEntityTemplateByName(EventName).GetComponent<EventsComponent>().LocPrefix;
        // Each key is the prefix plus a fixed suffix: prefix "ev1" gives "ev1_packinfo_title",
        // "ev1_packinfo_body" and "ev1_packinfo_flavor".
        TitleText.text = HB.Loc(locPrefix + "_packinfo_title", "Events");
        TitleText.Commit();
        BodyText.text = HB.Loc(locPrefix + "_packinfo_body", "Events");
        BodyText.Commit();
        FlavorText.text = HB.Loc(locPrefix + "_packinfo_flavor", "Events");
        FlavorText.Commit();
        // The OK button sends OnOkClicked to this object, which closes the popup.
        OkButton.targetObject = gameObject;
        OkButton.messageName = "OnOkClicked";
    }

    public void OnOkClicked()
    {
        Close();
    }
}
