using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Both values live in a SecureDictionary created on first access. A getter seeds the default (0
/// XP, level 1) only when it creates the dictionary.
/// </summary>
public class LevelUpData : BaseComponentPersistentData
{
    private SecureDictionary SecureDict = null;

    public int xpInLevel
    {
        get
        {
            int xpInLevel = 0;

            if (SecureDict == null)
            {
                SecureDict = new SecureDictionary("levelUpData");
                SecureDict.setIntVal("xpInLevel", xpInLevel);
            }

            return SecureDict.getIntVal("xpInLevel");
        }

        set
        {
            if (SecureDict == null)
            {
                SecureDict = new SecureDictionary("levelUpData");
            }

            SecureDict.setIntVal("xpInLevel", value);
        }
    }

    public int currentLevel
    {
        get
        {
            int currentLevel = 1;

            if (SecureDict == null)
            {
                SecureDict = new SecureDictionary("levelUpData");
                SecureDict.setIntVal("level", currentLevel);
            }

            return SecureDict.getIntVal("level");
        }

        set
        {
            if (SecureDict == null)
            {
                SecureDict = new SecureDictionary("levelUpData");
            }

            SecureDict.setIntVal("level", value);
        }
    }
    public override void LoadPersistentData(Dictionary<string, object> componentData)
    {
        // Persisted keys are xpInLevel and currentLevel, with the same defaults. Internally the
        // level is stored under "level".
        xpInLevel   = componentData.SafeGetInt("xpInLevel", 0);
        currentLevel   = componentData.SafeGetInt("currentLevel", 1);
    }
}
