using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's column of shout texts, newest at the bottom.
/// </summary>
public class AbilityShouts : MonoBehaviour
{
    public const float LineHeight = 30f;

    private List<ShoutTextAnimationBehavior> m_Shouts = new List<ShoutTextAnimationBehavior>();

    /// <summary>
    /// Adds a shout; stays keeps it until finishShouts, scale sizes it.
    /// </summary>
    public ShoutTextAnimationBehavior addShout(string text, bool stays, float delay, float fadeInTime, float holdTime, float fadeOutTime, float scale)
    {
        m_Shouts.RemoveAll(s => s == null);
        GameObject shoutObject = ServiceLocator.ResourceCache.Create("ShoutText");
        shoutObject.transform.parent = transform;
        shoutObject.transform.localPosition = new Vector3(0f, -LineHeight * m_Shouts.Count, 0f);
        shoutObject.transform.localScale = new Vector3(scale, scale, 1f);
        shoutObject.layer = gameObject.layer;
        ShoutTextAnimationBehavior shout = shoutObject.GetComponent<ShoutTextAnimationBehavior>();
        shout.Play(text, stays, delay, fadeInTime, holdTime, fadeOutTime);
        m_Shouts.Add(shout);
        return shout;
    }

    /// <summary>
    /// Points every shout's info button at the given callback.
    /// </summary>
    public void updateShoutsWithCallback(GameObject target, string callback)
    {
        m_Shouts.RemoveAll(s => s == null);
        foreach (ShoutTextAnimationBehavior shout in m_Shouts)
        {
            shout.CallbackTarget = target;
            shout.CallbackString = callback;
        }
    }

    public void finishShouts()
    {
        foreach (ShoutTextAnimationBehavior shout in m_Shouts)
        {
            if (shout != null)
            {
                Destroy(shout.gameObject);
            }
        }
        m_Shouts.Clear();
    }
}
