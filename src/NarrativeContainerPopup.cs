/*
 * Shows a narrative collection as a series of lines in one popup. Show scans every entity template
 * for a NarrativeComponent whose CollectionName matches, sorts those items by Order and opens the
 * popup on the first line. Each tap of the next button, or an escape, moves m_Line forward and
 * redraws through ShowLine. After the last line the popup closes and the stored trigger chain, if
 * there is one, fires. Instance holds the popup currently playing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a narrative: its lines (the narrative entities of that collection, in order) one at a
/// time, each with its speaker's icon on its side; a tap shows the next line. After the last line
/// the popup closes and, when the narrative was part of a trigger chain, fires the chain's next
/// event.
/// </summary>
public class NarrativeContainerPopup : PopupBehavior
{
    public tk2dTextMesh NarrativeText;
    public tk2dSprite LeftSpeaker;
    public tk2dSprite RightSpeaker;
    public tk2dButton NextButton;

    public static NarrativeContainerPopup Instance;

    private NarrativeCollection m_Collection = new NarrativeCollection();
    private int m_Line;
    private string m_TriggerChain;

    public static NarrativeContainerPopup Show(string narrativeId, string triggerChain, string triggerType)
    {
        NarrativeContainerPopup popup = ServiceLocator.ResourceCache.Create("NarrativeContainerPopup").GetComponent<NarrativeContainerPopup>();
        popup.m_TriggerChain = triggerChain;
        foreach (GameObject template in ServiceLocator.EntityTemplates.Templates.Values)
        {
            NarrativeComponent narrative = template.GetComponent<NarrativeComponent>();
            if (narrative != null && narrative.Item.CollectionName == narrativeId)
            {
                popup.m_Collection.NarrativeItems.Add(narrative.Item);
            }
        }
        // Template order does not matter: items with Order 3, 1, 2 play as 1, 2, 3.
        popup.m_Collection.NarrativeItems.Sort(delegate(NarrativeItem a, NarrativeItem b) { return a.Order.CompareTo(b.Order); });
        // With no matching lines the popup is destroyed without ever being opened, so callers must
        // handle a null return.
        if (popup.m_Collection.NarrativeItems.Count == 0)
        {
            GameLog.warn("No narrative lines for " + narrativeId);
            Destroy(popup.gameObject);
            return null;
        }
        popup.NextButton.targetObject = popup.gameObject;
        popup.NextButton.messageName = "OnNextClicked";
        Instance = popup;
        ServiceLocator.Stats.Count("Narrative." + triggerType, narrativeId);
        ServiceLocator.Popups.OpenPopup(popup);
        // m_Line starts at 0, so this draws the first sorted item.
        popup.ShowLine();
        return popup;
    }

    private void ShowLine()
    {
        NarrativeItem item = m_Collection.NarrativeItems[m_Line];
        NarrativeText.text = item.GetFriendlyText();
        NarrativeText.Commit();
        // Any side other than "right", null included, puts the line on the left. Only the speaker
        // in use stays active.
        tk2dSprite speaker = item.NarratorSide == "right" ? RightSpeaker : LeftSpeaker;
        LeftSpeaker.gameObject.SetActive(speaker == LeftSpeaker);
        RightSpeaker.gameObject.SetActive(speaker == RightSpeaker);
        speaker.SetSprite(item.Icon);
    }

    public void OnNextClicked()
    {
        // With 3 lines, taps move m_Line to 1 and then 2; the third tap makes it 3, which equals
        // Count, so the popup closes.
        m_Line++;
        if (m_Line < m_Collection.NarrativeItems.Count)
        {
            ShowLine();
            return;
        }
        Close();
        // Close runs first, so the chained event starts after this popup has left the manager's
        // stack. A null chain means the narrative plays on its own.
        if (m_TriggerChain != null)
        {
            new GameObject("EventObject").AddComponent<TriggerChainedEvent>().TriggerEvent(m_TriggerChain);
        }
    }

    public override void HandleEscapeIntent()
    {
        // Escape moves forward one line; it does not skip the rest of the narrative.
        OnNextClicked();
    }

    public override void CleanUp()
    {
        // A newer narrative may already have replaced Instance, so it is cleared only while it
        // still points at this popup.
        if (Instance == this)
        {
            Instance = null;
        }
        base.CleanUp();
    }

    public override string PopupName { get { return "NarrativeContainerPopup"; } }
}
