using System.Collections.Generic;

/// <summary>
/// Data of a quest region: its place in the region list, its renown resource, the renown each
/// renown level needs (level 1 first, normally 0) and the requirement set "Unlock" the player
/// must meet to quest there.
/// </summary>
public class QuestCollectionComponent : BaseComponent
{
    public int Order;
    public string RenownResource;
    public List<double> RenownLevels = new List<double>();
    public RequirementCollection Requirements = new RequirementCollection();

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        Requirements = new RequirementCollection();
        if (componentData.GetSubtree("Requirements") != null)
        {
            Requirements.Initialize(componentData.GetSubtree("Requirements"));
        }
    }

    public bool HasUnlocked()
    {
        return Requirements.Check("Unlock").Success;
    }
}
