/*
 * Requirement satisfied only when the player has a guild; Delta is 1 while Guild is null and 0
 * once it is set.
 */
using System;

[Serializable]
public class UserHasGuildRequirement : Requirement
{
    public static double Delta(Requirement req)
    {
        if (GameState.Player.Guild == null)
        {
            return 1;
        }

        return 0;
    }

    public static bool Check(Requirement req)
    {
        if (GameState.Player.Guild == null)
        {
            return false;
        }
        return true;
    }
}
