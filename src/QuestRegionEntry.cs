using UnityEngine;

/// <summary>
/// A region in the quest board's list: its name and icon, locked until the region's unlock
/// requirements are met; tapping an unlocked region shows its quests.
/// </summary>
public class QuestRegionEntry : MonoBehaviour
{
    public tk2dTextMesh NameText;
    public tk2dSprite Icon;
    public GameObject SelectedHighlight;
    public GameObject LockIcon;
    public tk2dButton Button;

    private string m_RegionName;
    private AvailableQuestsPopup m_Popup;

    public void Setup(GameObject regionTemplate, AvailableQuestsPopup popup)
    {
        m_RegionName = regionTemplate.GetEntityTemplateId();
        m_Popup = popup;
        NameText.text = HB.Loc(m_RegionName + "_name", "Passive Quests");
        NameText.Commit();
        Icon.SetSprite(regionTemplate.GetComponent<IconComponent>().Default);
        LockIcon.SetActive(!regionTemplate.GetComponent<QuestCollectionComponent>().HasUnlocked());
        SelectedHighlight.SetActive(false);
        Button.targetObject = gameObject;
        Button.messageName = "OnClicked";
    }

    public void SetSelectedState(bool selected)
    {
        SelectedHighlight.SetActive(selected);
    }

    public void OnClicked()
    {
        if (!LockIcon.activeSelf)
        {
            m_Popup.OnRegionClicked(m_RegionName);
        }
    }
}
