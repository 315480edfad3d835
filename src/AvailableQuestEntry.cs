/*
 * Fills one quest row inside a quest list popup. Setup stores the quest and parent popup, writes
 * the title, duration and rewards, and then shows either a live countdown (for a quest already
 * running) or the requirement slots. While a countdown is live, Update polls the quest manager
 * once a second to refresh the time text and fill meter, and switches the row to its claim button
 * once time runs out. Clicks on the row go back to the parent popup. Finishing closes that popup
 * before the quest manager completes the quest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvailableQuestEntry : MonoBehaviour
{
	public tk2dTextMesh QuestNameText;
	public tk2dTextMesh DurationLabelText;
	public tk2dTextMesh DurationText;
	public GameObject 	Background;
	public GameObject TavernBackground;
	public GameObject 	Divider;
	
	public GameObject 	ActiveBase;
	public GameObject 	TubeBase;
	public tk2dClippedSprite 	TimeMeterFill;
	public tk2dTextMesh 	TimeLeftText;
	public tk2dTextMesh 	FinishNowText;
	public GameObject 	FinishNowButton;
	public tk2dTextMesh FinishButtonText;

	public GameObject 	RequirementBase;
	public GameObject[] 	RequirementsRoots;
	public tk2dTextMesh[] 	RequirementsText;
	
	public tk2dSprite 	RegionRenownIcon;
	public GameObject 	RewardAnchor;
	public GameObject[] 	RewardsRoots;
	public tk2dTextMesh[] 	RewardsText;
	
	
	/// <summary>
	/// Set in Setup and read by every other method, so none of them work before Setup has run.
	/// </summary>
	protected ProceduralQuestObject 		QuestData;
	/// <summary>
	/// True only while the countdown is running; it gates all work in Update.
	/// </summary>
	protected bool 	IsUpdating;
	/// <summary>
	/// Starts below any Time.time value, so the first Update after the countdown starts refreshes
	/// at once instead of waiting a second.
	/// </summary>
	private float nextEventUpdateTime = -1; 
	protected PopupBehavior ParentPopup;
	
	public void Setup( ProceduralQuestObject questData, PopupBehavior parent ) {
        // Points the row's tk2dUIItem messages at this object, where the click handlers live.
        gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        gameObject.GetComponent<tk2dUIItem>().PressedScale = 1.03f;
        ParentPopup = parent;
        QuestData = questData;
		
		QuestNameText.text = HB.Loc( questData.LocPrefix + "_title", "Passive Quests" );
		QuestNameText.Commit();
		
		// DurationMinutes is converted to seconds before formatting, matching the seconds that
		// Update formats for the countdown.
		double durationSeconds = QuestData.QuestComponent.DurationMinutes * Util.SECONDS_PER_MINUTE;
		string durationString = durationSeconds.FormatTime();
		DurationText.text = durationString;
		DurationText.Commit();
		
		SetupRewards();
		
		// A running quest shows its progress; any other quest shows what it needs to start.
		if ( ServiceLocator.QuestManager.PlayerHasActiveQuest(QuestData.QuestName) ) {
			SetupActiveState();
		}
		else { //The player is not currently running this quest, display requirements instead.
			SetupRequirements();
		}
	}
	
	/// <summary>
	/// Rearranges the row for the tavern layout: it hides the duration and divider, swaps the
	/// background, and moves the tube, finish button, title and rewards to fixed local positions.
	/// It touches only layout, not quest data.
	/// </summary>
	public void SetupTavernVisual() {
		DurationText.gameObject.SetActive(false);
		DurationLabelText.gameObject.SetActive(false);
		Background.gameObject.SetActive(false);
		TavernBackground.gameObject.SetActive(true);
		TubeBase.transform.localPosition = new Vector3(0, 0, 0);
		FinishNowButton.transform.localPosition = new Vector3(0, 0, 0);
		QuestNameText.gameObject.transform.localPosition = new Vector3(13, 40, -1);
		RewardAnchor.transform.localPosition = new Vector3(-160, -345, -1);
		Divider.SetActive(false);		
	}
	
	/// <summary>
	/// Only the two known parent popup types receive the click; with any other parent the click
	/// does nothing.
	/// </summary>
	public void OnBackgroundClicked() {
		if (ParentPopup is AvailableQuestsPopup) {
			(ParentPopup as AvailableQuestsPopup).OnQuestEntryClicked( QuestData );
		}
		if (ParentPopup is QuestTavernPopup) {
			(ParentPopup as QuestTavernPopup).OnQuestEntryClicked( QuestData );
		}
	}
	
	public void OnFinishQuestClicked() {
		//Complete quest immediately
		FinishEarly();
	}
	
	protected void PromptFinishEarlyOK() {
		OKPopupBehavior.Open("Finish Quest", "Finish this quest early?",this.gameObject, "FinishEarly", true);				
	}
	
	public void FinishEarly() {
		// The parent popup is closed first, then the quest manager completes the quest held in
		// QuestData.
		ParentPopup.Close();
		ServiceLocator.QuestManager.FinishActiveQuest(QuestData);
	}
	
	protected void SetupActiveState() {
		ActiveBase.SetActive(true);
		RequirementBase.SetActive(false);
		// Remaining time is treated as milliseconds here and in UpdateFillBar. A negative value
		// means the quest is already done, so the row goes straight to its claim state and never
		// starts polling.
		double timeLeft = ServiceLocator.QuestManager.GetTimeRemainingForQuest(QuestData.QuestName);
		if (timeLeft < 0) {
			SetupClaimState();
		}
		else {
			IsUpdating = true;
		}		
	}
	
	/// <summary>
	/// Hides the progress tube and shows the finish button; ActiveBase stays visible.
	/// </summary>
	protected void SetupClaimState() {
		TubeBase.SetActive(false);
		FinishNowButton.SetActive(true);
	}
	
	public void Update() {
		if (!IsUpdating) return;
		
		// Throttled to one refresh per second of Time.time.
		if( Time.time > nextEventUpdateTime) {
            nextEventUpdateTime = Time.time + 1f;//Update every second.
			// Converted to seconds for display; for example, 90500 ms remaining becomes 90.5
			// seconds.
			double timeLeft = ServiceLocator.QuestManager.GetTimeRemainingForQuest(QuestData.QuestName) / Util.MILLISECONDS_PER_SECOND;
			string timeLeftString = timeLeft.FormatTime();
			TimeLeftText.text = timeLeftString;
			TimeLeftText.Commit();
			UpdateFillBar();
			// Once time has run out, the row switches to the claim button and polling stops for
			// good.
			if (timeLeft < 0) {
				SetupClaimState();
				IsUpdating = false;
			}
		}
	}
	
	
	/// <summary>
	/// The fill is the elapsed fraction of the full duration in milliseconds. For example, a total
	/// of 1,800,000 ms with 450,000 ms left gives 1 - 0.25 = 0.75. Math.Min caps it at 1 once the
	/// remainder goes negative.
	/// </summary>
	protected void UpdateFillBar() {
		double timeRemaining = ServiceLocator.QuestManager.GetTimeRemainingForQuest(QuestData.QuestName);
        double totalTime = QuestData.QuestComponent.DurationMinutes * Util.SECONDS_PER_MINUTE * Util.MILLISECONDS_PER_SECOND;
        float fillAmt = Math.Min(1 - (float)timeRemaining / (float)totalTime, 1.0f);
		TimeMeterFill.ClipRect = new Rect(0, 0, fillAmt, 1.0f);
		TimeMeterFill.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Fills up to three requirement slots. Slots 0 and 1 take resource requirements (fewer if the
	/// quest lists fewer), and the slots after them, up to index 2, take required cards. For
	/// example, one resource requirement puts cards into slots 1 and 2, while two leave room for
	/// only one card.
	/// </summary>
	protected void SetupRequirements() {
		int reqIndex = 0;
		List<object> requiredResources = QuestData.RequiredResourcesProceduralData;
		for ( int i = 0; i < 2; i++) {
			if ( i >= requiredResources.Count ) break;
			Dictionary<string, object> requirement = QuestData.RequiredResourcesProceduralData[i] as Dictionary<string, object>;
			RequirementsText[i].text = requirement["Value"].ToString();
			// The amount turns red when the player's current resource value is below the required
			// value, and white otherwise.
			if (GameState.Player.GetResourceValue(requirement["CounterName"].ToString()) >= Convert.ToDouble(requirement["Value"])) {
				RequirementsText[i].color = Color.white;
			} else {
				RequirementsText[i].color = new Color(.8f, 0, 0);
			}
			RequirementsText[i].Commit();

			GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(requirement["CounterName"].ToString());
			string iconName = entityTemplate.GetComponent<IconComponent>().Default;
			// Prefers the small icon when the template defines one, falling back to the default
			// icon.
			if (!string.IsNullOrEmpty(entityTemplate.GetComponent<IconComponent>().Small)) {
				iconName = entityTemplate.GetComponent<IconComponent>().Small;
			}
			// A for-loop variable is shared by all closures, so a per-iteration copy keeps each
			// asynchronous icon callback on its own slot.
			int rootIndex = i;
			ServiceLocator.ResourceCache.FetchIconComponentAsset(iconName, RequirementsRoots[i], (prefab)=>{
				prefab.transform.parent = RequirementsRoots[rootIndex].transform;
				prefab.SetLayerRecursively(RequirementsRoots[rootIndex].layer);
				prefab.transform.localPosition = new Vector3(0, 0, -1);
				prefab.transform.localScale = new Vector3(0.68f, 0.68f, 1f);
				prefab.GetComponent<tk2dSprite>().MakePixelPerfect();
			});
			RequirementsRoots[i].SetActive(true);
			reqIndex++;
		}

		List<object> requiredCards = QuestData.RequiredCardProceduralData;
		for ( int i=0; i < requiredCards.Count; i++ ) {
			// Only slots 0 to 2 are used; any further cards are dropped.
			if (reqIndex >= 3) break;

            var selectorGO = ServiceLocator.ResourceCache.Create("QuestCharacterSelector");
            selectorGO.transform.parent = RequirementsRoots[reqIndex].transform;
            selectorGO.transform.localPosition = new Vector3(0, 0, -5);
            selectorGO.SetLayerRecursively(RequirementsRoots[reqIndex].layer);
            
            var selector = selectorGO.GetComponent<QuestCharacterSelector>();
			selector.Setup(null, i, requiredCards[i] as Dictionary<string, object>, false);
            
            // A card slot shows a character selector instead of an amount, so its text is hidden.
            RequirementsText[reqIndex].gameObject.SetActive(false);
            RequirementsRoots[reqIndex].SetActive(true);
            reqIndex++;
        }
	}
	
	/// <summary>
	/// Slot 0 always shows the quest collection's icon with DurationMinutes as its amount. Base
	/// rewards fill slots from 1 onward and stop when RewardsRoots runs out, so any extra rewards
	/// are not shown.
	/// </summary>
	protected void SetupRewards() {
		GameObject perRenownResourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(QuestData.QuestComponent.Collection);
		RegionRenownIcon.SetSprite( perRenownResourceTemplate.GetComponent<IconComponent>().Default );
		RewardsText[0].text = QuestData.QuestComponent.DurationMinutes.ToString();
		RewardsText[0].Commit();
		
		List<object> rewards = QuestData.BaseReward;
		int rewardIndex = 1; //Start at 1 because the first reward tex is the Region Icon.
		GameLog.warn("baseRewards count: " + rewards.Count);
		foreach( object reward in rewards ) {
			if ( rewardIndex >= RewardsRoots.Length ) break;
			Dictionary<string, object> rewardDict = reward as Dictionary<string, object>;
            RewardsRoots[rewardIndex].SetActive(true);
			RewardsText[rewardIndex].text = rewardDict["Quantity"].ToString();
			RewardsText[rewardIndex].Commit();
			
			GameObject rewardObject = ServiceLocator.EntityTemplates.getEntityTemplateByName(rewardDict["EntityTemplateId"].ToString());
			GameLog.warn("EntityTemplateId: " + rewardDict["EntityTemplateId"].ToString());
            GameLog.warn("RewardObject: " + rewardObject.ToString());
          
			string iconName = rewardObject.GetComponent<IconComponent>().Default;
			if (!string.IsNullOrEmpty(rewardObject.GetComponent<IconComponent>().Small)) {
				iconName = rewardObject.GetComponent<IconComponent>().Small;
			}
			GameLog.warn("IconName: " + iconName);

			
			// A blank or whitespace-only icon name skips the icon fetch, leaving the slot with
			// only its quantity text.
			if ( iconName.Trim() != string.Empty ) {

			// Copied for the same closure reason as in SetupRequirements.
			int rootIndex = rewardIndex;
			ServiceLocator.ResourceCache.FetchIconComponentAsset(iconName, RewardsRoots[rewardIndex], (prefab)=>{
					prefab.transform.parent = RewardsRoots[rootIndex].transform;
					prefab.SetLayerRecursively(RewardsRoots[rootIndex].layer);
					prefab.transform.localPosition = new Vector3(0, 3, -2);
				});
            }
			rewardIndex++;
		}
	}
}
