/*
 * Builds and refreshes a guild raid tab with two scrolling lists, one of raids that can be started
 * or need attention and one of raids still running, plus raid key counts and a raid energy bar.
 * Create spawns the tab from a cached prefab and links it to its owner popup, and Start then runs
 * Setup, which places the header banner, fills the key counts, builds both lists and may open a
 * complete or failed popup queued in cross-scene state. Update runs the first-time guide once,
 * then every half second refreshes the running timers and the energy bar. When a running raid
 * ends, its available row is refreshed and the active list is rebuilt. The info panel's background
 * is loaded from an asset bundle the first time the panel opens.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class GuildRaidInterior : MonoBehaviour
{
	/// <summary>
	/// Row spacing in scroll content: available row i sits at y = -130 * i, so row 3 is at -390,
	/// and active rows use 80 the same way.
	/// </summary>
	private const float AVAILABLE_RAID_HEIGHT = 130.0f;
	private const float ACTIVE_RAID_HEIGHT = 80.0f;

	/// <summary>
	/// Set by Create; NonSerialized keeps Unity from serializing this public field.
	/// </summary>
	[System.NonSerialized]
	public GuildManagementPopup Owner;

	public GameObject RaidInfoPopup;
	public GameObject RaidInfoBG;

	public Guild LinkedGuild = null;

	public GameObject RaidsAvailableAnchor;
	public GameObject RaidsActiveAnchor;

	public tk2dUIScrollableArea AvailableScrollPanel;
	public tk2dUIScrollableArea ActiveScrollPanel;

	public List<tk2dTextMesh> DragonCoins;

	public tk2dClippedSprite EnergyBar;
	public tk2dTextMesh EnergyAmount;
	public tk2dTextMesh EnergyMoreIn;

	/// <summary>
	/// Time.time of the last timer refresh; starting at 0, the first refresh happens once Time.time
	/// passes 0.5.
	/// </summary>
	protected float lastUpdate;

	/// <summary>
	/// Lets Update call doInitialSetup on its first frame only.
	/// </summary>
	public bool hasBeenSetupOnce = false;

	/// <summary>
	/// LinkedGuild is copied from the owner here so that Start can hand it to Setup.
	/// </summary>
	public static GuildRaidInterior Create( GuildManagementPopup owner )
	{
		GameObject go = ServiceLocator.ResourceCache.Create( "GuildRaidInterior" );
		go.transform.localPosition = Vector3.zero;

		GuildRaidInterior raidTab = go.GetComponent<GuildRaidInterior>();
		raidTab.Owner = owner;
		raidTab.LinkedGuild = owner.GuildToShow;

		return raidTab;
	}

	/// <summary>
	/// The flag is set before the guide opens, so once it is stored, later calls skip the
	/// auto-open.
	/// </summary>
	public void doInitialSetup()
	{
		if ( !GameState.Player.HasSeenFlag("guild_raids_guide_autopop") )
		{
			GameState.Player.setFlag( "guild_raids_guide_autopop", 1 );
			OnInfoClicked();
		}
	}

	// Use this for initialization
	void Start ()
	{
		Setup( LinkedGuild );
	}

	public void Setup( Guild guild )
	{
		// add banner
		GameObject raidBannerHeader = Owner.EventGeneralBundle.CreateObject( "banner_raids_header", false );
		// Parenting under the active anchor and copying this object's layer keeps the banner drawn
		// by the same camera as the tab.
		raidBannerHeader.transform.parent = RaidsActiveAnchor.transform;
		raidBannerHeader.transform.localPosition = 220.0f * Vector3.up;
		raidBannerHeader.layer = gameObject.layer;

		// get dragoncoin amts
		for ( int i = 0; i < DragonCoins.Count; i++ )
		{
			// Coin i shows resource e_resource_raid_key_{i+1}, so DragonCoins[0] shows key 1.
			tk2dTextMesh text = DragonCoins[i];
			double value = GameState.Player.Guild.GetResourceValue( "e_resource_raid_key_" + ( i + 1 ) );
			text.text = value.ToString( "N0" );
			DragonCoins[i].Commit();
		}

		// spawn raid entries
		showAvailableRaids();

		showActiveRaids();

		//popup popup view
		string data = GameState.CrossSceneState.PopupToOpen;
		// Expected form is popupName:popupType:raidId; it is acted on only when there are at least
		// three parts and the first matches the owner's PopupName, and only then is it cleared.
		// For example "guilds:RaidFailedPopup:r1" opens RaidFailedPopup for r1, while an unknown
		// type is still cleared without opening anything.
		if ( !string.IsNullOrEmpty( data ) )
		{
			if ( data.Contains( ":" ) )
			{
				string[] result = data.Split( ':' );

				if ( result.Length > 2 )
				{
					if ( Owner.PopupName == result[ 0 ] )
					{
						string raid_id = result[ 2 ];
						switch( result[ 1 ] )
						{
							case "RaidCompletePopup":
								RaidCompletePopup.Open( raid_id );
								break;
							case "RaidFailedPopup":
								RaidFailedPopup.Open( raid_id );
								break;
						}
						GameState.CrossSceneState.PopupToOpen = string.Empty;
					}
				}
			}
		}
	}

	protected void showAvailableRaids()
	{
		AvailableScrollPanel.contentContainer.GetAllChildren().ForEach( delegate( GameObject go ) { Destroy( go ); } );

		List<string> consumeIds = new List<string>();

		// Rebuilds from every template tagged raid; a raid is listed if it has no Visible
		// requirement or passes it, or, failing that, if the guild has an entry for it that needs
		// attention.
		List<GameObject> raids = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag( "raid" );
		List<RaidComponent> availableRaids = new List<RaidComponent>();
		foreach ( GameObject raid in raids )
		{
			bool available = false;
			RaidComponent rc = raid.GetComponent<RaidComponent>();

			// check 'visible' before anything
			if ( !rc.Requirements.HasRequirements( "Visible" )
			|| rc.Requirements.Check( "Visible" ).Success )
			{
				available = true;
			}
			// check active status of raid
			else
			{
				string raidId = raid.name;
				RaidEntry raidEntry = GameState.Player.Guild.Raids.GetOrDefault( raidId, null );
				if ( raidEntry != null )
				{
					RaidRewardEntry rewardEntry = GameState.Player.Guild.RaidRewards.GetOrDefault( raidId, new RaidRewardEntry() );

					// Example: start 1000, duration 600, now 1700 gives timeleft -100, so a raid
					// whose reward was last collected before 1000 counts as available even without
					// a victory.
					double timeleft = raidEntry.RaidStartTime + rc.Duration - GameState.Player.PlayerNowTime;
					if ( rewardEntry.RaidRewardTime < raidEntry.RaidStartTime )
					{
						available = raidEntry.RaidVictoryTime > raidEntry.RaidStartTime || timeleft < 0;
					}

					// my attacks
					if ( !available )
					{
						// Otherwise the raid stays listed only while the current user has an
						// attacker record with a positive timestamp.
						RaidAttacker myAttack = rewardEntry.Attackers.GetOrDefault( GameState.Authentication.PlatformUserId, null );
						available = myAttack != null
							? myAttack.TimeStamp > 0
							: false;
					}
				}
			}

			if ( available )
			{
				// get the used consumes
				if ( rc.Consumes != null )
				{
					// Collected so that key coins a listed raid consumes stay visible even when
					// the guild holds zero of them.
					RequirementSet rs = rc.Consumes.GetRequirementSetByName( "Consumes" );
					foreach ( Requirement r in rs.Requirements )
					{
						if ( !consumeIds.Contains( r.CounterName ) )
							consumeIds.Add( r.CounterName );
					}
				}

				// refacted to only get stats after passing 3 checks
				GameObject bossTemp = ServiceLocator.EntityTemplates.getEntityTemplateByName( rc.RaidBossId );
				// Cached on the component because the sort comparer below reads the boss rarity.
				rc.RaidBossStats = bossTemp.GetComponent<StatisticsComponent>();

				availableRaids.Add( rc );
			}
		}

		// remove any Keys we do not need
		List<GuildRaidEntry> raidEntries = new List<GuildRaidEntry>();
		for ( int i = 0; i < DragonCoins.Count; i++ )
		{
			bool hasKey = false;
			// Coin i is hidden only when its key count is zero and no listed raid consumes it.
			double keyValue = GameState.Player.Guild.GetResourceValue( "e_resource_raid_key_" + ( i + 1 ) );
			if ( keyValue > 0 )
			{
				hasKey = true;
			}
			else if ( consumeIds.Contains( "e_resource_raid_key_" + ( i + 1 ) ) )
			{
				hasKey = true;
			}

			DragonCoins[i].gameObject.SetActive( hasKey );
		}

		for ( int i = 0; i < availableRaids.Count; i++ )
		{
			// Rows are created first and positioned only after sorting, so list order comes from
			// the comparer.
			GameObject raid = ServiceLocator.ResourceCache.Create( "GuildRaidEntry" );
			raid.GetComponent<tk2dUIItem>().ManuallySetParent( AvailableScrollPanel.GetComponent<tk2dUIItem>() );

			GuildRaidEntry entry = raid.GetComponent<GuildRaidEntry>();
			entry.parentTab = this;
			entry.Setup( availableRaids[ i ].name, false );
			raidEntries.Add( entry );
		}

		// sort entry gameobjects into correct order
		raidEntries.Sort(
			delegate( GuildRaidEntry A, GuildRaidEntry B )
			{
				// Rows with an active alert icon come first (the comparison is reversed so true
				// sorts ahead), then rarity when abbreviations differ, then boss id.
				if ( A.AlertIcon.activeSelf != B.AlertIcon.activeSelf )
					return B.AlertIcon.activeSelf.CompareTo( A.AlertIcon.activeSelf );
				else if ( A.rc.RaidBossStats.RarityAbbrev != B.rc.RaidBossStats.RarityAbbrev )
					return A.rc.RaidBossStats.Rarity.CompareTo( B.rc.RaidBossStats.Rarity );
				else
					return A.rc.RaidBossId.CompareTo( B.rc.RaidBossId );
			}
		);

		// sort raids into correct order
		// Y-AXIS ADJUST HERE
		for ( int i = 0; i < raidEntries.Count; i++ )
		{
			GameObject raidGO = raidEntries[ i ].gameObject;
			raidGO.transform.parent = AvailableScrollPanel.contentContainer.transform;
			raidGO.transform.localPosition = new Vector3( 0, -1 * i * AVAILABLE_RAID_HEIGHT, -1f );
		}
			// Example: 4 rows give 4 * 130 * 0.9 = 468.
			AvailableScrollPanel.ContentLength = availableRaids.Count*AVAILABLE_RAID_HEIGHT*0.9f;
	}

	protected void showActiveRaids()
	{
		ActiveScrollPanel.contentContainer.GetAllChildren().ForEach( delegate( GameObject go ) { Destroy( go ); } );

		List<RaidEntry> activeRaids = new List<RaidEntry>();
		double now = GameState.Player.PlayerNowTime;
		// A raid counts as running when its victory time is before its start time and start plus
		// duration is still ahead of now.
		double retryCheck = now - ServiceLocator.GameTuningManager.GuildRaidFailedCooldown;
		foreach (KeyValuePair<string, RaidEntry> raid in GameState.Player.Guild.Raids)
		{
			GameObject ent = ServiceLocator.EntityTemplates.getEntityTemplateByName( raid.Key );
			RaidComponent rc = ent.GetComponent<RaidComponent>();
			double StartTime = raid.Value.RaidStartTime;
			double VictoryTime = raid.Value.RaidVictoryTime;

			if ( VictoryTime < StartTime && StartTime + rc.Duration > now )
			{
				// Stored on the entry so the sort comparer can work out remaining time without the
				// template.
				raid.Value.RaidDuration = rc.Duration;
				activeRaids.Add( raid.Value );
			}
		}

		activeRaids.Sort(
			delegate( RaidEntry A, RaidEntry B )
			{
				// Soonest-ending first: a raid ending in 50 seconds takes row 0 ahead of one
				// ending in 300.
				double durA = A.RaidStartTime + A.RaidDuration - now;
				double durB = B.RaidStartTime + B.RaidDuration - now;
				return durA.CompareTo( durB );
			}
		);

		for ( int i = 0; i < activeRaids.Count; i++ )
		{
			GameObject raid = ServiceLocator.ResourceCache.Create( "GuildRaidEntry" );
			raid.GetComponent<tk2dUIItem>().ManuallySetParent( ActiveScrollPanel.GetComponent<tk2dUIItem>() );
			// Collider matched to the 80-unit row height and centred so taps land on the right
			// row.
			raid.GetComponent<BoxCollider>().size = new Vector3( 620, ACTIVE_RAID_HEIGHT, 0 );
			raid.GetComponent<BoxCollider>().center = Vector3.zero;

			GuildRaidEntry entry = raid.GetComponent<GuildRaidEntry>();
			entry.parentTab = this;
			entry.Setup( activeRaids[ i ].RaidId, true );

			// more y adjust
			raid.transform.parent = ActiveScrollPanel.contentContainer.transform;
			raid.transform.localPosition = new Vector3( 0, -1 * i * ACTIVE_RAID_HEIGHT, -1f );
		}
		// expanded so we can get a bit more scrolling to work with, idk why it doesn't stay put at the end of the scroll view

		ActiveScrollPanel.ContentLength = activeRaids.Count*ACTIVE_RAID_HEIGHT*1.17f;

		if ( activeRaids.Count > 0 )
		{
			// Example: 3 rows give ContentLength 3 * 80 * 1.17 = 280.8 and VisibleAreaLength
			// 249.6; with no rows the visible length is left unchanged.
			ActiveScrollPanel.VisibleAreaLength = activeRaids.Count*ACTIVE_RAID_HEIGHT*1.04f;
		}
	}

	public void Update()
	{
		if ( !hasBeenSetupOnce )
		{
			// this is a weird hack to get around the ondestroy for the embeds/popuptabs
			doInitialSetup();
			hasBeenSetupOnce = true;
		}

		// Throttles timer and energy refresh to about twice per second.
		if ( Time.time - lastUpdate > 0.5f )
		{
			lastUpdate = Time.time;
			updateTimeLeft();
		}
	}

	protected void updateTimeLeft()
	{
		List<string> refreshList = new List<string>();
		foreach ( GameObject go in ActiveScrollPanel.contentContainer.GetAllChildren() )
		{
			GuildRaidEntry comp = go.GetComponent<GuildRaidEntry>();
			if ( comp != null )
			{
				// updateTime returning false means the row's raid is no longer running; each such
				// id refreshes its available row, then the active list is rebuilt once.
				bool stillActive = comp.updateTime();
				if ( !stillActive )
				{
					refreshList.Add( comp.RaidID );
				}
			}
		}

		if ( refreshList.Count > 0 )
		{
			refreshList.ForEach( 
				delegate( string s )
				{
					updateRaidEntry( s );
				}  
			);
			showActiveRaids();
		}
		refreshList.Clear();

		double curEnergy = GameState.Player.GetResourceValue( "e_resource_raid_energy", true );
		double maxEnergy = GameState.Player.GetMaxValue( "e_resource_raid_energy" );
		// Clip width is the energy fraction, so 3 of 5 shows 0.6 of the bar.
		EnergyBar.ClipRect = new Rect( 0, 0, (float)( curEnergy / maxEnergy ), 1 );

		if ( curEnergy > 0 )
		{
			EnergyMoreIn.gameObject.SetActive( false );
			EnergyAmount.text = curEnergy.ToString() + " / " + maxEnergy.ToString();
		}
		else
		{
			EnergyMoreIn.gameObject.SetActive( true );

			int timeLeft = GameState.Player.GetTimeUntilNextTick( "e_resource_raid_energy" );

			EnergyAmount.text = string.Empty;
			// Integer division by 1000 before formatting, so 90500 becomes 90.
			EnergyMoreIn.text = HB.LocWithParams( "TownScene_MoreEnergy", "General", Hash.Create( new object[] { "time", Util.FormatTime( timeLeft/1000, true, false ) } ) );
			EnergyMoreIn.Commit();
		}

		EnergyAmount.Commit();


	}

	/// <summary>
	/// Rebuilds both lists from current guild state.
	/// </summary>
	public void updateAllRaids()
	{
		// just redo everything lol
		showAvailableRaids();
		showActiveRaids();
	}

	/// <summary>
	/// Only the first available row with a matching id is updated; no match does nothing.
	/// </summary>
	public void updateRaidEntry( string raidId )
	{
		foreach ( GameObject go in AvailableScrollPanel.contentContainer.GetAllChildren() )
		{
			GuildRaidEntry comp = go.GetComponent<GuildRaidEntry>();
			if ( comp != null && comp.RaidID == raidId )
			{
				comp.updateRaidStatus();
				break;
			}
		}
	}

	public void OnInfoClicked()
	{
		RaidInfoPopup.SetActive( true );

		if ( RaidInfoBG == null )
		{
			// RaidInfoBG stays null until OnRaidBundleLoaded runs, so every open before that
			// starts a load.
			new CompositeBundle(){bundleName="Guilds-Raids"}.Load( OnRaidBundleLoaded );
		}
	}

	public void OnRaidBundleLoaded( CompositeBundle cb )
	{
		// The bundle loads asynchronously. If the tab was destroyed or the panel closed first, no
		// background is made and the next open loads it again.
		if ( this != null && RaidInfoPopup.activeSelf )
		{
			// Placed 52 units below the panel origin on the panel's layer.
			RaidInfoBG = cb.CreateObject( "bg_popup_info_raids", false );
			RaidInfoBG.transform.parent = RaidInfoPopup.transform;
			RaidInfoBG.transform.localPosition = 52.0f * Vector3.down;
			RaidInfoBG.layer = RaidInfoPopup.layer;
		}
	}

	public void OnInfoCloseClicked()
	{
		// Hides the panel but keeps the background, so the next open skips loading.
		RaidInfoPopup.SetActive( false );
	}
}
