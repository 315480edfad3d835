using System.Collections.Generic;

/// <summary>
/// A piece of gear (or a guild relic): its requirements, such as "Equip", checked against the
/// hero it is put on.
/// </summary>
public class GearComponent : BaseComponent
{
    public RequirementCollection Requirements;

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        Requirements = new RequirementCollection();
        if (componentData.GetSubtree("Requirements") != null)
        {
            Requirements.Initialize(componentData.GetSubtree("Requirements"));
        }
    }
}
