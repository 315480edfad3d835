using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts down to a server time (EndTime, ms). Each second its listeners get "TimerUpdate" with
/// the seconds left, and "ExpireTimer" once it has run out (then they are let go).
/// </summary>
public class CountdownTimer : MonoBehaviour
{
    public double EndTime;
    private List<GameObject> m_Listeners = new List<GameObject>();
    private float m_NextUpdate;

    /// <summary>
    /// Seconds left, never below 0.
    /// </summary>
    public double TimeLeft
    {
        get { return System.Math.Max(0, (EndTime - ServiceLocator.time.projectedServerTimeInMilliseconds) / 1000d); }
    }

    public void AddListener(GameObject listener)
    {
        if (!m_Listeners.Contains(listener))
        {
            m_Listeners.Add(listener);
        }
    }

    public void RemoveListener(GameObject listener)
    {
        m_Listeners.Remove(listener);
    }

    void Update()
    {
        if (Time.time < m_NextUpdate)
        {
            return;
        }
        m_NextUpdate = Time.time + 1f;
        m_Listeners.RemoveAll(l => l == null);
        foreach (GameObject listener in m_Listeners.ToArray())
        {
            listener.SendMessage("TimerUpdate", TimeLeft, SendMessageOptions.DontRequireReceiver);
            if (TimeLeft <= 0)
            {
                listener.SendMessage("ExpireTimer", SendMessageOptions.DontRequireReceiver);
                m_Listeners.Remove(listener);
            }
        }
    }
}
