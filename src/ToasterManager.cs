/*
 * Queues toasters and shows one at a time. Enqueue parents the toaster here and hides it, then
 * ShowNext starts it only if none is showing. The tween-in and tween-out actions must call the two
 * Notify methods in turn. Tween-out completion destroys the toaster and starts the next one, so a
 * missed notification stalls the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows toasters one at a time, in the order they were queued: each tweens in, stays its
/// display time, tweens out and is removed. The tweens report back to Listener (this object).
/// </summary>
public class ToasterManager : MonoBehaviour
{
    private class QueuedToaster
    {
        public ToasterBehavior Toaster;
        public Action TweenIn;
        public Action TweenOut;
    }

    private Queue<QueuedToaster> m_Queue = new Queue<QueuedToaster>();
    private QueuedToaster m_Current;

    public GameObject Listener
    {
        get { return gameObject; }
    }

    public void Enqueue(ToasterBehavior toaster, Action tweenIn, Action tweenOut)
    {
        QueuedToaster queued = new QueuedToaster();
        queued.Toaster = toaster;
        queued.TweenIn = tweenIn;
        queued.TweenOut = tweenOut;
        toaster.transform.parent = transform;
        toaster.gameObject.SetActive(false);
        m_Queue.Enqueue(queued);
        ShowNext();
    }

    private void ShowNext()
    {
        if (m_Current != null)
        {
            return;
        }
        // Skips queued entries whose toaster was destroyed while waiting.
        while (m_Queue.Count > 0 && m_Current == null)
        {
            QueuedToaster next = m_Queue.Dequeue();
            if (next.Toaster != null)
            {
                m_Current = next;
            }
        }
        if (m_Current != null)
        {
            m_Current.Toaster.gameObject.SetActive(true);
            m_Current.TweenIn();
        }
    }

    public void NotifyToasterTweenInComplete()
    {
        if (m_Current != null && m_Current.Toaster != null)
        {
            m_Current.Toaster.OnTweenInComplete();
            m_Current.TweenOut();
        }
    }

    public void NotifyToasterTweenOutComplete()
    {
        if (m_Current != null && m_Current.Toaster != null)
        {
            m_Current.Toaster.OnTweenOutComplete();
            Destroy(m_Current.Toaster.gameObject);
        }
        // Cleared even when the toaster is already gone, so the queue keeps moving.
        m_Current = null;
        ShowNext();
    }
}
