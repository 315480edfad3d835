using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A grant of event runes: the rune currency of the event it names (its EntityTemplateId is the
/// event, or a placeholder such as "event_rune" for the active event's).
/// </summary>
public static class EventRuneGrant
{
    /// <summary>
    /// The same grant as plain resource grant data of the rune currency, for Grant.CreateFromData.
    /// </summary>
    public static Dictionary<string, object> ConvertToResourceGrant(Grant grant)
    {
        string runeId = grant.EntityTemplateId;
        GameObject eventTemplate = string.IsNullOrEmpty(runeId) ? null : ServiceLocator.EntityTemplates.getEntityTemplateByName(runeId, true);
        EventsComponent events = eventTemplate != null ? eventTemplate.GetComponent<EventsComponent>() : null;
        if (events != null && !string.IsNullOrEmpty(events.EventPackCurrencyId))
        {
            runeId = events.EventPackCurrencyId;
        }
        else
        {
            runeId = ServiceLocator.EntityTemplates.ConvertSpecialResource(string.IsNullOrEmpty(runeId) ? "event_rune" : runeId);
        }
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["GrantType"] = "ResourceGrant";
        data["EntityTemplateId"] = runeId;
        data["Quantity"] = grant.Quantity;
        return data;
    }
}
