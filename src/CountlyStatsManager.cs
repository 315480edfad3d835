/*
 * Reports analytics events through a Countly component. Init makes a child GameObject named
 * "Countly" under the given root, adds the component and sets its app key, server, batching, retry
 * and timing values and app version. Each Count overload then turns one call into one CountlyEvent
 * posted to that component, so Init must run before any Count. Enabled only stores a flag, and
 * Count does not consult it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Countly stats reporter class
/// </summary>
///
public class CountlyStatsManager
{
    protected Countly Countly;
    public static string COUNTLY_APP_ID = "YOUR_COUNTLY_APP_KEY";
    #region Public Values

    private bool m_Enabled = false;
    public bool Enabled
    {
        get
        {
            return m_Enabled;
        }
        set
        {
            m_Enabled = value;
        }
    }
    #endregion Public Values

    public void Init(GameObject root)
    {
        GameObject go = new GameObject();
        go.name = "Countly";
        go.transform.parent = root.transform;
        this.Countly = go.AddComponent<Countly>();

        // The settings for Countly.
        Countly.AppKey = COUNTLY_APP_ID;
        Countly.ServerURL = "https://cloud.count.ly";
        Countly.AutoStart = true;
        Countly.PackageSizeForEvents = 10;
        Countly.SleepAfterFailedTry = 5f;
        Countly.DataCheckPeriod = 10f;
        Countly.KeepAliveSendPeriod = 130f;
        Countly.AppVersion = GameConstants.APP_VERSION;
    }

    #region Counter methods
    public void Count(string EventName, float val)
    {
        Count(EventName, val, null);
    }

    /// <summary>
    /// Passes 1 as the sum, so Count("X", args) posts Key "X", Sum 1, Count 1.
    /// </summary>
    public void Count(string EventName, Dictionary<string, string> args)
    {
        Count(EventName, 1, args);
    }
    /// <summary>
    /// Every call posts exactly one event with Count 1, and val goes into Sum. For example,
    /// Count("Level", 5f) posts Key "Level", Sum 5, Count 1. When args is null, Segmentation is
    /// left unset.
    /// </summary>
    public void Count(string EventName, float val, Dictionary<string, string> args)
    {
        CountlyEvent ev = new CountlyEvent();
        ev.Key = EventName;
        ev.Sum = val;
        if (args != null)
        {
            ev.Segmentation = args;
        }
        ev.Count = 1;
        Countly.PostEvent(ev);
    }
    #endregion Counter methods
}
