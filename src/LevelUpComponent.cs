using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelUpComponent : BaseComponent
{
    public const int BaseMaxLevel = 10;
    public const int RankMultiplier = 10;

    public int MaxLevel;
    public string CurveName;
    public int LevelBonus;          // Bonus levels that don't exist on the curve
    public int BaseXpBetweenLevels;
    public double CurrLevelMultiplier;

    private int m_XPToGrant;

    /// <summary>
    /// The getter adds LevelBonus to the stored level. The setter stores the value as given.
    /// Without EntityData the level reads as 1 plus the bonus.
    /// </summary>
    public int CurrentLevel
    {
        get
        {
            int level = 1;

            if (EntityData != null && EntityData.LevelUp != null)
                level = EntityData.LevelUp.currentLevel;

            return level + LevelBonus;
        }
        set
        {
            if (EntityData.LevelUp == null)
                EntityData.LevelUp = new LevelUpData();

            EntityData.LevelUp.currentLevel = value;
        }
    }    

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {              
        base.InitializeComponent(entityName, componentData);

        if (CurveName == null)
        {
            CurveName = "e_normal_level_curve";
        }
    }

    public int XpInLevel
    {
        get
        {
            int xpInLevel = 0;

            if (EntityData != null && EntityData.LevelUp != null)
              xpInLevel = EntityData.LevelUp.xpInLevel;            

            return xpInLevel;
        }
        set
        {
            if (EntityData != null)
            {
                if (EntityData.LevelUp == null)
                    EntityData.LevelUp = new LevelUpData();

                EntityData.LevelUp.xpInLevel = value;
            }
        }
    }

    /// <summary>
    /// XP that should be applied to this entity.
    /// </summary>
    public int XPToGrant
    {
        get
        {
            return m_XPToGrant;
        }
        set
        {
            m_XPToGrant = value;
        }
    }

    /// <summary>
    /// Example with baseMod 1, 2 enemies at average level 6, player level 5 and base 10: 2 * (10 +
    /// 10 * 1/5) = 24. That is clamped, randomMod is added, the global multiplier applied, and the
    /// result rounded up.
    /// </summary>
    public int XPFormula(int numEnemies, float avgEnemyLvl, double randomMod, double baseMod)
    {
        float baseXp = (float)ServiceLocator.GameTuningManager.GlobalBaseXP;
        float globalMulti = (float)ServiceLocator.GameTuningManager.GlobalXPMod;
        int currLevel = 1;

        // Uses the stored level without LevelBonus, unlike CurrentLevel.
        if (EntityData != null && EntityData.LevelUp != null)
            currLevel = this.EntityData.LevelUp.currentLevel;

        // randomMod is added after clamping, so the result can fall below MinXpGrant or rise above
        // MaxXpGrant.
        float maxXp = (float)ServiceLocator.GameTuningManager.MaxXpGrant;
        float minXp = (float)ServiceLocator.GameTuningManager.MinXpGrant;

        // Apply the additional multiplier. This specifically is used for battle type (flat, hard, normal, named, multi).
        float finalMulti = (float)baseMod;

        // Multiply the number of enemies by the base xp to let the player know that more enemies = more xp

        // Also multiply by ( BaseXP + (BaseXP * ( (LevelDiff... )/ currLevel ) )
        // This creates a multiplier scale of .5 to 1.5 where the max is 1 level above the player, and the min is 1 level below the player
        var xp = finalMulti * numEnemies * (baseXp + baseXp * ((avgEnemyLvl - currLevel) / currLevel));

        // Grab the min against the max
        float clampedXP = Math.Min(Math.Max(xp, minXp), maxXp) + (float)randomMod;

        // Multiply it by the global multiplier
        float baseXpToAdd = globalMulti * clampedXP;

        // Get the final xp to add
        int xpToAdd = Mathf.CeilToInt(baseXpToAdd);

        return xpToAdd;
    }

    public bool GrantXP(int xpToGrant)
    {
        return GrantXP(xpToGrant, 0);
    }

    /// <summary>
    /// Only the sign of xpToGrant picks the direction. Zero goes through the level-up check.
    /// </summary>
    public bool GrantXP(int xpToGrant, int numberOfIterations)
    {
        // Just in case we get into an infinite loop here
        if (numberOfIterations > 10)
        {
            GameLog.fatal("Quitting, too many levels" + xpToGrant);
            return false;
        }

        // XP is added before the check, so a negative grant leaves xpInLevel below zero until
        // CheckForLevelDown settles it.
        EntityData.LevelUp.xpInLevel += xpToGrant;

        if (xpToGrant >= 0)
            return CheckForLevelUp();
        else
            return CheckForLevelDown();
    }

    /// <summary>
    /// Promotes one level per call and recurses while XP still covers the next requirement. Returns
    /// false only when the cap is already reached and XP had to be held down.
    /// </summary>
    protected bool CheckForLevelUp()
    {
	    bool maxReached = false;

        // The cap comes from rank: 10 + 10 * RankLevel.
        int levelCap = GetCardMaxLevel();
        // Read once, before the level changes. The same value is subtracted from xpInLevel after
        // the rewards.
        int xp_requiredForNextLevel = ServiceLocator.GrowthCurveManager.GetXpRequiredForLevel(CurveName, EntityData.LevelUp.currentLevel + 1);

        // The cap is compared with the bonus-inclusive level, while the XP lookup uses the stored
        // level.
        if (levelCap <= CurrentLevel)
        {
            maxReached = true;
        }

        if (maxReached == false)
        {
            if (EntityData.LevelUp.xpInLevel >= xp_requiredForNextLevel)
            {
                // Writes stored level + 1. After this, CurrentLevel includes LevelBonus again.
                CurrentLevel = EntityData.LevelUp.currentLevel + 1;
                if (gameObject.isCommander())
                {
                    // CurrentLevel - 1 is the level before this promotion, bonus included.
                    ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.COMMANDER_LEVEL, 1, CurrentLevel-1);
                }
                ServiceLocator.Stats.CountSample("Heroes.LevelUp", this.gameObject.GetEntityTemplateId(), CurrentLevel.ToString());     // sample analytics
                
                // Additional handling for player levels
                if (gameObject.isCommander())
                {
                    // for commanders specifically
                    ServiceLocator.Stats.Count("Commander.LevelUp", this.gameObject.GetEntityTemplateId(), CurrentLevel.ToString());     // total analytics

                    // These milestones compare the bonus-inclusive level.
                    if (CurrentLevel == 10)
                    {
						Adjust.trackEvent("ADJUST_EVENT_TOKEN_LEVEL_10", null);
                    }
                    else if (CurrentLevel == 25)
                    {
						Adjust.trackEvent("ADJUST_EVENT_TOKEN_LEVEL_25", null);
                    }
                    else if (CurrentLevel == 40)
                    {
						Adjust.trackEvent("ADJUST_EVENT_TOKEN_LEVEL_40", null);
                    }

                    // Give the player a premium gem + refill his energy on level up! Because we all know how much he *needs* this to play!
                    GameState.Player.RefillEnergy();
                    GameState.Player.RefillPvpEnergy();
                    // One gem per level-up, five when the new stored level is a multiple of 5,
                    // e.g. levels 5, 10, 15.
                    int gemAmount = 1;

                    if (EntityData.LevelUp.currentLevel % 5 == 0)
                    {
                        gemAmount = 5;
                    }

                    GameState.Player.GrantResource("e_resource_premiumgem", gemAmount);
                    ServiceLocator.HUD.Sync();

                    // Update player's faction on level change
                    GameState.Player.UpdateGuildPresence();
                }

                // Subtract the XP
                EntityData.LevelUp.xpInLevel = EntityData.LevelUp.xpInLevel - xp_requiredForNextLevel;

		        // non-commander types
                if (CurrentLevel >= levelCap)
                {
                    // Logged on the promotion that reaches the cap. Later calls take the capped
                    // branch instead.
                    ServiceLocator.Stats.Count("Heroes.HitRankMaxLevel", this.gameObject.GetEntityTemplateId(), gameObject.GetComponent<StatisticsComponent>().RarityAbbrevFull, this.CurrentLevel.ToString());     // sample analytics
                }
    
                // Keep checking!
                CheckForLevelUp();
            }
        }
        else
        {
            // At the cap, XP is held one below the next requirement. For example, a requirement of
            // 500 keeps 499.
            if (EntityData.LevelUp.xpInLevel >= xp_requiredForNextLevel) // we don't want xp to always climb above max level.
            {
                EntityData.LevelUp.xpInLevel = xp_requiredForNextLevel - 1;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// While below zero, steps down one level and adds back the requirement of the level just left.
    /// At level 1, negative XP is floored to 0 and false is returned.
    /// </summary>
    private bool CheckForLevelDown()
    {
        // Check if we are over xp from 0-10 xp -5
        if (EntityData.LevelUp.xpInLevel < 0)
        {
            // Check if we can level down
            if (EntityData.LevelUp.currentLevel > 1)
            {
                // Figure out how the amount the xpRequired changes after level down
                int xp_requiredForCurrentLevel = ServiceLocator.GrowthCurveManager.GetXpRequiredForLevel(CurveName, EntityData.LevelUp.currentLevel);
                
                // Level down and adjust the XP
                CurrentLevel = EntityData.LevelUp.currentLevel - 1;
                // Level-downs are counted under the same Heroes.LevelUp name as level-ups.
                ServiceLocator.Stats.Count("Heroes.LevelUp", this.gameObject.GetEntityTemplateId(), CurrentLevel.ToString());     // count analytics
                // Adds the requirement looked up before the level changed, i.e. the XP span of the
                // level just left.
                EntityData.LevelUp.xpInLevel += xp_requiredForCurrentLevel;

                // Check just once if we need to level down again after adjusting
                if (EntityData.LevelUp.xpInLevel < 0)
                    CheckForLevelDown();
            }
            else if (EntityData.LevelUp.xpInLevel < 0)
            {
                // Cant level down anymore
                EntityData.LevelUp.xpInLevel = 0;   
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Share of the next level's requirement already earned. For example, 250 of 500 gives 0.5.
    /// Zero XP returns 0.001 instead of 0.
    /// </summary>
    public double XPRatio
    {
        get
        {
            if (EntityData != null && EntityData.LevelUp != null)
            {
                if (EntityData.LevelUp.xpInLevel == 0)
                {
                    return 0.001f;
                }
                else
                {
                    double max = ServiceLocator.GrowthCurveManager.GetXpRequiredForLevel(CurveName, (EntityData.LevelUp.currentLevel + 1));
                    return 1d - ((max - EntityData.LevelUp.xpInLevel) / max);
                }
            }
            else
            {
                return 0.0;
            }
        }
    }

    /// <summary>Get the max level for card based on its rank</summary>
    /// <returns>Returns the max level</returns>
    public int GetCardMaxLevel()
    {
        // Set the level cap
        int levelCap = BaseMaxLevel;

        // Rank 0 or no training data gives 10. Rank 2 gives 10 + 20 = 30.
        if (EntityData != null && EntityData.Training != null)
        {
            var rankLevel = EntityData.Training.RankLevel;
            var rankIncreaseLevel = RankMultiplier * rankLevel;

            levelCap += rankIncreaseLevel;
        }

        return levelCap;
    }

    /// <summary>
    /// MaxLevel comes from data and is separate from the rank cap used for level-ups.
    /// </summary>
    public int GetTrueMaxLevel()
    {
        return MaxLevel;
    }

    public override void OnLoadedFromPersistentData()
    {
        base.OnLoadedFromPersistentData();
    }

    public override void OnNewEntity()
    {
        base.OnNewEntity();
    }

    public override void Describe()
    {
        GameLog.debug("-------------------");
        GameLog.debug("Level Up");
        GameLog.debug("-------------------");
        this.DescribeFields();
    }
}
