/*
 * Builds the whole popup in the static Open. It sets the title and body, adds one text line per
 * grant under RewardsRoot, wires OK, and only then opens it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A title, a body and one line per granted reward ("x5 Gold").
/// </summary>
public class GenericRewardPopup : PopupBehavior
{
    public const float LINE_HEIGHT = 40f;

    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public GameObject RewardsRoot;
    public tk2dButton OkButton;

    public static GenericRewardPopup Open(string title, string body, List<Grant> grants)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("GenericRewardPopup");
        GenericRewardPopup popup = go.GetComponent<GenericRewardPopup>();
        popup.TitleText.text = title;
        popup.TitleText.Commit();
        popup.BodyText.text = body;
        popup.BodyText.Commit();
        for (int i = 0; i < grants.Count; i++)
        {
            GameObject line = new GameObject("Reward" + i);
            line.transform.parent = popup.RewardsRoot.transform;
            // Lines stack downward, one LINE_HEIGHT apart. The third grant sits at y = -2 * 40 =
            // -80, at z = -1.
            line.transform.localPosition = new Vector3(0f, -i * LINE_HEIGHT, -1f);
            tk2dTextMesh text = line.AddComponent<tk2dTextMesh>();
            GameObject rewardTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(grants[i].EntityTemplateId, true);
            // Falls back to the raw template id when no template is found.
            string rewardName = rewardTemplate != null ? rewardTemplate.GetFriendlyName() : grants[i].EntityTemplateId;
            // Quantity uses N0, so 1500 gives "x1,500 " plus the name in an English culture.
            text.text = "x" + grants[i].Quantity.ToString("N0") + " " + rewardName;
            text.Commit();
        }
        // go is the popup's own object, so OnOkClicked reaches this component.
        popup.OkButton.targetObject = go;
        popup.OkButton.messageName = "OnOkClicked";
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public void OnOkClicked()
    {
        Close();
    }
}
