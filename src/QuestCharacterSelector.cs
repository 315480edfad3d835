using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One hero slot of a quest: shows what hero the quest needs ({"MinLevel": n}) and, when
/// selectable, picks the next hero of the player's that fits and is not questing.
/// </summary>
public class QuestCharacterSelector : MonoBehaviour
{
    public tk2dTextMesh RequirementText;
    public tk2dTextMesh HeroNameText;
    public tk2dButton SelectButton;

    /// <summary>
    /// The hero picked for this slot, or null.
    /// </summary>
    public GameObject SelectedCard { get; private set; }

    private Dictionary<string, object> m_Requirement;
    private PopupBehavior m_Parent;
    private int m_Index;

    public void Setup(PopupBehavior parent, int index, Dictionary<string, object> requirement, bool selectable)
    {
        m_Parent = parent;
        m_Index = index;
        m_Requirement = requirement;
        RequirementText.text = HB.LocWithParams("quest_hero_min_level", "Passive Quests", Hash.Create("level", MinLevel));
        RequirementText.Commit();
        SelectButton.gameObject.SetActive(selectable);
        if (selectable)
        {
            SelectButton.targetObject = gameObject;
            SelectButton.messageName = "OnSelectClicked";
        }
        ShowSelectedCard();
    }

    private int MinLevel
    {
        get { return (int)m_Requirement.SafeGetDouble("MinLevel", 1); }
    }

    public bool Fits(GameObject card)
    {
        return card != null && card.GetLevel() >= MinLevel && !ServiceLocator.QuestManager.CharacterIsAdventuring(card.GetEntityId());
    }

    /// <summary>
    /// Moves to the next fitting hero after the selected one (none when no hero fits), skipping
    /// heroes other slots of the same popup hold.
    /// </summary>
    public void OnSelectClicked()
    {
        List<GameObject> candidates = new List<GameObject>();
        foreach (GameObject card in GameState.Deck.GetAllCardsSorted(false))
        {
            if (Fits(card) && !HeldByOtherSlot(card))
            {
                candidates.Add(card);
            }
        }
        int next = SelectedCard == null ? 0 : candidates.IndexOf(SelectedCard) + 1;
        SelectedCard = next < candidates.Count ? candidates[next] : null;
        ShowSelectedCard();
    }

    /// <summary>
    /// Shows the hero already on the quest in this slot.
    /// </summary>
    public void ShowCard(GameObject card)
    {
        SelectedCard = card;
        ShowSelectedCard();
    }

    private bool HeldByOtherSlot(GameObject card)
    {
        foreach (QuestCharacterSelector other in m_Parent.GetComponentsInChildren<QuestCharacterSelector>())
        {
            if (other != this && other.SelectedCard == card)
            {
                return true;
            }
        }
        return false;
    }

    private void ShowSelectedCard()
    {
        HeroNameText.text = SelectedCard != null ? SelectedCard.GetCardName() : HB.Loc("quest_hero_slot_empty", "Passive Quests");
        HeroNameText.Commit();
    }
}
