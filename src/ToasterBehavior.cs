/*
 * Base class for toast messages that slide in from a screen edge, stay for DisplayTime and slide
 * out. EnqueueSelf hands the toaster and its two default tween methods to the Toasters service.
 * Tween in adds a tk2dCameraAnchor at Position, which tween out and updateOffsetTween then rely
 * on. Both tweens drive a value between -1 and 1 that updateOffsetTween turns into the anchor
 * offset, and they report their start to this object and their completion to the Toasters
 * listener.
 */
using System.Collections;
using UnityEngine;

public class ToasterBehavior : MonoBehaviour
{
    public BaseScene ControllerScene;
	
    public tk2dCameraAnchor.Anchor Position;
	
    /// <summary>
    /// Distance the toast moves per unit of tween value, so a full slide from -1 to 1 covers 100.
    /// </summary>
    public float TweenDistance
    {
        get { return 50f; }

    }

    public void EnqueueSelf()
    {
        ServiceLocator.Toasters.Enqueue(this, defaultTweenIn, defaultTweenOut);
    }

    virtual public string ToasterName
    {
        get { return "Unknown"; }
    }

    virtual public float DisplayTime
    {
        get { return 3f; }
    }

    virtual public void OnTweenInStart()
    {
    	
    }

    virtual public void OnTweenInComplete()
    {
        
    }

    virtual public void OnTweenOutStart()
    {
    	
    }

    virtual public void OnTweenOutComplete()
    {
        
    }

    protected void defaultTweenIn()
    {
        gameObject.AddComponent<tk2dCameraAnchor>().anchor = Position;

        Hashtable tweenParams = new Hashtable();
        tweenParams["time"] = 1f;
        tweenParams["from"] = -1f;
        tweenParams["to"] = 1f;
        tweenParams["onupdate"] = "updateOffsetTween";
        tweenParams["onupdatetarget"] = gameObject;
        tweenParams["onstart"] = "OnTweenInStart";
        tweenParams["onstarttarget"] = gameObject;
        tweenParams["oncomplete"] = "NotifyToasterTweenInComplete";
        tweenParams["oncompletetarget"] = ServiceLocator.Toasters.Listener;
        // Elastic easing can carry the value past 1 before it settles.
        tweenParams["easetype"] = iTween.EaseType.easeOutElastic;

        iTween.ValueTo(gameObject, tweenParams);
    }

    protected void defaultTweenOut()
    {
        Hashtable tweenParams = new Hashtable();
        tweenParams["time"] = 0.5f;
        tweenParams["from"] = 1f;
        tweenParams["to"] = -1f;
        tweenParams["onupdate"] = "updateOffsetTween";
        tweenParams["onupdatetarget"] = gameObject;
        // The slide out waits DisplayTime seconds, 3 by default, after this tween is started.
        tweenParams["delay"] = DisplayTime;
        tweenParams["onstart"] = "OnTweenOutStart";
        tweenParams["onstarttarget"] = gameObject;
        tweenParams["oncomplete"] = "NotifyToasterTweenOutComplete";
        tweenParams["oncompletetarget"] = ServiceLocator.Toasters.Listener;
        tweenParams["easetype"] = iTween.EaseType.easeInExpo;

        iTween.ValueTo(gameObject, tweenParams);
    }

    protected void updateOffsetTween(float offsetPercentage)
    {
        var offset = Vector2.zero;
        float travelDistance = TweenDistance;
        // Positive values move from the anchored edge toward the screen's middle; UpperCenter
        // gives (0, 50) at -1 and (0, -50) at 1. Other anchors keep a zero offset.
        switch (Position)
        {
            case tk2dCameraAnchor.Anchor.LowerCenter:
                offset = new Vector2(0, offsetPercentage * travelDistance);
                break;
            case tk2dCameraAnchor.Anchor.UpperCenter:
                offset = new Vector2(0, -1 * offsetPercentage * travelDistance);
                break;
            case tk2dCameraAnchor.Anchor.MiddleLeft:
                offset = new Vector2(offsetPercentage * travelDistance, 0);
                break;
            case tk2dCameraAnchor.Anchor.MiddleRight:
                offset = new Vector2(-1 * offsetPercentage * travelDistance, 0);
                break;
        }

        gameObject.GetComponent<tk2dCameraAnchor>().offset = offset;
    }
}
