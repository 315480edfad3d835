using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shorthands on GameObjects: an entity's identity, data, components and names, and the
/// hierarchy, layer and shake helpers the UI uses.
/// </summary>
public static class GameObjectExtensions
{
    public static BaseComponent[] GameComponents(this GameObject go)
    {
        return go.GetComponents<BaseComponent>();
    }

    public static string GetEntityTemplateId(this GameObject go)
    {
        HonorboundGameObjectComponent hgo = go.GetComponent<HonorboundGameObjectComponent>();
        return hgo != null ? hgo.EntityTemplateId : null;
    }

    public static string GetEntityId(this GameObject go)
    {
        HonorboundGameObjectComponent hgo = go.GetComponent<HonorboundGameObjectComponent>();
        return hgo != null ? hgo.EntityId : null;
    }

    public static EntityPersistentData GetData(this GameObject go)
    {
        HonorboundGameObjectComponent hgo = go.GetComponent<HonorboundGameObjectComponent>();
        return hgo != null ? hgo.PersistentData : null;
    }

    public static bool HasComponent<T>(this GameObject go) where T : Component
    {
        return go.GetComponent<T>() != null;
    }

    public static AnimationComponent GetAnimation(this GameObject go)
    {
        return go.GetComponent<AnimationComponent>();
    }

    public static StatisticsComponent GetStats(this GameObject go)
    {
        return go.GetComponent<StatisticsComponent>();
    }

    public static int GetLevel(this GameObject go)
    {
        LevelUpComponent levelUp = go.GetComponent<LevelUpComponent>();
        return levelUp != null ? levelUp.CurrentLevel : 0;
    }

    public static bool isCommander(this GameObject go)
    {
        StatisticsComponent stats = go.GetComponent<StatisticsComponent>();
        return stats != null && stats.IsCommander;
    }

    // Names

    /// <summary>
    /// The id an entity's texts are keyed by: its template id.
    /// </summary>
    public static string GetLocId(this GameObject go)
    {
        return go.GetEntityTemplateId();
    }

    /// <summary>
    /// Shows the localized text of key on go's text mesh.
    /// </summary>
    public static void Loc(this GameObject go, string key)
    {
        go.Loc(key, HB.DEFAULT_TABLE);
    }

    public static void Loc(this GameObject go, string key, string table)
    {
        tk2dTextMesh text = go.GetComponent<tk2dTextMesh>();
        text.text = HB.Loc(key, table);
        text.Commit();
    }

    public static string GetMarketName(this GameObject go)
    {
        return HB.Loc("entity_" + go.GetLocId() + "_MarketName", "MarketItems");
    }

    public static string GetMarketShortDescription(this GameObject go)
    {
        return HB.Loc("entity_" + go.GetLocId() + "_MarketShortDescription", "MarketItems");
    }

    public static string GetCardName(this GameObject go)
    {
        return HB.Loc(go.GetEntityTemplateId(), "Cards");
    }

    public static string GetResourceFriendlyName(this GameObject go)
    {
        return go.GetMarketName();
    }

    public static string GetResearchFriendlyName(this GameObject go)
    {
        return HB.Loc(go.GetEntityTemplateId(), "Research");
    }

    /// <summary>
    /// A card's name, or any other entity's market name.
    /// </summary>
    public static string GetFriendlyName(this GameObject go)
    {
        if (go.GetComponent<HonorboundGameObjectComponent>() != null && go.GetComponent<HonorboundGameObjectComponent>().Tags.Contains("card"))
        {
            return go.GetCardName();
        }
        return go.GetMarketName();
    }

    /// <summary>
    /// An amount of this resource as shown to the player, e.g. "1,200 Gold".
    /// </summary>
    public static string FormatResourceAmount(this GameObject go, int amount)
    {
        return amount.ToString("N0") + " " + go.GetResourceFriendlyName();
    }

    // Hierarchy

    /// <summary>
    /// Makes child a child of go, keeping its local placement, on go's layer.
    /// </summary>
    public static void AddChild(this GameObject go, GameObject child)
    {
        if (child == null)
        {
            return;
        }
        child.transform.SetParent(go.transform, false);
        child.SetLayerRecursively(go.layer);
    }

    /// <summary>
    /// Places go at the anchor: a child of it at its origin, on its layer.
    /// </summary>
    public static void AnchorTo(this GameObject go, Transform anchor)
    {
        go.transform.SetParent(anchor, false);
        go.transform.localPosition = Vector3.zero;
        go.SetLayerRecursively(anchor.gameObject.layer);
    }

    public static List<GameObject> GetAllChildren(this GameObject go)
    {
        List<GameObject> children = new List<GameObject>();
        foreach (Transform child in go.transform)
        {
            children.Add(child.gameObject);
        }
        return children;
    }

    public static void DestroyAllChildren(this GameObject go)
    {
        foreach (GameObject child in go.GetAllChildren())
        {
            Object.Destroy(child);
        }
    }

    public static void SetLayerRecursively(this GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    public static void ResetScale(this GameObject go)
    {
        go.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Gives a pooled object back; nothing here keeps pools, so it goes away.
    /// </summary>
    public static void ReturnToPool(this GameObject go)
    {
        go.SetActive(false);
        Object.Destroy(go);
    }

    // Looks

    /// <summary>
    /// Sets the alpha of every sprite and text mesh on go and its children.
    /// </summary>
    public static void SetAlpha(this GameObject go, float alpha)
    {
        foreach (tk2dBaseSprite sprite in go.GetComponentsInChildren<tk2dBaseSprite>(true))
        {
            Color color = sprite.color;
            color.a = alpha;
            sprite.color = color;
        }
        foreach (tk2dTextMesh text in go.GetComponentsInChildren<tk2dTextMesh>(true))
        {
            Color color = text.color;
            color.a = alpha;
            text.color = color;
        }
    }

    /// <summary>
    /// Shakes go sideways: a refusal, e.g. on a tap that cannot be done.
    /// </summary>
    public static void Shake(this GameObject go)
    {
        go.Shake(0.5f, 10f, 0f);
    }

    public static void Shake(this GameObject go, float time, float x, float y)
    {
        iTween.ShakePosition(go, iTween.Hash("x", x, "y", y, "time", time, "islocal", true));
    }

    public static void MildShake(this GameObject go)
    {
        go.Shake(0.3f, 4f, 0f);
    }
}
