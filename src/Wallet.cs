/*
 * Holds currency amounts keyed by name, filled from server data, and picks out the entries whose
 * entity templates are tagged as currency packs.
 */
using System;
using System.Collections.Generic;

public class Wallet
{
    public Dictionary<string, double> Values;
    public Wallet()
    {
        Values = new Dictionary<string, double>();
    }

    public void loadFromServerData(Dictionary<string, object> data)
    {
        foreach (KeyValuePair<string, object> kvp in data)
        {
            Values.Add(kvp.Key, Convert.ToDouble(kvp.Value));
        }        
    }

    public void DebugPrint()
    {
        string message = "Wallet::DebugPrint() : ";
        foreach (KeyValuePair<string, double> kvp in Values)
        {
            message += kvp.Key + ": " + kvp.Value.ToString() + "  ";
        }
        GameLog.info(message);
    }

    public Dictionary<string, double> GetCardPacks()
    {
        Dictionary<string, double> cardPacksInWallet = new Dictionary<string, double>();

        foreach (KeyValuePair<string, double> curEntry in Values)
        {
            UnityEngine.GameObject templateObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(curEntry.Key, true);

            if (templateObj != null)
            {
                HonorboundGameObjectComponent honorboundGO = templateObj.GetComponent<HonorboundGameObjectComponent>();
                // Entries with no template or without the currencypack tag are left out, and the
                // amounts are copied as they are.
                if (honorboundGO != null && honorboundGO.Tags.Contains("currencypack"))
                {
                    cardPacksInWallet.Add(curEntry.Key, curEntry.Value);
                }
            }
        }

        return cardPacksInWallet;
    }

}
