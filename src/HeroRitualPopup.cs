using UnityEngine;

/// <summary>
/// A ritual on the rituals screen: the ritual buttons give way to the hero library, and the hero
/// picked from it stands on the altar until removed or the ritual is left.
/// </summary>
public abstract class HeroRitualPopup : PopupBehavior
{
    public HeroManagementTarget Target;
    public tk2dButton CloseButton;

    private HeroManagementSelection m_selection;
    private HeroManagementSceneElements m_elements;

    /// <summary>
    /// The ritual's name in its narration keys: "evolve", "fortify" or "retire".
    /// </summary>
    protected abstract string RitualName { get; }

    protected static T Create<T>(string prefabName) where T : HeroRitualPopup
    {
        GameObject go = ServiceLocator.ResourceCache.Create(prefabName);
        go.SetActive(false);
        return go.GetComponent<T>();
    }

    /// <summary>
    /// The rituals screen calls Show on the inactive instance; that opens it, and the popup
    /// manager's own Show call then sets the screen up.
    /// </summary>
    public override void Show()
    {
        if (!gameObject.activeSelf)
        {
            ServiceLocator.Popups.OpenPopup(this);
            return;
        }
        Target.ParentPopup = this;
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";

        m_elements = HeroManagementSceneElements.Instance;
        m_elements.HeroManagementButtonsVisible = false;
        m_elements.ShowHomeButton(false);
        m_elements.SetNarratorState(HeroManagementSceneElements.NarratorState.Active);
        m_elements.SetNarratorText(HeroManagementSceneElements.GetHeroManagementNarration(RitualName + "_init"));
        m_elements.LibraryPopup.ControllerPopup = this;
        m_elements.LibraryPopup.gameObject.SetActive(true);
    }

    public void OnSquadDragElementClicked(SquadDragElement sde)
    {
        if (!sde.Enabled || sde.Card == null)
        {
            return;
        }
        clearSelection();
        m_selection = new HeroManagementSelection(sde, Target);
        m_selection.Select(onTargetReady, "green");
    }

    protected void onTargetReady(AnimationComponent ac)
    {
        m_elements.SetNarratorText(HeroManagementSceneElements.GetHeroManagementNarration(RitualName + "_selected"));
    }

    public void OnSquadDragElementMinusButtonClicked(SquadDragElement sde)
    {
        if (m_selection != null && m_selection.Chiclet == sde)
        {
            clearSelection();
        }
    }

    public void OnTargetMinusClicked(HeroManagementTarget target)
    {
        clearSelection();
    }

    public void OnHeroManagementDialogButtonClicked()
    {
        m_elements.ShowNarratorSpeechBubble(false);
    }

    private void clearSelection()
    {
        if (m_selection != null)
        {
            m_selection.Clear();
            m_selection = null;
        }
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override void CleanUp()
    {
        clearSelection();
        if (m_elements != null && m_elements.LibraryPopup != null)
        {
            m_elements.LibraryPopup.ControllerPopup = null;
            m_elements.LibraryPopup.gameObject.SetActive(false);
        }
        Destroy(gameObject);
    }
}
