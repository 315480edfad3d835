/*
 * Holds an entity's template id, stats id and tags from template data, plus a unique entity id and
 * persistent data. OnNewEntity gives a fresh entity its id and empty data, and LoadPersistentData
 * then overwrites them from a save. PersistentData must therefore already exist when
 * LoadPersistentData runs.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Every entity's identity: the template it was made from, its own id, its tags, and its
/// persistent data.
/// </summary>
public class HonorboundGameObjectComponent : BaseComponent
{
    public string EntityTemplateId;
    public string EntityId;
    public string StatsId;
    public List<string> Tags = new List<string>();
    public EntityPersistentData PersistentData;

    public override void InitializeComponent(string entityName, Dictionary<string, object> entityData)
    {
        EntityTemplateId = entityName;
        StatsId = entityData.GetOrDefault("statsId") as string;
        Tags = (List<string>)ConvertValue(entityData.GetOrDefault("tags"), typeof(List<string>)) ?? new List<string>();
    }

    public override void OnNewEntity()
    {
        EntityId = Guid.NewGuid().ToString();
        PersistentData = new EntityPersistentData();
    }

    public virtual void LoadPersistentData(Dictionary<string, object> data)
    {
        if (data.ContainsKey("entityId"))
        {
            // The id from OnNewEntity is kept when the save has no id.
            EntityId = data["entityId"] as string;
        }
        PersistentData.LoadPersistentData(data.GetSubtree("persistentData"));
    }
}
