/*
 * Defines map type names and a map component loaded from game data. Most keys are optional, while
 * Requirements and ResetCounters are always created, even if empty. A map's name is its entity
 * template id, and its completion comes from a player counter built from that name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The different types of maps that can be come down from game data
/// </summary>
public class MapType
{
    /// <summary>
    /// 1 player vs 1 enemy/level pairing
    /// </summary>
    public const string CLASSIC = "classic";
    public const string ENERGYFREE = "energyfree";
    /// <summary>
    /// Many encounters that grant set amounts of XP.
    /// </summary>
    public const string FREEROAM = "freeroam";
}

/// <summary>
/// The component data grabbed from game data for a Mission
/// </summary>
public class MapComponent : BaseComponent
{
    public string IsoMusic;
    public string EncounterMusic;
    public Vector2 Position;
    public RequirementCollection Requirements;
    public bool SeenByPlayer;
    public string IsoSet;
    public string BattleBackground;
    public string MissionName;
    public string MapType;
    public List<Grant> Grants;
    public List<string> ResetCounters;
    public int MinLevelRecommended;
    public int MaxLevelRecommended;
    public string DetailsIconName;

    public string EnabledIcon;
    public string DisabledIcon;
    public string MapIcon;

    /// <summary>
    /// Stays 0.1 when the data omits OverflowBattleMultiplier, because the field initializer runs
    /// before InitializeComponent.
    /// </summary>
    public float OverflowBattleMultiplier = 0.1f;

    /// <summary>
    /// Built by wrapping the data's Consumes list in a new dictionary under the key Consumes before
    /// passing it to Initialize; stays null when that key is absent or isn't a list.
    /// </summary>
    public RequirementCollection Consumes;
    public int DungeonDuration; // ms
    public int DeathWaveRewardFreq; // every x waves

    public MapComponent()
    {
    }

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        if (componentData.ContainsKey("IsoMusic"))
        {
            IsoMusic = componentData["IsoMusic"] as string;
        }

        if (componentData.ContainsKey("DetailsIconName"))
        {
            DetailsIconName = componentData["DetailsIconName"] as string;
        }

        if (componentData.ContainsKey("MinLevelRecommended"))
        {
            MinLevelRecommended = System.Convert.ToInt32(componentData["MinLevelRecommended"]);
        }

        if (componentData.ContainsKey("MaxLevelRecommended"))
        {
            MaxLevelRecommended = System.Convert.ToInt32(componentData["MaxLevelRecommended"]);
        }

        if (componentData.ContainsKey("EncounterMusic"))
        {
            EncounterMusic = componentData["EncounterMusic"] as string;
        }

        if (componentData.ContainsKey("DisabledIcon"))
        {
            DisabledIcon = componentData["DisabledIcon"] as string;
        }

        if (componentData.ContainsKey("EnabledIcon"))
        {
            EnabledIcon = componentData["EnabledIcon"] as string;
        }

        if (componentData.ContainsKey("Position"))
        {
            Dictionary<string, object> positionData = componentData["Position"] as Dictionary<string, object>;
            int x = Convert.ToInt32(positionData["X"]);
            int y = Convert.ToInt32(positionData["Y"]);
            Position = new Vector2(x, y);
        }

        Requirements = new RequirementCollection();

        if (componentData.ContainsKey("Requirements"))
        {
            Requirements.Initialize(componentData["Requirements"] as Dictionary<string, object>);
        }

        if (componentData.ContainsKey("IsoSet"))
        {
            IsoSet = componentData["IsoSet"] as string;
        }


        if (componentData.ContainsKey("BattleBackground"))
        {
            BattleBackground = componentData["BattleBackground"] as string;
        }

        if (componentData.ContainsKey("MissionName"))
        {
            MissionName = Convert.ToString(componentData["MissionName"]);
        }

        if (componentData.ContainsKey("MapType"))
        {
            this.MapType = componentData["MapType"] as string;
        }

        if (componentData.ContainsKey("DungeonDuration"))
        {
            this.DungeonDuration = System.Convert.ToInt32(componentData["DungeonDuration"]);
        }

        if (componentData.ContainsKey("MapIcon"))
        {
            this.MapIcon = componentData["MapIcon"] as string;
        }

        if (componentData.ContainsKey("OverflowBattleMultiplier"))
        {
            this.OverflowBattleMultiplier = (float)System.Convert.ToDouble(componentData["OverflowBattleMultiplier"]);
        }

        if (componentData.ContainsKey("DeathWaveRewardFreq"))
        {
            this.DeathWaveRewardFreq = System.Convert.ToInt32(componentData["DeathWaveRewardFreq"]);
        }

        if (componentData.ContainsKey("grants"))
        {
            var grantsData = componentData["grants"] as List<object>;
            Grants = new List<Grant>();

            if (grantsData != null)
            {
                foreach (object grant in componentData["grants"] as List<object>)
                {
                    if (grant != null)
                    {
                        Grant newGrant = Grant.CreateFromData(grant as Dictionary<string, object>);
                        Grants.Add(newGrant);
                    }
                }
            }
        }

        ResetCounters = new List<string>();

        if (componentData.ContainsKey("ResetCounter"))
        {
            List<object> counters = componentData["ResetCounter"] as List<object>;
            foreach (object counter in counters)
            {
                string counterVal = counter.ToString();
                ResetCounters.Add(counterVal);
            }
        }

        if(componentData.ContainsKey("Consumes"))
        {
            string TAG = "Consumes";
            
            this.Consumes = new RequirementCollection();

            List<object> consumeList = new List<object>();

            var consumeData = componentData["Consumes"] as List<object>;
            if (consumeData != null)
            {
                foreach (var entry in consumeData)
                {
                    consumeList.Add(entry);
                }

                var requirements = new Dictionary<string, object>();
                
                requirements.Add(TAG, consumeList);

                this.Consumes.Initialize(requirements);

            }
        }

        SeenByPlayer = false;
    }

    public bool Complete
    {
        get
        {
            // Reads the counter named MapName plus _complete, defaulting to 0, so the map counts
            // as complete once that counter is positive.
            return GameState.Player.GetCounterValue(this.MapName + "_complete", 0) > 0;
        }
    }

    public bool IsCurrentMap()
    {
        bool isCurrentMap = false;
        // Compares template ids, not instances, so any component from the same template matches; a
        // missing player, current map or config yields false.
        if (GameState.Player != null && GameState.Player.CurrentMap != null && GameState.Player.CurrentMap.Config.MapName == this.MapName)
            isCurrentMap = true;

        return isCurrentMap;
    }

    public string MapName
    {
        get
        {
            // The template id doubles as the key for the completion counter.
            return this.gameObject.GetEntityTemplateId();
        }
    }
}
