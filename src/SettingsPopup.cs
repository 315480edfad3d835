/*
 * Builds the settings popup's news list. LiveNewsEntries selects the platform's news entries whose
 * start and end times contain the projected server time, and Setup sorts them with
 * MOTDPopupBehavior's comparer. Setup then stacks one MOTDEntry per entry under NewsListAnchor,
 * each with its read-more button aimed at the entry's own object. ExpandMOTD fills the overlay
 * view, and its close button hides it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The settings popup with its news list: each live news entry of the platform (the editor reads
/// the iPhone's) as a short entry, newest first; an entry's "read more" shows it in full.
/// </summary>
public class SettingsPopup : PopupBehavior
{
    /// <summary>
    /// Entry i sits at y = -i * 140, so the third entry is at -280.
    /// </summary>
    private const float ENTRY_HEIGHT = 140f;

    public GameObject NewsListAnchor;
    public GameObject ExpandedView;
    public tk2dTextMesh ExpandedTitleText;
    public tk2dTextMesh ExpandedBodyText;
    public tk2dButton ExpandedCloseButton;
    public tk2dButton CloseButton;

    /// <summary>
    /// Set in Open and cleared in CleanUp only while it still refers to the closing popup.
    /// </summary>
    public static SettingsPopup Instance;

    public static SettingsPopup Open()
    {
        SettingsPopup popup = ServiceLocator.ResourceCache.Create("SettingsPopup").GetComponent<SettingsPopup>();
        Instance = popup;
        popup.Setup();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    private void Setup()
    {
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        ExpandedCloseButton.targetObject = gameObject;
        ExpandedCloseButton.messageName = "OnExpandedCloseClicked";
        ExpandedView.SetActive(false);

        List<Dictionary<string, object>> entries = LiveNewsEntries();
        entries.Sort(MOTDPopupBehavior.CompareEntriesByTime);
        for (int i = 0; i < entries.Count; i++)
        {
            GameObject entryObject = ServiceLocator.ResourceCache.Create("MOTDEntry");
            entryObject.transform.parent = NewsListAnchor.transform;
            entryObject.transform.localPosition = new Vector3(0, -i * ENTRY_HEIGHT, 0);
            MOTDEntry entry = entryObject.GetComponent<MOTDEntry>();
            // Each entry must have "title", "body", "asset" and "startTime" keys. A missing key
            // makes the dictionary indexer throw and stops the list build.
            entry.Setup(entries[i]["title"].ToString(), entries[i]["body"].ToString(), entries[i]["asset"].ToString(), Convert.ToInt32(entries[i]["startTime"]), 0);
            tk2dButton readMore = entry.ReadMoreBtn.GetComponent<tk2dButton>();
            // The read-more message goes to the entry's own object, not to this popup.
            readMore.targetObject = entryObject;
            readMore.messageName = "OnExpandClicked";
        }
    }

    /// <summary>
    /// The news entries live now; like the news popup, each entry gets its key as "id".
    /// </summary>
    public static List<Dictionary<string, object>> LiveNewsEntries()
    {
        List<Dictionary<string, object>> live = new List<Dictionary<string, object>>();
        string platform = Application.platform.ToString();
        // In the Unity editor, the entries of the iPhone platform are read instead of the editor's
        // own.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            platform = RuntimePlatform.IPhonePlayer.ToString();
        }
        Dictionary<string, object> entries = GameState.MOTDV2Matrix.GetSubtree("Platforms").GetSubtree(platform);
        // A missing platform subtree yields an empty list, so the popup shows no entries.
        if (entries == null)
        {
            return live;
        }
        // Server time is turned into seconds to compare it with the entries' startTime and
        // endTime.
        double now = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000;
        foreach (KeyValuePair<string, object> pair in entries)
        {
            Dictionary<string, object> entry = pair.Value as Dictionary<string, object>;
            // Both bounds are inclusive. A missing startTime counts as 0, so the entry has already
            // started. A missing endTime also counts as 0, which leaves the entry out whenever the
            // time is past 0.
            if (entry != null && entry.SafeGetDouble("startTime", 0) <= now && entry.SafeGetDouble("endTime", 0) >= now)
            {
                entry["id"] = pair.Key;
                live.Add(entry);
            }
        }
        return live;
    }

    /// <summary>
    /// Shows an entry's title and whole body over the list.
    /// </summary>
    public void ExpandMOTD(MOTDEntry entry)
    {
        ExpandedTitleText.text = entry.Title.text;
        ExpandedTitleText.Commit();
        // The full original body is shown here, not the entry's shown body text.
        ExpandedBodyText.text = entry.OriginalBody;
        ExpandedBodyText.Commit();
        ExpandedView.SetActive(true);
    }

    public void OnExpandedCloseClicked()
    {
        ExpandedView.SetActive(false);
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override void CleanUp()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        base.CleanUp();
    }

    public override bool ShowHUD { get { return true; } }

    public override string PopupName { get { return "SettingsPopup"; } }
}
