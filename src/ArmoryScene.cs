/*
 * OnShow lays out one SquadDragElement per squad slot and opens the library popup in squad mode
 * with this scene as its controller. Tapping a slot toggles it as the green-highlighted selection,
 * and CheckAndSwapCards then runs. When a library hero is also selected, it clears both selections
 * and rejects a commander mismatch with a shake and error sound. Otherwise it places the card,
 * rebuilds the entity-to-slot mapping from every slot, saves it and refreshes the library.
 * m_leaving makes sure only one return to town starts.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The armory: the squad's slots above the hero library. Selecting a slot and a library hero puts
/// the hero in that slot (the commander slot takes only a commander, the others only non-commanders)
/// and saves the squad. Leaving the library or escaping goes back to town.
/// </summary>
public class ArmoryScene : BaseScene
{
    public const float SLOT_WIDTH = 165f;

    private LibraryPopup m_library;
    private List<SquadDragElement> m_slots = new List<SquadDragElement>();
    private SquadDragElement m_selectedSlot;
    /// <summary>
    /// Set once the return to town has begun, so the home button and the library's close do not
    /// both change scene.
    /// </summary>
    private bool m_leaving;

    public override void OnShow()
    {
        ServiceLocator.Stats.Count("Armory.Open");
        buildSlots();
        m_library = LibraryPopup.Open(true);
        m_library.ControllerScene = this;
        m_library.SetupSquadLib();
    }

    private void buildSlots()
    {
        // The old slot objects are destroyed so that a repeated OnShow does not stack rows.
        foreach (SquadDragElement sde in m_slots)
        {
            Destroy(sde.gameObject);
        }
        m_slots = new List<SquadDragElement>();
        m_selectedSlot = null;
        List<Slot> slots = GameState.Deck.Squad.Slots ?? new List<Slot>();
        for (int i = 0; i < slots.Count; i++)
        {
            GameObject go = new GameObject("slot" + i);
            go.transform.parent = transform;
            // Slots sit 165 apart at y 200: slot 2 is at x 330.
            go.transform.localPosition = new Vector3(i * SLOT_WIDTH, 200f, -1f);
            SquadDragElement sde = go.AddComponent<SquadDragElement>();
            sde.inSquad = true;
            sde.Configuration = slots[i].SlotConfiguration;
            sde.Card = slots[i].EntityInstance;
            sde.Layout();
            sde.OnClick += OnSlotClicked;
            m_slots.Add(sde);
        }
    }

    private void OnSlotClicked(DraggableElement element)
    {
        SquadDragElement slot = element as SquadDragElement;
        if (m_selectedSlot != null)
        {
            m_selectedSlot.SetHighlightState("none");
        }
        // Tapping the selected slot again deselects it.
        m_selectedSlot = m_selectedSlot == slot ? null : slot;
        if (m_selectedSlot != null)
        {
            m_selectedSlot.SetHighlightState("green");
        }
        CheckAndSwapCards();
    }

    /// <summary>
    /// With a slot and a library hero both selected, puts the hero in the slot and saves the squad.
    /// </summary>
    public void CheckAndSwapCards()
    {
        if (m_selectedSlot == null || m_library == null || m_library.selectedElement == null)
        {
            return;
        }
        GameObject card = m_library.selectedElement.Card;
        SquadDragElement slot = m_selectedSlot;
        // Both selections are cleared before the commander check, so a rejected pair must be
        // picked again.
        m_library.ClearSelection();
        slot.SetHighlightState("none");
        m_selectedSlot = null;

        if (card.isCommander() != slot.Configuration.Commander)
        {
            slot.gameObject.Shake();
            ServiceLocator.SoundManager.PlayClip("sfx_error");
            return;
        }

        ServiceLocator.SoundManager.PlayClip("sfx_swap");
        slot.Card = card;
        slot.Layout();
        // Keyed by entity id to slot index over all filled slots. If one id sits in two slots, the
        // later slot in the row wins.
        Dictionary<string, int> mapping = new Dictionary<string, int>();
        foreach (SquadDragElement sde in m_slots)
        {
            if (sde.Card != null)
            {
                mapping[sde.Card.GetEntityId()] = sde.Configuration.SlotIndex;
            }
        }
        GameState.Deck.persistSquadConfiguration(GameState.Deck.Squad.SquadConfiguration, mapping);
        m_library.Refresh();
    }

    public void SelectEmptySlot()
    {
        foreach (SquadDragElement sde in m_slots)
        {
            if (sde.Card == null)
            {
                // An empty slot that is already selected is left alone, since clicking it would
                // deselect it.
                if (sde != m_selectedSlot)
                {
                    OnSlotClicked(sde);
                }
                return;
            }
        }
    }

    public void EmptySlotButtonCliked()
    {
        SelectEmptySlot();
    }

    public void OnExpandLibClicked()
    {
        ServiceLocator.Stats.Count("Armory.ExpandLibrary");
    }

    public void OnExpandLibClosed()
    {
        if (m_library != null)
        {
            m_library.SetupSquadLib();
        }
    }

    public void OnLibraryClosed()
    {
        m_library = null;
        // Closing the library also leaves the armory unless leaving is already under way.
        if (!m_leaving)
        {
            OnHomeButtonClicked();
        }
    }

    public void OnHomeButtonClicked()
    {
        if (m_leaving)
        {
            return;
        }
        m_leaving = true;
        ServiceLocator.SceneManager.showScene("TownScene");
    }

    public override void HandleEscapeIntent()
    {
        OnHomeButtonClicked();
    }

    public override bool ShowChat()
    {
        return false;
    }
}
