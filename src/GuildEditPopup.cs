/*
 * Hosts the guild popup, which has a search tab and a create/edit tab, each a child container with
 * its own component. Open builds the popup from the prefab and links both tab components back to
 * it. It then either switches to edit mode for the player's current guild or opens on the search
 * tab, and registers the popup with the popup service. Start localizes every label and logs an
 * open stat. Closing logs a cancel and calls Close, and CleanUp sends ExitMessage to ExitTarget
 * before destroying the object.
 */
using UnityEngine;
using System;
using System.Linq;

public class GuildEditPopup : PopupBehavior {
	public GameObject TabContainer;
	public GameObject EditContainer;
	public GameObject SearchContainer;
	public GameObject Tab1;
	public GameObject Tab2;
	public GameObject TitleText;
	public GameObject ExitTarget;
	public string ExitMessage;

    public tk2dTextMesh YourGuildBannerText;
    public tk2dTextMesh EditBannerText;
    public tk2dTextMesh EditLabelText;
    public tk2dTextMesh DescriptionPromptText;
    public tk2dTextMesh DescriptionOkToChangeText;
    public tk2dTextMesh CarterLabelText;
    public tk2dTextMesh MOTDDescriptionText;
    public tk2dTextMesh MOTDLabelText;
    public tk2dTextMesh MOTDGuildNamePromptText;
    public tk2dTextMesh GuildNameChooseWiselyText;
    public tk2dTextMesh GuildNameLabelText;
    public tk2dTextMesh TypeGuildNameText;
    public tk2dTextMesh SetPolicyLabelText;
    public tk2dTextMesh PolicyApprovalLabelText;
    public tk2dTextMesh PolicyOpenLabelText;
    public tk2dTextMesh ChooseBannerText;
    public tk2dTextMesh NoGuildsFoundText;
    public tk2dTextMesh DetailsLoadingText;
    public tk2dTextMesh JoinRecommendedText;
    public tk2dTextMesh SearchNotFoundText;
    public tk2dTextMesh SearchPromptText;
    public tk2dTextMesh SearchTitleText;
    public tk2dTextMesh SearchButtonLabelText;
    public tk2dTextMesh JoinGuildTabText;
    public tk2dTextMesh CreateGuildTabText;

	public GuildEditPopup() {
	}

	/// <summary>
	/// Each label gets its localized string followed by Commit, which makes the text mesh show the
	/// new text. Show and activation come only after all labels are set.
	/// </summary>
	public void Start () {
        YourGuildBannerText.text = HB.Loc("guildpopup_edit_yourguildbanner");
        YourGuildBannerText.Commit();
        EditBannerText.text = HB.Loc("guildpopup_edit_editbanner");
        EditBannerText.Commit();
        EditLabelText.text = HB.Loc("guildpopup_edit_editlabel");
        EditLabelText.Commit();
        DescriptionPromptText.text = HB.Loc("guildpopup_edit_descriptionprompt");
        DescriptionPromptText.Commit();
        DescriptionOkToChangeText.text = HB.Loc("guildpopup_edit_descriptionoktochange");
        DescriptionOkToChangeText.Commit();
        CarterLabelText.text = HB.Loc("guildpopup_edit_charterlabel");
        CarterLabelText.Commit();
        MOTDDescriptionText.text = HB.Loc("guildpopup_edit_motddescription");
        MOTDDescriptionText.Commit();
        MOTDLabelText.text = HB.Loc("guildpopup_edit_motdlabel");
        MOTDLabelText.Commit();
        MOTDGuildNamePromptText.text = HB.Loc("guildpopup_edit_motdguildnameprompt");
        MOTDGuildNamePromptText.Commit();
        GuildNameChooseWiselyText.text = HB.Loc("guildpopup_edit_guildnamechoosewisely");
        GuildNameChooseWiselyText.Commit();
        GuildNameLabelText.text = HB.Loc("guildpopup_edit_guildnamelabel");
        GuildNameLabelText.Commit();
        TypeGuildNameText.text = HB.Loc("guildpopup_edit_typeguildname");
        TypeGuildNameText.Commit();
        SetPolicyLabelText.text = HB.Loc("guildpopup_edit_setpolicylabel");
        SetPolicyLabelText.Commit();
        PolicyApprovalLabelText.text = HB.Loc("guildpopup_edit_policyapprovallabel");
        PolicyApprovalLabelText.Commit();
        PolicyOpenLabelText.text = HB.Loc("guildpopup_edit_policyopenlabel");
        PolicyOpenLabelText.Commit();
        ChooseBannerText.text = HB.Loc("guildpopup_edit_choosebanner");
        ChooseBannerText.Commit();
        NoGuildsFoundText.text = HB.Loc("guildpopup_edit_noguildsfound");
        NoGuildsFoundText.Commit();
        DetailsLoadingText.text = HB.Loc("guildpopup_edit_detailsloading");
        DetailsLoadingText.Commit();
        JoinRecommendedText.text = HB.Loc("guildpopup_edit_joinrecommended");
        JoinRecommendedText.Commit();
        SearchNotFoundText.text = HB.Loc("guildpopup_edit_searchnotfound");
        SearchNotFoundText.Commit();
        SearchPromptText.text = HB.Loc("guildpopup_edit_searchprompt");
        SearchPromptText.Commit();
        SearchTitleText.text = HB.Loc("guildpopup_edit_searchtitle");
        SearchTitleText.Commit();
        SearchButtonLabelText.text = HB.Loc("guildpopup_edit_searchbuttonlabel");
        SearchButtonLabelText.Commit();
        JoinGuildTabText.text = HB.Loc("guildpopup_edit_joinguildtab");
        JoinGuildTabText.Commit();
        CreateGuildTabText.text = HB.Loc("guildpopup_edit_createguildtab");
        CreateGuildTabText.Commit();

        ServiceLocator.Stats.Count("Guild.Edit.Open");

		Show();
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Escape closes the popup exactly as the close button does.
	/// </summary>
	public override void HandleEscapeIntent() {
		OnCloseClicked();
	}

	public void OnCloseClicked() {
		ClosePopup(true);
	}

	public void ClosePopup(bool openSearch) {
		StatsLogCancel();
		Close();
	}
	
	/// <summary>
	/// Logs the error as a warning and shows it to the player in an alert titled Error.
	/// </summary>
	public void HandleError(string error) {
		GameLog.warn("GuildEdit Error: " + error);
		MainGame.Alert("Error", error);
	}

	/// <summary>
	/// With isEditMode true, the popup edits GameState.Player.Guild, so the player must have a
	/// guild; with false, it opens on the search tab. Tab setup happens before OpenPopup registers
	/// the popup.
	/// </summary>
	public static GuildEditPopup Open(bool isEditMode) {
		GameObject popup = ServiceLocator.ResourceCache.Create("GuildEditPopup");
		GuildEditPopup p = popup.GetComponent<GuildEditPopup>();
		// The prefab links both tabs to the popup.
		p.SearchContainer.GetComponent<GuildSearchPopup>().GEP = p;
		// GuildCreationPopup receives the popup's GameObject, not this component.
		p.EditContainer.GetComponent<GuildCreationPopup>().ParentPopup = popup;

		if (isEditMode) {
			p.SetupEditMode();
		} else {
			p.OnSearchTabClicked();
		}
		ServiceLocator.Popups.OpenPopup(p);
		return p;
	}

	/// <summary>
	/// Hides the tabs and shows a title made of the localized edit label, a space and the guild's
	/// name, with only the edit container active.
	/// </summary>
	public void SetupEditMode() {
		TabContainer.SetActive(false);
		TitleText.SetActive(true);
		Guild guild = GameState.Player.Guild;
		TitleText.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_edit_editguildtitlelabel") + " " + guild.GuildName;
		TitleText.GetComponent<tk2dTextMesh>().Commit();

		SearchContainer.SetActive(false);
		EditContainer.SetActive(true);
		EditContainer.GetComponent<GuildCreationPopup>().OnEditShow();
	}

	/// <summary>
	/// Tab2 is the create tab. The selected tab's button is disabled so that only the other tab
	/// responds, and the edit container is shown and refreshed through OnShow.
	/// </summary>
	public void OnCreateTabClicked() {
		Tab1.GetComponent<tk2dSprite>().SetSprite("tab_deselected");
		Tab2.GetComponent<tk2dSprite>().SetSprite("tab_selected");
		Tab2.GetComponent<tk2dButton>().enabled = false;
		Tab1.GetComponent<tk2dButton>().enabled = true;

		EditContainer.SetActive(true);
		SearchContainer.SetActive(false);
		EditContainer.GetComponent<GuildCreationPopup>().OnShow();

	}

	/// <summary>
	/// Tab1 is the search tab; this mirrors OnCreateTabClicked with the containers and tab states
	/// swapped.
	/// </summary>
	public void OnSearchTabClicked() {
		Tab1.GetComponent<tk2dSprite>().SetSprite("tab_selected");
		Tab2.GetComponent<tk2dSprite>().SetSprite("tab_deselected");
		Tab2.GetComponent<tk2dButton>().enabled = true;
		Tab1.GetComponent<tk2dButton>().enabled = false;

		EditContainer.SetActive(false);
		SearchContainer.SetActive(true);
		SearchContainer.GetComponent<GuildSearchPopup>().OnShow();
	}

	public override string PopupName {
		get {
			return "GuildEditPopup";
		}
	}

	public override void CleanUp()
	{
		// The popup may already be destroyed by the time this callback runs.
		if (this == null) {
			return;
		}

		// ExitMessage is sent only when both it and ExitTarget are set; the GameObject is
		// destroyed either way.
		if(!string.IsNullOrEmpty(ExitMessage) && ExitTarget != null)
			ExitTarget.SendMessage(ExitMessage);
		Destroy(gameObject);
	}
}
