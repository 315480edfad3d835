using System.Collections.Generic;

/// <summary>
/// Collects a town harvester: the server grants what it has produced since the last harvest, up
/// to the player's storage capacity, and restarts it.
/// </summary>
public class HarvestTransaction : BaseTransaction
{
    public string HarvesterName;
    public string ResourceName;
    public double Amount;
    public double LastHarvest;

    public HarvestTransaction(string harvesterName)
        : base("town", "harvest")
    {
        HarvesterName = harvesterName;
        Args["harvesterId"] = harvesterName;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        ResourceName = data.GetOrDefault("resource") as string;
        Amount = data.SafeGetDouble("amount", 0);
        LastHarvest = data.SafeGetDouble("lastHarvest", 0);
    }
}
