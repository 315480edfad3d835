/*
 * Builds a narrative entry from an entity name and its component data, and looks up its display
 * text under the Narrative section.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class NarrativeItem {
    public string NarrativeItemName = null;
    public string CollectionName = null;
    public string Icon;
    public double Order;
    public string NarratorSide;

    public void Setup(string entityName, Dictionary<string, object> componentData) {

        // CollectionName, Icon and Order are read without key checks, so each must be present in
        // componentData.
        CollectionName = componentData["CollectionName"].ToString();
        NarrativeItemName = entityName;  
        Icon = componentData["Icon"].ToString();
        Order = Convert.ToDouble(componentData["Order"]);


        // NarratorSide keeps only left or right; a missing key or any other value falls back to
        // left.
        if (componentData.ContainsKey("NarratorSide"))
        {
            if (componentData["NarratorSide"].ToString() == "left" || componentData["NarratorSide"].ToString() == "right")
            {
                NarratorSide = componentData["NarratorSide"].ToString();
            }
            else
            {
                NarratorSide = "left";
            }
        }
        else
        {
            NarratorSide = "left";
        }

    }

    public string GetFriendlyText() {
        return Language.Get(NarrativeItemName,"Narrative");
    }
}
