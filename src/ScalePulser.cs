/*
 * Attach adds or reuses the component and restarts its timer. Update then moves the uniform scale
 * linearly from BaseScale to TargetScale and back, one Duration per leg.
 */
using UnityEngine;

/// <summary>
/// Pulses an object's scale between its base scale and a target scale, back and forth, forever.
/// </summary>
public class ScalePulser : MonoBehaviour
{
    public float TargetScale;
    public float Duration;
    public float BaseScale;

    private float m_elapsed;

    public static ScalePulser Attach(GameObject target, float targetScale, float duration, float baseScale)
    {
        ScalePulser pulser = target.GetComponent<ScalePulser>();
        // An existing pulser is reused rather than stacked, and its settings and timer are reset.
        if (pulser == null)
        {
            pulser = target.AddComponent<ScalePulser>();
        }
        pulser.TargetScale = targetScale;
        pulser.Duration = duration;
        pulser.BaseScale = baseScale;
        pulser.m_elapsed = 0f;
        return pulser;
    }

    void Update()
    {
        // A zero or negative duration freezes the pulse, leaving the scale where it was.
        if (Duration <= 0f)
        {
            return;
        }
        m_elapsed += Time.deltaTime;
        // With Duration 2 and 3 seconds elapsed, 1.5 % 2 = 1.5, which folds to 2 - 1.5 = 0.5:
        // halfway back toward the base scale.
        float t = (m_elapsed / Duration) % 2f;
        if (t > 1f)
        {
            t = 2f - t;
        }
        float scale = BaseScale + (TargetScale - BaseScale) * t;
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
