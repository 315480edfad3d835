/*
 * Runs the academy screen. Setup builds one button per researcher, sorted by id, and names each
 * button after the researcher's id so that ResearcherOfRow can read the id back. Update rewrites
 * those labels once a second. Tapping an idle researcher selects it. Tapping a row of the research
 * list then checks the costs and queues a start transaction. Start and collect results are applied
 * to GameState.Player in transaction callbacks, which refresh the screen only if the popup still
 * exists. The last opened instance is kept in m_Instance until its CleanUp.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The academy: the player's researchers in a row, each idle or at work; a tab's research list
/// for the selected idle researcher to start; and the sub-popup of a researcher at work
/// (countdown, rush, collect). The academy keeper speaks in a speech bubble.
/// </summary>
public class ResearchManagementPopup : PopupBehavior
{
    /// <summary>
    /// Horizontal gap between researcher labels: researcher i sits at x = i * 160, so the third one
    /// (i = 2) is at 320.
    /// </summary>
    private const float ROW_SPACING = 160f;
    /// <summary>
    /// Vertical gap in the research list: row i sits at y = -i * 60, so the fourth row is at -180.
    /// </summary>
    private const float LIST_SPACING = 60f;

    /// <summary>
    /// Set in Setup. CleanUp clears it only while it still points at the popup being cleaned up.
    /// </summary>
    public static ResearchManagementPopup m_Instance;

    public GameObject ResearchersRow;
    public GameObject ResearchList;
    public GameObject TabMenu;
    public tk2dTextMesh SpeechText;
    public GameObject SpeechBubbleButton;
    public ResearchCompleteSubPopup SubPopup;
    public ArtifactCompletePopup ArtifactCompletePopup;
    public ResearchCandleLight CandleLight;
    public tk2dButton CloseButton;

    public CompositeBundle ResearchIcons { get; private set; }
    public TownElementsBehavior TownElements { get; private set; }

    /// <summary>
    /// Id of the idle researcher chosen to receive a research. -1 means none. It is reset to -1 as
    /// soon as a start is queued.
    /// </summary>
    private int m_SelectedResearcher = -1;
    /// <summary>
    /// Remembered so that refreshes after a start or a collect rebuild the same tab's list.
    /// </summary>
    private string m_Tab = "command";
    /// <summary>
    /// Time.time at which Update next refreshes the labels. It starts at 0, so the first Update
    /// refreshes at once.
    /// </summary>
    private float m_NextRefresh;

    public static ResearchManagementPopup Open(TownElementsBehavior townElements)
    {
        ResearchManagementPopup popup = ServiceLocator.ResourceCache.Create("ResearchManagementPopup").GetComponent<ResearchManagementPopup>();
        popup.TownElements = townElements;
        popup.Setup();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    private void Setup()
    {
        m_Instance = this;
        // Loaded here and ejected in CleanUp, so the bundle lives exactly as long as the popup.
        ResearchIcons = new CompositeBundle("Research-Icons");
        ResearchIcons.Load(null);
        // The sub-popup gets its back-reference before it is hidden, so it can reach this popup
        // whenever it is shown later.
        SubPopup.ResearchManagementPopupObj = this;
        SetupSubPopup();
        SubPopup.gameObject.SetActive(false);
        ArtifactCompletePopup.gameObject.SetActive(false);
        TabMenu.GetComponent<ResearchTabMenu>().Setup(this);
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";

        // Ids are sorted so the row order does not depend on dictionary order. For ids {7, 3},
        // Researcher3 sits at x 0 and Researcher7 at x 160.
        List<int> ids = new List<int>(GameState.Player.Researchers.Keys);
        ids.Sort();
        for (int i = 0; i < ids.Count; i++)
        {
            // The "Researcher" prefix must match the one ResearcherOfRow strips, or the id parse
            // fails.
            GameObject row = new GameObject("Researcher" + ids[i]);
            row.transform.parent = ResearchersRow.transform;
            row.transform.localPosition = new Vector3(i * ROW_SPACING, 0, 0);
            row.AddComponent<tk2dTextMesh>();
            tk2dButton button = row.AddComponent<tk2dButton>();
            button.targetObject = gameObject;
            button.messageName = "OnResearcherClicked";
            // Makes the button pass itself to OnResearcherClicked, which reads the researcher id
            // from the button's object name.
            button.PastSelfAsArg = true;
        }
        updateResearchersRow();
        ShowSpeechBubble();
        ShowResearchList(m_Tab);
    }

    /// <summary>
    /// The academy's researcher panel as its prefab lays it out: the price labels sit on the buy
    /// button (the panel reads the price back from it), and its buttons talk to the panel.
    /// </summary>
    private void SetupSubPopup()
    {
        SubPopup.BuyButtonFreeText.GetComponent<tk2dTextMesh>();
        SubPopup.BuyButtonCostText.GetComponent<tk2dTextMesh>();
        SubPopup.BuyButtonFreeText.transform.parent = SubPopup.BuyButton.transform;
        SubPopup.BuyButtonCostText.transform.parent = SubPopup.BuyButton.transform;
        SubPopup.BuyButton.targetObject = SubPopup.gameObject;
        SubPopup.CloseButton.targetObject = SubPopup.gameObject;
        SubPopup.CloseButton.messageName = "OnCloseClicked";
        tk2dButton continueButton = SubPopup.ContinueButton.GetComponent<tk2dButton>();
        continueButton.targetObject = SubPopup.gameObject;
        continueButton.messageName = "OnCloseClicked";
    }

    void Update()
    {
        if (Time.time >= m_NextRefresh)
        {
            // The next refresh is set from the current time, not the previous deadline, so a long
            // frame does not cause a burst of catch-up refreshes.
            m_NextRefresh = Time.time + 1f;
            updateResearchersRow();
        }
    }

    private Researcher ResearcherOfRow(GameObject row)
    {
        // For a row named "Researcher12", the substring after the 10-character prefix is "12",
        // giving id 12. Each call builds a fresh Researcher from that id.
        return new Researcher(int.Parse(row.name.Substring("Researcher".Length)));
    }

    /// <summary>
    /// Each researcher's label: idle, the research and its time left, or done.
    /// </summary>
    public void updateResearchersRow()
    {
        foreach (Transform child in ResearchersRow.transform)
        {
            Researcher researcher = ResearcherOfRow(child.gameObject);
            // Keeps the researcher's countdown on its (possibly rushed) end time.
            ServiceLocator.TimerManager.TimerForResearcher(researcher);
            string text;
            // An empty research name marks an idle researcher, here and in every other check in
            // this class.
            if (researcher.ResearchName == string.Empty)
            {
                text = HB.Loc("e_academy_researcher_idle", "General");
            }
            else
            {
                GameObject research = ServiceLocator.EntityTemplates.getEntityTemplateByName(researcher.ResearchName);
                // A finished research shows the localized done text. Otherwise the remaining
                // seconds are formatted.
                string state = researcher.HasCompletedResearch() ? HB.Loc("e_academy_done", "General") : Util.FormatTime(researcher.SecondsLeft, true, false);
                text = research.GetResearchFriendlyName() + " " + state;
            }
            // The mesh is committed only when the text really changed, so idle and done labels are
            // not rebuilt every second.
            if (child.GetComponent<tk2dTextMesh>().text != text)
            {
                child.GetComponent<tk2dTextMesh>().text = text;
                child.GetComponent<tk2dTextMesh>().Commit();
            }
        }
    }

    /// <summary>
    /// A researcher at work opens its sub-popup; an idle one is selected for the research list.
    /// </summary>
    public void OnResearcherClicked(tk2dButton row)
    {
        Researcher researcher = ResearcherOfRow(row.gameObject);
        // A researcher already at work opens its sub-popup and leaves the current selection
        // unchanged.
        if (researcher.ResearchName != string.Empty)
        {
            SubPopup.Show(researcher);
            return;
        }
        m_SelectedResearcher = researcher.ResearcherID;
        SpeechText.text = HB.Loc("e_research_pick_message", "General");
        SpeechText.Commit();
        ShowResearchList(m_Tab);
    }

    /// <summary>
    /// Walks the rows in child order, which is sorted id order from Setup, and selects the first
    /// idle researcher. When none is idle, nothing happens.
    /// </summary>
    public void SelectUnassignedResearcher()
    {
        foreach (Transform child in ResearchersRow.transform)
        {
            if (ResearcherOfRow(child.gameObject).ResearchName == string.Empty)
            {
                OnResearcherClicked(child.GetComponent<tk2dButton>());
                return;
            }
        }
    }

    /// <summary>
    /// Lists the research of a kind the player has not completed and no researcher runs, with
    /// its time and cost.
    /// </summary>
    public void ShowResearchList(string researchType)
    {
        m_Tab = researchType;
        // The list is laid out under the researchers, so they stay in view with it.
        ResearchersRow.SetActive(true);
        foreach (Transform child in ResearchList.transform)
        {
            // Every previous row is destroyed before the new list is built. Unity destroys them at
            // the end of the frame.
            Destroy(child.gameObject);
        }
        List<string> names = new List<string>();
        foreach (KeyValuePair<string, GameObject> pair in ServiceLocator.EntityTemplates.Templates)
        {
            ResearchComponent research = pair.Value.GetComponent<ResearchComponent>();
            if (research != null && research.Type == researchType && !GameState.Player.IsResearchUnlocked(pair.Key) && !IsRunning(pair.Key))
            {
                names.Add(pair.Key);
            }
        }
        // Ordinal sorting gives the same order on every device, whatever the culture and whatever
        // the order of the template dictionary.
        names.Sort(string.CompareOrdinal);
        for (int i = 0; i < names.Count; i++)
        {
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(names[i]);
            ResearchComponent research = template.GetComponent<ResearchComponent>();
            List<string> costs = new List<string>();
            foreach (KeyValuePair<string, double> cost in research.Costs)
            {
                // The cost amount is truncated to an int for display only. The affordability check
                // in OnResearchClicked uses the full double.
                costs.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName(cost.Key).FormatResourceAmount((int)cost.Value));
            }
            // The row is named after the template key, and OnResearchClicked uses that name as the
            // research to start.
            GameObject row = new GameObject(names[i]);
            row.transform.parent = ResearchList.transform;
            row.transform.localPosition = new Vector3(0, -i * LIST_SPACING, 0);
            tk2dTextMesh text = row.AddComponent<tk2dTextMesh>();
            text.text = template.GetResearchFriendlyName() + " - " + Util.FormatTime(research.ResearchTime, true, false) + " - " + string.Join(", ", costs.ToArray());
            text.Commit();
            tk2dButton button = row.AddComponent<tk2dButton>();
            button.targetObject = gameObject;
            button.messageName = "OnResearchClicked";
            button.PastSelfAsArg = true;
        }
    }

    /// <summary>
    /// Scans every researcher, so a research already running on any researcher is left out of every
    /// list.
    /// </summary>
    private bool IsRunning(string researchName)
    {
        foreach (int id in GameState.Player.Researchers.Keys)
        {
            if (new Researcher(id).ResearchName == researchName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts the tapped research on the selected idle researcher, when the player can pay it.
    /// </summary>
    public void OnResearchClicked(tk2dButton row)
    {
        string researchName = row.gameObject.name;
        // Requires a selected researcher that is still idle right now, since it may have started
        // work after it was picked.
        if (m_SelectedResearcher < 0 || new Researcher(m_SelectedResearcher).ResearchName != string.Empty)
        {
            SpeechText.text = HB.Loc("e_research_no_researcher_message", "General");
            SpeechText.Commit();
            return;
        }
        ResearchComponent research = ServiceLocator.EntityTemplates.getEntityTemplateByName(researchName).GetComponent<ResearchComponent>();
        // Every cost is checked against the player's resources. The first one that falls short
        // shakes the row and stops the flow, so no transaction is sent.
        foreach (KeyValuePair<string, double> cost in research.Costs)
        {
            if (GameState.Player.GetResourceValue(cost.Key) < cost.Value)
            {
                SpeechText.text = HB.Loc("e_research_cost_message", "General");
                SpeechText.Commit();
                row.gameObject.MildShake();
                return;
            }
        }
        // The id is copied into a local and the selection is cleared before queuing. The callback
        // therefore uses the right researcher, and a second tap before the reply gets the "no
        // researcher" message.
        int researcherId = m_SelectedResearcher;
        m_SelectedResearcher = -1;
        StartResearchTransaction start = new StartResearchTransaction(researcherId, researchName);
        start.SuccessCallback = delegate(BaseTransaction transaction)
        {
            if (!transaction.Successful)
            {
                GameLog.warn("Research " + researchName + " not started: " + transaction.ErrorMessage);
                return;
            }
            // Costs are deducted on the client only after the server accepts the start, as
            // negative grants of each resource.
            foreach (KeyValuePair<string, double> cost in research.Costs)
            {
                GameState.Player.GrantResource(cost.Key, -cost.Value);
            }
            // The researcher state returned by the transaction replaces the local entry for that
            // id.
            GameState.Player.Researchers[researcherId] = start.Researcher;
            ServiceLocator.Stats.Count("Research.Start", researchName);
            // Unity's destroyed-object check: the popup may have been closed while the transaction
            // was pending. Player state is still updated above, but the UI is touched only if the
            // popup exists.
            if (this != null)
            {
                updateResearchersRow();
                ShowResearchList(m_Tab);
                SubPopup.Show(new Researcher(researcherId));
            }
        };
        start.queue();
    }

    /// <summary>
    /// Collects a finished (or rushed) research: the server grants it, and the client applies
    /// its grants, its gem cost and the freed researcher.
    /// </summary>
    public void OnCollectResearcher(Researcher researcher)
    {
        CollectResearchTransaction collect = new CollectResearchTransaction(researcher.ResearcherID);
        collect.SuccessCallback = delegate(BaseTransaction transaction)
        {
            if (!transaction.Successful)
            {
                // The failure body key is built from the server's error message, e.g.
                // "e_research_collect_failed_" followed by that message.
                OKPopupBehavior.Open(HB.Loc("e_research_collect_failed_title", "General"), HB.Loc("e_research_collect_failed_" + transaction.ErrorMessage, "General"));
                return;
            }
            // The gem cost reported by the transaction is subtracted as a negative grant of the
            // premium gem resource.
            GameState.Player.GrantResource("e_resource_premiumgem", -collect.GemCost);
            GameState.Player.Researchers[collect.ResearcherId] = collect.Researcher;
            // The research is recorded as completed before its grants are applied. The collected
            // research then drops out of every list built by ShowResearchList.
            GameState.Player.CompletedResearch.Add(collect.ResearchName);
            foreach (Grant grant in ServiceLocator.EntityTemplates.getEntityTemplateByName(collect.ResearchName).GetComponent<ResearchComponent>().Grants)
            {
                grant.DoGrant("Research");
            }
            // Same destroyed-popup check as after a start: the state changes above apply even when
            // the popup is gone.
            if (this != null)
            {
                updateResearchersRow();
                ShowResearchList(m_Tab);
            }
        };
        collect.queue();
    }

    /// <summary>
    /// An alchemy research that finished: the keeper says what it made before it is collected.
    /// </summary>
    public void CompleteAlchemyResearch(string researchName, Researcher researcher)
    {
        GameObject research = ServiceLocator.EntityTemplates.getEntityTemplateByName(researchName);
        SpeechText.text = HB.LocWithParams("e_research_alchemy_complete_message", "General", Hash.Create("researchName", research.GetResearchFriendlyName()));
        SpeechText.Commit();
        ShowSpeechBubble();
    }

    public void HideSpeechBubble()
    {
        SpeechText.gameObject.SetActive(false);
        SpeechBubbleButton.SetActive(false);
    }

    public void ShowSpeechBubble()
    {
        SpeechText.gameObject.SetActive(true);
        SpeechBubbleButton.SetActive(true);
        // The default line is written only when the speech text is empty, so showing the bubble
        // again keeps the last message.
        if (string.IsNullOrEmpty(SpeechText.text))
        {
            SpeechText.text = HB.Loc("e_research_during_message_1", "General");
            SpeechText.Commit();
        }
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override void CleanUp()
    {
        // Clears the static only while it still refers to this popup, so a newer instance is never
        // cleared by an older one.
        if (m_Instance == this)
        {
            m_Instance = null;
        }
        ResearchIcons.Eject();
        base.CleanUp();
    }

    public override bool ShowHUD { get { return true; } }

    public override string PopupName { get { return "ResearchPopup"; } }
}
