/*
 * Static info popup: Open loads the prefab, fills the title and body from the General table, wires
 * OK to close, and then opens it through the popup service.
 */
using UnityEngine;

/// <summary>
/// Explains hero modifiers.
/// </summary>
public class ModifiersInfoPopup : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dButton OkButton;

    public static ModifiersInfoPopup Open()
    {
        GameObject go = ServiceLocator.ResourceCache.Create("ModifiersInfoPopup");
        ModifiersInfoPopup popup = go.GetComponent<ModifiersInfoPopup>();
        popup.TitleText.text = HB.Loc("modifiers_info_title", "General");
        popup.TitleText.Commit();
        popup.BodyText.text = HB.Loc("modifiers_info_body", "General");
        popup.BodyText.Commit();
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
