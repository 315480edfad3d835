using System.Collections.Generic;

/// <summary>
/// Data of one narrative line: its collection (the narrative it belongs to), the speaker's icon,
/// its place in the collection and the side the speaker stands on; its text is the entity's id in
/// the "Narrative" table.
/// </summary>
public class NarrativeComponent : BaseComponent
{
    public NarrativeItem Item;

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        Item = new NarrativeItem();
        Item.Setup(entityName, componentData);
    }
}
