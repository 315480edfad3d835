using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A resource: where it is kept ("wallet", "inventory" or "leaderboard"), the resource that caps
/// it (MaxQuantityResource) and the one whose amount is its regen time in seconds per point
/// (RegenResource), its price in gems, and what using it does (OnOpen).
/// </summary>
public class ResourceComponent : BaseComponent
{
    public string Storage = "wallet";
    public string MaxQuantityResource;
    public string RegenResource;
    public double PremiumConversionRate;
    public double ReducedPrice;
    public double ReducedPriceStartHours;
    public OnOpenEffect OnOpen;

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        Dictionary<string, object> onOpen = componentData != null ? componentData.GetSubtree("OnOpen") : null;
        OnOpen = onOpen != null ? new OnOpenEffect(onOpen) : null;
    }

    public double getPremiumConversionRate()
    {
        return PremiumConversionRate;
    }

    public bool WillReviveOnOpen()
    {
        return OnOpen != null && OnOpen.Revive;
    }

    /// <summary>
    /// Uses one of this resource on the squad hero with the given entity id: a revive scroll
    /// brings a fallen hero back, a potion restores a share of a living hero's health.
    /// </summary>
    public void Consume(string entityId)
    {
        string resourceName = GetEntityTemplateId();
        if (GameState.Player.GetResourceValue(resourceName) <= 0)
        {
            return;
        }
        Slot target = null;
        foreach (Slot slot in GameState.Deck.Squad.Slots)
        {
            if (slot.EntityId == entityId)
            {
                target = slot;
            }
        }
        if (target != null && OnOpen != null)
        {
            int maxHp = target.DerivedMaxHp;
            bool dead = maxHp - target.DamageTaken <= 0;
            double share = OnOpen.HealPercent > 0 ? OnOpen.HealPercent : 1;
            if (OnOpen.Revive && dead)
            {
                target.DamageTaken = maxHp - Mathf.Max(1, (int)(maxHp * share));
            }
            else if (!OnOpen.Revive && !dead)
            {
                target.DamageTaken = Mathf.Max(0, target.DamageTaken - (int)(maxHp * share));
            }
        }
        GameState.Player.GrantResource(resourceName, -1);
        new ConsumeResourceTransaction(resourceName, entityId).queue();
    }
}
