/*
 * Shows one popup, created on first use, that lists every squad formation template sorted by
 * template id, and reports the choice back by SendMessage. Show rebuilds the entries and remembers
 * the current formation. Clicking an entry finds the template by the entry's name, sends
 * MessageName and closes. CleanUp sends ClosedMessageName with the remembered formation only if
 * m_picked was not set by a click. CleanUp also drops the cached instance, so the next call to
 * Instance makes a new popup.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the squad formations (templates tagged "squadconfiguration"). Picking one sends
/// MessageName with its SquadConfigurationComponent to MessageRecipient and closes; closing
/// without a pick sends ClosedMessageName with the formation shown when it opened.
/// </summary>
public class SquadFormationPopup : PopupBehavior
{
    public const float ENTRY_HEIGHT = 80f;

    public tk2dTextMesh TitleText;
    public GameObject EntriesRoot;
    public tk2dButton CloseButton;

    public string MessageName;
    public string ClosedMessageName;

    private static SquadFormationPopup m_Instance;
    private SquadConfigurationComponent m_current;
    private bool m_picked;

    public GameObject MessageRecipient { get; set; }

    public static SquadFormationPopup Instance
    {
        get
        {
            if (m_Instance == null)
            {
                GameObject go = ServiceLocator.ResourceCache.Create("SquadFormationPopup");
                m_Instance = go.GetComponent<SquadFormationPopup>();
            }
            return m_Instance;
        }
    }

    public void Show(SquadConfigurationComponent current)
    {
        m_current = current;
        m_picked = false;
        TitleText.text = HB.Loc("squad_formation_title", "General");
        TitleText.Commit();
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";

        // Old entries are destroyed first, so repeated Show calls do not stack lists.
        EntriesRoot.DestroyAllChildren();
        List<GameObject> formations = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("squadconfiguration");
        // Sorting by template id keeps the order the same from one opening to the next.
        formations.Sort((a, b) => a.GetEntityTemplateId().CompareTo(b.GetEntityTemplateId()));
        for (int i = 0; i < formations.Count; i++)
        {
            string templateId = formations[i].GetEntityTemplateId();
            // The entry is named after its template id, and OnFormationClicked finds the template
            // by that name.
            GameObject entry = new GameObject(templateId);
            entry.transform.parent = EntriesRoot.transform;
            // Each entry sits ENTRY_HEIGHT below the one before, so the third (i = 2) is at y =
            // -160.
            entry.transform.localPosition = new Vector3(0f, -i * ENTRY_HEIGHT, -1f);
            entry.layer = gameObject.layer;
            tk2dTextMesh label = entry.AddComponent<tk2dTextMesh>();
            label.text = HB.Loc(templateId, "General");
            // The formation passed to Show is drawn green; all others are white.
            label.color = (current != null && current.GetEntityTemplateId() == templateId) ? Color.green : Color.white;
            label.Commit();
            tk2dButton button = entry.AddComponent<tk2dButton>();
            button.targetObject = gameObject;
            button.messageName = "OnFormationClicked";
            // The button passes itself, so the handler gets the entry and can read its name.
            button.PastSelfAsArg = true;
        }
        ServiceLocator.Popups.OpenPopup(this);
    }

    public void OnFormationClicked(tk2dButton entry)
    {
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(entry.name, true);
        if (template == null)
        {
            // An unknown name leaves the popup open and m_picked false.
            return;
        }
        m_picked = true;
        SquadConfigurationComponent picked = template.GetComponent<SquadConfigurationComponent>();
        if (MessageRecipient != null && !string.IsNullOrEmpty(MessageName))
        {
            MessageRecipient.SendMessage(MessageName, picked);
        }
        Close();
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override void CleanUp()
    {
        if (!m_picked && MessageRecipient != null && !string.IsNullOrEmpty(ClosedMessageName))
        {
            MessageRecipient.SendMessage(ClosedMessageName, m_current);
        }
        m_Instance = null;
        Destroy(gameObject);
    }
}
