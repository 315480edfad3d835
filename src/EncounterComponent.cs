using System.Collections.Generic;

/// <summary>
/// An encounter's template: the foes ([{"Name": entity id, "Level": n, "VisualTreatment":
/// "boss"?}]) and how the fight is set (starting mana, guest heroes, boss or ambush, music and
/// background "bundle:asset"). MapEncounter starts from it.
/// </summary>
public class EncounterComponent : BaseComponent
{
    public List<object> Foes = new List<object>();
    public List<object> GuestNpcs;
    public int PlayerStartingMana;
    public bool IsBossFight;
    public bool Ambush;
    public string EncounterMusicOveride;
    public string Background;
}
