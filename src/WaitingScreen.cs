using UnityEngine;

/// <summary>
/// A blocking "please wait" screen shown while the game waits for the server. There is one at a
/// time; opening it again only changes its text.
/// </summary>
public class WaitingScreen : MonoBehaviour
{
    public tk2dTextMesh MessageText;

    private static WaitingScreen s_Instance;

    public static void OpenScreen(string message)
    {
        if (s_Instance == null)
        {
            GameObject go = ServiceLocator.ResourceCache.Create("WaitingScreen");
            s_Instance = go.GetComponent<WaitingScreen>();
        }
        s_Instance.MessageText.text = message;
        s_Instance.MessageText.Commit();
        s_Instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// Removes the screen, then runs the callback (which may be null).
    /// </summary>
    public static void CloseScreen(Callback onClosed)
    {
        if (s_Instance != null)
        {
            s_Instance.gameObject.SetActive(false);
            Destroy(s_Instance.gameObject);
            s_Instance = null;
        }
        if (onClosed != null)
        {
            onClosed();
        }
    }
}
