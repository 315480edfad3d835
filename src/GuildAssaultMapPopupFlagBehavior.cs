/*
 * Draws the guild assault map's mission flags and, for a chosen mission, its chain of map flags
 * joined by dotted paths, then routes taps on those flags to dungeon details or the boss-unlock
 * flow. OnMissionClicked switches between two views. ClearFlags hides the other mission flags and
 * builds the path through LoadMapsForMission, PlaceFlag and drawPathForFlags. ClearMap restores
 * the flags and destroys what was built, which is tracked in MapNodes and PathDots.
 * MapNewlyCompleted and RepeatedMapComplete must be set before LoadMapsForMission runs to get the
 * completion and reveal animations, which wait for the loading screen's open-done callback.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class GuildAssaultMapPopupFlagBehavior : MonoBehaviour {
	public GuildAssaultMapPopup guildAssaultMapPopup;
	/// <summary>
	/// Each flag's GameObject name is its mission name, which ClearFlags and ClearMap compare
	/// against the clicked button's name.
	/// </summary>
	public List<GameObject> FlagNodes; //The objects along the map we assign clicks to
	/// <summary>
	/// PlaceFlag adds every flag it creates here, and ClearMap destroys and empties the list.
	/// </summary>
	public List<GameObject> MapNodes; //The nodes along the path on the current map
	public GameObject MissionInfoBox; //The infobox for the current map node
	public GameObject Gameboard; // the object that holds the tiles player walks on.
	public float PathDrawDuration = 0.75f;
	/// <summary>
	/// PlaceFlag subtracts half of TileWidth and TileHeight so that map coordinates are centred on
	/// the gameboard's origin.
	/// </summary>
	public int TileWidth = 1280;
	public int TileHeight = 800;
	public float FlagWidth = 104;
	public float FlagHeight = 100;
	/// <summary>
	/// Map data positions have y growing downward, and LoadMapsForMission flips them as MaxHeight -
	/// y.
	/// </summary>
	protected int MaxHeight = 1600;
	/// <summary>
	/// Holds the dots from drawPathForFlags until ClearDots destroys them. The list is created in
	/// Start, so Start must run before any path is drawn.
	/// </summary>
	protected List<GameObject> PathDots;
	public List<GameObject> PathsLoadedOnMap; //Keep track of paths loaded
	public List<GameObject> NodesLoadedOnMap; //keep track of flags loaded
	public GameObject FirstNodeInPath;
	public GameObject FinalNodeInPath;
	/// <summary>
	/// The flag with this name gets a victory sparkle, and the flag after it plays its reveal.
	/// LoadMapsForMission sets this back to null after one build, so the animations play only once.
	/// </summary>
	public string MapNewlyCompleted;
	/// <summary>
	/// When true, a different sparkle plays and the next flag is not revealed.
	/// </summary>
	public bool RepeatedMapComplete;
	/// <summary>
	/// PlaceFlag looks bundles up by the name from CrossSceneState.BundleToEventMap, and flag taps
	/// look them up by the mission's LinkedEvent.
	/// </summary>
	public Dictionary<string, CompositeBundle> EventMapBundles = new Dictionary<string, CompositeBundle>();

	protected bool AreFlagsFading;
	protected bool NodesFading;
	protected bool Clicked;

	/// <summary>
	/// True while a mission's map path is shown instead of the mission flags; it decides which
	/// branch OnMissionClicked takes.
	/// </summary>
	protected bool MapViewActive;
	
	void Start() {
		PathDots = new List<GameObject>();
		PathsLoadedOnMap = new List<GameObject>();
		NodesLoadedOnMap = new List<GameObject>();
		guildAssaultMapPopup = gameObject.GetComponent<GuildAssaultMapPopup>();

		// A player locked to a mission opens straight into that mission's map view; null and empty
		// both skip this.
		if (GameState.Player.MissionLockedTo != null && GameState.Player.MissionLockedTo != string.Empty) {
			ClearFlags(GameState.Player.MissionLockedTo);
		}
	}

	public void OnMissionClicked(tk2dButton sender) {
		guildAssaultMapPopup.ToggleCallToAction();
		// The same button toggles: the first tap opens the mission's map path, and the next tap
		// returns to all mission flags.
		if (!MapViewActive) {
			ClearFlags(sender.name);
		} else {
			ClearMap(sender.name);
		}
	}

	/// <summary>
	/// Hides every mission flag except the one named activeFlagName, which is enlarged and gets its
	/// map path and info box built. MapViewActive becomes true even if no flag matched the name.
	/// </summary>
	public void ClearFlags(string activeFlagName) {
		for (int i = 0; i < FlagNodes.Count; i++) {
			GameObject currentNode = FlagNodes[i];
			if (currentNode.name != activeFlagName) {
				currentNode.SetActive(false);
			} else {
				SetSelectedMission(currentNode);
				LoadMapsForMission(activeFlagName);
				LoadCurrentMission(activeFlagName, currentNode);
			}
		}
		MapViewActive = true;
	}
	
	/// <summary>
	/// Reverses ClearFlags: the flags go back to 0.5 scale, the named mission's info box is
	/// refreshed, and the placed map flags and dots are destroyed.
	/// </summary>
	public void ClearMap(string activeFlagName) {
		for (int i = 0; i < FlagNodes.Count; i++) {
			GameObject currentNode = FlagNodes[i];
			if (currentNode.name == activeFlagName) {
				LoadCurrentMission(activeFlagName, currentNode);
			}	
			tk2dBaseSprite spr = currentNode.GetComponent<tk2dBaseSprite>();
			if (spr != null) {
				spr.pixelPerfectScaleY = spr.pixelPerfectScaleX = 0.5f;
				spr.MakePixelPerfect();
			}
			// The check is against the empty string only, so while the player is locked to a
			// mission the other flags stay hidden.
			if (GameState.Player.MissionLockedTo == string.Empty) {
				currentNode.SetActive(true);
			}
			
		}
		for (int i = 0; i < MapNodes.Count; i++) {
			GameObject.Destroy(MapNodes[i]);
		}
		MapNodes.Clear();
		ClearDots();
		MapViewActive = false;
	}

	public void SetSelectedMission(GameObject currentMissonObj) {
		tk2dBaseSprite sprite = currentMissonObj.GetComponent<tk2dBaseSprite>();
		if (sprite != null) {
			// 0.6, against the 0.5 that ClearMap restores, makes the selected mission flag larger
			// than the rest.
			sprite.pixelPerfectScaleY = sprite.pixelPerfectScaleX = 0.6f;
			sprite.MakePixelPerfect();
		}
	}

	/// <summary>
	/// Places one flag per map of the mission, in list order, and links each flag to the previous
	/// one with dots. The first link starts at the gameboard child named after the mission, and the
	/// last map in the list gets the boss defaults.
	/// </summary>
	public void LoadMapsForMission(string missionName) {
		List<MapComponent> mapsForMission = GameState.Player.GetMapsForMission(missionName); //map components from companions
		// Needs a direct child of Gameboard with the mission's name; Transform.Find returns null
		// otherwise, and .gameObject then throws.
		GameObject gameBoardMission = Gameboard.transform.Find(missionName).gameObject;

		GameObject startFlag = null;
		GameObject endFlag = null;
        FirstNodeInPath = null;
		GameObject missionObject = null;
		for (int i=0; i < mapsForMission.Count; i++ ){// is the node a current node or a locked node? Display the Appropriate Flag.
			MapComponent currentMap = mapsForMission[i];
			// Icon priority for a complete map is EnabledIcon, then the completed marker. An
			// incomplete map uses EnabledIcon, then MapIcon, then the boss or plain default. A map
			// failing its Visible/Enabled requirements uses DisabledIcon, then MapIcon, then the
			// locked defaults, whatever its completion.
			string flagType = "MapMarkerCompleted";
			if (!string.IsNullOrEmpty(currentMap.EnabledIcon)) {
				flagType= currentMap.EnabledIcon;
			}
			bool Completed = true;

			if (!currentMap.Complete) {
				if (!string.IsNullOrEmpty(currentMap.MapIcon)) {
					flagType = currentMap.MapIcon;
				} else if (i +1 == mapsForMission.Count) {
					flagType = "MapMarkerBossActive";
				} else {
					flagType = "MapMarker";
				}
				Completed=false;
				if (!string.IsNullOrEmpty(currentMap.EnabledIcon)) {
					flagType = currentMap.EnabledIcon;
				}
			}
			if (!currentMap.Requirements.Check("Visible", "Enabled").Success) { //Locked!
				if (!string.IsNullOrEmpty(currentMap.MapIcon)) {
					flagType = currentMap.MapIcon;
				} else if (i + 1 == mapsForMission.Count) {
					flagType = "MapMarkerBossLocked";
				} else {
					flagType = "MapMarkerLocked";
				}
				if (!string.IsNullOrEmpty(currentMap.DisabledIcon)) {
					flagType = currentMap.DisabledIcon;
				}
			}
			// The path starts at the previous flag, or at the mission's own gameboard object for
			// the first map.
			GameObject useFlag = startFlag != null ? startFlag : gameBoardMission;
			bool animate = false;
			// Because useFlag is the flag before this one, the animation goes to the map right
			// after the newly completed one.
			if (useFlag.name == MapNewlyCompleted) {
				missionObject = useFlag;
				if(!RepeatedMapComplete) {
					animate = true;
				}
			}
			// An animated flag is created with its locked look, and PlaceFlag's reveal timer later
			// swaps it to the button sprite.
			if (animate) {
				if (flagType == "MapMarker") {
					flagType = "MapMarkerLocked";
				}
				if (flagType == "MapMarkerBossActive") {
					flagType = "MapMarkerBossLocked";
				}
			}

			bool pulse = currentMap.IsCurrentMap();
			// Example: Position (300, 1000) gives x = 300 - 45 = 255 and y = 1600 - 1000 - 50 =
			// 550, which PlaceFlag then shifts to the local position (-333, 230).
			GameObject placedFlag = PlaceFlag(currentMap.MapName, (int)mapsForMission[i].Position.x - 45 , (int)(MaxHeight - mapsForMission[i].Position.y) - 50, flagType, animate, pulse);
			endFlag = placedFlag; //flag loaded in
			// The first map is always marked seen. After that, only the last map is marked, and
			// only when it is incomplete; other maps keep their earlier value.
			if (!currentMap.SeenByPlayer && startFlag != null && i == mapsForMission.Count - 1 && !currentMap.Complete) {
				currentMap.SeenByPlayer = true;
			} else if (startFlag == null) {
				currentMap.SeenByPlayer = true;
			}

			// The animated path is put off until the loading screen reports that it has opened,
			// the same trigger PlaceFlag's reveal uses.
			if (animate) {
				GameObject nextMap = endFlag;
				ShowLoadingAndAssetRequests loadscreen = ServiceLocator.LoadingScreen;
				loadscreen.addOpenDoneCallback(() => 
				{ 
					drawPathForFlags(useFlag, nextMap, true);
				});
			} else {
				drawPathForFlags(useFlag, endFlag, false);
			}
            if (FirstNodeInPath == null)
            {
                FirstNodeInPath = endFlag;
            }

			// Makes the next iteration's path start at this flag.
			startFlag = endFlag;

			NodesLoadedOnMap.Add(placedFlag);
		}

		FinalNodeInPath = endFlag; //Retain final node so we can draw out the path in final have
		// Reset after the loop so that a later rebuild shows no completion animation.
		RepeatedMapComplete = false;
		MapNewlyCompleted = null;
	}
	/// <summary>
	/// Creates a flag under Gameboard named after the map, wires its Fill child as a button, and
	/// schedules the victory, reveal or pulse effects. The object is tagged with its flag type,
	/// which drawPathForFlags reads to pick the dot style.
	/// </summary>
	protected GameObject PlaceFlag(string name, int x, int y, string flagType, bool animate, bool pulse) {
		GameObject clickableFill;
		GameObject newObj;

		string newType = flagType;
		Vector3 offset = new Vector3(0, 0, 50);
		// A type of the form "source:key" names an event bundle object. The source is looked up in
		// BundleToEventMap and that bundle name in EventMapBundles; both must hold the key or the
		// indexer throws. Parts after the second are ignored, the tag becomes MapMarker, and a
		// null object falls back to the active boss marker.
		if (flagType.Contains(":")) {
			string boss_Key = flagType.Split(':')[1];
			string source_Key = flagType.Split(':')[0];
			newType = "MapMarker";
			newObj = EventMapBundles[GameState.CrossSceneState.BundleToEventMap[source_Key]].CreateObject(boss_Key, false);
			if (newObj != null) {
				// The collider centre is raised by 50 only for objects created from event bundles.
				offset = new Vector3(0, 50,50);
				clickableFill = newObj.transform.Find("Fill").gameObject;
			} else {
				newObj = ServiceLocator.ResourceCache.Create("MapMarkerBossActive");
				clickableFill = newObj.transform.Find("Fill").gameObject;
			}
		} else {
			newObj = ServiceLocator.ResourceCache.Create(flagType);
			clickableFill = newObj.transform.Find("Fill").gameObject;
		}

        newObj.SetLayerRecursively(Gameboard.layer);

		// Animated flags get a button added at runtime; other types become clickable only when the
		// prefab's Fill already has one.
		if (animate) {
			clickableFill.AddComponent<tk2dButton>();
			string button = "redbutton";
			if (flagType == "MapMarkerBossLocked") {
				button = "skullbuttonactive";
			}
			clickableFill.GetComponent<tk2dButton>().buttonDownSprite = button;
			clickableFill.GetComponent<tk2dButton>().buttonUpSprite = button;
			clickableFill.GetComponent<tk2dButton>().buttonPressedSprite = button;
		}
        
		// Whatever the prefab set, every button is pointed at this component's OnFlagClicked and
		// passes itself; its parent is the flag named after the map.
		if (clickableFill.HasComponent<tk2dButton>()) {
			clickableFill.GetComponent<tk2dButton>().clickSoundName = "none";
			clickableFill.GetComponent<tk2dButton>().targetObject = gameObject;
			clickableFill.GetComponent<tk2dButton>().messageName = "OnFlagClicked";
			clickableFill.GetComponent<tk2dButton>().PastSelfAsArg = true;
			clickableFill.AddComponent<BoxCollider>().size = new Vector3(120, 120, 50);
			clickableFill.GetComponent<BoxCollider>().center = offset;
			clickableFill.GetComponent<tk2dButton>().viewCamera = tk2dCamera.inst.mainCamera;
		}

		newObj.name = name;
		newObj.tag = newType;
		newObj.transform.parent = Gameboard.transform;
		// The flag is lifted by its height minus 20 and placed at z -60, against -3 for settled
		// path dots.
		newObj.transform.localPosition = new Vector3(x - TileWidth/2 + FlagWidth/2, y - TileHeight/2 + FlagHeight - 20, -60); //position flag
        newObj.SetLayerRecursively(Gameboard.layer);
		newObj.SetActive(true);
		//Add victory animation if necessary

		if (name == MapNewlyCompleted) {
			GameObject VictorySparkle;
			if (RepeatedMapComplete) {
				VictorySparkle = ServiceLocator.ResourceCache.Create("BlueButtonVictoryAnimation");
			} else {
				VictorySparkle = ServiceLocator.ResourceCache.Create("Fx/WorldMapUIAnimations/BluebuttonTransform");
                clickableFill.GetComponent<tk2dSprite>().SetSprite("redbutton");
			}
			VictorySparkle.transform.parent = newObj.transform;
			VictorySparkle.transform.localPosition = new Vector3(0, 0, -5);
			VictorySparkle.SetActive(false);
			// LoadMapsForMission resets RepeatedMapComplete before the loading screen opens, so the
			// callback keeps this completion's value.
			bool repeated = RepeatedMapComplete;
			ShowLoadingAndAssetRequests loadscreen = ServiceLocator.LoadingScreen;
			loadscreen.addOpenDoneCallback(() => {
				VictorySparkle.SetActive(true);
				if (!repeated) {
					clickableFill.GetComponent<tk2dSprite>().SetSprite("bluebutton");
				}
			});
		} else if (animate) {
			string RevealAnimName = flagType == "MapMarkerBossLocked" ? "Fx/WorldMapUIAnimations/RedSkullAppear" : "Fx/WorldMapUIAnimations/RedButtonAppear";
			GameObject RevealAnim = ServiceLocator.ResourceCache.Create(RevealAnimName);
			RevealAnim.transform.parent = newObj.transform;
			RevealAnim.transform.localPosition = new Vector3(0, 0, -5);
			RevealAnim.SetActive(false);
			ShowLoadingAndAssetRequests loadscreen = ServiceLocator.LoadingScreen;
			loadscreen.addOpenDoneCallback(() => {
				this.SetTimeout(PathDrawDuration, () => {
					RevealAnim.SetActive(true);
					this.SetTimeout(0.7f, () => {
						float spriteScale = flagType == "MapMarkerBossLocked" ? 0.35f : 0.25f;
						clickableFill.GetComponent<tk2dSprite>().scale = new Vector3(spriteScale, spriteScale, 1);
						clickableFill.GetComponent<tk2dSprite>().SetSprite(clickableFill.GetComponent<tk2dButton>().buttonDownSprite);
					});
				});
			});
		}
		if (pulse) {
			// Pulses between 1.35 times the current X scale and the current scale; for example,
			// 0.25 pulses up to 0.3375.
			ScalePulser.Attach(clickableFill, clickableFill.GetComponent<tk2dSprite>().scale.x * 1.35f, 0.5f, clickableFill.GetComponent<tk2dSprite>().scale.x);
		}
		MapNodes.Add(newObj);
		return newObj;
	}

	/// <summary>
	/// Lays dots on the straight line between two flags' local positions, leaving out both ends.
	/// Example: from (0,0) to (90,0) with spacing 18, numDots is 5 and the dots sit at 18, 36, 54
	/// and 72. A gap shorter than one spacing gets no dots.
	/// </summary>
	protected void drawPathForFlags(GameObject startFlag, GameObject endFlag, bool animate) {
		float x1 = startFlag.transform.localPosition.x; //get Start flag position
		float y1 = startFlag.transform.localPosition.y;

		float x2 = endFlag.transform.localPosition.x; // get end flag position
		float y2 = endFlag.transform.localPosition.y;

		float deltaX = x2 - x1; // get change in X and change in Y between the two points for slope
		float deltaY = y2 - y1;

		// Y is negated here and again when the dots are placed, so cos and -sin of theta give back
		// deltaX/distance and deltaY/distance.
		float theta = Mathf.Atan2(-deltaY, deltaX); //get axis for angle offset

		float distance = Mathf.Sqrt ((Mathf.Pow(deltaY,2)) + (Mathf.Pow(deltaX,2)));
		
		float dotSpacing = 18; //how far apart Dots will be Laid Out
		if (animate) {
			// Animated paths use denser dots. For example, 90 units gives 22 dots with a stagger
			// of 0.75/22, about 0.034 s, so the last dot starts moving near 0.72 s.
			dotSpacing = 4;
		}
		float numDots = Mathf.Floor(distance/dotSpacing); //get distance for plotting dots

		float dotInterval = animate ? PathDrawDuration/numDots : .1f;

		for (int i = 1; i < numDots; i++) { //add new dots along path. Not upper and lower bounds because we don't want to place over flags.
			float distInterval = i/numDots * distance; //increment through distance by mapping i proporition of numdots(or 1-1)
			float dotPosX = Mathf.Cos(theta) * distInterval; // x = cos(theta) * distInterval
			float dotPosY = -1 * Mathf.Sin(theta) * distInterval; // y = (-1) * sin(theta) * distance
			string connectorType = "path_connector";
			// Non-animated paths into a locked flag use white dots. Animated paths, whose end flag
			// LoadMapsForMission may have given a locked type, keep the regular connector.
			if (endFlag.tag == "MapMarkerLocked" || endFlag.tag == "MapMarkerBossLocked") {
				connectorType = animate ? "path_connector" : "path_dot_white";
			}
			GameObject pathConnector = ServiceLocator.ResourceCache.Create(connectorType);
            pathConnector.layer = Gameboard.layer;
			// Turns each dot to follow the line, converting theta from radians to 360 minus
			// degrees.
			pathConnector.transform.Rotate(new Vector3(0,0,360- (theta * 180/Mathf.PI)));
			PathDots.Add(pathConnector);
			pathConnector.transform.parent = Gameboard.transform;
			if (!animate) {
				pathConnector.transform.localPosition = new Vector3(dotPosX + x1, dotPosY + y1, -3);//assign Transform
			}else {
				// Animated dots start at z 10, and each tweens to z -3 over 2 s after a delay of i
				// times dotInterval.
				pathConnector.transform.localPosition = new Vector3(dotPosX + x1, dotPosY + y1, 10);//assign Transform
			}
			if (animate) {
				iTween.MoveTo(pathConnector, iTween.Hash("delay", i * dotInterval,
			                                         "isLocal", true,
			                                         "position", new Vector3(pathConnector.transform.localPosition.x, pathConnector.transform.localPosition.y, -3),
			                                         "time", 2.0f)); //Animate the dots
			}
			PathsLoadedOnMap.Add(pathConnector);
		}
	}
	
	/// <summary>
	/// Fills the shared info box from the mission's template. The box is created on the first call,
	/// parented to Gameboard, anchored lower centre and then reused. For event missions it logs a
	/// tap stat, and for a guild event while the player has no guild it opens the guild management
	/// view.
	/// </summary>
	public void LoadCurrentMission(string MissionName, GameObject missionObject) {
		
		List<MapComponent> mapsForMission = GameState.Player.GetMapsForMission(MissionName); //get available maps.
		
		GameObject tempMissionObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(MissionName, false); //Make infobox.
		MissionComponent mission = tempMissionObj.GetComponent<MissionComponent>();
		if(MissionInfoBox == null){
			MissionInfoBox = ServiceLocator.ResourceCache.Create("MissionInfoBox");
			MissionInfoBox.GetComponent<MissionInfoBoxBehavior>().isOnAssaultPop = true;
			MissionInfoBox.transform.parent = Gameboard.transform;
			MissionInfoBox.transform.localPosition = Vector3.zero;
			//make the assault-specific changes to the missin info box.
			tk2dCameraAnchor infoBoxAnchor = MissionInfoBox.GetComponent<tk2dCameraAnchor>();
			infoBoxAnchor.anchor = tk2dCameraAnchor.Anchor.LowerCenter;
			infoBoxAnchor.offset = new Vector2(-710, -250);
			MissionInfoBox.GetComponent<MissionInfoBoxBehavior>().ParentPop = this;
		}
		
		// The close button carries the mission name, the same key ClearFlags and ClearMap use to
		// match flags.
		MissionInfoBox.GetComponent<MissionInfoBoxBehavior>().CloseButton.name = MissionName;
		MissionInfoBox.GetComponent<MissionInfoBoxBehavior>().MissionGameObj = missionObject;
		MissionInfoBox.GetComponent<MissionInfoBoxBehavior>().SetupWithMission(mission);

		// The linked event is looked up by template name first. If that fails, active events are
		// scanned for a matching EventGenericKey, and the last match wins.
		if (mission.Type == "event" && !string.IsNullOrEmpty(mission.LinkedEvent)) { //if this is an event, MAKE SURE its settings are correct
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(mission.LinkedEvent, true);
			if (template == null) {
				List<string> EventNames = GameState.Player.GetActiveEvents();
				foreach(string name in EventNames) {
					GameObject activeEventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(name, false);
					if (activeEventTemplate != null) {
						EventsComponent activeEventType = activeEventTemplate.GetComponent<EventsComponent>();
						if (activeEventType != null) {
							if (activeEventType.EventGenericKey == mission.LinkedEvent) {
								template = activeEventTemplate;
							}
						}
					}
				}
			}
			EventsComponent eventType = template != null ? template.GetComponent<EventsComponent>() : null;
			if (eventType != null) {
				ServiceLocator.Stats.Count("Event." + eventType.EventType + ".MissionTap", mission.LinkedEvent);
			}
			if (eventType != null && eventType.EventType == "guild" && GameState.Player.Guild == null) {
				GuildManagementPopup.ViewForGuildEvent(true);
				return;
			}
		}
	}

	public void ClearDots() {
		for (int i = 0; i < PathDots.Count; i++) {
			GameObject.Destroy(PathDots[i]);
		}
		PathDots.Clear();
	}

	/// <summary>
	/// sender is the Fill child, and its parent is the flag object that PlaceFlag named after the
	/// map.
	/// </summary>
	private void OnFlagClicked(tk2dButton sender) {
		OnFlagClickedAction(sender.transform.parent.gameObject.name);
	}

	/// <summary>
	/// An empty squad blocks entry with a popup. Otherwise the map's template gives its mission,
	/// whose LinkedEvent picks the event bundle (null when there is none) for the dungeon details
	/// popup.
	/// </summary>
	private void OnFlagClickedAction(string mapName) {
		if (GameState.Deck.Squad.Cards.Count <= 0) {
			OKPopupBehavior.Open("Empty Squad", "You've got an empty squad, go back to town!");
			Clicked = false;
			return;
		}
		ServiceLocator.Stats.Count("Node", mapName, "Tap");
		GameObject tempMapObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(mapName, false);
		MapComponent map = tempMapObj.GetComponent<MapComponent>();
		GameObject tempMissionObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(map.MissionName, false);
		MissionComponent mission = tempMissionObj.GetComponent<MissionComponent>();
		
		DungeonDetailsPopup.Instance.Show(mapName, EventMapBundles.GetOrDefault(mission.LinkedEvent, null), guildAssaultMapPopup.guildEventsInterior, guildAssaultMapPopup, map.MissionName);
	}

	/// <summary>
	/// If the player lacks any of the four keys and the node is closed (locked, or BossClosesTime
	/// negative), event info is shown. If the player has all keys and the node is closed, guild
	/// leaders are asked to confirm the unlock and other members get an alert. An open node goes
	/// straight to details, with or without keys.
	/// </summary>
	private void OnFlagClickedNoLock(tk2dButton sender) {
		bool hasAllKeys = guildAssaultMapPopup.hasKey1 && guildAssaultMapPopup.hasKey2 && guildAssaultMapPopup.hasKey3 && guildAssaultMapPopup.hasKey4;
		if (!hasAllKeys) {
			if (!GameState.Player.Guild.EventBossNodeUnlocked || guildAssaultMapPopup.BossClosesTime < 0) {
				guildAssaultMapPopup.OnEventInfoClicked();
				return;
			}
		}
		if (!GameState.Player.Guild.EventBossNodeUnlocked || guildAssaultMapPopup.BossClosesTime < 0) {
			string role = GameState.Player.Guild.MyRole;
			// Only these three roles are offered the unlock confirmation.
			if (role == "MASTER" || role == "OFFICER" || role == "SECRETMASTER") {
				MainGame.DelayedConfirm(HB.Loc(guildAssaultMapPopup.EventName + "_unlockedtitle", "Events"), 
				                   HB.Loc(guildAssaultMapPopup.EventName + "_unlockedbody", "Events"), 
				                   0, 
				                   new Callback(ConfirmUnlock));
			} else {
				MainGame.Alert(HB.Loc("e_events_guildportal_1_cannotopentitle", "Events"), 
				                        HB.Loc(guildAssaultMapPopup.EventName + "_cannotopen", "Events"));
			}
		} else {
			OnFlagClickedActionNoLock(sender.transform.parent.gameObject.name);
			return;
		}
	}

	/// <summary>
	/// Takes one of each key and marks the boss node unlocked locally from now, then queues the
	/// transaction.
	/// </summary>
	private void ConfirmUnlock() {
		GameState.Player.Guild.GrantResource(guildAssaultMapPopup.Event.EventKey1, -1);
		GameState.Player.Guild.GrantResource(guildAssaultMapPopup.Event.EventKey2, -1);
		GameState.Player.Guild.GrantResource(guildAssaultMapPopup.Event.EventKey3, -1);
		GameState.Player.Guild.GrantResource(guildAssaultMapPopup.Event.EventKey4, -1);
		GameState.Player.Guild.EventBossNodeUnlocked = true;
		GameState.Player.Guild.EventBossNodeUnlockedTime = GameState.Player.PlayerNowTime;
		// The boss button label switches to enter and BossCloseContainer appears right away,
		// before the transaction is queued.
		guildAssaultMapPopup.BossEnterText.text = HB.Loc("button_label_enter");
		guildAssaultMapPopup.BossEnterText.Commit();
		guildAssaultMapPopup.BossCloseContainer.SetActive(true);
		UnlockAssaultNodeTransaction transaction = new UnlockAssaultNodeTransaction();
		transaction.queue();
	}

	/// <summary>
	/// Same as OnFlagClickedAction, except that the mission name passed on is the player's
	/// MissionLockedTo rather than the map's own mission.
	/// </summary>
	private void OnFlagClickedActionNoLock(string mapName) {
		if (GameState.Deck.Squad.Cards.Count <= 0) {
			OKPopupBehavior.Open("Empty Squad", "You've got an empty squad, go back to town!");
			Clicked = false;
			return;
		}
		ServiceLocator.Stats.Count("Node", mapName, "Tap");
		GameObject tempMapObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(mapName, false);
		MapComponent map = tempMapObj.GetComponent<MapComponent>();
		GameObject tempMissionObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(map.MissionName, false);
		MissionComponent mission = tempMissionObj.GetComponent<MissionComponent>();

		DungeonDetailsPopup.Instance.Show(mapName, EventMapBundles.GetOrDefault(mission.LinkedEvent, null), guildAssaultMapPopup.guildEventsInterior, guildAssaultMapPopup, GameState.Player.MissionLockedTo);
	}
}
