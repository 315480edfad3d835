/*
 * Describes one scripted reaction to a game event and runs it. ExecuteAction checks three things
 * in order. First, IsValidAction matches the event's TriggerType and identifiers in TriggerData
 * against the key,value pairs in ActionData. Second, IsActionComplete reads the player flag named
 * by CompleteCounter. Third, AreRequirementsMet evaluates the attached RequirementCollection. Only
 * when all three pass does it bump a stats counter and run the private handler for ActionType.
 * Some handlers continue a sequence by spawning a TriggerChainedEvent, which fires a ChainedEvent
 * whose event_id is ActionName when trigger_chain is yes. Marking completion is a separate step:
 * CompleteAction raises the flag, and ExecuteAction never calls it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class TriggerAction
{
    /// <summary>
    /// Values of ActionType; ExecuteAction has a case for each of these except ACTION_OPEN_MENU.
    /// </summary>
    public const string ACTION_POP_NARRATIVE = "PopNarrative";
    public const string ACTION_SHOW_CUTSCENE = "ShowCutscene";
    public const string ACTION_POP_MASK = "PopMask";
    public const string ACTION_LOAD_DUNGEON = "LoadDungeon";
    public const string ACTION_LOAD_TOWN = "LoadTown";
    public const string ACTION_SWITCH_SCENE = "SwitchScene";
    public const string ACTION_OPEN_MENU = "OpenMenu";
    public const string ACTION_POP_POPUP = "PopPopup";
    public const string ACTION_CLOSE_POPUP = "ClosePopup";
    public const string ACTION_CLOSE_ALL_POPUPS = "CloseAllPopups";
    public const string ACTION_SELECT_A_RESEARCHER = "SelectResearcher";
    public const string ACTION_SELECT_AN_EMPTY_SQUAD_SLOT = "SelectEmptySquadSlot";
    public const string ACTION_CENTER_MAP = "CenterMap";

    /// <summary>
    /// Used in the stats counter name and in log messages, and handed on as the chain name when
    /// trigger_chain is yes.
    /// </summary>
    public string ActionName;
    public string ActionType;
    /// <summary>
    /// Selects which event this action answers to, see IsValidAction; PreCommanderSelect is also
    /// exempt from completion tracking.
    /// </summary>
    public string TriggerType;
    /// <summary>
    /// Name of the player flag that IsActionComplete reads and CompleteAction increments.
    /// </summary>
    public string CompleteCounter;
    public double Priority;
    /// <summary>
    /// Each entry is "key,value", for example "dungeon_id,d1"; GetReferenceValue looks keys up
    /// here.
    /// </summary>
    public List<string> ActionData;

    /// <summary>
    /// Null means no requirements, which AreRequirementsMet treats as met.
    /// </summary>
    public RequirementCollection Requirements;

    /// <summary>
    /// Returns true only when the action actually ran; a non-matching event, an already completed
    /// action or unmet requirements all give false.
    /// </summary>
    public bool ExecuteAction(Dictionary<string, object> TriggerData)
    {
        bool ret = false;
        if (IsValidAction(TriggerData))
        {
            if (!IsActionComplete())
            {
                if (AreRequirementsMet())
                {
                    // The counter name is "TriggeredEvent." plus ActionName, so each action is
                    // counted on its own.
                    ServiceLocator.Stats.Count("TriggeredEvent." + ActionName);
                    // An ActionType with no case here, OpenMenu included, does nothing yet still
                    // reaches ret = true.
                    switch (ActionType)
                    {
                        case ACTION_LOAD_DUNGEON:
                            LoadDungeonAction();
                            break;
                        case ACTION_POP_NARRATIVE:
                            PopNarrativeAction();
                            break;
                        case ACTION_SHOW_CUTSCENE:
                            ShowCutsceneAction();
                            break;
                        case ACTION_POP_MASK:
                            PopMaskAction();
                            break;
                        case ACTION_LOAD_TOWN:
                            LoadTownAction();
                            break;
                        case ACTION_SWITCH_SCENE:
                            SwitchSceneAction();
                            break;
                        case ACTION_POP_POPUP:
                            PopPopupAction();
                            break;
                        case ACTION_CLOSE_ALL_POPUPS:
                            CloseAllPopupsAction();
                            break;
                        case ACTION_CLOSE_POPUP:
                            ClosePopupAction();
                            break;
                        case ACTION_SELECT_A_RESEARCHER:
                            SelectAResearcher();
                            break;
                        case ACTION_SELECT_AN_EMPTY_SQUAD_SLOT:
                            SelectAnEmptySlot();
                            break;
                        case ACTION_CENTER_MAP:
                            CenterMapAction();
                            break;
                    }
                    ret = true;
                }
            }
            else if (this.TriggerType == "StartDungeon" && this.ActionType == ACTION_POP_NARRATIVE && NarrativeContainerPopup.Instance == null) //We don't want the initial shout text popup to pop up for repeatable cryptids
            {
                // Reached only when the action is already complete; requirements are not checked
                // and ExecuteAction still returns false.
                MarqueeTextBehavior.Show(HB.Loc("shout_text_area_start"));
            }
        }
        return ret;
    }

    /// <summary>
    /// Any TriggerType not listed leaves Valid false. Most cases need TriggerData to carry the
    /// identifier key and compare its ToString() with the value for the same key in ActionData. For
    /// example, StartCombat with ActionData "encounter_id,boss1" and TriggerData encounter_id =
    /// "boss1" gives true; a missing key or another id gives false.
    /// </summary>
    public bool IsValidAction(Dictionary<string, object> TriggerData)
    {
        bool Valid = false;
        switch (this.TriggerType)
        {
            case "StartCrypt":
            // Crypt and dungeon starts share one dungeon_id comparison.
            case "StartDungeon":
                if (TriggerData.ContainsKey("dungeon_id"))
                {
                    string requiredDungeonId = this.GetReferenceValue("dungeon_id");
                    if (requiredDungeonId == TriggerData["dungeon_id"].ToString())
                    {
                        Valid = true;
                    }
                }
                break;
            // Both commander-select types match on type alone and ignore TriggerData.
            case "PostCommanderSelect":
                Valid = true;
                break;
            case "PreCommanderSelect":
                //this has no associated data
                Valid = true;
                break;
            case "ChainedEvent":
                if (TriggerData.ContainsKey("event_id"))
                {
                    string requiredEventId = this.GetReferenceValue("event_id");
                    if (requiredEventId == TriggerData["event_id"].ToString())
                    {
                        Valid = true;
                    }
                }
                break;
            case "StartCombat":
                if (TriggerData.ContainsKey("encounter_id"))
                {
                    string requiredEncounterId = this.GetReferenceValue("encounter_id");
                    if (requiredEncounterId == TriggerData["encounter_id"].ToString())
                    {
                        Valid = true;
                    }
                }

                break;
            // Both encounter_id and round_id must be present and both must match; one match alone
            // is not enough.
            case "StartCombatRound":
                if (TriggerData.ContainsKey("encounter_id") && TriggerData.ContainsKey("round_id"))
                {
                    string requiredEncounterId = this.GetReferenceValue("encounter_id");
                    string requiredRoundId = this.GetReferenceValue("round_id");

                    if (requiredEncounterId == TriggerData["encounter_id"].ToString() && requiredRoundId == TriggerData["round_id"].ToString())
                    {
                        Valid = true;
                    }
                }

                break;
            case "EndCombat":
                if (TriggerData.ContainsKey("encounter_id"))
                {
                    string requiredEncounterId = this.GetReferenceValue("encounter_id");
                    if (requiredEncounterId == TriggerData["encounter_id"].ToString())
                    {
                        Valid = true;
                    }
                }
                break;
            // Popup opening and closing use the same popup_id comparison.
            case "PopupClose":
            case "PopupOpen":
                if (TriggerData.ContainsKey("popup_id"))
                {
                    string requiredPopupId = this.GetReferenceValue("popup_id");
                    if (requiredPopupId == TriggerData["popup_id"].ToString())
                    {
                        Valid = true;
                    }
                }
                break;
            case "CaptureHero":
                {
                    if (TriggerData.ContainsKey("encounter_id"))
                    {
                        string requiredEncounterId = this.GetReferenceValue("encounter_id");
                        if (requiredEncounterId == TriggerData["encounter_id"].ToString())
                        {
                            Valid = true;
                        }
                    }
                    break;
                }
            case "EndDungeon":
                if (TriggerData.ContainsKey("dungeon_id"))
                {
                    string requiredDungeonId = this.GetReferenceValue("dungeon_id");
                    if (requiredDungeonId == TriggerData["dungeon_id"].ToString())
                    {
                        Valid = true;
                    }
                }
                break;
            case "EndDungeonRewards":
                if (TriggerData.ContainsKey("dungeon_id"))
                {
                    string requiredDungeonId = this.GetReferenceValue("dungeon_id");
                    if (requiredDungeonId == TriggerData["dungeon_id"].ToString())
                    {
                        Valid = true;
                    }
                }
                break;
            case "SceneOpen":
            case "SceneClose":
                if (TriggerData.ContainsKey("scene_id"))
                {
                    string requiredSceneName = this.GetReferenceValue("scene_id");
                    if (requiredSceneName == TriggerData["scene_id"].ToString())
                    {
                        Valid = true;
                    }
                }
                break;
            case "PostResearchComplete":
                if (TriggerData.ContainsKey("research_id"))
                {
                    string requiredResearchId = this.GetReferenceValue("research_id");
                    if (requiredResearchId == TriggerData["research_id"].ToString())
                    {
                        Valid = true;
                    }
                }
                break; 
            case "HordeStart":
                Valid = true;
                break;
            // These match on type alone, which is why CheckSummonHero can pass an empty
            // TriggerData.
            case "SummonHeroComplete":
            case "TownLoad":
            case "WorldMapOpen":
                Valid = true;
                break;
        }


        return Valid;
    }

    public bool AreRequirementsMet()
    {
        bool ret = false;
        if (Requirements == null)
        {
            ret = true;
        }
        else
        {
            //Check the requirements
            RequirementCheckResult result = this.Requirements.Check("Requirements");
            // Only Success is used; anything else in the check result is dropped.
            ret = result.Success;
        }

        return ret;
    }

    /// <summary>
    /// PreCommanderSelect actions are never complete, so they can run every time their event fires.
    /// </summary>
    public bool IsActionComplete()
    {
        bool isComplete = false;
        if (TriggerType != "PreCommanderSelect")
        {

            double completeCount = GameState.Player.GetFlagValue(this.CompleteCounter);
            string forceAction = this.GetReferenceValue("force_action");
            // A count above zero marks the action done unless ActionData has force_action,yes. For
            // example, a flag of 2 with force_action yes still returns false, so the action
            // repeats.
            if (completeCount > 0 && forceAction != "yes")
            {
                isComplete = true;
            }
        }
        return isComplete;
    }

    public void CompleteAction()
    {
        // Skips PreCommanderSelect to match IsActionComplete, which never reads the flag for that
        // type.
        if (this.TriggerType != "PreCommanderSelect")
        {
            GameState.Player.incrementFlag(CompleteCounter);
        }

    }

    /// <summary>
    /// Scans every entry and splits it on commas: field 0 is the key and field 1 the value, so each
    /// entry needs at least one comma, and text after a second comma is ignored. Only the key is
    /// trimmed, so "dungeon_id, d1" yields " d1" with its leading space. With duplicate keys the
    /// last entry wins, and no match returns null.
    /// </summary>
    private string GetReferenceValue(string keyName)
    {
        string ret = null;
        if (this.ActionData != null)
        {
            foreach (string data in this.ActionData)
            {
                string[] fields = data.Split(',');
                string foundkey = fields[0].ToString();
                string foundvalue = fields[1].ToString();
                if (foundkey.Trim() == keyName)
                {
                    ret = foundvalue;
                }

            }
        }
        else
        {
            // Null ActionData only logs a warning and yields null, which callers treat the same as
            // a missing key.
            GameLog.warn("Action data is null for: " + this.ActionName);
        }
        return ret;
    }

    private void LoadDungeonAction()
    {
        string dungeonID = GetReferenceValue("dungeon_id");
        if (dungeonID != null)
        {
            // With no current map, the dungeon is stored in cross-scene state as the requested
            // scenario. With a map already set, the map scene is shown and the request is left
            // unchanged.
            if (GameState.Player.CurrentMap == null)
            {
                GameState.CrossSceneState.ScenarioRequested = dungeonID;
            }
            // Popups close and the map scene opens only inside the loading screen callback, not
            // straight away.
            ServiceLocator.LoadingScreen.BeginShow(delegate()
            {
                ServiceLocator.Popups.CloseAllPopups();
                ServiceLocator.SceneManager.showMapScene();            
            });
        }
        else
        {
            GameLog.fatal("Dungeon_id not found in data for: " + this.ActionName);
        }

    }

    private void LoadTownAction()
    {
        // Switches to TownScene immediately, without the loading screen the other scene changes
        // use.
        ServiceLocator.SceneManager.showScene("TownScene");
    }

    private void ShowCutsceneAction()
    {
        string cutsceneID = GetReferenceValue("cutscene_id");
        // The id is passed on even when it is null; nothing is checked here.
        GenericCutscenePopup.Open(cutsceneID);
    }

    private void PopNarrativeAction()
    {

        string narrativeId = GetReferenceValue("narrative_id");

        if (narrativeId != null)
        {
            string triggerChain = null;
            // trigger_chain,yes passes ActionName so the sequence can continue under this action's
            // name; otherwise null is passed.
            if(GetReferenceValue("trigger_chain") == "yes")
            {
                triggerChain = this.ActionName;
            }
                
            NarrativeContainerPopup.Show(narrativeId, triggerChain, this.TriggerType);
        }
        else
        {
            GameLog.fatal("narrative_id not found in data for: " + this.ActionName);
        }
    }

    private void PopMaskAction()
    {
        string targetname = GetReferenceValue("target_id");
        
        if(targetname != null)
        {
            string triggerChain = null;
            if(GetReferenceValue("trigger_chain") == "yes")
            {
                triggerChain = this.ActionName;
            }
                
            UnityEngine.GameObject target = null;

            // target_id is either a root object name or "Parent:Child", where Child is looked up
            // under Parent's transform.
            if(targetname.Contains(":"))
            {
                string[] split = targetname.Split(':');

                string parentName = split[0];
                string childName = split[1];

                UnityEngine.GameObject parent = UnityEngine.GameObject.Find(parentName);

                if(parent != null)
                {
                    UnityEngine.Transform child = parent.transform.Find(childName);

                    if(child != null)
                    {
                        target = child.gameObject;
                    }
                }
            }
            else
            {
                target = UnityEngine.GameObject.Find(targetname);
            }

            // Offsets default to 0 and scale to 1 when absent. Values parse with the invariant
            // culture, so "0.5" reads the same under any device locale.
            string offsetX = GetReferenceValue("offsetX");
            string offsetY = GetReferenceValue("offsetY");
            string scale = GetReferenceValue("scale");

            float offsetXF = 0f;
            float offsetYF = 0f;
            float scaleF = 1f;

            if(offsetX != null)
            {
                offsetXF = (float)Convert.ToDouble(offsetX, System.Globalization.CultureInfo.InvariantCulture);
            }
            if(offsetY != null)
            {
                offsetYF = (float)Convert.ToDouble(offsetY, System.Globalization.CultureInfo.InvariantCulture);
            }
            if(scale != null)
            {
                scaleF = (float)Convert.ToDouble(scale, System.Globalization.CultureInfo.InvariantCulture);
            }

            // A target that cannot be found only logs a warning, and no mask is shown.
            if(target != null)
            {
                SpotlightMaskPopup.Instance.Show(target, triggerChain, offsetXF, offsetYF, scaleF);
            }
            else
            {
                GameLog.warn("could not find mask target with name: " + targetname);
            }

        }
        else
        {
            GameLog.fatal("target_id not found in data for: " + this.ActionName);
        }
    }
    private void SwitchSceneAction()
    {
        // The scene name comes from the popped_popup key, the same key PopPopupAction reads as a
        // popup id.
        string SceneToShow = GetReferenceValue("popped_popup");

        if (SceneToShow != null)
        {
            // Nothing happens if the requested scene is already active.
            if (ServiceLocator.SceneManager.ActiveScene != SceneToShow)
            {
                ServiceLocator.LoadingScreen.BeginShow(delegate()
                {
                    ServiceLocator.Popups.CloseAllPopups();//close all of the popups
                    //Open the new scene when the loading screen finishes, calling SwitchScene would immediately change scenes and let the player see the old scene for a second.
                    ServiceLocator.SceneManager.showScene(SceneToShow);
                });
            }
        }
        else
        {
            GameLog.fatal("popped_popup not found in data for: " + this.ActionName);
        }
    }

    private void PopPopupAction()
    {
        string popupID = GetReferenceValue("popped_popup");

        if (popupID != null)
        {
            string triggerChain = null;
            if (GetReferenceValue("trigger_chain") == "yes")
            {
                triggerChain = this.ActionName;
            }
            // Only three popup ids are recognised; any other id is ignored without a log entry.
            if (popupID == "ResearchPopup")
            {
                // The research popup opens only when the active scene is a TownScene.
                TownScene townscene = ServiceLocator.SceneManager.getActiveScene() as TownScene;
                if (townscene != null)
                {
                    townscene.OpenResearchPopup();
                }
            }
            else if (popupID == "AccountCreationPopup")
            {
                CreateAccountPopup.Open();
            }
            else if(popupID == "CreateScreennamePopup")
            {
                // The screen name popup opens only while no screen name is set, whether null or
                // empty.
                if(GameState.Authentication.ScreenName == null || GameState.Authentication.ScreenName.Length == 0)
                {
                    CreateScreennamePopup.Open();
                }
            }
        }
        else
        {
            GameLog.fatal("popped_popup not found in data for: " + this.ActionName);
        }


    }

    private void CloseAllPopupsAction()
    {
        ServiceLocator.Popups.CloseAllPopups();
    }

    private void SelectAnEmptySlot()
    {
        ArmoryScene armoryScene = ServiceLocator.SceneManager.getActiveScene() as ArmoryScene;
        if(armoryScene != null)
        {
            armoryScene.SelectEmptySlot();
        }

        // The chained event is spawned whether or not an armory scene was active. Its name is null
        // unless trigger_chain is yes, and TriggerChainedEvent destroys this new GameObject after
        // it runs.
        UnityEngine.GameObject EventObject = new UnityEngine.GameObject();
        string triggerChain = null;
        if (GetReferenceValue("trigger_chain") == "yes")
        {
            triggerChain = this.ActionName;
        }
        TriggerChainedEvent trigger = EventObject.AddComponent<TriggerChainedEvent>();
        trigger.TriggerEvent(triggerChain);
    }

    private void SelectAResearcher()
    {
        ResearchManagementPopup popup = ResearchManagementPopup.m_Instance;
        // A researcher is selected only if the research management popup instance exists; the
        // chained event below follows either way.
        if(popup != null)
        {
            popup.SelectUnassignedResearcher();
        }

        UnityEngine.GameObject EventObject = new UnityEngine.GameObject();
        string triggerChain = null;
        if (GetReferenceValue("trigger_chain") == "yes")
        {
            triggerChain = this.ActionName;
        }
        TriggerChainedEvent trigger = EventObject.AddComponent<TriggerChainedEvent>();
        trigger.TriggerEvent(triggerChain);
    }

    private void ClosePopupAction()
    {
        // Reads the closed_popup key, unlike PopPopupAction, which uses popped_popup.
        string popupID = GetReferenceValue("closed_popup");

        if (popupID != null)
        {
            ServiceLocator.Popups.ClosePopupByName(popupID);
        }
        else
        {
            GameLog.fatal("closed_popup not found in data for: " + this.ActionName);
        }
    }

    //Triggers that don't actually get into scenario.json, but still have scenario actions and requirements.
    public static bool Check(string type)
    {
        // Only SummonHeroComplete has a check; any other type returns false.
        switch (type)
        {
            case "SummonHeroComplete": return TriggerAction.CheckSummonHero();
        }
        return false;
    }

    public static bool CheckSummonHero()
    {
        Dictionary<string, object> TriggerData = new Dictionary<string, object>();
        // The actions live on the e_triggerevents_summon_complete template, and the result is
        // whatever its ProcessActions returns.
        UnityEngine.GameObject triggerTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_triggerevents_summon_complete", false);
        TriggerEventsComponent triggerEvents = triggerTemplate.GetComponent<TriggerEventsComponent>();
        return triggerEvents.ProcessActions(TriggerData);
    }

    private void CenterMapAction()
	{
		string targetname = GetReferenceValue("target_id");

		if(targetname != null)
		{
			// Needs a WorldMapScene object in the scene; without it only a warning is logged.
			UnityEngine.GameObject worldMapScene =  UnityEngine.GameObject.Find("WorldMapScene");
			if(worldMapScene != null)
			{
				UnityEngine.GameObject target = UnityEngine.GameObject.Find(targetname);

				if(target != null)
				{
					// The single target is passed as both endpoints.
					worldMapScene.GetComponent<WorldMapScene>().CenterCameraBetween(target,target);

					//do trigger chain
					string triggerChain = null;
					// Unlike SelectAnEmptySlot, this creates the chained event only when
					// trigger_chain is yes.
					if(GetReferenceValue("trigger_chain") == "yes")
					{
						triggerChain = this.ActionName;
						UnityEngine.GameObject EventObject = new UnityEngine.GameObject("EventObject");
                        TriggerChainedEvent trigger = EventObject.AddComponent<TriggerChainedEvent>();
                        trigger.TriggerEvent(triggerChain);

					}
				}
			}
			else
			{
				GameLog.warn("World Map SCene Not Found for: " + ActionName);
			}
		}
		else
		{
			GameLog.warn("target_id not found in data for: " + ActionName);
		}
	}

}
