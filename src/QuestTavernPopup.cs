/*
 * Lists the player's running quests and links to the quest board. Setup makes one row per active
 * quest, naming the row after the quest's template id and giving it a text mesh and a button.
 * RefreshRows rebuilds each row's text once a second from the template and the time left. A row
 * click, the board button or an outside OnQuestEntryClicked call closes this popup and opens the
 * next one. QuestPopup's Back button returns here through PopupName.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tavern: the player's running quests, each with its time left or ready to claim, and the
/// quest board of every region.
/// </summary>
public class QuestTavernPopup : PopupBehavior
{
    private const float ROW_HEIGHT = 60f;

    public tk2dTextMesh TitleText;
    public tk2dTextMesh EmptyText;
    public GameObject QuestRowsAnchor;
    public tk2dButton BoardButton;
    public tk2dButton CloseButton;

    private List<GameObject> m_Rows = new List<GameObject>();
    private float m_NextRefresh;

    public static QuestTavernPopup Open()
    {
        QuestTavernPopup popup = ServiceLocator.ResourceCache.Create("QuestTavernPopup").GetComponent<QuestTavernPopup>();
        popup.Setup();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    private void Setup()
    {
        BoardButton.targetObject = gameObject;
        BoardButton.messageName = "OnBoardClicked";
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        TitleText.text = HB.Loc("quest_tavern_title", "Passive Quests");
        TitleText.Commit();

        List<string> questNames = ServiceLocator.QuestManager.GetActiveQuestNames();
        // The empty message shows only when no quest is running.
        EmptyText.gameObject.SetActive(questNames.Count == 0);
        EmptyText.text = HB.Loc("quest_tavern_empty", "Passive Quests");
        EmptyText.Commit();
        for (int i = 0; i < questNames.Count; i++)
        {
            // The row's name is the quest name, and both RefreshRows and OnQuestRowClicked read it
            // back to find the template. Renaming a row breaks both.
            GameObject row = new GameObject(questNames[i]);
            row.transform.parent = QuestRowsAnchor.transform;
            // Rows stack downward 60 units apart, so the third row sits at y = -120.
            row.transform.localPosition = new Vector3(0, -i * ROW_HEIGHT, 0);
            row.AddComponent<tk2dTextMesh>();
            tk2dButton button = row.AddComponent<tk2dButton>();
            button.targetObject = gameObject;
            button.messageName = "OnQuestRowClicked";
            // With this flag the button passes itself to OnQuestRowClicked, which then reads the
            // row's name.
            button.PastSelfAsArg = true;
            m_Rows.Add(row);
        }
        RefreshRows();
    }

    void Update()
    {
        if (Time.time >= m_NextRefresh)
        {
            m_NextRefresh = Time.time + 1f;
            RefreshRows();
        }
    }

    private void RefreshRows()
    {
        foreach (GameObject row in m_Rows)
        {
            // A new ProceduralQuestObject is built for every row on every refresh, only to get its
            // LocPrefix.
            ProceduralQuestObject quest = new ProceduralQuestObject(ServiceLocator.EntityTemplates.getEntityTemplateByName(row.name));
            double msLeft = ServiceLocator.QuestManager.GetTimeRemainingForQuest(row.name);
            // Milliseconds are turned into seconds. Zero or less shows the done text.
            string status = msLeft > 0 ? Util.FormatTime(msLeft / 1000, true) : HB.Loc("quest_status_done", "Passive Quests");
            tk2dTextMesh text = row.GetComponent<tk2dTextMesh>();
            text.text = HB.Loc(quest.LocPrefix + "_title", "Passive Quests") + " - " + status;
            text.Commit();
        }
    }

    /// <summary>
    /// Called from a quest row (AvailableQuestEntry or the tavern's own) with the quest to show.
    /// </summary>
    public void OnQuestEntryClicked(ProceduralQuestObject questData)
    {
        Close();
        // Passing this popup's name lets QuestPopup's Back reopen the tavern.
        QuestPopup.Open(questData, PopupName);
    }

    public void OnQuestRowClicked(tk2dButton row)
    {
        OnQuestEntryClicked(new ProceduralQuestObject(ServiceLocator.EntityTemplates.getEntityTemplateByName(row.name)));
    }

    public void OnBoardClicked()
    {
        Close();
        AvailableQuestsPopup.Open(null);
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override bool ShowHUD { get { return true; } }

    public override string PopupName { get { return "QuestTavernPopup"; } }
}
