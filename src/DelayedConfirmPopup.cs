/*
 * Open fills the texts, stores the delay and confirmation handler, wires the buttons and shows the
 * popup; Update then counts the delay down by frame time and relabels the Yes button each frame
 * until it reaches zero. Clicking Yes early does nothing, while No and escape cancel at any time.
 */
using UnityEngine;

/// <summary>
/// A yes/no confirmation for a serious step: its Yes button answers only once the given number of
/// seconds has passed, counting down on its label meanwhile.
/// </summary>
public class DelayedConfirmPopup : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dTextMesh YesButtonText;
    public tk2dButton YesButton;
    public tk2dButton NoButton;

    private float m_SecondsLeft;
    private Callback m_OnConfirmed;

    public static DelayedConfirmPopup Open(string title, string body, float delaySeconds, Callback onConfirmed)
    {
        DelayedConfirmPopup popup = ServiceLocator.ResourceCache.Create("DelayedConfirmPopup").GetComponent<DelayedConfirmPopup>();
        popup.TitleText.text = title;
        popup.TitleText.Commit();
        popup.BodyText.text = body;
        popup.BodyText.Commit();
        // A delay of zero or less makes Yes usable at once, labelled with the localized yes text.
        popup.m_SecondsLeft = delaySeconds;
        popup.m_OnConfirmed = onConfirmed;
        popup.YesButton.targetObject = popup.gameObject;
        popup.YesButton.messageName = "OnYesClicked";
        popup.NoButton.targetObject = popup.gameObject;
        popup.NoButton.messageName = "OnNoClicked";
        popup.UpdateYesLabel();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    void Update()
    {
        if (m_SecondsLeft > 0)
        {
            m_SecondsLeft -= Time.deltaTime;
            UpdateYesLabel();
        }
    }

    private void UpdateYesLabel()
    {
        if (m_SecondsLeft > 0)
        {
            // The label rounds up, so 2.3 seconds left shows "3" and 0.2 shows "1"; it never shows
            // "0".
            YesButtonText.text = Mathf.CeilToInt(m_SecondsLeft).ToString();
        }
        else
        {
            YesButtonText.text = HB.Loc("generic_yes_no_yes_option");
        }
        YesButtonText.Commit();
    }

    public void OnYesClicked()
    {
        if (m_SecondsLeft > 0)
        {
            return;
        }
        StatsLogOk();
        // The handler runs after the popup has closed, and a null handler is allowed.
        Close();
        if (m_OnConfirmed != null)
        {
            m_OnConfirmed();
        }
    }

    public void OnNoClicked()
    {
        StatsLogCancel();
        Close();
    }

    public override void HandleEscapeIntent()
    {
        OnNoClicked();
    }

    public override string PopupName { get { return "DelayedConfirmPopup"; } }
}
