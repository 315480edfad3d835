using System;
using UnityEngine;

/// <summary>
/// One line of shout text (an ability's name as it is used). It fades in, holds and fades out
/// unless it stays; its info button sends CallbackString to CallbackTarget, or without a callback
/// shows what the ability entityId does.
/// </summary>
public class ShoutTextAnimationBehavior : MonoBehaviour
{
    public tk2dTextMesh ShoutLabel;
    public tk2dButton InfoButton;
    public bool showInfoButton;
    public string CallbackString;
    [NonSerialized] public GameObject CallbackTarget;
    public string entityId;
    public string icon;

    void Start()
    {
        InfoButton.targetObject = gameObject;
        InfoButton.messageName = "OnInfoClicked";
        InfoButton.gameObject.SetActive(showInfoButton);
    }

    /// <summary>
    /// Shows the text after delay; a shout that does not stay is removed once faded out.
    /// </summary>
    public void Play(string text, bool stays, float delay, float fadeInTime, float holdTime, float fadeOutTime)
    {
        ShoutLabel.text = text;
        ShoutLabel.Commit();
        ShoutLabel.gameObject.SetActive(false);
        this.SetTimeout(delay, showText);
        if (!stays)
        {
            Destroy(gameObject, delay + fadeInTime + holdTime + fadeOutTime);
        }
    }

    private void showText()
    {
        ShoutLabel.gameObject.SetActive(true);
    }

    public void OnInfoClicked()
    {
        if (CallbackTarget != null && !string.IsNullOrEmpty(CallbackString))
        {
            CallbackTarget.SendMessage(CallbackString);
        }
        else if (!string.IsNullOrEmpty(entityId))
        {
            OKPopupBehavior.Open(HB.Loc(entityId, "Abilities"), HB.Loc(entityId, "Ability Descriptions"));
        }
    }
}
