/*
 * Keeps the open popups in a list with the newest last. OpenPopup moves a popup to the end,
 * activates it, assigns its scene, calls Show and logs it, updates the HUD and raises PopupOpened.
 * ClosePopup removes the popup, calls CleanUp, updates the HUD and then raises the popup's own
 * event before the global one. A destroyed popup compares equal to null, which is why the code
 * keeps checking for null.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stack of open popups, newest last.
/// </summary>
public class PopupManager
{
    private List<PopupBehavior> m_Popups = new List<PopupBehavior>();

    public event Callback PopupOpened;
    public event Callback PopupClosed;

    public int PopupsOpened
    {
        get
        {
            // Destroyed popups are dropped before counting, so the count covers only live popups.
            m_Popups.RemoveAll(p => p == null);
            return m_Popups.Count;
        }
    }

    public bool HasPopupOpened
    {
        get { return PopupsOpened > 0; }
    }

    public void OpenPopup(PopupBehavior popup)
    {
        // Removing before adding means reopening an open popup moves it to the top instead of
        // listing it twice.
        m_Popups.Remove(popup);
        m_Popups.Add(popup);
        popup.gameObject.SetActive(true);
        if (popup.ControllerScene == null)
        {
            popup.ControllerScene = ServiceLocator.SceneManager.getActiveScene();
        }
        popup.Show();
        popup.StatsLogShow();
        UpdateHUD();
        if (PopupOpened != null)
        {
            PopupOpened();
        }
    }

    public void ClosePopup(PopupBehavior popup)
    {
        // A popup that is not on the list, for example one already closed, returns here. This way
        // CleanUp and the events run once per close.
        if (popup == null || !m_Popups.Remove(popup))
        {
            return;
        }
        popup.CleanUp();
        UpdateHUD();
        // Listeners run after CleanUp and after the HUD update, so they see the stack without this
        // popup.
        popup.RaisePopupClosed();
        if (PopupClosed != null)
        {
            PopupClosed();
        }
    }

    public void ClosePopupByName(string popupName)
    {
        // Iterating over a snapshot lets ClosePopup shrink the list during the loop.
        foreach (PopupBehavior popup in m_Popups.ToArray())
        {
            if (popup != null && popup.PopupName == popupName)
            {
                ClosePopup(popup);
            }
        }
    }

    public void CloseAllPopups()
    {
        for (int i = m_Popups.Count - 1; i >= 0; i--)
        {
            // One popup's CleanUp may close others and shorten the list, so the index is checked
            // again before each close.
            if (i < m_Popups.Count)
            {
                ClosePopup(m_Popups[i]);
            }
        }
    }

    /// <summary>
    /// The HUD shows when the top popup asks for it or, with no popup open, when the scene does.
    /// </summary>
    private void UpdateHUD()
    {
        if (ServiceLocator.HUD == null)
        {
            return;
        }
        PopupBehavior top = null;
        // This stops at the newest popup that has not been destroyed. Hidden popups count here,
        // unlike in TopPopup.
        for (int i = m_Popups.Count - 1; i >= 0 && top == null; i--)
        {
            top = m_Popups[i];
        }
        BaseScene scene = ServiceLocator.SceneManager.getActiveScene();
        // With no popup open, the scene decides, and the HUD is off when there is no active scene.
        ServiceLocator.HUD.HUDEnabled = top != null ? top.ShowHUD : scene != null && scene.HUDEnabled;
    }

    /// <summary>
    /// The newest popup on screen; a popup kept open while hidden is passed over.
    /// </summary>
    public PopupBehavior TopPopup
    {
        get
        {
            for (int i = m_Popups.Count - 1; i >= 0; i--)
            {
                // activeSelf skips popups whose own GameObject is inactive.
                if (m_Popups[i] != null && m_Popups[i].gameObject.activeSelf)
                {
                    return m_Popups[i];
                }
            }
            return null;
        }
    }

    public T GetShownPopup<T>() where T : PopupBehavior
    {
        for (int i = m_Popups.Count - 1; i >= 0; i--)
        {
            // The newest popup of type T is returned whether or not it is active.
            if (m_Popups[i] != null && m_Popups[i] is T)
            {
                return (T)m_Popups[i];
            }
        }
        return null;
    }
}
