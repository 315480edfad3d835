/*
 * Persists an entity's level and its XP within that level; LoadPersistentData fills both through
 * the property setters, so the first assignment also creates the backing store.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Both values live in a SecureDictionary created on first access. Whichever accessor creates the
/// dictionary seeds the level default of 1; XP reads 0 until set.
/// </summary>
public class LevelUpData : BaseComponentPersistentData
{
    private SecureDictionary SecureDict = null;

    public int xpInLevel
    {
        get
        {
            if (SecureDict == null)
            {
                SecureDict = new SecureDictionary("levelUpData");
                // Both keys are seeded here, so a read of either value after this finds an entry.
                SecureDict.setIntVal("xpInLevel", 0);
                SecureDict.setIntVal("level", 1);
            }

            return SecureDict.getIntVal("xpInLevel");
        }

        set
        {
            if (SecureDict == null)
            {
                SecureDict = new SecureDictionary("levelUpData");
                // XP is not seeded because the incoming value is written right after.
                SecureDict.setIntVal("level", 1);
            }

            SecureDict.setIntVal("xpInLevel", value);
        }
    }

    public int currentLevel
    {
        get
        {
            if (SecureDict == null)
            {
                SecureDict = new SecureDictionary("levelUpData");
                // Only the level is seeded; XP stays unwritten until the xpInLevel setter runs.
                SecureDict.setIntVal("level", 1);
            }

            return SecureDict.getIntVal("level");
        }

        set
        {
            if (SecureDict == null)
            {
                // No level seed is needed because the value is written on the next line.
                SecureDict = new SecureDictionary("levelUpData");
            }

            SecureDict.setIntVal("level", value);
        }
    }
    public override void LoadPersistentData(Dictionary<string, object> componentData)
    {
        // Passes 0 XP and level 1 as the fallbacks given to SafeGetInt.
        xpInLevel   = componentData.SafeGetInt("xpInLevel", 0);
        // The saved data names this key currentLevel, while the store keeps it under level.
        currentLevel   = componentData.SafeGetInt("currentLevel", 1);
    }
}
