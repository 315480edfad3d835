/*
 * Popup that asks InboxManager to load messages when shown. Once they arrive, it rebuilds one
 * BattleInboxEntry row per battle message under EntryContainer. Rows are stacked downward by a
 * fixed height, and rows that fail setup are dropped. EmptyText shows a loading notice first, then
 * either an empty notice or nothing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's inbox: one BattleInboxEntry per battle in which another player attacked them,
/// newest first, each offering revenge and a look at the attacker's squad.
/// </summary>
public class InboxPopup : PopupBehavior
{
    /// <summary>
    /// Vertical spacing between rows, in the local units of EntryContainer.
    /// </summary>
    private const float ENTRY_HEIGHT = 90f;

    public GameObject EntryContainer;
    public tk2dTextMesh EmptyText;
    public tk2dButton CloseButton;

    public List<PlayerInboxEntry> Entries = new List<PlayerInboxEntry>();

    public static InboxPopup Open()
    {
        GameObject go = ServiceLocator.ResourceCache.Create("InboxPopup");
        InboxPopup popup = go.GetComponent<InboxPopup>();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void Show()
    {
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "onExitClicked";
        EmptyText.text = HB.Loc("inbox_loading");
        EmptyText.Commit();
        ServiceLocator.InboxManager.LoadMessages(OnMessagesLoaded);
    }

    private void OnMessagesLoaded()
    {
        // The load answers asynchronously; if the popup was destroyed meanwhile, Unity's
        // overloaded equality makes this true and nothing is built.
        if (this == null)
        {
            return;
        }
        // A repeat load replaces the rows instead of adding to them.
        foreach (PlayerInboxEntry old in Entries)
        {
            Destroy(old.gameObject);
        }
        Entries.Clear();
        foreach (Dictionary<string, object> message in ServiceLocator.InboxManager.Messages)
        {
            if (message.GetOrDefault("type") as string != "battle")
            {
                continue;
            }
            GameObject go = ServiceLocator.ResourceCache.Create("BattleInboxEntry");
            BattleInboxEntry entry = go.GetComponent<BattleInboxEntry>();
            entry.parentPopup = this;
            go.transform.parent = EntryContainer.transform;
            go.layer = gameObject.layer;
            // Position uses the count of rows kept so far, so the third kept row sits at -180. A
            // rejected row is destroyed before it's counted, so the next one takes its slot with
            // no gap.
            go.transform.localPosition = new Vector3(0f, -ENTRY_HEIGHT * Entries.Count, -1f);
            if (!entry.Setup(message))
            {
                Destroy(go);
                continue;
            }
            Entries.Add(entry);
        }
        EmptyText.text = Entries.Count == 0 ? HB.Loc("inbox_empty") : string.Empty;
        EmptyText.Commit();
    }

    public void onExitClicked()
    {
        // Logs the close before the popup goes away.
        StatsLogClose();
        Close();
    }
}
