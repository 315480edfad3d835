/*
 * Builds the research toast from its prefab. Create fills the fixed title and a body that takes
 * the research's friendly name as researchName, then anchors it at the upper centre.
 */
using UnityEngine;

/// <summary>
/// A toast at the top of the screen about a research: it is nearly done.
/// </summary>
public class AchievementToaster : ToasterBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;

    public override string ToasterName
    {
        get { return "ACHIEVEMENT_TOASTER"; }
    }

    public static AchievementToaster Create(ResearchComponent research)
    {
        AchievementToaster toaster = ServiceLocator.ResourceCache.Create("AchievementToaster").GetComponent<AchievementToaster>();
        toaster.TitleText.text = HB.Loc("e_research_toast_title", "General");
        toaster.TitleText.Commit();
        toaster.BodyText.text = HB.LocWithParams("e_research_toast_body", "General", Hash.Create("researchName", research.gameObject.GetResearchFriendlyName()));
        toaster.BodyText.Commit();
        toaster.Position = tk2dCameraAnchor.Anchor.UpperCenter;
        return toaster;
    }
}
