using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// How an entity is sold: its costs (the "Purchase" set), the requirements to buy it
/// ("Purchase") and to show it ("Visible"), the requirements of its discount, and its shop frame
/// and rune. ComputedCosts are the costs with the event currency placeholders (event_currency,
/// event_rune, ...) resolved for the active event.
/// </summary>
public class MarketComponent : BaseComponent
{
    public const string PURCHASE = "Purchase";
    public const string VISIBLE = "Visible";

    public string MarketFrame;
    public string RuneName;
    public RequirementCollection Costs;
    public RequirementCollection Requirements;
    public RequirementCollection DiscountRequirements;

    private Dictionary<string, object> m_costsData;

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        m_costsData = componentData.GetSubtree("Costs");
        Costs = loadCollection(m_costsData);
        Requirements = loadCollection(componentData.GetSubtree("Requirements"));
        DiscountRequirements = loadCollection(componentData.GetSubtree("DiscountRequirements"));
    }

    private static RequirementCollection loadCollection(Dictionary<string, object> data)
    {
        RequirementCollection collection = new RequirementCollection();
        if (data != null)
        {
            collection.Initialize(data);
        }
        return collection;
    }

    public RequirementCollection ComputedCosts
    {
        get { return loadCollection(resolveSpecialResources(m_costsData) as Dictionary<string, object>); }
    }

    private static object resolveSpecialResources(object data)
    {
        Dictionary<string, object> dict = data as Dictionary<string, object>;
        if (dict != null)
        {
            Dictionary<string, object> resolved = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in dict)
            {
                resolved[pair.Key] = resolveSpecialResources(pair.Value);
            }
            return resolved;
        }
        IList list = data as IList;
        if (list != null && !(data is string))
        {
            List<object> resolved = new List<object>();
            foreach (object item in list)
            {
                resolved.Add(resolveSpecialResources(item));
            }
            return resolved;
        }
        string text = data as string;
        if (text != null)
        {
            return ServiceLocator.EntityTemplates.ConvertSpecialResource(text);
        }
        return data;
    }

    private static bool setMet(RequirementCollection collection, string setName)
    {
        return !collection.HasRequirements(setName) || collection.Check(setName).Success;
    }

    public bool CostsMet
    {
        get { return setMet(ComputedCosts, PURCHASE); }
    }

    public bool RequirementsMet
    {
        get { return setMet(Requirements, PURCHASE); }
    }

    public bool VisibleRequirementsMet
    {
        get { return setMet(Requirements, VISIBLE); }
    }

    public bool CanPurchase
    {
        get { return VisibleRequirementsMet && RequirementsMet && CostsMet; }
    }

    /// <summary>
    /// The price: the amount of the first purchase cost, 0 when the entity costs nothing.
    /// </summary>
    public int GetMarketPurchaseValue()
    {
        RequirementSet purchase = ComputedCosts.GetRequirementSetByName(PURCHASE);
        if (purchase == null || purchase.Requirements.Length == 0)
        {
            return 0;
        }
        return Convert.ToInt32(purchase.Requirements[0].Value);
    }

    public void DoCosts()
    {
        DoCosts(false);
    }

    /// <summary>
    /// Takes each purchase cost from the player, or from the player's guild when fromGuild is set
    /// (guild relics are paid in guild aether).
    /// </summary>
    public void DoCosts(bool fromGuild)
    {
        RequirementSet purchase = ComputedCosts.GetRequirementSetByName(PURCHASE);
        if (purchase == null)
        {
            return;
        }
        foreach (Requirement cost in purchase.Requirements)
        {
            if (fromGuild)
            {
                GameState.Player.Guild.GrantResource(cost.CounterName, (int)(-cost.Value));
            }
            else
            {
                GameState.Player.GrantResource(cost.CounterName, -cost.Value);
            }
        }
    }
}
