using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// The shipped game data: every file in Data/Catalog holds entities as
/// {id: {"tags": [...], "components": {"Name": {...}}}}. Load builds an inactive template per
/// entity, and the index of them all.
/// </summary>
public class ContentCatalog
{
    public Dictionary<string, GameObject> EntityTemplates = new Dictionary<string, GameObject>();
    public EntityTemplateIndex Index;

    private static ContentCatalog s_Loaded;

    /// <summary>
    /// With useLoaded, the catalog built by an earlier call is handed back when there is one.
    /// </summary>
    public static ContentCatalog Load(bool useLoaded)
    {
        if (useLoaded && s_Loaded != null)
        {
            return s_Loaded;
        }
        ContentCatalog catalog = new ContentCatalog();
        catalog.Index = new GameObject("Index").AddComponent<EntityTemplateIndex>();
        foreach (KeyValuePair<string, Dictionary<string, object>> pair in ReadEntities())
        {
            GameObject entity = new GameObject(pair.Key);
            entity.SetActive(false);
            ServiceLocator.EntityTemplates.initializeEntityTemplate(entity, pair.Key, pair.Value);
            catalog.EntityTemplates[pair.Key] = entity;
            catalog.Index.Entities.Add(entity);
        }
        s_Loaded = catalog;
        return catalog;
    }

    public static Dictionary<string, Dictionary<string, object>> ReadEntities()
    {
        Dictionary<string, Dictionary<string, object>> entities = new Dictionary<string, Dictionary<string, object>>();
        foreach (Object asset in Resources.LoadAll("Data/Catalog"))
        {
            TextAsset file = asset as TextAsset;
            if (file == null)
            {
                continue;
            }
            foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)Json.Deserialize(file.text))
            {
                entities[pair.Key] = pair.Value as Dictionary<string, object>;
            }
        }
        return entities;
    }
}
