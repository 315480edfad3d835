using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The catalog kept as raw data, each entity built only when first asked for.
/// </summary>
public class ContentCatalogManager
{
    private Dictionary<string, Dictionary<string, object>> m_Entities;

    public void Init(Callback onReady)
    {
        m_Entities = ContentCatalog.ReadEntities();
        onReady();
    }

    /// <summary>
    /// An index that the entities join as they are built.
    /// </summary>
    public EntityTemplateIndex LoadIndex()
    {
        return new GameObject("Index").AddComponent<EntityTemplateIndex>();
    }

    public Dictionary<string, object> GetRawJSON(string entityName)
    {
        Dictionary<string, object> entity;
        if (!m_Entities.TryGetValue(entityName, out entity))
        {
            return null;
        }
        Dictionary<string, object> json = new Dictionary<string, object>(entity);
        json["name"] = entityName;
        return json;
    }
}
