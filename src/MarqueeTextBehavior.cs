using System.Collections;
using UnityEngine;

/// <summary>
/// A banner of text across the screen: it shows after Delay seconds (with a sound when PlaySound),
/// stays FadeDelay seconds, then goes and sends CallbackMessage to CallbackObject. Set the fields
/// right after Show; the banner starts on the next frame.
/// </summary>
public class MarqueeTextBehavior : MonoBehaviour
{
    public tk2dTextMesh Text;
    public bool PlaySound = true;
    public float Delay;
    public float FadeDelay = 1.5f;
    public string CallbackMessage;
    public GameObject CallbackObject;

    public static MarqueeTextBehavior Show(string text)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("MarqueeText");
        MarqueeTextBehavior marquee = go.GetComponent<MarqueeTextBehavior>();
        marquee.Text.text = text;
        marquee.Text.Commit();
        marquee.Text.gameObject.SetActive(false);
        return marquee;
    }

    void Start()
    {
        StartCoroutine(Run());
    }

    private IEnumerator Run()
    {
        yield return new WaitForSeconds(Delay);
        if (PlaySound)
        {
            ServiceLocator.SoundManager.PlayClip("UI_marquee_text");
        }
        Text.gameObject.SetActive(true);
        yield return new WaitForSeconds(FadeDelay);
        Text.gameObject.SetActive(false);
        if (CallbackObject != null && !string.IsNullOrEmpty(CallbackMessage))
        {
            CallbackObject.SendMessage(CallbackMessage, SendMessageOptions.DontRequireReceiver);
        }
        Destroy(gameObject);
    }
}
