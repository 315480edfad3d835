/*
 * Sets up horde-mode waves and applies encounter stat buffs for a battle scene, then tears the
 * battle down. A wave starts with renderNextWaveAnnouncement and renderWaveIntroTween. Each foe's
 * run-in tween reports back to hordeActorIntroTweenComplete, and once the introduced count matches
 * the actor count the first turn is generated. Stat buffs from horde bonus objects, the horde's
 * enemy percent, the PvP event boost and the stat-based event or mission entries are built as
 * dictionaries of stat name to amount and passed to Slot.AddEncounterPercentBuff or
 * AddEncounterBuff. Streak rewards appear in a popup whose confirm callback advances to the next
 * horde wave, and UnloadStuff releases battle assets before picking the next scene by battle type.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class BattleScene : BaseScene
{
    public delegate void PlayerDeathHandler();
    public delegate void PlayerReviveHandler();

    /// <summary>
    /// Groups the acting slot, the target slot and the ability used in one action; IsPlayerTeam
    /// reads Target from it.
    /// </summary>
    protected struct AbilityUsage
    {
        public Slot User { get; set; }
        public Slot Target { get; set; }
        public AbilityComponent Ability { get; set; }
    }

    /// <summary>
    /// Plays the fight-text banner for the coming wave. It creates the banner from the cached
    /// "FightText" prefab on first use and reuses that instance for later waves.
    /// </summary>
    protected void renderNextWaveAnnouncement()
    {
        if (m_FightText == null)
        {
            m_FightText = Instantiate(ServiceLocator.ResourceCache.GetGameObject("FightText")) as GameObject;
        }
        FightTextAnimationBehavior fightAnimation = m_FightText.GetComponent<FightTextAnimationBehavior>();
        // The completion callback name is set to an empty string, so the banner calls no handler
        // on this scene object when it finishes.
        fightAnimation.callbackTarget = gameObject;
        fightAnimation.onCompleteCallback = string.Empty;
        // The banner's first flag is true only while the horde sits at its boss node; the
        // last-encounter and win flags are always false for a wave announcement.
        bool isFinalEncounter = GameState.Player.CurrentHorde.IsAtBossNode;
        bool isLastEncounter = false;
        bool isWin = false;
        m_FightText.GetComponent<FightTextAnimationBehavior>().play(isFinalEncounter, isLastEncounter, isWin, true);
    }

    /// <summary>
    /// Starts the walk-in for a new wave: it sets the walking state, plays the step clip and starts
    /// one run-in tween per foe.
    /// </summary>
    protected void renderWaveIntroTween()
    {
        CharsWalking = true;
        ServiceLocator.SoundManager.PlayClip("Step2Clip", true);
        for (int i = 0; i < FoeActors.Count; i++)
        {
            Slot actor = FoeActors[i];
            // Each tween names hordeActorIntroTweenComplete by string as its finish handler, so
            // renaming that method breaks the wave start.
            slotActorRunsIn(actor,500,-1, "hordeActorIntroTweenComplete", true);
        }

        // Foe health bars are switched on as the walk begins, not after the tweens end.
        foreach (Slot slot in FoeTeam.Squad.Slots) 
		{
			slot.Animation.Character.healthBarVisible = true;
		}
    }

    /// <summary>
    /// Runs once per finished intro tween. The shared handler runs first, then the turn loop starts
    /// only when numActorsIntroduced equals the size of m_allActors, so a wave of 3 foes beside 3
    /// heroes starts on the sixth arrival.
    /// </summary>
    protected void hordeActorIntroTweenComplete(Hashtable options)
    {
        actorIntroTweenComplete(options);
        if (numActorsIntroduced == m_allActors.Count)
        {
            // start battle
            generateNextTurn();
        }
    }
    /// <summary>
    /// Adds up the horde's bonus objects per stat and applies the totals to every player slot as
    /// percent buffs. Only the attributes Magic, MagicDefense, Attack and Defense are counted, and
    /// objects naming any other attribute are skipped. For example, two Attack bonuses of 5 and 10
    /// give one "Attack" entry of 15.
    /// </summary>
    public void ApplyHordeBonusBuffs()
    {
        Dictionary<string, object> bonusBuffs = new Dictionary<string, object>();
        bool foundBuffs = false;
        foreach (GameObject hordeBonusObject in GameState.Player.CurrentHorde.CurrentBonusObjects)
        {
            if (hordeBonusObject.GetComponent<HordeBonusBuffComponent>().TargetAttribute == "Magic")
            {
                if (bonusBuffs.ContainsKey("Magic"))
                {
                    double oldValue = Convert.ToDouble(bonusBuffs["Magic"]);
                    oldValue += hordeBonusObject.GetComponent<HordeBonusBuffComponent>().Value;
                    bonusBuffs["Magic"] = oldValue;
                }
                else
                {
                    bonusBuffs.Add("Magic", hordeBonusObject.GetComponent<HordeBonusBuffComponent>().Value);
                    // foundBuffs is set only when a key is first added; later hits on a key that
                    // already exists leave it as it is.
                    foundBuffs = true;
                }
            }
            if (hordeBonusObject.GetComponent<HordeBonusBuffComponent>().TargetAttribute == "MagicDefense")
            {
                if (bonusBuffs.ContainsKey("MagicDefense"))
                {
                    double oldValue = Convert.ToDouble(bonusBuffs["MagicDefense"]);
                    oldValue += hordeBonusObject.GetComponent<HordeBonusBuffComponent>().Value;
                    bonusBuffs["MagicDefense"] = oldValue;
                }
                else
                {
                    bonusBuffs.Add("MagicDefense", hordeBonusObject.GetComponent<HordeBonusBuffComponent>().Value);
                    foundBuffs = true;
                }
            }
            if (hordeBonusObject.GetComponent<HordeBonusBuffComponent>().TargetAttribute == "Attack")
            {
                if (bonusBuffs.ContainsKey("Attack"))
                {
                    double oldValue = Convert.ToDouble(bonusBuffs["Attack"]);
                    oldValue += hordeBonusObject.GetComponent<HordeBonusBuffComponent>().Value;
                    bonusBuffs["Attack"] = oldValue;
                }
                else
                {
                    bonusBuffs.Add("Attack", hordeBonusObject.GetComponent<HordeBonusBuffComponent>().Value);
                    foundBuffs = true;
                }
            }
            if (hordeBonusObject.GetComponent<HordeBonusBuffComponent>().TargetAttribute == "Defense")
            {
                if (bonusBuffs.ContainsKey("Defense"))
                {
                    double oldValue = Convert.ToDouble(bonusBuffs["Defense"]);
                    oldValue += hordeBonusObject.GetComponent<HordeBonusBuffComponent>().Value;
                    bonusBuffs["Defense"] = oldValue;
                }
                else
                {
                    bonusBuffs.Add("Defense", hordeBonusObject.GetComponent<HordeBonusBuffComponent>().Value);
                    foundBuffs = true;
                }
            }
        }
        // If no counted attribute was found, the player slots are left untouched.
        if (foundBuffs) // its faster to check for this then to always cycle through the player slot buffs
        {
            foreach (Slot playerSlot in PlayerTeam.Squad.Slots)
            {
                playerSlot.AddEncounterPercentBuff(bonusBuffs);
            }
        }
    }
    
    /// <summary>
    /// Applies the horde's EnemyBuffPercent as the same percent buff to each of eight stat keys on
    /// every foe slot. For example, a value of 20 puts 20 under Defense, Magic, Attack, Luck,
    /// MagicDefense, Critical, Hp and maxHP. A zero or negative value applies nothing.
    /// </summary>
    public void BuffHordeEnemyWave()
    {
        Dictionary<string, object> buffs = new Dictionary<string, object>();
        float buffAmount = GameState.Player.CurrentHorde.EnemyBuffPercent;
        if (buffAmount > 0)
        {
            buffs["Defense"] = buffAmount;
            buffs["Magic"] = buffAmount;
            buffs["Attack"] = buffAmount;
            buffs["Luck"] = buffAmount;
            buffs["MagicDefense"] = buffAmount;
            buffs["Critical"] = buffAmount;
            buffs["Hp"] = buffAmount;
            buffs["maxHP"] = buffAmount;
            foreach (Slot enemySlot in FoeTeam.Squad.Slots)
            {
                enemySlot.AddEncounterPercentBuff(buffs);
            }
        }
    }

    /// <summary>
    /// Adds mana to a team's pool stored in SecureDict under the key team.Type plus "_currentMana",
    /// capped at team.MaxMana. With 8 mana, an amount of 5 and a max of 10, the pool becomes 10.
    /// Only the upper bound is enforced.
    /// </summary>
    public void ManaDorkBuff(BattleTeam team, int amount)
    {
        int mana = SecureDict.getIntVal(team.Type + "_currentMana");
        mana += amount;
        mana = Math.Min(mana, team.MaxMana);
        SecureDict.setIntVal (team.Type + "_currentMana", mana); 
    }

    /// <summary>
    /// Points the scene at a new background and starts loading its bundle. backgroundHasLoaded is
    /// cleared before Load is called, with onBackgroundBundleLoaded as the completion handler.
    /// </summary>
    public void SetupNewHordeBackground(string NewBackground)
    {
        BackgroundName = NewBackground;
        BackgroundBundle = new CompositeBundle();
        BackgroundBundle.bundleName = NewBackground.GetBundleName();
        backgroundHasLoaded = false;
        BackgroundBundle.Load(new BundleLoaded(onBackgroundBundleLoaded));
    }


    /// <summary>
    /// Shows the horde's pending streak reward and clears the pending list. The title is localized
    /// with the player's current amount of the horde currency as the numWisps variable.
    /// </summary>
    public void ShowStreakRewards()
    {
        if (GameState.Player.CurrentHorde.StreakRewardsToShow != null)
        {
            Dictionary<string, string> locVariables = new Dictionary<string, string>();
            locVariables.Add("numWisps", GameState.Player.GetResourceValue(GameState.Player.CurrentHorde.HordeCurrencyEntityName).ToString());
            int i = 0;
            foreach (Grant grant in GameState.Player.CurrentHorde.StreakRewardsToShow)
            {
                // The loop stops after the first grant, so at most one popup opens even when
                // several grants are pending.
                if (i > 0)
                {
                    break;
                }
                string rewardString = grant.Quantity.ToString() + "x " + HB.Loc("entity_" + grant.EntityTemplateId + "_MarketName", "MarketItems");
                // The popup names ClaimedStreakRewards by string as its confirm handler on this
                // scene object, which is how the next wave starts after a reward.
                OKPopupBehavior.Open(HB.LocWithParams(GameState.Player.CurrentHorde.EventEntityName + "_streak_bonus_title", "Events", locVariables), rewardString, gameObject, "ClaimedStreakRewards");
                i++;
            }
            // The list is replaced with an empty one rather than null, so a later call still
            // enters the block but opens no popup.
            GameState.Player.CurrentHorde.StreakRewardsToShow = new List<Grant>();
        }
    }

    /// <summary>
    /// Overrides BaseScene so this scene reports that chat is not shown.
    /// </summary>
    public override bool ShowChat()
    {
        return false;
    }

    /// <summary>
    /// Confirm handler of the streak reward popup: it plays the purchase stinger, then moves on to
    /// the next horde wave.
    /// </summary>
    protected void ClaimedStreakRewards()
    {
        ServiceLocator.SoundManager.PlayClip("HB Store Purchase Stinger");
        nextHordeWave();
    }

    /// <summary>
    /// Looks up the script buffs for this slot's hero template and applies them to the slot at
    /// once.
    /// </summary>
    public void SetupEventScriptBuffs(Slot slot)
    {
        AddCombatBuffsForHero(slot, GetEventScriptBuffs(slot.EntityInstance.GetEntityTemplateId()));
    }

    /// <summary>
    /// Returns the scripted combat buffs for a hero, checking sources in order: raid template
    /// first, then the active event, then the current mission. For a non-raid battle, the event's
    /// buffs are used only if the event's status in the player's event data is "active" and either
    /// it is a PvP event in a PvP battle that is not a map PvP battle, or the current mission
    /// belongs to the event. Otherwise the mission's buffs are returned, or null when there is no
    /// mission.
    /// </summary>
    public List<EventScriptMemberAbilityConfiguration> GetEventScriptBuffs(string heroId)
    {
        if (IsRaidBattle)
        {
            GameObject raidTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(RaidID);
            RaidComponent raid = raidTemplate.GetComponent<RaidComponent>();
            return raid.GetCombatBuffsForHero(heroId);
        }
        else
        {
            GameObject missionObject = GameState.Player.CurrentMission;
            if(GameState.Player.HasActiveEvents &&
               CurrentEvent!=null && 
               GameState.Player.Events[CurrentEvent.GetEntityTemplateId()]["status"].ToString() == "active")
            {
                bool setupBuffs = false;
                if(CurrentEvent.EventType == "pvp" && IsPvpBattle && !IsMapPvpBattle){
                    setupBuffs = true;
                }
                if (setupBuffs
                    || (missionObject!=null && CurrentEvent.IsEventMission(missionObject.name))){
                    return CurrentEvent.GetCombatBuffsForHero(heroId);
                }
            }   
            if (missionObject == null)
            {
                return null;
            }
            MissionComponent mission = missionObject.GetComponent<MissionComponent>();
            return mission.GetCombatBuffsForHero(heroId);
        }
    }

    /// <summary>
    /// Applies each scripted entry to a slot, choosing by its fields: an ability name fires that
    /// ability, a TargetStat of "All" gives an equal percent buff to eight stats,
    /// "EventCommanderLevel" raises the hero's level bonus, and any other stat gets a single
    /// percent or flat buff. A null list does nothing.
    /// </summary>
    public void AddCombatBuffsForHero(Slot slot, List<EventScriptMemberAbilityConfiguration> heroAbilities)
    {
        if (heroAbilities != null)
        {
            foreach (EventScriptMemberAbilityConfiguration heroBuff in heroAbilities)
            {
                if (!String.IsNullOrEmpty(heroBuff.AbilityToUse))
                {
                    GameObject ability = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroBuff.AbilityToUse);
                    AbilityComponent ac = ability.GetComponent<AbilityComponent>();
                    string targetSelection = ac.TargetSelection;
                    List<Slot> targets = new List<Slot>();
                    // Self and single-friendly abilities target only the given slot, and
                    // group-friendly abilities target every actor on the same team. Any other
                    // TargetSelection leaves the list empty, so the ability is skipped.
                    if (targetSelection == "alivesinglefriendly" || targetSelection == "aliveself")
                    {
                        targets.Add(slot);
                    }
                    else if (targetSelection == "alivegroupfriendly")
                    {
                        foreach (Slot teamActor in m_allActors)
                        {
                            if (teamActor.Team == slot.Team)
                            {
                                targets.Add(teamActor);
                            }
                        }
                    }
                    if (targets.Count > 0)
                    {
                        foreach (Slot target in targets)
                        {
                            // For each target, the ability details are worked out with the queued
                            // buff items, then the hit effect and buff particles play and the use
                            // is broadcast.
                            AbilityUseDetails result = CurrentResult.CalculateAbilityDetails(slot, target, ac, QueuedBuffItems);
                            SpecialAttackAnimationSequence.PlayVFX(
                                ac.HitEffect,
                                target, ac.Affinity,
                                ac.TargetAttribute,
                                null,
                                false,
                                null);
                            target.ActivateBuffParticleEffects();
                            BroadcastAbilityUsed(slot, target, ac);
                        }
                    }
                }
                else if (heroBuff.TargetStat == "All")
                {
                    Dictionary<string, object> buffs = new Dictionary<string, object>();
                    float buffAmount = (float)heroBuff.Amount;
                    buffs["Defense"] = buffAmount;
                    buffs["Magic"] = buffAmount;
                    buffs["Attack"] = buffAmount;
                    buffs["Luck"] = buffAmount;
                    buffs["MagicDefense"] = buffAmount;
                    buffs["Critical"] = buffAmount;
                    buffs["Hp"] = buffAmount;
                    buffs["maxHP"] = buffAmount;
                    slot.AddEncounterPercentBuff(buffs);
                }
                else if(heroBuff.TargetStat == "EventCommanderLevel")
                {
                    // The level bonus closes the gap between the hero and the squad commander,
                    // comparing CurrentLevel minus LevelBonus for both. A commander at 20 and a
                    // hero at 15, both with bonus 0, give a gap of 5, so the hero's LevelBonus
                    // becomes 5. A gap of zero or less, or no commander, changes nothing.
                    GameObject commander = slot.Squad.Commander;
                    if(commander != null)
                    {
                        int commanderLevel = commander.GetComponent<LevelUpComponent>().CurrentLevel - commander.GetComponent<LevelUpComponent>().LevelBonus;
                        int heroLevel = slot.EntityInstance.GetComponent<LevelUpComponent>().CurrentLevel - slot.EntityInstance.GetComponent<LevelUpComponent>().LevelBonus;

                        int levelGap = commanderLevel-heroLevel;
                        if(levelGap > 0)
                        {                  
                            slot.EntityInstance.GetComponent<LevelUpComponent>().LevelBonus = levelGap;
                        }
                    }
                }
                else
                {
                    Dictionary<string, object> buffs = new Dictionary<string, object>();
                    float buffAmount = (float)heroBuff.Amount;
                    buffs[heroBuff.TargetStat] = buffAmount;
                    // ModType picks percent or flat application. Any other value builds the
                    // dictionary but applies nothing.
                    if (heroBuff.ModType == "percent")
                    {
                        slot.AddEncounterPercentBuff(buffs);
                    }
                    else if (heroBuff.ModType == "flat")
                    {
                        slot.AddEncounterBuff(buffs);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Marks the PvP event boost as used and gives every player slot a percent buff of 2 on each of
    /// the eight stat keys. The amount is a constant, so the positive check always passes.
    /// </summary>
    public void PvPEventBoost()
    {
        UsedEventPvpBoost = true;
        Dictionary<string, object> buffs = new Dictionary<string, object>();
        float buffAmount = 2f;
        if (buffAmount > 0)
        {
            buffs["Defense"] = buffAmount;
            buffs["Magic"] = buffAmount;
            buffs["Attack"] = buffAmount;
            buffs["Luck"] = buffAmount;
            buffs["MagicDefense"] = buffAmount;
            buffs["Critical"] = buffAmount;
            buffs["Hp"] = buffAmount;
            buffs["maxHP"] = buffAmount;
            foreach (Slot PlayerSlot in PlayerTeam.Squad.Slots)
            {
                PlayerSlot.AddEncounterPercentBuff(buffs);
            }
        }
    }

    /// <summary>
    /// Tears the battle down and moves to the next scene. Cheats are reset, animation assets of
    /// minions, foes and players are unloaded, UI objects are destroyed, and player actors lose
    /// their turn flags, buffs and locks. After that the asset cache is flushed and a collection is
    /// forced, and the battle type chooses the destination.
    /// </summary>
    private void UnloadStuff()
    {
        // reset cheats
        if (GodMode)
        {
            // Turning god mode off also sets the global proc-chance override back to -1.
            GameConstants.OVERRIDE_PROC_CHANCE = -1f;
            GodMode = false;
        }




        // Minions that were already destroyed, or that have no animation component, are skipped.
        foreach (GameObject minion in SpawnedMinions)
        {
            if (minion != null)
            {
                AnimationComponent anim = minion.GetAnimation();
                if (anim != null)
                {
                    anim.UnloadAssets();
                }
            }
        }
        // FoeTeam is checked for null here, but PlayerTeam is used without a check below.
        if (FoeTeam != null)
        {
            foreach (Slot SlotToUnload in FoeTeam.Squad.Slots)
            {
                SlotToUnload.Animation.UnloadAssets();
                SlotToUnload.Animation.AnimationContainer = null;
                SlotToUnload.Animation.AnimationPrefab = null;
            }
        }
        foreach (Slot SlotToUnload in PlayerTeam.Squad.Slots)
        {
            SlotToUnload.Animation.UnloadAssets();
            SlotToUnload.Animation.AnimationContainer = null;
            SlotToUnload.Animation.AnimationPrefab = null;
        }
		(ServiceLocator.HUD.GetHudElement("e_resource_energy") as EnergyHUDElementBehavior).StopSubText();

        Destroy(Background);
		Destroy(AbilityBarLeft.gameObject);
		Destroy(m_SelectTargetText);
        if (ClickInterceptor != null)
        {
            Destroy(ClickInterceptor);
        }
        if (OpponentUI != null) Destroy(OpponentUI.gameObject);
        if (PlayerScreennameUI != null) Destroy(PlayerScreennameUI.gameObject);
        if (DungeonExplorerHUD != null) Destroy(DungeonExplorerHUD);
        
        // Only Background is set to null after the destroys; the other destroyed references keep
        // their fields.
        Background = null;
        foreach (Slot actor in PlayerActors)
        {
            actor.hasTakenTurn = false;
            actor.RemoveAllBuffs();
            actor.RemoveAllLocks();
        }

        // The flush and the forced collection run after the slot animation references are cleared,
        // so those assets count as unreferenced.
        ServiceLocator.ResourceCache.FlushUnreferencedAssets();
        GC.Collect();

        // Map battles first fire the end-encounter trigger events with the encounter id, then
        // route by outcome: debug mode goes to the town, a win returns to the map, and a loss
        // without fleeing outside map PvP clears the map state and goes to the world map. Fleeing,
        // or losing a map PvP battle, returns to the map.
        if (IsMapBattle || IsMapPvpBattle)
        {
            MapEncounter currentEncounter = GameState.CrossSceneState.CurrentEncounter;
            Dictionary<string, object> payload = new Dictionary<string, object>();
            payload.Add("encounter_id", currentEncounter.EncounterTemplateId);
            GameObject triggerTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_triggerevents_end_encounter");
            TriggerEventsComponent triggerEvents = triggerTemplate.GetComponent<TriggerEventsComponent>();
            triggerEvents.ProcessActions(payload);

            if (GameConstants.BATTLE_SCENE_DEBUG)
            {
                ServiceLocator.SceneManager.showScene("TownScene");
            }
            else
            {
                if (PlayerWon)
                {
                    ServiceLocator.SceneManager.showMapScene();
                }
                else if (!PlayerWon && !PlayerFled && !IsMapPvpBattle)
                {
                    // The clear-map transaction is queued and the local map, current node and
                    // override encounter are cleared before the world map is shown.
                    ClearMapTransaction clearMap = new ClearMapTransaction(null);
                    clearMap.queue();
                    GameState.Player.CurrentMap = null;
                    GameState.CrossSceneState.MapNodePlayerOn = null;
                    GameState.CrossSceneState.OverrideEncounter = null;
                    ServiceLocator.SceneManager.showScene("WorldMapScene");
                }
                else if(PlayerFled || (IsMapPvpBattle&&!PlayerWon))
                {
                    ServiceLocator.SceneManager.showMapScene();
                }
            }
        }
        else if (IsRaidBattle)
        {
            ServiceLocator.SceneManager.showScene("TownScene");
            // Raid battles return to the town and open the guild popup on its raids tab.
            GuildManagementPopup.OpenToGuildTab(GameState.Player.Guild, GuildManagementPopup.RAIDS);
        }
		else if (IsSparBattle) 
		{
            ServiceLocator.SceneManager.showScene("TownScene");
            // Spar battles return to the town and pass the loading screen a delegate that opens
            // the friend list.
            ServiceLocator.LoadingScreen.BeginShow(delegate {
                FriendsPopup.Open("friendlist");
            });
        }
        else if (IsPvpBattle)
        {
            ServiceLocator.SceneManager.showScene("PreCombatScene");
        }
        else if(IsHordeBattle)
        {
            // Horde battles go to the world map. Other battle types get no scene change from this
            // method.
            ServiceLocator.SceneManager.showScene("WorldMapScene");
        }
    }

    /// <summary>
    /// True when the usage's target belongs to the player's team, compared by TeamId.
    /// </summary>
    private bool IsPlayerTeam(AbilityUsage usage)
    {
        return usage.Target.Team.TeamId == PlayerTeam.TeamId;
    }

    private static void OpenFriendList()
    {
        FriendsPopup.Open("friendlist");
    }
}
