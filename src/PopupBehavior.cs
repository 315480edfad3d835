/*
 * Base class for every popup. It stores the scene and popup that control it, gives it a name for
 * stats and lookups, and sends Close through the popup manager. The manager then calls CleanUp and
 * RaisePopupClosed. Subclasses customise behaviour by overriding Show, CleanUp, ShowHUD, PopupName
 * and HandleEscapeIntent.
 */
using UnityEngine;

/// <summary>
/// Base of every popup. ServiceLocator.Popups opens it (Show) and closes it (CleanUp).
/// </summary>
public class PopupBehavior : MonoBehaviour
{
    [System.NonSerialized]
    public BaseScene ControllerScene;
    [System.NonSerialized]
    public PopupBehavior ControllerPopup;

    public event Callback OnPopupClosed;

    public virtual string PopupName
    {
        // By default the name is the runtime class name. Overrides that return a fixed string keep
        // the stats keys and ClosePopupByName matches stable.
        get { return GetType().Name; }
    }

    public virtual bool ShowHUD
    {
        get { return false; }
    }

    public virtual void Show()
    {
    }

    public virtual void Close()
    {
        // Close does not destroy the popup itself. The manager ignores popups that are not on its
        // stack, so a second Close does nothing.
        ServiceLocator.Popups.ClosePopup(this);
    }

    /// <summary>
    /// Called by the popup manager once the popup is closed.
    /// </summary>
    public virtual void CleanUp()
    {
        // Overrides must call base, or the popup's GameObject is never destroyed.
        Destroy(gameObject);
    }

    public virtual void HandleEscapeIntent()
    {
        // By default escape is logged as a cancel.
        StatsLogCancel();
        Close();
    }

    public void RaisePopupClosed()
    {
        if (OnPopupClosed != null)
        {
            OnPopupClosed();
        }
    }

    public virtual void StatsLogShow()
    {
        // For example, an OKPopupBehavior logs the counter "PopUp.OKPopup" with the value "Show".
        ServiceLocator.Stats.Count("PopUp." + PopupName, "Show");
    }

    public virtual void StatsLogClose()
    {
        ServiceLocator.Stats.Count("PopUp." + PopupName, "Close");
    }

    public virtual void StatsLogCancel()
    {
        ServiceLocator.Stats.Count("PopUp." + PopupName, "Cancel");
    }

    public virtual void StatsLogOk()
    {
        ServiceLocator.Stats.Count("PopUp." + PopupName, "Ok");
    }
}
