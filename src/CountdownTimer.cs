using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts down to a server time (EndTime, ms), read afresh from its source so that a rush or new
/// event times move it. Each second its listeners get "TimerUpdate" with the seconds left; when the
/// time runs out they get "ExpireTimer" once, and no more updates until the end moves on again.
/// </summary>
public class CountdownTimer : MonoBehaviour
{
    public double EndTime;
    public System.Func<double> EndTimeSource;
    private List<GameObject> m_Listeners = new List<GameObject>();
    private float m_NextUpdate;
    private bool m_Expired;

    /// <summary>
    /// Seconds left, never below 0.
    /// </summary>
    public double TimeLeft
    {
        get
        {
            if (EndTimeSource != null)
            {
                EndTime = EndTimeSource();
            }
            return System.Math.Max(0, (EndTime - ServiceLocator.time.projectedServerTimeInMilliseconds) / 1000d);
        }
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
        double timeLeft = TimeLeft;
        if (timeLeft > 0)
        {
            m_Expired = false;
        }
        else if (m_Expired)
        {
            return;
        }
        else
        {
            m_Expired = true;
            send("ExpireTimer", null);
            return;
        }
        if (Time.time < m_NextUpdate)
        {
            return;
        }
        m_NextUpdate = Time.time + 1f;
        send("TimerUpdate", timeLeft);
    }

    private void send(string message, object value)
    {
        m_Listeners.RemoveAll(l => l == null);
        foreach (GameObject listener in m_Listeners.ToArray())
        {
            listener.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }
    }
}
