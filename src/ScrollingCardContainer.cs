using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The squad editor's bench: one card element per bench card in a horizontal row.
/// </summary>
public class ScrollingCardContainer : MonoBehaviour
{
    public const float ENTRY_WIDTH = 150f;
    public const float TWEEN_TIME = 0.25f;

    // Built from the bench at run time; the prefab holds no cards.
    [System.NonSerialized]
    public List<SquadDragElement> CardList = new List<SquadDragElement>();

    private List<SquadDragElement> m_placed = new List<SquadDragElement>();

    public void AddCards(List<GameObject> cards)
    {
        foreach (GameObject card in cards)
        {
            AddCard(card);
        }
    }

    public SquadDragElement AddCard(GameObject card)
    {
        GameObject go = new GameObject("bench" + CardList.Count);
        go.transform.parent = transform;
        go.layer = gameObject.layer;
        SquadDragElement sde = go.AddComponent<SquadDragElement>();
        sde.inSquad = false;
        sde.Card = card;
        sde.Layout();
        CardList.Add(sde);
        return sde;
    }

    public void RemoveCard(SquadDragElement sde)
    {
        CardList.Remove(sde);
        m_placed.Remove(sde);
        Destroy(sde.gameObject);
    }

    public void ClearCardList()
    {
        foreach (SquadDragElement sde in CardList)
        {
            if (sde != null)
            {
                Destroy(sde.gameObject);
            }
        }
        CardList = new List<SquadDragElement>();
        m_placed = new List<SquadDragElement>();
    }

    /// <summary>
    /// Lays the row out in list order: new cards are placed at once, cards already shown slide
    /// to their new place.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        for (int i = 0; i < CardList.Count; i++)
        {
            SquadDragElement sde = CardList[i];
            Vector3 position = new Vector3(i * ENTRY_WIDTH, 0f, -1f);
            if (m_placed.Contains(sde) && sde.transform.localPosition != position)
            {
                sde.TweenTo(position, TWEEN_TIME);
            }
            else
            {
                sde.transform.localPosition = position;
            }
            if (!m_placed.Contains(sde))
            {
                m_placed.Add(sde);
            }
        }
    }

    public void Hide(bool clearCards)
    {
        if (clearCards)
        {
            ClearCardList();
        }
        gameObject.SetActive(false);
    }
}
