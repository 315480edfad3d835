/*
 * Shows one quest with its duration, rewards, cost, required heroes and status. Open stores the
 * quest and the name of the popup it came from, and calls Setup before OpenPopup, so all text and
 * hero selectors exist before the popup is shown. Update calls RefreshState once a second to
 * switch between Start, the time left and Claim. Start checks the cost and the chosen heroes, then
 * waits on the quest manager's callback. Claim and Back both close this popup first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One quest: its duration, rewards and cost, the heroes it needs, and Start while it is not
/// running, the time left while it runs, or Claim once it has ended. Back returns to the popup it
/// was opened from.
/// </summary>
public class QuestPopup : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh DurationText;
    public tk2dTextMesh RewardsText;
    public tk2dTextMesh CostText;
    public tk2dTextMesh StatusText;
    public tk2dButton StartButton;
    public tk2dButton ClaimButton;
    public tk2dButton BackButton;
    public GameObject HeroSlotAnchor;

    private ProceduralQuestObject m_Quest;
    private string m_ParentPopupName;
    private List<QuestCharacterSelector> m_Selectors = new List<QuestCharacterSelector>();
    private float m_NextRefresh;

    public static QuestPopup Open(ProceduralQuestObject quest, string parentPopupName)
    {
        QuestPopup popup = ServiceLocator.ResourceCache.Create("QuestPopup").GetComponent<QuestPopup>();
        popup.m_Quest = quest;
        popup.m_ParentPopupName = parentPopupName;
        popup.Setup();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    private void Setup()
    {
        StartButton.targetObject = gameObject;
        StartButton.messageName = "OnStartClicked";
        ClaimButton.targetObject = gameObject;
        ClaimButton.messageName = "OnClaimClicked";
        BackButton.targetObject = gameObject;
        BackButton.messageName = "OnBackClicked";

        // The title key is LocPrefix + "_title". For a prefix "forest" this is "forest_title".
        TitleText.text = HB.Loc(m_Quest.LocPrefix + "_title", "Passive Quests");
        TitleText.Commit();
        // DurationMinutes is converted to seconds for FormatTime, so 90 minutes becomes 5400
        // seconds.
        DurationText.text = Util.FormatTime(m_Quest.QuestComponent.DurationMinutes * Util.SECONDS_PER_MINUTE);
        DurationText.Commit();
        // Rewards are read with the keys EntityTemplateId and Quantity, and costs with the keys
        // CounterName and Value.
        RewardsText.text = DescribeAmounts(m_Quest.BaseReward, "EntityTemplateId", "Quantity");
        RewardsText.Commit();
        CostText.text = DescribeAmounts(m_Quest.RequiredResourcesProceduralData, "CounterName", "Value");
        CostText.Commit();

        bool running = ServiceLocator.QuestManager.PlayerHasActiveQuest(m_Quest.QuestName);
        List<string> questing = ServiceLocator.QuestManager.GetCardsOnQuest(m_Quest.QuestName);
        // One selector is created per required card, 120 units apart and at z -5. Heroes can be
        // picked only while the quest is not running.
        for (int i = 0; i < m_Quest.RequiredCardProceduralData.Count; i++)
        {
            GameObject slot = ServiceLocator.ResourceCache.Create("QuestCharacterSelector");
            slot.transform.parent = HeroSlotAnchor.transform;
            slot.transform.localPosition = new Vector3(i * 120, 0, -5);
            QuestCharacterSelector selector = slot.GetComponent<QuestCharacterSelector>();
            selector.Setup(this, i, m_Quest.RequiredCardProceduralData[i] as Dictionary<string, object>, !running);
            // Heroes already out on this quest fill the selectors in order. FindCard returns null
            // when no card in the deck has that id.
            if (i < questing.Count)
            {
                selector.ShowCard(FindCard(questing[i]));
            }
            m_Selectors.Add(selector);
        }
        RefreshState();
    }

    private static GameObject FindCard(string entityId)
    {
        // This searches the whole deck each time it is called.
        foreach (GameObject card in GameState.Deck.GetAllCardsSorted(false))
        {
            if (card.GetEntityId() == entityId)
            {
                return card;
            }
        }
        return null;
    }

    private static string DescribeAmounts(List<object> amounts, string idKey, string amountKey)
    {
        List<string> lines = new List<string>();
        foreach (object item in amounts)
        {
            Dictionary<string, object> amount = item as Dictionary<string, object>;
            GameObject resource = ServiceLocator.EntityTemplates.getEntityTemplateByName(amount[idKey] as string);
            // The amount is read as a double and cut to an int, so 2.9 becomes 2. A missing amount
            // counts as 0.
            lines.Add(resource.FormatResourceAmount((int)amount.SafeGetDouble(amountKey, 0)));
        }
        // The amounts are joined with ", " into a single line.
        return string.Join(", ", lines.ToArray());
    }

    void Update()
    {
        if (Time.time >= m_NextRefresh)
        {
            // The refresh runs once a second, not every frame. m_NextRefresh starts at 0, so the
            // first Update refreshes straight away.
            m_NextRefresh = Time.time + 1f;
            RefreshState();
        }
    }

    private void RefreshState()
    {
        bool running = ServiceLocator.QuestManager.PlayerHasActiveQuest(m_Quest.QuestName);
        // The remaining time is in milliseconds. It is divided by 1000 before formatting.
        double msLeft = ServiceLocator.QuestManager.GetTimeRemainingForQuest(m_Quest.QuestName);
        StartButton.gameObject.SetActive(!running);
        // Start shows only when the quest is not running, and Claim only when it is running and
        // out of time. While time remains, neither button shows.
        ClaimButton.gameObject.SetActive(running && msLeft <= 0);
        if (!running)
        {
            StatusText.text = HB.Loc("quest_status_available", "Passive Quests");
        }
        else if (msLeft > 0)
        {
            StatusText.text = HB.LocWithParams("quest_status_running", "Passive Quests", Hash.Create("time", Util.FormatTime(msLeft / 1000, true)));
        }
        else
        {
            StatusText.text = HB.Loc("quest_status_done", "Passive Quests");
        }
        StatusText.Commit();
    }

    /// <summary>
    /// Starts the quest when the player can pay its cost and every hero slot holds a hero.
    /// </summary>
    public void OnStartClicked()
    {
        foreach (object item in m_Quest.RequiredResourcesProceduralData)
        {
            Dictionary<string, object> cost = item as Dictionary<string, object>;
            // All costs are checked before the heroes. The first resource the player is short of
            // shows the error and stops the start.
            if (GameState.Player.GetResourceValue(cost["CounterName"] as string) < cost.SafeGetDouble("Value", 0))
            {
                ShowStatus("quest_error_cost");
                return;
            }
        }
        List<string> cards = new List<string>();
        foreach (QuestCharacterSelector selector in m_Selectors)
        {
            if (selector.SelectedCard == null)
            {
                ShowStatus("quest_error_heroes");
                return;
            }
            cards.Add(selector.SelectedCard.GetEntityId());
        }
        // Start stays hidden while the request is pending, so it cannot be sent twice. It comes
        // back only if the request is refused.
        StartButton.gameObject.SetActive(false);
        ServiceLocator.QuestManager.StartQuest(m_Quest, cards, delegate(bool started)
        {
            // The popup may be destroyed before the reply arrives. A destroyed popup compares
            // equal to null, so the callback returns without touching it.
            if (this == null)
            {
                return;
            }
            if (started)
            {
                foreach (QuestCharacterSelector selector in m_Selectors)
                {
                    // Once the quest has started, the heroes can no longer be changed.
                    selector.SelectButton.gameObject.SetActive(false);
                }
                RefreshState();
            }
            else
            {
                StartButton.gameObject.SetActive(true);
                ShowStatus("quest_error_refused");
            }
        });
    }

    private void ShowStatus(string key)
    {
        StatusText.text = HB.Loc(key, "Passive Quests");
        StatusText.Commit();
    }

    public void OnClaimClicked()
    {
        Close();
        // The popup closes before the manager finishes the quest.
        ServiceLocator.QuestManager.FinishActiveQuest(m_Quest);
    }

    public void OnBackClicked()
    {
        Close();
        // Only these two parent names reopen a popup. For any other name, Back just closes.
        if (m_ParentPopupName == "AvailableQuestsPopup")
        {
            AvailableQuestsPopup.Open(m_Quest.QuestComponent.Region);
        }
        else if (m_ParentPopupName == "QuestTavernPopup")
        {
            QuestTavernPopup.Open();
        }
    }

    public override void HandleEscapeIntent()
    {
        OnBackClicked();
    }

    public override void CleanUp()
    {
        // The feature tab menu is told about every close, whichever button or path caused it.
        if (ServiceLocator.FeatureTabMenuManager.FeatureTabMenu != null)
        {
            ServiceLocator.FeatureTabMenuManager.FeatureTabMenu.OnQuestClosed();
        }
        base.CleanUp();
    }

    public override bool ShowHUD { get { return true; } }

    public override string PopupName { get { return "QuestPopup"; } }
}
