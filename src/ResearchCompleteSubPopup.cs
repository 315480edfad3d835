/*
 * Shows the state of one researcher's current research and lets the player finish it early with
 * gems or collect it. Show stores the researcher and calls SetUp, which fills the name, title,
 * icon and unlock lines, resets the in-progress layout, and switches to the finished layout if the
 * research is already done. While visible, the popup listens to the researcher's countdown timer:
 * TimerUpdate refreshes the time, gem price and progress bar, and ExpireTimer switches the view to
 * its finished state. Finishing early rushes the research and then either closes the popup or
 * reruns UpdateRewards. For artifact and alchemy research, UpdateRewards can hide the popup and
 * hand off to other popups. OnCloseClicked fires the post-research trigger events, restores the
 * parent popup's speech bubble, and collects the finished research as its last step.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ResearchCompleteSubPopup : MonoBehaviour
{
    public tk2dButton BuyButton;
    public tk2dButton CloseButton;
    
    public GameObject TitleText;
    public GameObject ResearchSkillRow;
    public GameObject ContinueButton;
    public ResearchManagementPopup ResearchManagementPopupObj;
    public GameObject UnlockItemContainer;
    public GameObject UnlockItem2Container;
    public GameObject UnlockItem3Container;
    public tk2dTextMesh UnlockItemText;
    public tk2dTextMesh UnlockItem2Text;
    public tk2dTextMesh UnlockItem3Text;

    public GameObject ResearchChicletObj;
    public GameObject ResearchName;
    public GameObject TimerBar;
    public GameObject ResearchComplete;
    public GameObject ResearchTime;
    public GameObject ClockIcon;
    public GameObject ResearchIcon;
    public GameObject BuyButtonCostText;
    public GameObject BuyButtonFreeText;
    public GameObject ArtifactResearchCompletePopup;

    /// <summary>
    /// Template name stored by SetUp; UpdateRewards looks it up again, and OnCloseClicked sends it
    /// as the research_id trigger parameter.
    /// </summary>
    private string m_researchName;
    
    /// <summary>
    /// Chooses which analytics counter OnFinishNowClicked records; while false, the finish counts
    /// as a rush.
    /// </summary>
    private bool EarlyCollect = false;
    /// <summary>
    /// ResearchComponent of the current research template, cached by Show; summon handling in
    /// OnFinishNowClicked and the chiclet click reads its Type and Grants.
    /// </summary>
    private ResearchComponent m_researchEntity;
    /// <summary>
    /// Hero details popup opened from the chiclet; while it exists, further chiclet clicks open no
    /// second one.
    /// </summary>
    private HeroDetailsPopup m_hdp;

    public Researcher Researcher { get; protected set; }
    
    public void Show(Researcher researcher)
    {
        // Deactivating first means the activeSelf check below reflects only what SetUp and
        // UpdateRewards did.
        gameObject.SetActive(false);
        ResearchManagementPopupObj.HideSpeechBubble();
        
        Researcher = researcher;
        SetUp(Researcher.ResearchName);

        // UpdateRewards, called from SetUp, may already have hidden the popup when artifact or
        // alchemy research was handed off; only a popup that is still visible subscribes to the
        // timer and gets the clickable chiclet.
        if (this.gameObject.activeSelf)
        {
            ServiceLocator.TimerManager.TimerForResearcher(Researcher).AddListener(gameObject);
            GameObject researchPrefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(Researcher.ResearchName);
            if (researchPrefab != null)
            {
                m_researchEntity = researchPrefab.GetComponent<ResearchComponent>();
                // Only summon research makes the chiclet clickable, so its card reward can be
                // inspected.
                if (m_researchEntity != null && m_researchEntity.Type == "summon")
                {
                    setupChicletAsButton();
                }
            }
        }
    }

    public void Hide(bool hudEnabled)
    {
        // The timer may be gone or destroyed; the Unity bool conversion treats a destroyed
        // component as false, so only a live timer is unsubscribed.
        CountdownTimer timer = ServiceLocator.TimerManager.TimerForResearcher(Researcher);
        if (timer)
        {
            timer.RemoveListener(gameObject);
        }
        gameObject.SetActive(false);

    }

    /// <summary>
    /// Called with the seconds remaining. It formats the countdown, prices the whole remaining
    /// seconds in gems, and marks the finish as free inside the free window. It then routes the
    /// button to a direct rush or to the impulse-buy flow, depending on whether the player can
    /// afford it.
    /// </summary>
    public void TimerUpdate(double timeLeft)
    {
        ResearchTime.gameObject.GetComponent<tk2dTextMesh>().text = Util.FormatTime(timeLeft ,true, false);
        ResearchTime.gameObject.GetComponent<tk2dTextMesh>().Commit();

        double roundedTime = System.Math.Floor(timeLeft);
        double researchGemCost = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource("e_resource_time_second", (int)roundedTime, false);
        // The free window is 300 seconds, or the VIP early-research time while VIP is active. For
        // example, 299.7 seconds left without VIP gives 299.7 <= 300, so the cost becomes 0 and
        // the free label shows.
        double freeTime = ServiceLocator.VipManager.IsVipActive() ? ServiceLocator.VipManager.GetResearchEarlyTime() : 300;
        if( timeLeft <= freeTime)
            researchGemCost = 0;

        if (researchGemCost == 0)
        {
            BuyButtonFreeText.SetActive(true);
            BuyButtonCostText.SetActive(false);

            BuyButtonFreeText.GetComponent<tk2dTextMesh>().text = HB.Loc("e_academy_free", "General");

        }
        else
        {
            BuyButtonFreeText.SetActive(false);
            BuyButtonCostText.SetActive(true);
            BuyButtonCostText.GetComponent<tk2dTextMesh>().text = researchGemCost.ToString("N0");
        }
        // The reset to white and OnFinishNowClicked runs on every tick, so a player who gains
        // enough gems sees the button switch back without reopening the popup.
        BuyButton.messageName = "OnFinishNowClicked";
        BuyButton.GetComponentInChildren<tk2dTextMesh>().color = Color.white;
        // With fewer gems than the price, the text turns red and a click opens the out-of-currency
        // popup instead of rushing.
        if (GameState.Player.GetResourceValue("e_resource_premiumgem") < researchGemCost)
        {
            BuyButton.GetComponentInChildren<tk2dTextMesh>().color = Color.red;
            BuyButton.messageName = "PopImpulseBuy";
        }

        BuyButton.GetComponentInChildren<tk2dTextMesh>().Commit();

        // Progress is the elapsed fraction of the total research time; with ResearchTime 600 and
        // 150 seconds left, the bar gets (600 - 150) / 600 = 0.75.
        this.TimerBar.GetComponent<TimerBar>().currentProgressRatio = (this.Researcher.ResearchTime - timeLeft) / this.Researcher.ResearchTime;
    }

    /// <summary>
    /// Switches to the finished layout: a done title, the continue button in place of the buy
    /// button, the completion marker in place of the timer and clock, and the stinger sound. The
    /// title only changes while a research name is set.
    /// </summary>
    public void ExpireTimer()
    {
        if (Researcher.ResearchName != null)
        {
            GameObject research = ServiceLocator.EntityTemplates.getEntityTemplateByName(Researcher.ResearchName);
            TitleText.GetComponent<tk2dTextMesh>().text = HB.LocWithParams("e_academy_research_done", "General", Hash.Create(
                "researchName", research.GetResearchFriendlyName()));
            TitleText.GetComponent<tk2dTextMesh>().Commit();
        }
        this.BuyButton.gameObject.SetActive(false);
        this.ContinueButton.SetActive(true);

        TimerBar.SetActive(false);
        this.ResearchTime.SetActive(false);
        this.ClockIcon.SetActive(false);
        this.ResearchComplete.SetActive(true);
        ServiceLocator.SoundManager.PlayClip("HB Research_Start_End_Complete Stinger v1");
    }

    /// <summary>
    /// Activates the popup and fills it for the named research template. The in-progress layout is
    /// applied before the completion check, so ExpireTimer can override it for research that is
    /// already done.
    /// </summary>
    public void SetUp(string ResearchEntityName)
    {
        gameObject.SetActive(true);
        ResearchManagementPopupObj.HideSpeechBubble();
        GameObject ResearchEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(ResearchEntityName);
        m_researchName = ResearchEntityName;
        ResearchComponent researchComp = ResearchEntity.GetComponent<ResearchComponent>();

        ResearchName.GetComponent<tk2dTextMesh>().text = ResearchEntity.GetResearchFriendlyName();
        ResearchName.GetComponent<tk2dTextMesh>().Commit();
        TitleText.GetComponent<tk2dTextMesh>().text = HB.LocWithParams("e_academy_finish_prompt", "General", Hash.Create(
            "researchName", ResearchEntity.GetResearchFriendlyName()));
        TitleText.GetComponent<tk2dTextMesh>().Commit();

        // Destroy is deferred to the end of the frame, so removing children while iterating the
        // transform leaves the loop intact.
        foreach (Transform child in ResearchIcon.transform) // Clear out the old picture before adding new one
        {
            GameObject.Destroy(child.gameObject);
        }

        // add the picture back as a child
        GameObject picture = ResearchManagementPopupObj.ResearchIcons.CreateObject(researchComp.Icon);
        ResearchIcon.AddChild(picture);
        picture.transform.localPosition = new Vector3(0.06f,1.85f,-1);

        // This may hide the popup again and hand off to an artifact or alchemy popup.
        UpdateRewards();

        this.TimerBar.SetActive(true);

        ResearchTime.SetActive(true);
        ClockIcon.SetActive(true);
        this.ResearchComplete.SetActive(false);

        this.BuyButton.gameObject.SetActive(true);
        this.ContinueButton.gameObject.SetActive(false);
        if (Researcher.HasCompletedResearch())
        {
            ExpireTimer();
        }
    }

    /// <summary>
    /// Fills up to three unlock lines for the stored research. For artifact research of subtype
    /// cache or knowledge, and for alchemy research, it first checks whether the researcher still
    /// has active research. If not, it hides the popup, opens the matching completion flow and sets
    /// closePopup so that no lines are filled. Otherwise it shows the template's descriptions when
    /// it has any, and falls back to formatted grants when it has none.
    /// </summary>
    private void UpdateRewards()
    {
        ResearchManagementPopupObj.HideSpeechBubble();
        GameObject ResearchEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(m_researchName);        
        ResearchComponent researchComp = ResearchEntity.GetComponent<ResearchComponent>();
        List<Grant> grantsList = researchComp.Grants;
        // All three slots start hidden, so lines from a previously shown research never linger.
        UnlockItemContainer.SetActive(false);
        UnlockItem2Container.SetActive(false);
        UnlockItem3Container.SetActive(false);
        //loop through grantslist to update item descriptions
        bool isArtifactOrAlchemy = false;
        bool closePopup = false;
        
        // for artifacts we need different messaging behavior.
        if (researchComp.Type == "artifact")
        {
            // show artifact specific messaging when it's a cache or knowledge artifact.
            if (researchComp.SubType == "cache" || researchComp.SubType == "knowledge")
            {
                isArtifactOrAlchemy = true;

                // With no active research left, the result goes to the artifact completion popup
                // instead of this one.
                if (!Researcher.hasActiveResearch())
                {
                    closePopup = true;
                    Hide(true);
                    this.ArtifactResearchCompletePopup.gameObject.SetActive(true);
                    this.ResearchManagementPopupObj.ArtifactCompletePopup.Setup(m_researchName, Researcher);
                    // ArtifactClose true skips restoring the speech bubble, and CollectResearch
                    // false skips the collect step at the end of OnCloseClicked.
                    this.OnCloseClicked(true, false);
                }
            }
        }

        // Alchemy can also have custom messaging that we need to display in the research completed sub popup.
        if(researchComp.Type == "alchemy")
        {
            isArtifactOrAlchemy = true;

            if (!Researcher.hasActiveResearch())
            {
                closePopup = true;
                Hide(true);
                ResearchManagementPopupObj.CompleteAlchemyResearch(m_researchName, Researcher);
                // Unlike the artifact case, CollectResearch keeps its default true here, so
                // completed research is still collected after the popup closes.
                this.OnCloseClicked(true);
            }
        }
                        
        if (researchComp.Descriptions != null && researchComp.Descriptions.Count > 0)
        {
            // We don't want to display these messages when it's artifacts or alchemy but there
            // is another artifact or alchemy research going on (this will return true).
            bool shouldDisplayMessages = !isArtifactOrAlchemy || (isArtifactOrAlchemy && Researcher.hasActiveResearch());
            
            if (!closePopup && shouldDisplayMessages) {                
                int DescriptionCount = 0;
                foreach (string description in researchComp.Descriptions)
                {
                    // Counts 0 to 2 fill the three slots. Count 3 falls to the default case and
                    // shows nothing, and the next description breaks, so at most three lines ever
                    // appear.
                    if (DescriptionCount > 3)
                    {
                        break;
                    }
                    else
                    {
                        switch (DescriptionCount)
                        {
                            case 0:
                                UnlockItemContainer.SetActive(true);
                                UnlockItemText.text = Language.Get(description, "Counters");
                                UnlockItemText.Commit();
                                break;
                            case 1:
                                UnlockItem2Container.SetActive(true);
                                UnlockItem2Text.text = Language.Get(description, "Counters");
                                UnlockItem2Text.Commit();
                                break;
                            case 2:
                                UnlockItem3Container.SetActive(true);
                                UnlockItem3Text.text = Language.Get(description, "Counters");
                                UnlockItem3Text.Commit();
                                break;
                            default:
                                break;
                        }
                        
                        ++DescriptionCount;
                    }
                }
            }
        }
        else if (!closePopup){
            int grantsCount = 0;
            foreach (Grant grant in grantsList)
            {
                if (grantsCount >= 3)
                {
                    break;
                }

                string grantDescription = string.Empty;
                
                if (grant.GrantType == "ResourceGrant")
                {
                    GameObject grantResource = ServiceLocator.EntityTemplates.getEntityTemplateByName(grant.EntityTemplateId);
                    string grantResourceDisplayName = grantResource.FormatResourceAmount((int)grant.Quantity);
                    grantDescription += grantResourceDisplayName;
                    
                    if(grantDescription != string.Empty){
                        grantsCount++;
                    }
                }
                else if (grant.GrantType == "CounterGrant" && !isArtifactOrAlchemy) // don't show artifact/alchemy counters since we won't know if the player accepted before they see the popup
                {
                    grantDescription = Language.Get(grant.EntityTemplateId, "Counters");
                                        
                    if(grantDescription != string.Empty){
                        grantsCount++;
                    }
                }
                
                if(grantDescription != string.Empty) {
                    // grantsCount is raised before this check, so the first visible grant has
                    // count 1 and uses the first slot; the else branch covers count 3.
                    if (grantsCount == 1)
                    {
                        UnlockItemContainer.SetActive(true);
                        UnlockItemText.text = grantDescription;
                        UnlockItemText.Commit();
                    }
                    else if (grantsCount == 2)
                    {
                        UnlockItem2Container.SetActive(true);
                        UnlockItem2Text.text = grantDescription;
                        UnlockItem2Text.Commit();
                    }
                    else
                    {
                        UnlockItem3Container.SetActive(true);
                        UnlockItem3Text.text = grantDescription;
                        UnlockItem3Text.Commit();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens the out-of-currency popup for the gem shortfall. It parses the price shown on the
    /// button and subtracts the player's gems: a price of 120 with 45 held asks for 75. The close
    /// messages are sent back to this object by name, so a purchase retries the rush and a
    /// dismissal only resets the HUD.
    /// </summary>
    public void PopImpulseBuy()
    {
        double difference = double.Parse(BuyButton.GetComponentInChildren<tk2dTextMesh>().text)- GameState.Player.GetResourceValue("e_resource_premiumgem");
        string ResourceRequired = "e_resource_premiumgem";

        GameObject ooresourcePopupResource = ServiceLocator.ResourceCache.Create("OutOfCurrencyPopup");
        ooresourcePopupResource.layer = GameConstants.DIALOG_3_LAYER;
        ooresourcePopupResource.SetLayerRecursively(GameConstants.DIALOG_3_LAYER);

        OutOfResourcePopupBehavior popup = ooresourcePopupResource.GetComponent<OutOfResourcePopupBehavior>();
        popup.GetComponent<tk2dCameraAnchor>().tk2dCamera = ServiceLocator.GameboardCamera;
        ServiceLocator.Popups.OpenPopup(popup);
        popup.OnCloseTarget = gameObject;
        popup.OnClosePurchaseSuccessfulMessageName = "OnSuccessfulOORPurchase";
        popup.OnClosePurchaseDidNothingMessageName = "OnDismissOORPopup";

        popup.SetTitleText(HB.Loc("e_out_of_premium_currency_title", "General"));
        popup.SetBodyText(HB.LocWithParams("e_out_of_premium_currency_body", "General", Hash.Create("num", difference.ToString())));
        popup.AmountRequired = Convert.ToInt32(difference);
        popup.ResourceRequired = ResourceRequired;
        ooresourcePopupResource.transform.position = new Vector3(ooresourcePopupResource.transform.position.x,
                                                                ooresourcePopupResource.transform.position.y,
                                                                -1500);

    }

    /// <summary>
    /// After a successful purchase, the rush is attempted again with the new gem balance.
    /// </summary>
    public void OnSuccessfulOORPurchase()
    {
        OnFinishNowClicked();
        ServiceLocator.HUD.HUDEnabled = false;
    }

    public void OnDismissOORPopup()
    {
        ServiceLocator.HUD.HUDEnabled = false;
    }

    /// <summary>
    /// Rushes the research through the player state and records two analytics counts: Rush or
    /// EarlyCollect, plus Collect. It then refreshes the researchers row. Summon research closes
    /// the popup directly; other types rerun UpdateRewards, which may hand off and close for
    /// artifact and alchemy research.
    /// </summary>
    public void OnFinishNowClicked()
    {  
        GameObject spotlight = GameObject.FindWithTag("Spotlight");
        if (spotlight != null)
        {
            spotlight.GetComponent<SpotlightMaskPopup>().Hide(true);
        }

        int researcherID = Researcher.ResearcherID;
        GameState.Player.RushResearch(researcherID);
        string researchName = Researcher.ResearchName;
        
        GameObject researchTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Researcher.ResearchName);

        // Double Counting so we know with analytics how many timer rushes there are
        if (!EarlyCollect)
            ServiceLocator.Stats.Count("Research.Rush",researchName);
        else
            ServiceLocator.Stats.Count("Research.EarlyCollect",researchName);

        ServiceLocator.Stats.Count("Research.Collect", researchName);

        UpdateTheResearchersRow();

        if (m_researchEntity.Type == "summon")
        {
            // kill the subpopup
            OnCloseClicked();
        }
        else
        {
            // update the rewards text and OnCloseClicked() will be called after the artifact collect
            UpdateRewards();
        }
    }
    
    public void UpdateTheResearchersRow(){
        ResearchManagementPopupObj.updateResearchersRow();
    }

    /// <summary>
    /// Standard close path: it restores the speech bubble and collects the research if it is
    /// finished.
    /// </summary>
    public void OnCloseClicked()
    {
        OnCloseClicked(false);
    }

    /// <summary>
    /// Hides the spotlight, fires the post-research trigger events with the research id, hides this
    /// popup and, for a normal close, restores the parent popup's speech bubble and tab.
    /// </summary>
    public void OnCloseClicked(bool ArtifactClose, bool CollectResearch = true)
    {        
        GameObject spotlight = GameObject.FindWithTag("Spotlight");
        if (spotlight != null)
        {
            spotlight.GetComponent<SpotlightMaskPopup>().Hide(true);
        }
        Dictionary<string, System.Object> parameter = new Dictionary<string, System.Object>();
        parameter.Add("research_id", m_researchName);

        GameObject TriggerEvents = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_triggerevents_post_research_complete");
        TriggerEventsComponent TriggerComp = TriggerEvents.GetComponent<TriggerEventsComponent>();
        TriggerComp.ProcessActions(parameter);

        if (m_researchName == "e_research_cmd_emberrate_1")
        {
            ResearchManagementPopupObj.TownElements.DisplaySanjit();
        }

        Hide(true);
        if (!ArtifactClose)
        {
            ResearchManagementPopupObj.ShowSpeechBubble();
            // These fix problems with the speech bubble turning off via a previous action when the player switches tabs
            if (ResearchManagementPopupObj.TabMenu.activeSelf)
            {
                // With no research, or finished research, the bubble shows the completion message;
                // otherwise it shows the in-progress message.
                if ((string.IsNullOrEmpty(Researcher.ResearchName)) || (Researcher.HasCompletedResearch()))
                {
                    ResearchManagementPopupObj.SpeechText.text = HB.Loc("e_research_complete_message", "General");
                }
                else
                {
                    ResearchManagementPopupObj.SpeechText.text = HB.Loc("e_research_during_message_2", "General");
                }
                ResearchManagementPopupObj.SpeechText.Commit();
                ResearchManagementPopupObj.SpeechBubbleButton.SetActive(false);
                ResearchManagementPopupObj.ResearchersRow.SetActive(false);
                ResearchManagementPopupObj.TabMenu.GetComponent<ResearchTabMenu>().OnCommandClicked();
            }
        }
        /*
         * This command goes last because it causes research to start, and we want to be sure that the popup has closed
         * before advanceResearch is called
         */
        if (CollectResearch == true && Researcher.ResearchName != string.Empty && Researcher.HasCompletedResearch())
        {
            ResearchManagementPopupObj.OnCollectResearcher(Researcher);
        }
    }

    void setupChicletAsButton()
    {
        // The button is added only once; repeated Show calls for summon research find the existing
        // component and leave it alone.
        if (ResearchChicletObj != null && ResearchChicletObj.GetComponent<tk2dButton>() == null)
        {
            tk2dButton button = ResearchChicletObj.AddComponent<tk2dButton>();
            button.targetObject = this.gameObject;
            button.messageName = "OnResearchChicletClicked";
            // Empty sprite names keep the chiclet's own sprite when the button is pressed.
            button.buttonDownSprite = string.Empty;
            button.buttonPressedSprite = string.Empty;
            button.buttonUpSprite = string.Empty;
        }
    }

    /// <summary>
    /// Uses the template id of the first CardGrant among the cached grants as the hero to show. It
    /// opens a read-only hero details popup on the HUD camera and Dialogs3 layer, but only when the
    /// template exists and no earlier popup from this chiclet is still open.
    /// </summary>
    public void OnResearchChicletClicked()
    {
        if (m_researchEntity != null)
        {
            // find reward
            string heroId = string.Empty;
            for (int i = 0; i < m_researchEntity.Grants.Count; i++)
            {
                Grant grant = m_researchEntity.Grants[i];
                if (grant != null && grant.GrantType == "CardGrant")
                {
                    heroId = grant.EntityTemplateId;
                    break;
                }
            }
            
            if (!string.IsNullOrEmpty(heroId))
            {
                GameObject reward = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroId);
                if (reward != null && !m_hdp)
                {
                    GameObject go = ServiceLocator.ResourceCache.Create("HeroDetailsPopup");
                    go.GetComponent<tk2dCameraAnchor>().tk2dCamera = ServiceLocator.HUDCamera;
                    
                    m_hdp = go.GetComponent<HeroDetailsPopup>();
                    m_hdp.ControllerScene = null;
                    
                    Slot slot = new Slot();
                    slot.EntityInstance = reward;
                    slot.Animation = reward.GetAnimation();
                    
                    m_hdp.actor = slot;
                    ServiceLocator.Popups.OpenPopup(m_hdp);
                    m_hdp.startAnimation();
                    m_hdp.SetRenderLayer("Dialogs3");
                    
                    // The HUD is re-enabled while the hero details popup is shown.
                    ServiceLocator.HUD.HUDEnabled = true;
                    m_hdp.SetReadOnly();
                }
            }
        }
    }
}
