/*
 * Objects are loaded lazily from Resources under the path bundleName/objectName and cached per
 * name until Eject clears the cache. Load only marks the bundle loaded and calls back at once, and
 * every lookup fails while it is not loaded. CreateObject instantiates the cached prefab and names
 * the copy after the requested name.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An asset bundle of prefabs, named by bundleName. The game ships no bundles: each object asked
/// for is the engine's blank placeholder of that name.
/// </summary>
public class CompositeBundle
{
    public string bundleName;
    public bool IsLoaded;

    private Dictionary<string, GameObject> m_Objects = new Dictionary<string, GameObject>();

    public CompositeBundle()
    {
    }

    public CompositeBundle(string name)
    {
        bundleName = name;
    }

    public void Load(BundleLoaded onLoaded)
    {
        IsLoaded = true;
        if (onLoaded != null)
        {
            onLoaded(this);
        }
    }

    public bool HasObject(string objectName)
    {
        // Checks only the loaded flag and a non-empty name, not that the object exists; a missing
        // object comes back as null from GetGameObject.
        return IsLoaded && !string.IsNullOrEmpty(objectName);
    }

    public Object GetGameObject(string objectName)
    {
        if (!HasObject(objectName))
        {
            return null;
        }
        if (!m_Objects.ContainsKey(objectName))
        {
            m_Objects[objectName] = Resources.Load(bundleName + "/" + objectName, typeof(GameObject)) as GameObject;
        }
        return m_Objects[objectName];
    }

    public GameObject CreateObject(string objectName)
    {
        return CreateObject(objectName, true);
    }

    public GameObject CreateObject(string objectName, bool active)
    {
        GameObject prefab = GetGameObject(objectName) as GameObject;
        if (prefab == null)
        {
            return null;
        }
        GameObject go = Object.Instantiate(prefab) as GameObject;
        go.name = objectName;
        go.SetActive(active);
        return go;
    }

    public void Eject()
    {
        m_Objects.Clear();
        IsLoaded = false;
    }
}
