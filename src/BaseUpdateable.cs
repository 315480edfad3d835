using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A plain object updated by the game's frame loop: every frame when FrameFrequency is 0 or less,
/// else every FrameFrequency frames. delta is in milliseconds since its last update.
/// </summary>
public abstract class BaseUpdateable
{
    private static List<BaseUpdateable> s_Queued = new List<BaseUpdateable>();

    private int m_FramesWaited;
    private float m_LastUpdateTime = -1;

    public abstract string Name { get; }

    public virtual int FrameFrequency
    {
        get { return 0; }
    }

    public abstract void Update(int delta);

    public void QueueForUpdates()
    {
        if (!s_Queued.Contains(this))
        {
            m_LastUpdateTime = Time.time;
            s_Queued.Add(this);
        }
    }

    public static void UpdateAll()
    {
        foreach (BaseUpdateable updateable in s_Queued.ToArray())
        {
            updateable.m_FramesWaited++;
            if (updateable.FrameFrequency > 0 && updateable.m_FramesWaited < updateable.FrameFrequency)
            {
                continue;
            }
            updateable.m_FramesWaited = 0;
            int delta = (int)((Time.time - updateable.m_LastUpdateTime) * 1000);
            updateable.m_LastUpdateTime = Time.time;
            try
            {
                updateable.Update(delta);
            }
            catch (System.Exception ex)
            {
                GameLog.exception(ex, updateable.Name);
            }
        }
    }

    public static void ClearAll()
    {
        s_Queued.Clear();
    }
}
