using UnityEngine;

/// <summary>
/// A title, a body and an icon, closed by its close button; addConfirm adds a confirm button that
/// closes the popup and sends a message to a target.
/// </summary>
public class SimpleIconPopup : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public GameObject IconAnchor;
    public tk2dButton CloseButton;
    public tk2dButton ConfirmButton;
    public tk2dTextMesh ConfirmText;

    private GameObject m_confirmTarget;
    private string m_confirmMessage;
    private string m_confirmArgument;

    public static SimpleIconPopup Open(string title, string body, GameObject icon)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("SimpleIconPopup");
        SimpleIconPopup popup = go.GetComponent<SimpleIconPopup>();
        popup.TitleText.text = title;
        popup.TitleText.Commit();
        popup.BodyText.text = body;
        popup.BodyText.Commit();
        if (icon != null)
        {
            popup.IconAnchor.AddChild(icon);
            icon.transform.localPosition = Vector3.zero;
        }
        popup.CloseButton.targetObject = go;
        popup.CloseButton.messageName = "onCloseClicked";
        popup.ConfirmButton.gameObject.SetActive(false);
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    /// <summary>
    /// An empty label reads "OK"; an empty message only closes the popup. A non-empty argument is
    /// sent along with the message.
    /// </summary>
    public void addConfirm(string label, GameObject target, string messageName, string argument)
    {
        m_confirmTarget = target;
        m_confirmMessage = messageName;
        m_confirmArgument = argument;
        ConfirmText.text = string.IsNullOrEmpty(label) ? HB.Loc("button_label_ok") : label;
        ConfirmText.Commit();
        ConfirmButton.targetObject = gameObject;
        ConfirmButton.messageName = "onConfirmClicked";
        ConfirmButton.gameObject.SetActive(true);
    }

    public void onConfirmClicked()
    {
        StatsLogOk();
        Close();
        if (m_confirmTarget != null && !string.IsNullOrEmpty(m_confirmMessage))
        {
            if (string.IsNullOrEmpty(m_confirmArgument))
            {
                m_confirmTarget.SendMessage(m_confirmMessage, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                m_confirmTarget.SendMessage(m_confirmMessage, m_confirmArgument, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void onCloseClicked()
    {
        Close();
    }
}
