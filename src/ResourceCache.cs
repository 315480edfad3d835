using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads prefabs from Resources once and hands out live copies of them.
/// </summary>
public class ResourceCache
{
    private Dictionary<string, GameObject> m_Prefabs = new Dictionary<string, GameObject>();

    public GameObject GetGameObject(string prefabName)
    {
        if (!m_Prefabs.ContainsKey(prefabName) || m_Prefabs[prefabName] == null)
        {
            m_Prefabs[prefabName] = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        }
        return m_Prefabs[prefabName];
    }

    /// <summary>
    /// Fetches an icon ("Prefab" or "Bundle:Asset") and hands a live copy to the callback on the
    /// next frame; the icon is dropped when the given parent is gone by then.
    /// </summary>
    public void FetchIconComponentAsset(string assetPath, GameObject parent, AssetReady callback)
    {
        ServiceLocator.CoroutineEngine.StartCoroutine(FetchIcon(assetPath, parent, parent != null, callback));
    }

    private System.Collections.IEnumerator FetchIcon(string assetPath, GameObject parent, bool hasParent, AssetReady callback)
    {
        yield return null;
        GameObject icon = null;
        if (!string.IsNullOrEmpty(assetPath) && assetPath.Contains(":"))
        {
            string[] parts = assetPath.Split(':');
            CompositeBundle bundle = new CompositeBundle(parts[0]);
            bundle.Load(null);
            icon = bundle.CreateObject(parts[1]);
        }
        else if (!string.IsNullOrEmpty(assetPath))
        {
            icon = Create(assetPath);
        }
        if (icon == null)
        {
            yield break;
        }
        if (hasParent && parent == null)
        {
            Object.Destroy(icon);
            yield break;
        }
        if (callback != null)
        {
            callback(icon);
        }
    }

    /// <summary>
    /// Forgets the prefabs loaded so far, so what no scene uses can go.
    /// </summary>
    public void FlushUnreferencedAssets()
    {
        m_Prefabs.Clear();
    }

    public GameObject Create(string prefabName)
    {
        GameObject prefab = GetGameObject(prefabName);
        if (prefab == null)
        {
            GameLog.error("No prefab " + prefabName);
            return null;
        }
        GameObject go = Object.Instantiate(prefab) as GameObject;
        go.name = prefabName;
        return go;
    }
}
