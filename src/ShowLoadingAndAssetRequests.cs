using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The loading screen (ServiceLocator.LoadingScreen) shown while scenes change. BeginShow covers
/// the screen and then runs its callback (which usually changes scene); BeginHide uncovers it,
/// runs its callback and then the open-done callbacks queued while it was up.
/// </summary>
public class ShowLoadingAndAssetRequests : MonoBehaviour
{
    private GameObject m_Screen;
    private tk2dTextMesh m_Text;
    private List<Callback> m_OpenDoneCallbacks = new List<Callback>();

    public bool IsShowing
    {
        get { return m_Screen != null && m_Screen.activeSelf; }
    }

    public void BeginShow(Callback onShown)
    {
        if (m_Screen == null)
        {
            m_Screen = ServiceLocator.ResourceCache.Create("LoadingScreen");
            m_Screen.transform.parent = transform;
            m_Text = m_Screen.GetComponentInChildren<tk2dTextMesh>();
            if (m_Text == null)
            {
                m_Text = m_Screen.AddComponent<tk2dTextMesh>();
            }
        }
        m_Screen.SetActive(true);
        SetText(HB.Loc("loading"));
        if (onShown != null)
        {
            onShown();
        }
    }

    public void BeginHide()
    {
        BeginHide(null);
    }

    public void BeginHide(Callback onHidden)
    {
        if (m_Screen != null)
        {
            m_Screen.SetActive(false);
        }
        if (onHidden != null)
        {
            onHidden();
        }
        List<Callback> callbacks = new List<Callback>(m_OpenDoneCallbacks);
        m_OpenDoneCallbacks.Clear();
        foreach (Callback callback in callbacks)
        {
            callback();
        }
    }

    public void SetText(string text)
    {
        if (m_Text != null)
        {
            m_Text.text = text;
            m_Text.Commit();
        }
    }

    /// <summary>
    /// Runs the callback once the scene behind the loading screen is open: at once when the
    /// screen is not up, else when it hides.
    /// </summary>
    public void addOpenDoneCallback(Callback onOpenDone)
    {
        if (IsShowing)
        {
            m_OpenDoneCallbacks.Add(onOpenDone);
        }
        else
        {
            onOpenDone();
        }
    }
}
