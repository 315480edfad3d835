using UnityEngine;

/// <summary>
/// One kind of item the player holds (gear, potions, revives), and how many.
/// </summary>
public class InventoryItem
{
    public string Resource;
    public double Quantity;

    public InventoryItem(string resource, double quantity)
    {
        Resource = resource;
        Quantity = quantity;
    }

    /// <summary>
    /// Whether using the item on this hero does anything: a revive only on a fallen hero, any
    /// other consumable only on a hurt, living one. With none held it is offered to be bought.
    /// </summary>
    public bool CanApply(Slot actor)
    {
        if (actor == null || actor.EntityInstance == null)
        {
            return false;
        }
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(Resource, true);
        ResourceComponent rc = template != null ? template.GetComponent<ResourceComponent>() : null;
        if (rc == null)
        {
            return false;
        }
        bool dead = actor.DerivedMaxHp - actor.DamageTaken <= 0;
        if (rc.WillReviveOnOpen())
        {
            return dead;
        }
        return !dead && actor.DamageTaken > 0;
    }
}
