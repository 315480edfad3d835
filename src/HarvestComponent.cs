using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data and state of a town harvester (gold mine, ember harvester): it fills with ResourceName at
/// ProductionRate per minute up to ProductionCapacity, counted from the player's last harvest of
/// it (kept by the server as the user data's "harvesters": {id: {"lastHarvest": ms}}).
/// HarvestEntity names a mission that can capture the harvester; DungeonName is the map where
/// it is won back.
/// </summary>
public class HarvestComponent : BaseComponent
{
    public string ResourceName;
    public double ProductionRate;
    public int ProductionCapacity;
    public string HarvestEntity;
    public string DungeonName;

    private static Dictionary<string, double> s_LastHarvestTimes = new Dictionary<string, double>();

    public static void loadFromServerData(Dictionary<string, object> userData)
    {
        s_LastHarvestTimes.Clear();
        Dictionary<string, object> harvesters = userData.GetSubtree("harvesters");
        if (harvesters == null)
        {
            return;
        }
        foreach (KeyValuePair<string, object> pair in harvesters)
        {
            s_LastHarvestTimes[pair.Key] = (pair.Value as Dictionary<string, object>).SafeGetDouble("lastHarvest", 0);
        }
    }

    private double LastHarvestTime
    {
        get { return s_LastHarvestTimes.GetOrDefault(GetEntityTemplateId()); }
    }

    public int secondsSinceLastHarvest()
    {
        return (int)((ServiceLocator.time.projectedServerTimeInMilliseconds - LastHarvestTime) / 1000);
    }

    public int minutesSinceLastHarvest()
    {
        return secondsSinceLastHarvest() / 60;
    }

    public double GetProductionRate()
    {
        return ProductionRate;
    }

    public double numberOfHarvestableResources()
    {
        return Math.Min(ProductionCapacity, Math.Floor(secondsSinceLastHarvest() * ProductionRate / 60));
    }

    public int secondsUntilFull()
    {
        int secondsToFill = (int)Math.Ceiling(ProductionCapacity * 60 / ProductionRate);
        return Math.Max(0, secondsToFill - secondsSinceLastHarvest());
    }

    public double GetPercentFull()
    {
        return numberOfHarvestableResources() / ProductionCapacity;
    }

    /// <summary>
    /// Collects what the harvester holds; the server grants it. Returns null when the harvest was
    /// sent, or the name of the capacity resource when the player's store is already full.
    /// </summary>
    public string HarvestResource()
    {
        string capacityName = ResourceName + "_capacity";
        if (GameState.Player.GetResourceValue(ResourceName) >= GameState.Player.GetResourceValue(capacityName))
        {
            return capacityName;
        }
        string harvesterName = GetEntityTemplateId();
        s_LastHarvestTimes[harvesterName] = ServiceLocator.time.projectedServerTimeInMilliseconds;
        new HarvestTransaction(harvesterName) { SuccessCallback = OnHarvested }.queue();
        return null;
    }

    private void OnHarvested(BaseTransaction transaction)
    {
        HarvestTransaction harvest = (HarvestTransaction)transaction;
        if (!harvest.Successful)
        {
            GameLog.warn("Harvest of " + harvest.HarvesterName + " refused: " + harvest.ErrorMessage);
            return;
        }
        s_LastHarvestTimes[harvest.HarvesterName] = harvest.LastHarvest;
        GameState.Player.GrantResource(harvest.ResourceName, harvest.Amount);
        ServiceLocator.Stats.Count("Harvest", harvest.ResourceName, harvest.Amount.ToString());
    }
}
