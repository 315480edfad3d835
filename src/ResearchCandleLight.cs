/*
 * Makes the candle sprite flicker by tweening its alpha between 0.4 and 1.0 forever with iTween
 * ValueTo. Start begins an upward tween, and each tween's completion callback starts the opposite
 * direction with a new random duration of 0.5 to 2.5 seconds. Every update writes the tweened
 * value into the sprite's alpha and keeps its RGB.
 */
using UnityEngine;
using System.Collections;

public class ResearchCandleLight : MonoBehaviour
{
    public tk2dSprite CandleSprite;

    public void Start()
    {
        RandomTweenCandleGlowForward();
    }

    public void TweenCandleGlowForward(float glowDuration)
    {

        Hashtable args = new Hashtable();
        args["from"] = 0.4f;
        args["to"] = 1.0f;
        args["time"] = glowDuration;
        // iTween calls these callbacks by method name on this GameObject, so renaming the target
        // methods silently stops the flicker loop.
        args["OnUpdate"] = "UpdateCandleGlowAlpha";
        args["OnComplete"] = "RandomTweenCandleGlowBackward";
        args["easetype"] = iTween.EaseType.easeInSine;
        iTween.ValueTo(gameObject, args);
    }

    public void TweenCandleGlowBackward(float glowDuration)
    {
        Hashtable args = new Hashtable();
        args["from"] = 1.0f;
        args["to"] = 0.4f;
        args["time"] = glowDuration;
        args["OnUpdate"] = "UpdateCandleGlowAlpha";
        args["OnComplete"] = "RandomTweenCandleGlowForward";
        args["easetype"] = iTween.EaseType.easeInSine;
        iTween.ValueTo(gameObject, args);
    }

    public void RandomTweenCandleGlowForward()
    {
        float glowDuration = Random.Range(0.5f, 2.5f);
        TweenCandleGlowForward(glowDuration);
    }

    public void RandomTweenCandleGlowBackward()
    {
        float glowDuration = Random.Range(0.5f, 2.5f);
        TweenCandleGlowBackward(glowDuration);
    }

    public void UpdateCandleGlowAlpha(float newAlpha)
    {
        CandleSprite.color = new Color(CandleSprite.color.r, CandleSprite.color.g, CandleSprite.color.b, newAlpha);
    }
}
