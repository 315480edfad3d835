/*
 * Routes the academy's four tab buttons to ResearchManagementPopup.ShowResearchList, each with a
 * fixed research type. Setup stores the popup and points each button at a handler on this object.
 * Setup must run before any tab is tapped, because every handler calls through the stored popup.
 */
using UnityEngine;

/// <summary>
/// The academy's tabs, one per kind of research; a tab lists that kind's research for the
/// selected researcher.
/// </summary>
public class ResearchTabMenu : MonoBehaviour
{
    public tk2dButton CommandTab;
    public tk2dButton SummonTab;
    public tk2dButton ArtifactTab;
    public tk2dButton AlchemyTab;

    private ResearchManagementPopup Popup;

    public void Setup(ResearchManagementPopup popup)
    {
        Popup = popup;
        Wire(CommandTab, "OnCommandClicked");
        Wire(SummonTab, "OnSummonClicked");
        Wire(ArtifactTab, "OnArtifactClicked");
        Wire(AlchemyTab, "OnAlchemyClicked");
    }

    private void Wire(tk2dButton tab, string messageName)
    {
        // The messages target this menu's own object, where the On…Clicked handlers below live.
        tab.targetObject = gameObject;
        tab.messageName = messageName;
    }

    public void OnCommandClicked()
    {
        // The type strings must equal ResearchComponent.Type values exactly, or the tab lists
        // nothing.
        Popup.ShowResearchList("command");
    }

    public void OnSummonClicked()
    {
        Popup.ShowResearchList("summon");
    }

    public void OnArtifactClicked()
    {
        Popup.ShowResearchList("artifact");
    }

    public void OnAlchemyClicked()
    {
        Popup.ShowResearchList("alchemy");
    }
}
