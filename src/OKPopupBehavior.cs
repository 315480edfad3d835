/*
 * Shows a popup with a title, a body and an OK button, plus an optional cancel button. Every Open
 * overload ends in the six-argument one, which sets the public fields and then calls OpenPopup.
 * Start later copies those fields into the text meshes and wires the buttons, so the fields must
 * be set before the popup's first frame. OK logs, closes and then sends MessageName to Target.
 * Cancel only logs and closes.
 */
using UnityEngine;

/// <summary>
/// A message with an OK button, and optionally a cancel button. OK closes the popup and sends
/// the given message to the given target.
/// </summary>
public class OKPopupBehavior : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dTextMesh OkButtonText;
    public tk2dButton OkButton;
    public tk2dButton CancelButton;

    public string Title;
    public string Body;
    public string OkLabel;
    public bool HasCancel;
    public GameObject Target;
    public string MessageName;

    public GameObject OkButtonGO
    {
        get { return OkButton.gameObject; }
    }

    void Start()
    {
        TitleText.text = Title;
        TitleText.Commit();
        BodyText.text = Body;
        BodyText.Commit();
        OkButtonText.text = OkLabel;
        OkButtonText.Commit();
        OkButton.targetObject = gameObject;
        OkButton.messageName = "OnOkClicked";
        CancelButton.targetObject = gameObject;
        CancelButton.messageName = "OnCancelClicked";
        // The cancel button is hidden unless HasCancel was set.
        CancelButton.gameObject.SetActive(HasCancel);
    }

    public void OnOkClicked()
    {
        StatsLogOk();
        // Closing first takes this popup off the manager's stack, so any popup the target opens in
        // response lands on a stack without it.
        Close();
        // The message is sent only when both a target and a non-empty message name were given. The
        // one- and two-argument Open forms just close.
        if (Target != null && !string.IsNullOrEmpty(MessageName))
        {
            // DontRequireReceiver keeps this from raising an error when the target has no method
            // of that name.
            Target.SendMessage(MessageName, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnCancelClicked()
    {
        StatsLogCancel();
        Close();
    }

    public override void HandleEscapeIntent()
    {
        // Escape counts as cancel when cancel exists. Otherwise it acts as OK, so the target's
        // message is still sent.
        if (HasCancel)
        {
            OnCancelClicked();
        }
        else
        {
            OnOkClicked();
        }
    }

    public static OKPopupBehavior Open(string title, string body)
    {
        return Open(title, body, null, null);
    }

    public static OKPopupBehavior Open(string title, string body, GameObject target, string messageName)
    {
        return Open(title, body, target, messageName, false);
    }

    public static OKPopupBehavior Open(string title, string body, GameObject target, string messageName, bool hasCancel)
    {
        // The default label comes from the localized key "button_label_ok".
        return Open(title, body, target, messageName, hasCancel, HB.Loc("button_label_ok"));
    }

    public static OKPopupBehavior Open(string title, string body, GameObject target, string messageName, bool hasCancel, string okLabel)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("OKPopup");
        OKPopupBehavior popup = go.GetComponent<OKPopupBehavior>();
        popup.Title = title;
        popup.Body = body;
        popup.Target = target;
        popup.MessageName = messageName;
        popup.HasCancel = hasCancel;
        popup.OkLabel = okLabel;
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override string PopupName { get { return "OKPopup"; } }
}
