using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prices resources in premium gems: by each resource's conversion rate, or by the bulk prices
/// registered for an event's currency (e.g. 1 rune for 150 gems, 10 runes for 1300).
/// </summary>
public class PremiumCurrencyManager
{
    // Resource id -> quantity -> gem price of that many.
    private Dictionary<string, Dictionary<int, double>> m_DiscountRates = new Dictionary<string, Dictionary<int, double>>();

    public void addDiscountRate(string resourceId, int quantity, double gemPrice)
    {
        if (!m_DiscountRates.ContainsKey(resourceId))
        {
            m_DiscountRates[resourceId] = new Dictionary<int, double>();
        }
        m_DiscountRates[resourceId][quantity] = gemPrice;
    }

    /// <summary>
    /// The gems that buy this amount of the resource, rounded up. With useDiscountRate the largest
    /// registered bulk quantities are used first and the rest is priced by the conversion rate.
    /// </summary>
    public double GetGemCostForResource(string resourceId, int amount, bool useDiscountRate)
    {
        if (amount <= 0)
        {
            return 0;
        }
        double cost = 0;
        int remaining = amount;
        if (useDiscountRate && m_DiscountRates.ContainsKey(resourceId))
        {
            List<int> quantities = new List<int>(m_DiscountRates[resourceId].Keys);
            quantities.Sort();
            for (int i = quantities.Count - 1; i >= 0; i--)
            {
                int quantity = quantities[i];
                if (quantity > 0)
                {
                    cost += (remaining / quantity) * m_DiscountRates[resourceId][quantity];
                    remaining = remaining % quantity;
                }
            }
        }
        if (remaining > 0)
        {
            cost += GetConversionRate(resourceId) * remaining;
        }
        return Math.Ceiling(cost);
    }

    private double GetConversionRate(string resourceId)
    {
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceId, true);
        ResourceComponent resource = template != null ? template.GetComponent<ResourceComponent>() : null;
        if (resource == null)
        {
            GameLog.warn("No premium conversion rate for " + resourceId);
            return 0;
        }
        return resource.getPremiumConversionRate();
    }
}
