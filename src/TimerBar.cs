using UnityEngine;

/// <summary>
/// A progress bar: its fill sprite is clipped to the share of the time already passed.
/// </summary>
public class TimerBar : MonoBehaviour
{
    public tk2dClippedSprite Fill;

    private double m_Ratio;

    /// <summary>
    /// 0 (just started) to 1 (done); values outside are held to that range.
    /// </summary>
    public double currentProgressRatio
    {
        get { return m_Ratio; }
        set
        {
            m_Ratio = System.Math.Max(0, System.Math.Min(1, value));
            Fill.ClipRect = new Rect(0, 0, (float)m_Ratio, 1);
        }
    }
}
