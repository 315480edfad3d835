using System.Collections.Generic;

/// <summary>
/// The game's analytics: counts each event by its key (the parts joined with '.') and logs it.
/// </summary>
public class StatsManager
{
    public Dictionary<string, int> Counts = new Dictionary<string, int>();

    public void Count(string counter)
    {
        Record(counter);
    }

    public void Count(string counter, string kingdom)
    {
        Record(counter + "." + kingdom);
    }

    public void Count(string counter, string kingdom, string phylum)
    {
        Record(counter + "." + kingdom + "." + phylum);
    }

    public void Count(string counter, string kingdom, string phylum, string classField)
    {
        Record(counter + "." + kingdom + "." + phylum + "." + classField);
    }

    /// <summary>
    /// A confirmed store purchase: the gems bought and what they cost, by store.
    /// </summary>
    public void BuyIn(int premiumAmount, double price, string currencyCode, string store)
    {
        Record("BuyIn." + store + "." + currencyCode);
        GameLog.info("BuyIn " + premiumAmount + " gems for " + price + " " + currencyCode + " at " + store);
    }

    /// <summary>
    /// Counts an event that analytics sample rather than count every time; here each is counted.
    /// </summary>
    public void CountSample(string counter, string kingdom, string phylum)
    {
        Record(counter + "." + kingdom + "." + phylum);
    }

    private void Record(string key)
    {
        int count;
        Counts.TryGetValue(key, out count);
        Counts[key] = count + 1;
        GameLog.debug("Stat " + key);
    }
}
