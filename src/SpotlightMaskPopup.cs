using UnityEngine;

/// <summary>
/// A tutorial spotlight: the screen darkens except for a hole over one object. Tapping it (or a
/// step of the game that is under it) hides it and moves a trigger chain on.
/// </summary>
public class SpotlightMaskPopup : PopupBehavior
{
    public GameObject Hole;
    public tk2dButton MaskButton;

    private static SpotlightMaskPopup s_Instance;

    private string m_TriggerChain;

    /// <summary>
    /// The spotlight, created when none is shown.
    /// </summary>
    public static SpotlightMaskPopup Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = ServiceLocator.ResourceCache.Create("SpotlightMaskPopup").GetComponent<SpotlightMaskPopup>();
                s_Instance.gameObject.tag = "Spotlight";
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// Puts the hole over the target, offset and scaled; the chain (may be null) fires when the
    /// spotlight is hidden.
    /// </summary>
    public void Show(GameObject target, string triggerChain, float offsetX, float offsetY, float scale)
    {
        m_TriggerChain = triggerChain;
        Vector3 position = target.transform.position;
        Hole.transform.position = new Vector3(position.x + offsetX, position.y + offsetY, Hole.transform.position.z);
        Hole.transform.localScale = new Vector3(scale, scale, 1);
        MaskButton.targetObject = gameObject;
        MaskButton.messageName = "OnMaskTapped";
        ServiceLocator.Popups.OpenPopup(this);
    }

    public void OnMaskTapped()
    {
        Hide(true);
    }

    /// <summary>
    /// Closes the spotlight; with runChain the trigger chain it belongs to moves on.
    /// </summary>
    public void Hide(bool runChain)
    {
        string chain = m_TriggerChain;
        m_TriggerChain = null;
        Close();
        if (runChain && chain != null)
        {
            new GameObject("EventObject").AddComponent<TriggerChainedEvent>().TriggerEvent(chain);
        }
    }

    public override void HandleEscapeIntent()
    {
        // The spotlight waits for the step it points at; the back key does not skip it.
    }

    public override void CleanUp()
    {
        if (s_Instance == this)
        {
            s_Instance = null;
        }
        base.CleanUp();
    }

    public override bool ShowHUD { get { return true; } }

    public override string PopupName { get { return "SpotlightMaskPopup"; } }
}
