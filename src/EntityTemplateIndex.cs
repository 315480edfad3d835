/*
 * Keeps the tag lookup in m_ByTag derived entirely from the Entities list. The lookup is built
 * lazily on the first tag query and rebuilt in full after every addition, so the list stays the
 * single source of truth.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every entity template, looked up by tag. WakeUp rebuilds the tag lookup from the templates.
/// </summary>
public class EntityTemplateIndex : MonoBehaviour
{
    public List<GameObject> Entities = new List<GameObject>();

    private Dictionary<string, List<GameObject>> m_ByTag;

    public void WakeUp()
    {
        m_ByTag = new Dictionary<string, List<GameObject>>();
        foreach (GameObject entity in Entities)
        {
            IndexTags(entity);
        }
    }

    public void AddEntityTemplate(GameObject entity)
    {
        string templateId = entity.GetEntityTemplateId();
        // Drops any template with the same template id, so adding replaces rather than duplicates.
        // It also prunes entries that Unity reports as null after destruction.
        Entities.RemoveAll(e => e == null || e.GetEntityTemplateId() == templateId);
        Entities.Add(entity);
        WakeUp();
    }

    public List<GameObject> GetEntitiesByTag(string tag)
    {
        if (m_ByTag == null)
        {
            WakeUp();
        }
        List<GameObject> entities;
        // Returns a copy, so callers can't change the lists the index holds. An unknown tag gives
        // an empty list, never null.
        return m_ByTag.TryGetValue(tag, out entities) ? new List<GameObject>(entities) : new List<GameObject>();
    }

    private void IndexTags(GameObject entity)
    {
        foreach (string tag in entity.GetComponent<HonorboundGameObjectComponent>().Tags)
        {
            if (!m_ByTag.ContainsKey(tag))
            {
                m_ByTag[tag] = new List<GameObject>();
            }
            m_ByTag[tag].Add(entity);
        }
    }
}
