/*
 * Opens a notice that a research is needed. The title comes from a fixed key, the research name is
 * looked up by the given id in the "Research" table, and the body is shown exactly as passed in.
 * The OK button logs the click through StatsLogOk and closes the popup.
 */
using UnityEngine;

/// <summary>
/// Tells the player a feature is locked until a research is done: the research's name and why.
/// </summary>
public class ResearchRequiredPopup : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh ResearchNameText;
    public tk2dTextMesh BodyText;
    public tk2dButton OkButton;

    public string ResearchId;

    public static ResearchRequiredPopup Open(string researchId, string body)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("ResearchRequiredPopup");
        ResearchRequiredPopup popup = go.GetComponent<ResearchRequiredPopup>();
        popup.ResearchId = researchId;
        popup.TitleText.text = HB.Loc("research_required_title", "General");
        popup.TitleText.Commit();
        // The research id doubles as the localization key of its display name.
        popup.ResearchNameText.text = HB.Loc(researchId, "Research");
        popup.ResearchNameText.Commit();
        // The body is not localized here, so callers must pass finished text.
        popup.BodyText.text = body;
        popup.BodyText.Commit();
        popup.OkButton.targetObject = go;
        popup.OkButton.messageName = "OnOkClicked";
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public void OnOkClicked()
    {
        StatsLogOk();
        Close();
    }
}
