/*
 * Setup fills the title with the research's friendly name, points Collect at OnCollectClicked on
 * this object and shows the panel. OnCollectClicked hides it and hands the researcher stored by
 * Setup to ResearchManagementPopup's static instance, so Setup must come before any tap.
 */
using UnityEngine;

/// <summary>
/// The academy's panel for a finished artifact research: what was found, and Collect.
/// </summary>
public class ArtifactCompletePopup : MonoBehaviour
{
    public tk2dTextMesh TitleText;
    public tk2dButton CollectButton;

    private Researcher m_Researcher;

    public void Setup(string researchName, Researcher researcher)
    {
        m_Researcher = researcher;
        GameObject research = ServiceLocator.EntityTemplates.getEntityTemplateByName(researchName);
        TitleText.text = HB.LocWithParams("e_academy_artifact_found", "General", Hash.Create("researchName", research.GetResearchFriendlyName()));
        TitleText.Commit();
        CollectButton.targetObject = gameObject;
        CollectButton.messageName = "OnCollectClicked";
        gameObject.SetActive(true);
    }

    public void OnCollectClicked()
    {
        gameObject.SetActive(false);
        ResearchManagementPopup.m_Instance.OnCollectResearcher(m_Researcher);
    }
}
