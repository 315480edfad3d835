using UnityEngine;

/// <summary>
/// Marks where timed animations resume after a long frame (a load), so the time the load took
/// is not played out as one jump.
/// </summary>
public static class TimeShim
{
    public static float LastCatchUp;

    public static void CatchUp()
    {
        LastCatchUp = Time.time;
    }
}
