using UnityEngine;

/// <summary>
/// A touchable card element. Every tap raises ClickEvent; a tap raises OnClick, or OnDoubleTap
/// when it comes within DOUBLE_TAP_TIME of the one before.
/// </summary>
public class DraggableElement : MonoBehaviour
{
    public const float DOUBLE_TAP_TIME = 0.3f;

    public event DraggableElementEventHandler OnClick;
    public event DraggableElementEventHandler OnDoubleTap;
    public event DraggableElementEventHandler OnTweenComplete;
    public event DraggableElementEventHandler ClickEvent;

    public bool isMoving;
    public bool allowMovement = true;

    private float m_lastTapTime = -1f;

    /// <summary>
    /// Sent by the element's button or UI item when it is touched.
    /// </summary>
    public void OnSDEClick()
    {
        bool doubleTap = m_lastTapTime >= 0f && Time.time - m_lastTapTime <= DOUBLE_TAP_TIME;
        m_lastTapTime = doubleTap ? -1f : Time.time;

        if (doubleTap)
        {
            if (OnDoubleTap != null)
            {
                OnDoubleTap(this);
            }
        }
        else if (OnClick != null)
        {
            OnClick(this);
        }
        if (ClickEvent != null)
        {
            ClickEvent(this);
        }
    }

    /// <summary>
    /// Moves the element to a local position over time; its controller is told when a move
    /// starts, and OnTweenComplete fires when it ends.
    /// </summary>
    public void TweenTo(Vector3 localPosition, float time)
    {
        isMoving = true;
        gameObject.SendMessageUpwards("anElementStartedTweening", SendMessageOptions.DontRequireReceiver);
        iTween.MoveTo(gameObject, iTween.Hash("position", localPosition, "islocal", true, "time", time, "oncomplete", "onElementTweenComplete", "oncompletetarget", gameObject));
    }

    protected void onElementTweenComplete()
    {
        isMoving = false;
        if (OnTweenComplete != null)
        {
            OnTweenComplete(this);
        }
    }
}
