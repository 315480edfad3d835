/*
 * Fades a tk2dTextMesh's colour with iTween and then removes itself. Attach or FadeOut add the
 * component and fill in colours, durations and flags. Unity calls Start later, so the forward
 * tween from OriginalColor to TargetColor begins with those values in place. Each tween step
 * writes the colour through TextFaderUpdateColor. When the tween ends, PingPong waits
 * OpaqueDuration and tweens back; otherwise the run finishes. Finishing destroys either the whole
 * object or just this component.
 */
using UnityEngine;
using System.Collections;

public class TextFader : MonoBehaviour
{
    public bool loop = false;
	protected int loopCounter;
    public int NumTimes = 1;
    public GameObject Target;
    public bool DestroyOnDone = true;
    public bool PingPong = true;
    public double Duration;
    public double OpaqueDuration;
    public Color OriginalColor;
    public Color TargetColor;
    


    void Start()
    {
        TextFaderPlayForward();
        
    }

	private void TextFaderPlayForward(){
		// iTween.ValueTo calls the update and complete methods by name on this object, so renaming
		// them breaks the fade.
		Hashtable tweenParams = new Hashtable();
        tweenParams["from"] = OriginalColor;
        tweenParams["to"] = TargetColor;
        tweenParams["time"] = Duration;
        tweenParams["OnUpdate"] = "TextFaderUpdateColor";
        tweenParams["OnComplete"] = "TextFaderPlayForwardComplete";
        tweenParams["easetype"] = iTween.EaseType.linear;
        iTween.ValueTo(this.gameObject, tweenParams);
	}

	private void TextFaderUpdateColor(Color color){
		Target.GetComponent<tk2dTextMesh>().color = color;
		// Commit runs on every step so each new colour reaches the mesh.
		Target.GetComponent<tk2dTextMesh>().Commit();
	}

    public static void Attach(GameObject textObject, float duration, float opaqueDuration = 0f,bool pingPong=true, bool fadeIn=true, bool destroyOnDone =true)
    {
        Color originalColor = textObject.GetComponent<tk2dTextMesh>().color;
        TextFader tf=textObject.AddComponent<TextFader>();
        
        //start invisisble
        if(fadeIn)
        {
            // With fadeIn the text keeps its RGB and starts at alpha 0. That colour is applied
            // right away so the text does not show at full alpha before Start runs.
            originalColor = new Color(originalColor.r, originalColor.g, originalColor.b, 0f);
        }
        tf.OriginalColor = originalColor;
        textObject.GetComponent<tk2dTextMesh>().color = originalColor;
        textObject.GetComponent<tk2dTextMesh>().Commit();

        //end fully visible
        if(fadeIn)
        {
            tf.TargetColor = new Color(originalColor.r, originalColor.g, originalColor.b, 1f);
        }
        else
        {
            // Without fadeIn the tween goes from the current alpha to 0. For example, with
            // pingPong and alpha 0.8 the text fades from 0.8 to 0, waits opaqueDuration, then
            // returns to 0.8.
            tf.TargetColor = new Color(originalColor.r, originalColor.g, originalColor.b, 0f);
        }
        tf.Target = textObject;
        tf.PingPong = pingPong;
        tf.DestroyOnDone = destroyOnDone;
        tf.Duration = duration;
        tf.OpaqueDuration = opaqueDuration;
    }

    private void TextFaderPlayForwardComplete()
    {

        if (PingPong)
        {
            // TargetColor is held for OpaqueDuration seconds before the reverse tween starts.
            this.SetTimeout((float)OpaqueDuration,new TimeoutHandler(TextFaderPlayBackward));
        }
        else
        {
            TextFaderHandleCompleteComplete();
        }
    }
    protected void TextFaderHandleCompleteComplete()
    {
        if (DestroyOnDone)
        {
            Destroy(gameObject);
        }
        else
        {
            Destroy(this);
        }

    }
    public void TextFaderPlayBackward()
    {
        Hashtable tweenParams = new Hashtable();
        tweenParams["from"] = TargetColor;
        tweenParams["to"] = OriginalColor;
        tweenParams["time"] = Duration;
        tweenParams["OnUpdate"] = "TextFaderUpdateColor";
        tweenParams["OnComplete"] = "TextFaderHandleCompleteComplete";
        tweenParams["easetype"] = iTween.EaseType.linear;
        iTween.ValueTo(this.gameObject, tweenParams);
    }

    public static void FadeOut(GameObject textObject, float duration,  bool pingPong, bool destroyOnDone)
    {
        Color startColor = textObject.GetComponent<tk2dTextMesh>().color;

        Color targetColor = new Color(startColor.r, startColor.g, startColor.b, 0f); // set the target alpha to 0 to fade out
        // OpaqueDuration is left at 0 here, so with pingPong the fade reverses at once.
        TextFader tf = textObject.AddComponent<TextFader>();
        tf.OriginalColor = startColor;
        tf.TargetColor = targetColor;
        tf.Target = textObject;
        tf.PingPong = pingPong;
        tf.DestroyOnDone = destroyOnDone;
        tf.Duration = duration;
    }

}
