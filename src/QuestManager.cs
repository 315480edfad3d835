using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Passive quests: heroes go questing in a region for a while and come back with rewards and the
/// region's renown. The player's running quests come with the user data as
/// "quests": {"active": {questName: {"endTime": ms, "cards": [hero entity ids]}}}.
/// </summary>
public class QuestManager
{
    private class ActiveQuest
    {
        public double EndTime;
        public List<string> Cards = new List<string>();
    }

    private Dictionary<string, ActiveQuest> m_ActiveQuests = new Dictionary<string, ActiveQuest>();
    private List<string> m_RegionList;

    public void loadFromServerData(Dictionary<string, object> userData)
    {
        m_ActiveQuests.Clear();
        Dictionary<string, object> active = userData.GetSubtree("quests").GetSubtree("active");
        if (active == null)
        {
            return;
        }
        foreach (KeyValuePair<string, object> pair in active)
        {
            Dictionary<string, object> questData = pair.Value as Dictionary<string, object>;
            ActiveQuest quest = new ActiveQuest();
            quest.EndTime = questData.SafeGetDouble("endTime", 0);
            List<object> cards = questData.GetOrDefault("cards") as List<object>;
            if (cards != null)
            {
                foreach (object card in cards)
                {
                    quest.Cards.Add(card as string);
                }
            }
            m_ActiveQuests[pair.Key] = quest;
        }
    }

    /// <summary>
    /// The quest regions: every entity tagged "quest_region", in their Order.
    /// </summary>
    public List<string> RegionList
    {
        get
        {
            if (m_RegionList == null)
            {
                m_RegionList = new List<string>();
                foreach (KeyValuePair<string, GameObject> pair in ServiceLocator.EntityTemplates.Templates)
                {
                    HonorboundGameObjectComponent entity = pair.Value.GetComponent<HonorboundGameObjectComponent>();
                    if (entity != null && entity.Tags.Contains("quest_region"))
                    {
                        m_RegionList.Add(pair.Key);
                    }
                }
                m_RegionList.Sort(delegate(string a, string b) { return GetRegion(a).Order.CompareTo(GetRegion(b).Order); });
            }
            return m_RegionList;
        }
    }

    /// <summary>
    /// The quests of a region the player can take or is running.
    /// </summary>
    public List<ProceduralQuestObject> GetPotentialQuestsForRegion(string regionName)
    {
        List<ProceduralQuestObject> quests = new List<ProceduralQuestObject>();
        foreach (KeyValuePair<string, GameObject> pair in ServiceLocator.EntityTemplates.Templates)
        {
            QuestComponent quest = pair.Value.GetComponent<QuestComponent>();
            if (quest != null && quest.Region == regionName)
            {
                quests.Add(new ProceduralQuestObject(pair.Value));
            }
        }
        return quests;
    }

    public bool PlayerHasActiveQuest(string questName)
    {
        return m_ActiveQuests.ContainsKey(questName);
    }

    /// <summary>
    /// Milliseconds until a running quest ends; negative once it has ended.
    /// </summary>
    public double GetTimeRemainingForQuest(string questName)
    {
        if (!m_ActiveQuests.ContainsKey(questName))
        {
            return 0;
        }
        return m_ActiveQuests[questName].EndTime - ServiceLocator.time.projectedServerTimeInMilliseconds;
    }

    /// <summary>
    /// The entity ids of the heroes on a running quest.
    /// </summary>
    public List<string> GetCardsOnQuest(string questName)
    {
        return m_ActiveQuests.ContainsKey(questName) ? m_ActiveQuests[questName].Cards : new List<string>();
    }

    public List<string> GetActiveQuestNames()
    {
        return new List<string>(m_ActiveQuests.Keys);
    }

    public bool HasQuestToClaim()
    {
        foreach (string questName in m_ActiveQuests.Keys)
        {
            if (GetTimeRemainingForQuest(questName) <= 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool CharacterIsAdventuring(string entityId)
    {
        foreach (ActiveQuest quest in m_ActiveQuests.Values)
        {
            if (quest.Cards.Contains(entityId))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sends heroes on a quest; its cost is paid and it starts once the server agrees. The
    /// callback hears whether it started.
    /// </summary>
    public void StartQuest(ProceduralQuestObject quest, List<string> cards, Action<bool> onDone)
    {
        StartQuestTransaction start = new StartQuestTransaction(quest.QuestName, cards);
        start.SuccessCallback = delegate(BaseTransaction transaction)
        {
            if (transaction.Successful)
            {
                foreach (object cost in quest.RequiredResourcesProceduralData)
                {
                    Dictionary<string, object> requirement = cost as Dictionary<string, object>;
                    GameState.Player.GrantResource(requirement["CounterName"] as string, -requirement.SafeGetDouble("Value", 0));
                }
                ActiveQuest active = new ActiveQuest();
                active.EndTime = start.EndTime;
                active.Cards = cards;
                m_ActiveQuests[quest.QuestName] = active;
                ServiceLocator.Stats.Count("Quest.Start", quest.QuestName);
            }
            else
            {
                GameLog.warn("Quest " + quest.QuestName + " not started: " + transaction.ErrorMessage);
            }
            onDone(transaction.Successful);
        };
        start.queue();
    }

    /// <summary>
    /// Claims a quest whose time has passed: the server grants its rewards and renown, which are
    /// then shown to the player.
    /// </summary>
    public void FinishActiveQuest(ProceduralQuestObject quest)
    {
        FinishQuestTransaction finish = new FinishQuestTransaction(quest.QuestName);
        finish.SuccessCallback = delegate(BaseTransaction transaction)
        {
            if (!transaction.Successful)
            {
                OKPopupBehavior.Open(HB.Loc("quest_claim_failed_title", "Passive Quests"), HB.Loc("quest_claim_failed_" + transaction.ErrorMessage, "Passive Quests"));
                return;
            }
            m_ActiveQuests.Remove(quest.QuestName);
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, double> grant in finish.Grants)
            {
                GameState.Player.GrantResource(grant.Key, grant.Value);
                lines.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName(grant.Key).FormatResourceAmount((int)grant.Value));
            }
            ServiceLocator.Stats.Count("Quest.Finish", quest.QuestName);
            if (ServiceLocator.FeatureTabMenuManager.FeatureTabMenu != null)
            {
                ServiceLocator.FeatureTabMenuManager.FeatureTabMenu.OnQuestClosed();
            }
            OKPopupBehavior.Open(HB.Loc(quest.LocPrefix + "_title", "Passive Quests"), HB.LocWithParams("quest_complete_body", "Passive Quests", Hash.Create("rewards", string.Join(", ", lines.ToArray()))));
        };
        finish.queue();
    }

    public QuestCollectionComponent GetRegion(string regionName)
    {
        return ServiceLocator.EntityTemplates.getEntityTemplateByName(regionName).GetComponent<QuestCollectionComponent>();
    }

    public double GetRenown(string regionName)
    {
        return GameState.Player.GetResourceValue(GetRegion(regionName).RenownResource);
    }

    /// <summary>
    /// The highest renown level whose renown the player has (1 at least).
    /// </summary>
    public int GetCurrentRenownLevel(string regionName)
    {
        List<double> levels = GetRegion(regionName).RenownLevels;
        double renown = GetRenown(regionName);
        int level = 1;
        for (int i = 1; i < levels.Count; i++)
        {
            if (renown >= levels[i])
            {
                level = i + 1;
            }
        }
        return level;
    }

    /// <summary>
    /// The renown a level needs; 0 for a level the region does not have.
    /// </summary>
    public double GetRenownNeededForLevel(string regionName, int level)
    {
        List<double> levels = GetRegion(regionName).RenownLevels;
        if (level < 1 || level > levels.Count)
        {
            return 0;
        }
        return levels[level - 1];
    }

    /// <summary>
    /// Renown still missing for the next level; 0 at the top level.
    /// </summary>
    public double GetRenownToNextLevel(string regionName)
    {
        double next = GetRenownNeededForLevel(regionName, GetCurrentRenownLevel(regionName) + 1);
        if (next <= 0)
        {
            return 0;
        }
        return Math.Max(0, next - GetRenown(regionName));
    }

    public string GetTitleForRegion(string regionName)
    {
        return HB.Loc(regionName + "_title_" + GetCurrentRenownLevel(regionName), "Passive Quests");
    }
}
