using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fight as a map node, a horde wave or the test launcher sets it:
/// {"EncounterTemplateId": encounter entity id, and any EncounterComponent field by name to
/// override the template's ("Foes", "GuestNpcs", "PlayerStartingMana", "IsBossFight", "Ambush",
/// "EncounterMusicOveride", "Background")}.
/// </summary>
public class MapEncounter
{
    public string EncounterTemplateId;
    public List<object> Foes = new List<object>();
    public List<object> GuestNpcs;
    public int PlayerStartingMana;
    public bool IsBossFight;
    public bool Ambush;
    public string EncounterMusicOveride;
    public string Background;

    public void loadFromServerData(Dictionary<string, object> data)
    {
        EncounterTemplateId = data.GetOrDefault("EncounterTemplateId") as string;
        GameObject template = string.IsNullOrEmpty(EncounterTemplateId) ? null : ServiceLocator.EntityTemplates.getEntityTemplateByName(EncounterTemplateId, true);
        EncounterComponent encounter = template != null ? template.GetComponent<EncounterComponent>() : null;
        if (encounter != null)
        {
            Foes = new List<object>(encounter.Foes);
            GuestNpcs = encounter.GuestNpcs;
            PlayerStartingMana = encounter.PlayerStartingMana;
            IsBossFight = encounter.IsBossFight;
            Ambush = encounter.Ambush;
            EncounterMusicOveride = encounter.EncounterMusicOveride;
            Background = encounter.Background;
        }
        BaseComponent.FillFields(this, data);
    }
}
