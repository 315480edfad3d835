/*
 * Shows the list of quest regions and, for the selected region, its renown progress and a
 * duration-sorted list of AvailableQuestEntry rows. Open stores the requested region before Setup
 * runs. Setup builds the region list, falls back to the first region if none was given, and
 * selects it. Region clicks clear the old quest rows before selecting the new region, because
 * SetupRegion only adds rows. Potential quests are fetched from the quest manager once per region
 * and then reused from a cache while the popup lives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvailableQuestsPopup : PopupBehavior
{
	private const float REGION_ENTRY_HEIGHT = 95.0f;
	private const float QUEST_ENTRY_HEIGHT = 165.0f;
	
	public tk2dTextMesh TitleText;
	public tk2dUIScrollableArea RegionScrollArea;
	public tk2dUIScrollableArea QuestEntriesScrollArea;
	public tk2dTextMesh NextTierLabel;
	public tk2dTextMesh NextTierValue;
	public tk2dTextMesh RenownTitleLabel;
	public tk2dTextMesh RenownTitleText;
	public tk2dSprite RegionRenownIcon;
	public tk2dClippedSprite RegionRenownMeter;

	
	protected string 	currentRegion;
	/// <summary>
	/// Quest lists keyed by region name, stored as object and read back as
	/// List&lt;ProceduralQuestObject&gt;.
	/// </summary>
	protected Dictionary<string, object> 	PotentialQuestsByRegion = new Dictionary<string, object>();
	/// <summary>
	/// Regions and RegionEntries are filled together in SetupRegionList, so the same index names a
	/// region template and its row.
	/// </summary>
	protected List<GameObject> 	Regions = new List<GameObject>();
	protected List<QuestRegionEntry> 	RegionEntries = new List<QuestRegionEntry>();
	protected List<GameObject> 	QuestEntries = new List<GameObject>();
	
	public void Setup() {
		SetupRegionList();
		// Needs at least one region in Regions when no region was preset.
		if (currentRegion == null)
			currentRegion = Regions[0].GetEntityTemplateId();
		SelectRegion(currentRegion);
	}
	
	public void SelectRegion( string regionName ) {
		currentRegion = regionName;
		// Locked regions are skipped entirely. Every unlocked row is deselected, and only the
		// matching one is reselected and has its quests built.
		for ( int i=0; i < Regions.Count; i++ ) {
			if (Regions[i].GetComponent<QuestCollectionComponent>().HasUnlocked() == false) continue;
			RegionEntries[i].SetSelectedState( false );
			if ( Regions[i].GetEntityTemplateId() != regionName ) continue;
			RegionEntries[i].SetSelectedState( true );
			SetupRegion( regionName );
		}
	}
	
	public void OnRegionClicked( string regionName ) {
		ClearQuests();
		SelectRegion(regionName);
	}
	
	/// <summary>
	/// Closes this popup and opens the quest detail popup, passing this popup's name.
	/// </summary>
	public void OnQuestEntryClicked( ProceduralQuestObject questData ) {
        Close();
        QuestPopup.Open(questData, PopupName);
	}
	
	protected void SetupRegionList() {
		for ( int i=0; i < ServiceLocator.QuestManager.RegionList.Count; i++ ) {
			string regionName = ServiceLocator.QuestManager.RegionList[i];
			GameObject regionTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(regionName);
			if ( regionTemplate == null ) continue;
			// Rows stack downward by REGION_ENTRY_HEIGHT; for example, index 2 sits at y = -190.
			float yOffset = i * REGION_ENTRY_HEIGHT * -1f;
			GameObject entryGO = ServiceLocator.ResourceCache.Create("QuestRegionEntry");
			entryGO.transform.parent = RegionScrollArea.contentContainer.transform;
			entryGO.transform.localPosition = new Vector3(0, yOffset, 0);
			entryGO.SetLayerRecursively( LayerMask.NameToLayer("Dialogs2") );
			QuestRegionEntry entry = entryGO.GetComponent<QuestRegionEntry>();
			entry.Setup( regionTemplate, this );
			Regions.Add( regionTemplate );
			RegionEntries.Add(entry);
		}	
		recalcRegionArea(RegionEntries.Count);
	}
	
	protected List<ProceduralQuestObject> GetRegionQuestData( string regionName ) {
		// Returns the cached list when present, so later sorts reorder that same cached list in
		// place.
		if ( PotentialQuestsByRegion.ContainsKey( regionName ) ) {
			return PotentialQuestsByRegion[regionName] as List<ProceduralQuestObject>;
		}
		List<ProceduralQuestObject> questData = ServiceLocator.QuestManager.GetPotentialQuestsForRegion( regionName );
		PotentialQuestsByRegion[regionName] = questData;
		return questData;		
	}
	
	protected List<ProceduralQuestObject> GetSortedRegionQuestData( string regionName ) {
		List<ProceduralQuestObject> quests = GetRegionQuestData( regionName );
		// Sorts in place by ascending DurationMinutes. List.Sort is not stable, so quests of equal
		// duration can come out in any order.
		quests.Sort(CompareQuestObjects);
		
		return quests;
	}
	
	private static int CompareQuestObjects(ProceduralQuestObject x, ProceduralQuestObject y) {
		if (x.QuestComponent.DurationMinutes < y.QuestComponent.DurationMinutes)
			return -1;
		else if (x.QuestComponent.DurationMinutes > y.QuestComponent.DurationMinutes)
			return 1;
		else
			return 0;
	}
	
	
	protected void ClearQuests() {

		// Deactivating before Destroy hides the row right away, since Unity only destroys the
		// object at the end of the frame.
		while( QuestEntries.Count > 0 ) {
			GameObject go = QuestEntries[0];
			go.SetActive(false);
			QuestEntries.Remove( go );
			GameObject.Destroy(go);
		}
	}
	
	protected void SetupRegion( string regionName ) {
		double renownToNextLevel = ServiceLocator.QuestManager.GetRenownToNextLevel( regionName );
		int level = ServiceLocator.QuestManager.GetCurrentRenownLevel( regionName );
		RenownTitleLabel.text = HB.Loc( regionName + "_title_preface", "Passive Quests" );
		RenownTitleLabel.Commit();
		RenownTitleText.text = ServiceLocator.QuestManager.GetTitleForRegion(regionName);
		RenownTitleText.Commit();
		NextTierValue.text = renownToNextLevel.ToString("N0");
		NextTierValue.Commit();
		
		// Stays at a full bar when the next level needs no positive amount.
		double renownFillPercent = 1.0;
		double nextNeeded = ServiceLocator.QuestManager.GetRenownNeededForLevel( regionName, level + 1 );
		if ( nextNeeded > 0 ) {
			double currentNeeded = ServiceLocator.QuestManager.GetRenownNeededForLevel( regionName, level );
			// Fraction of the current level band already earned. For example, if the current level
			// needs 100, the next needs 300 and 50 are still to go: (300 - 50 - 100) / (300 - 100)
			// = 0.75.
			renownFillPercent = (nextNeeded - renownToNextLevel - currentNeeded) / (nextNeeded - currentNeeded);
		}
		RegionRenownMeter.ClipRect = new Rect(0, 0, (float)renownFillPercent, 1.0f);
		GameObject regionTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(regionName);
		RegionRenownIcon.SetSprite( regionTemplate.GetComponent<IconComponent>().Default );

		List<ProceduralQuestObject> quests = GetSortedRegionQuestData( regionName );
		for ( int i=0; i<quests.Count; i++) {
			// Quest rows stack downward by QUEST_ENTRY_HEIGHT in sorted order.
			float yOffset = i * QUEST_ENTRY_HEIGHT * -1f;
			GameObject entryGO = ServiceLocator.ResourceCache.Create("AvailableQuestEntry");
			entryGO.transform.parent = QuestEntriesScrollArea.contentContainer.transform;
            entryGO.transform.localPosition = new Vector3( 0, yOffset, 0 );
			entryGO.SetLayerRecursively( LayerMask.NameToLayer("Dialogs2") );
			AvailableQuestEntry entry = entryGO.GetComponent<AvailableQuestEntry>();
			entry.Setup( quests[i], this );
			//add to tk2d list.
			entryGO.GetComponent<tk2dUIItem>().ManuallySetParent(QuestEntriesScrollArea.GetComponent<tk2dUIItem>());
			QuestEntries.Add( entryGO );
		}
		recalcQuestArea(quests.Count);
	}
	
	
	protected void recalcRegionArea( int entryCount ) {
		// The length is measured to the top of the last row; for example, 5 rows give 4 * 95 =
		// 380.
		float contentLength = ((entryCount - 1) * REGION_ENTRY_HEIGHT);
		RegionScrollArea.ContentLength = contentLength;	
	}
	
	protected void recalcQuestArea( int entryCount ) {
		float contentLength = ((entryCount - 1) * QUEST_ENTRY_HEIGHT);
		QuestEntriesScrollArea.ContentLength = contentLength;		
	}
	
	public void OnInfoClicked() {
		RegionRenownRewardsPopup.Open( currentRegion );
	}
	
	/// <summary>
	/// Returns to the tavern popup.
	/// </summary>
	public void OnBackClicked() {
		Close();
		QuestTavernPopup.Open();
	}
	
	public void OnCloseClicked() {
		Close();
	}
	/// <summary>
	/// When closed in the town scene, the town elements are told the quest UI has closed before the
	/// base close runs.
	/// </summary>
	public override void Close()
	{
		var scene = ServiceLocator.SceneManager.getActiveScene();
		if(scene is TownScene)
		{
			(scene as TownScene).TownElements.GetComponent<TownElementsBehavior>().OnQuestClosed();
		}
		base.Close();
	}

	public static AvailableQuestsPopup Open( string regionName ) {
		GameObject go = ServiceLocator.ResourceCache.Create("AvailableQuestsPopup");
		AvailableQuestsPopup popup = go.GetComponent<AvailableQuestsPopup>();
		popup.currentRegion = regionName;
		popup.Setup();
		ServiceLocator.Popups.OpenPopup( popup );
		return popup;
	}
	
	public override string PopupName { get { return "AvailableQuestsPopup"; } }
}
