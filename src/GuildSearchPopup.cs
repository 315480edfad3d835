/*
 * Runs the find-a-guild popup. It searches for a guild by name and lists recommended guilds.
 * OnShow requests recommendations; when they arrive, the banner bundle is loaded and
 * SetupRecoGuilds builds one GuildInfoEntry per guild that is not deleted, stacked downward in the
 * scroll area. A name search queues a GuildSearchTransaction. A hit closes the edit popup and
 * opens the guild's management popup; a miss shows the error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuildSearchPopup : MonoBehaviour {

	public GuildEditPopup GEP;
	public GameObject HeaderImage;
	public GameObject SearchTitleText;
	public GameObject ErrorText;
	public GameObject SearchTextGO;
	public GameObject EmptyTextGO;
	public GameObject GuildNameSearchInputGO;
	public tk2dUIScrollableArea RecommendedGuildSrollArea;
	public GameObject ScrollContentContainer;
	public List<GuildDigest> RecoGuilds;
	public tk2dTextMesh InputPromptText;
	public tk2dTextMesh TitleDescriptionText;
	public tk2dTextMesh EnterGuildNamePrompt;
	public tk2dTextMesh TitleText;
	public tk2dTextMesh FindGuildButtonText;
	private string BANNER_BUNDLE = "Guilds-Banners";
	/// <summary>
	/// Vertical spacing of each entry in the list. It also sets the scroll content length.
	/// </summary>
	private float ENTRY_HEIGHT = 90;
	
	// Use this for initialization
	public void Start () {
		if(InputPromptText != null) {
			InputPromptText.text = HB.Loc("guildpopup_search_inputprompt");
			InputPromptText.Commit();
		}
		if(TitleDescriptionText != null) {
			TitleDescriptionText.text = HB.Loc("guildpopup_search_titledescription");
			TitleDescriptionText.Commit();
		}
		if(EnterGuildNamePrompt != null) {
			EnterGuildNamePrompt.text = HB.Loc("guildpopup_search_enterguildnameprompt");
			EnterGuildNamePrompt.Commit();
		}
		if(TitleText != null) {
			TitleText.text = HB.Loc("guildpopup_search_title");
			TitleText.Commit();
		}
		if(FindGuildButtonText != null) {
			FindGuildButtonText.text = HB.Loc("guildpopup_search_findguildbutton");
			FindGuildButtonText.Commit();
		}
	}
	
	public void OnShow () {
		ServiceLocator.Stats.Count("Guild.Search.Open");
		GetRecommendedGuilds();
	}
	
	public void HandleError(string error) {
		GameLog.warn("GuildSearch Error: " + error);
		MainGame.Alert("Error" ,error);
	}

	public void OnSearchClicked () {
		tk2dUITextInput searchInput = GuildNameSearchInputGO.GetComponent<tk2dUITextInput>();
		string name = searchInput.Text;
		// The trimmed name must have at least four characters: "  abc " trims to "abc", fails the
		// check, and shows an error without sending a request.
		name = name.Trim();
		
		if (name.Length < 4) {
			HandleError(HB.Loc("guildpopup_search_notenoughcharacters"));
			return;
		}
		
		WaitingScreen.OpenScreen(HB.Loc("server_searching_body"));
		new GuildSearchTransaction(name) { 
			SuccessCallback = OnGuildSearchReturned
		}.queue();
	}
	
	public void OnGuildSearchReturned(BaseTransaction transaction) {
		// The result is handled only after the waiting screen has closed, so the next popup or the
		// error text appears once the screen is gone.
		WaitingScreen.CloseScreen(delegate() {
			GuildSearchTransaction gst = transaction as GuildSearchTransaction;
			if (gst.GuildFound) {
				ServiceLocator.Stats.Count("Guild.Search.Found");
				// A found guild closes the edit popup first, then opens the management popup for
				// the loaded guild.
				GEP.OnCloseClicked();
				GuildManagementPopup.Open(gst.GuildLoaded);
			}
			else {
				ServiceLocator.Stats.Count("Guild.Search.NotFound");
				ErrorText.SetActive(true);
			}
		});
	}
	
	public void GetRecommendedGuilds() {
		// The searching text stays on until SetupRecoGuilds runs, once both the recommendations
		// and the banner bundle have loaded.
		SearchTextGO.SetActive(true);
		ServiceLocator.Guilds.GetGuildRecommendations(new GuildRecommendationsLoadedHandler(OnRecGuildsLoaded));
	}
			
	public void OnRecGuildsLoaded(List<GuildDigest> digest) {
		RecoGuilds = digest;
				
		new CompositeBundle() { bundleName = BANNER_BUNDLE }.Load(new BundleLoaded(SetupRecoGuilds));
	}
	
	public void SetupRecoGuilds(CompositeBundle BannerBundle) {
		SearchTextGO.SetActive(false);
		// The entries of an earlier show go first (Destroy takes effect at the end of the frame).
		foreach(Transform oldEntry in ScrollContentContainer.transform) {
			Destroy(oldEntry.gameObject);
		}
		int count = 0;
		// Deleted digests are skipped without advancing count, so the list has no gaps. The third
		// guild kept sits at y = -2 × 90 = -180.
		foreach(GuildDigest g in RecoGuilds) {
			if(g.Deleted) {
				continue;
			}

			GameObject GuildEntry = ServiceLocator.ResourceCache.Create("GuildInfoEntry");
			GuildEntry.GetComponent<GuildInfoEntry>().Setup(g, BannerBundle);
			GuildEntry.GetComponent<GuildInfoEntry>().GSP = this;
			GuildEntry.transform.parent = this.ScrollContentContainer.transform;
			float entryY = (((-1) * (float)count) * ENTRY_HEIGHT);
			GuildEntry.transform.localPosition = new Vector3(0, entryY, -5);
			count++;
		}
		// The empty text shows only when every recommendation was deleted or none came back.
		if(count == 0) {
			this.EmptyTextGO.SetActive(true);
		}
		else {
			this.EmptyTextGO.SetActive(false);
		}
		recalcScrollArea(count);
	}

	/// <summary>
	/// Content length is count times the entry height: five entries make 450, so the scroll range
	/// matches the stacked entries.
	/// </summary>
	private void recalcScrollArea(int entryCount) {
		float contentLength = entryCount * ENTRY_HEIGHT;
		this.RecommendedGuildSrollArea.ContentLength = contentLength;
	}
}
