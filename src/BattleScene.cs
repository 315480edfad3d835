/*
 * Loads a battle's shared resources and character rigs, starts the battle once every loading
 * condition is met, then plays the intro and keeps actors depth-sorted and perspective-scaled each
 * frame. startCombatSimulation raises the LoadingCharacters and LoadingResources flags and fills
 * ResourcesToLoad. OnUpdate drains that queue, and character-creation callbacks re-run
 * checkForCharactersLoaded. CheckForPreloadComplete starts the battle only when both flags are
 * clear and the background, music and sync flags are set; it then calls SimulateBattle and
 * renderBattle. renderBattle tweens every actor in, and the arrivals counted in
 * actorIntroTweenComplete lead to renderBattleBegin. m_allActors, CharsWalking and nextMoveIn are
 * shared across these steps.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class BattleScene : BaseScene
{
	/// <summary>
	/// Builds the rig at BigCharacterSize when the slot's treatment is "boss" and at size 1
	/// otherwise. The callback counts one loading step and adds the container to the scene. It then
	/// re-checks all characters, so the last rig to finish is the one that can clear
	/// LoadingCharacters.
	/// </summary>
	private void addMapCharacter( AnimationComponent ac, Slot slot, float scale, int direction )
    {
        int sizeMult = 1;
        if( slot.VisualTreatment == "boss" )
        {
            sizeMult = AnimationComponent.BigCharacterSize;
        }
        
        ac.slot = slot;
        ac.createCharacterWithSize( scale, direction, sizeMult, delegate (AnimationComponent anim) {
			IncrementLoadingProgress();
			anim.playAnimation (anim.IdleState, true);
			slot.Direction = direction;
			slot.UpdateHealthBar(false);
            addAnimationContainerToScene( anim, slot, direction );
            slot.SetupVisualTreatment();
            checkForCharactersLoaded();
        } );
    }
	
	/// <summary>
	/// Acts only while a battle is running. It zeroes every foe's HP and plays their deaths.
	/// Setting nextMoveIn to 0 stops OnUpdate from calling BattleLoop. Horde battles leave hasEnded
	/// false, so this guard can pass again later in the same scene.
	/// </summary>
	protected void DefeatEnemies()
	{
		if( hasBegun && !hasEnded )
		{
			ServiceLocator.SoundManager.PlayClip("distorted_hammer_hit");
			for( int i = 0; i < FoeTeam.Squad.Slots.Count; ++i ) {
				FoeTeam.Squad.Slots[i].CurrentHp = 0;
				FoeTeam.Squad.Slots[i].PlayDead ();
			}
			
			nextMoveIn = 0.0f;
			if( !IsHordeBattle )
			{
				hasEnded = true;
			}
			
			handleWinState();
		}
	}
	
	/// <summary>
	/// Mirrors DefeatEnemies for the player side, but always sets hasEnded. It also hides the move
	/// indicator on the highlighted unit, checking each link of the chain for null first.
	/// </summary>
	protected void DefeatPlayer()
	{
		if( hasBegun && !hasEnded )
		{
			ServiceLocator.SoundManager.PlayClip("distorted_hammer_hit");
			for( int i = 0; i < PlayerTeam.Squad.Slots.Count; ++i ) {
				PlayerTeam.Squad.Slots[i].CurrentHp = 0;
				PlayerTeam.Squad.Slots[i].PlayDead();
			}

			if(CurrentPlayerUnitHighlighted != null && CurrentPlayerUnitHighlighted.Animation != null && CurrentPlayerUnitHighlighted.Animation.Character != null)
			{
				CurrentPlayerUnitHighlighted.Animation.Character.moveIndicatorVisible = false;
			}
			
			nextMoveIn = 0.0f;
			hasEnded = true;
			
			handleWinState();
		}
	}
	
	/// <summary>
	/// When the default meter presentation is used, this only waits for PreloadComplete. Otherwise
	/// it polls DownloadStatus each frame and hides the meter once the in-progress count equals the
	/// completed count, for example 3 started and 3 done.
	/// </summary>
	protected void DownloadInProgressUpdate() {
		if (m_UsingBattleDefaultMeterPresentation) {
			if (PreloadComplete) {
				EndRenderDownloadInProgress();
			}
		}
		else
		{
			DownloadStatus downloadStatus = DownloadStatus.Instance.Update ();
	
			DownloadProgressMeter.GetComponent<DownloadProgressMeter> ().UpdateStatus (downloadStatus);
	
	
			if (downloadStatus.DownloadsInProgress == downloadStatus.DownloadsComplete) {
				EndRenderDownloadInProgress ();
			}
		}
	}
	
	public override void OnUpdate()
	{
        if (GameConstants.BATTLE_LAG_STORM) {
            for (int i = 0; i < 100; i++) {
                GameLog.info("such lag.  much storm.  wow");
            }
        }

		// While any of these states is set, nothing below runs this frame, including resource
		// loading, sorting and BattleLoop.
		if ( IsCleaningUp || HordeRestState || HordeEndState || CharsWalking || EndStateStarted ) {
			return;
		}

		if (m_DownloadInProgressRendered) {
			DownloadInProgressUpdate ();
		}

		CheckResourcesQueue();
		checkForDebugKeys();


		if( IsMapBattle || IsPvpBattle || IsMapPvpBattle || IsHordeBattle || IsRaidBattle ) {
			// In horde battles, setup and the frame count wait until the player's CurrentHorde
			// exists, so SetupBattle runs on the first frame where it does.
			if( !IsHordeBattle || GameState.Player.CurrentHorde != null ) {
				if( FrameSinceStart == 0 ) {
					SetupBattle();
				}
	
				FrameSinceStart++;
			}
		}
		
		sortZ();
		forcePerspective();
        
		// A nextMoveIn of 0 disables the loop; otherwise BattleLoop runs once the scheduled time
		// has passed.
		if( nextMoveIn > 0 && nextMoveIn < Time.time ) {
			BattleLoop();
		}
	}
	
	/// <summary>
	/// Scales each actor linearly by screen height, so actors lower on screen look larger. At y =
	/// MaxY the scale is MinScale, and at y = MinY it is MaxScale. For example, with MinScale 0.8,
	/// MaxScale 1.0, MinY 0, MaxY 400 and y = 100, the scale is 0.8 + 300 * (0.2 / 400) = 0.95.
	/// Actors without a container are skipped.
	/// </summary>
	protected void forcePerspective()
	{
		if( m_allActors == null)
		{
			return;
		}

		for( int i = 0; i < m_allActors.Count; ++i ) {
			if(m_allActors[i].Animation.AnimationContainer != null)
			{
				Vector3 pos = m_allActors[i].Animation.AnimationContainer.transform.position;

	            float scale = MinScale + ( ( ( MaxY - pos.y ) ) * ( ( MaxScale - MinScale ) / ( MaxY - MinY ) ) );
				
				m_allActors[i].Animation.Character.SceneScaleModifier = scale ;
			}
		}
	}
	
	/// <summary>
	/// Skipped while rigs are still loading, because actors may not have containers yet. After
	/// sorting, the first actor gets z = CharacterDepthZ, the second 2 * CharacterDepthZ, and so
	/// on, so list order fixes the draw depth.
	/// </summary>
	public void sortZ()
    {
		if( m_allActors == null ) {
			return;
		}
		
		if (LoadingCharacters) {
			return;
		}

		m_allActors.Sort( CompareActorsByY );

        float z = CharacterDepthZ;
        foreach( Slot actor in m_allActors ) {
            actor.Animation.AnimationContainer.transform.setZ( z );
            z += CharacterDepthZ;
        }
    }
	
	/// <summary>
	/// Sort keys in order: dead actors come first, then higher Y, then a defender before an
	/// attacker at equal Y, then higher X, then higher ActorId. It returns 0 only when all of these
	/// tie.
	/// </summary>
	private static int CompareActorsByY( Slot a, Slot b ) {
		
		float aY = a.Animation.Y;
		float aX = a.Animation.X;
		
		float bY = b.Animation.Y;
		float bX = b.Animation.X;

		bool aDead = a.SortAsDead;
		bool bDead = b.SortAsDead;

		if (aDead == true && bDead == false) {
			return -1;
		} else if (bDead == true && aDead == false) {
			return 1;
		} else if (aY < bY) {
			return 1;
		} else if (aY > bY) {
			return -1;
		}
		//at the same position as someone, decide whose front
		else if( a.AnimAttacking && b.AnimDefending )
		{
			return 1;
		}
		else if( b.AnimAttacking && a.AnimDefending )
		{
			return -1;
		}

		if( aX < bX ) {
			return 1;
		} else if( aX > bX ) {
			return -1;
		}	
		
		if( a.ActorId < b.ActorId ) {
			return 1;
		} else if( a.ActorId > b.ActorId ) {
			return -1;
		}	
			
		return 0;
	}
	
	/// <summary>
	/// Both loading flags are raised before any loading starts, so CheckForPreloadComplete cannot
	/// fire early.
	/// </summary>
	public void startCombatSimulation()
	{
		LoadingCharacters = true;
		LoadingResources = true;
		
		if( Background == null ) {
			setupBackgroundAndForeground();
		}
		
		PrepareResourcesQueue();
			
        // Counts two steps per character on top of the resources. For example, 20 resources, 3
        // foes and 4 players give 20 + 7 * 2 = 34.
        LoadTotal = ResourcesToLoad.Count + ( FoeTeam.Squad.Slots.Count + PlayerTeam.Squad.Slots.Count ) * 2;

        m_allActors = new List<Slot>();
		
		CurrentResult = new BattleState();
		CurrentResult.Scene = this;
		
		// If the music has not loaded yet, only attemptedBgmPlay is recorded here. Otherwise the
		// clip comes from the default track, the scene's own bundle (horde, PvP or encounter
		// override), or the cross-scene battle bundle.
		if( bgmHasLoaded ) {
			if( combatMusic == DEFAULT_BGM ) {
				ServiceLocator.SoundManager.AddBackgroundMusic( DEFAULT_BGM );
			}
			else if( IsHordeBattle || IsPvpBattle || combatMusic == GameState.CrossSceneState.CurrentEncounter.EncounterMusicOveride) {
				ServiceLocator.SoundManager.AddBackgroundMusicFromBundle(BattleBGMBundle,combatMusic.GetAssetName());
			}else{
				ServiceLocator.SoundManager.AddBackgroundMusicFromBundle(GameState.CrossSceneState.BattleBGMBundle,combatMusic.GetAssetName());
			}
		}
		else {
			attemptedBgmPlay = true;
		}
		
		// Covers the case where every rig already finished loading before this call.
		checkForCharactersLoaded();
	}
	
	/// <summary>
	/// Collects foes first, then players. For each slot it takes the slot's non-null abilities plus
	/// its basic attack. Duplicates are kept here; PreloadResource removes them later.
	/// </summary>
	protected List<AbilityComponent> GetAllAbilities () {
	    
	    List<AbilityComponent> abilities = new List<AbilityComponent>();
	    for( int i = 0; i < FoeTeam.Squad.Slots.Count; ++i ) {
	        for( int a = 0; a < FoeTeam.Squad.Slots[i].Abilities.Count; ++a ) {
                if (FoeTeam.Squad.Slots[i].Abilities[a].Ability != null) {
                    abilities.Add(FoeTeam.Squad.Slots[i].Abilities[a].Ability);
                }
            }
            
            abilities.Add( FoeTeam.Squad.Slots[i].EntityInstance.GetComponent<ActionComponent>().BasicAttack.Ability );
        }

        for( int i = 0; i < PlayerTeam.Squad.Slots.Count; ++i ) {
            for( int a = 0; a < PlayerTeam.Squad.Slots[i].Abilities.Count; ++a ) {
                if (PlayerTeam.Squad.Slots[i].Abilities[a].Ability != null) {
	                abilities.Add(PlayerTeam.Squad.Slots[i].Abilities[a].Ability);
	            }
            }
		   
            abilities.Add( PlayerTeam.Squad.Slots[i].EntityInstance.GetComponent<ActionComponent>().BasicAttack.Ability );
        }

        return abilities;
    }
    
    protected List<CharacterAudioComponent> GetAllCharAudio () {
        List<CharacterAudioComponent> charAudio = new List<CharacterAudioComponent>();
        for( int i = 0; i < FoeTeam.Squad.Slots.Count; ++i ) {
            charAudio.Add( FoeTeam.Squad.Slots[i].CharacterAudio );
        }

        for( int i = 0; i < PlayerTeam.Squad.Slots.Count; ++i ) {
            charAudio.Add( PlayerTeam.Squad.Slots[i].CharacterAudio );
        }

        return charAudio;
    }
    
    /// <summary>
    /// Replaces any earlier queue. It queues fixed UI and sound assets first, then ability icons
    /// and effects, then each character's sounds.
    /// </summary>
    protected void PrepareResourcesQueue()
    {
        ResourcesToLoad = new Queue<string>();
        
        PreloadResource("as_sfx_laser_shot");
        PreloadResource("as_button_click");
        PreloadResource("GoldReward");
        PreloadResource("as_Step2Clip");
        PreloadResource("BasicButton");
        PreloadResource("AbilityBarLeft");
        PreloadResource("BattleInventoryPanel"); 
        PreloadResource("as_sfx_attack_success_01");
        PreloadResource("as_sfx_death_01");
        PreloadResource("ColoredText/DamageText");
        PreloadResource("ColoredText/ShoutText");
        PreloadResource("ColoredText/CriticalText");
        PreloadResource("as_ui_battle_start_swords_01");       
        PreloadResource("MarqueeText");
        
        // Preload all ability resources
        List<AbilityComponent> abilities = GetAllAbilities();
        for( int i = 0; i < abilities.Count; ++i )
        {
            AbilityComponent ability = abilities[i];

            if (ability != null)
            {
                PreloadResource (ability.Icon);

                PreloadFx (ability.DischargeEffect);
                PreloadFx (ability.HitEffect);
                PreloadFx (ability.ParticleEffect);
                PreloadFx (ability.TickEffect);
                PreloadFx (ability.MissEffect);
                PreloadFx (ability.AttackEffect);
            }
        }

        // preload all character audio
        List<CharacterAudioComponent> charAudio = GetAllCharAudio();
        for( int i = 0; i < charAudio.Count; ++i ) {
            PreloadAudio( charAudio[i] );
        }
    }

    /// <summary>
    /// Each of the seven sound names is queued with the "as_" prefix used for audio assets.
    /// </summary>
    protected void PreloadAudio ( CharacterAudioComponent charAudio ) {
        PreloadResource("as_" + charAudio.Attack);
        PreloadResource("as_" + charAudio.Block);
        PreloadResource("as_" + charAudio.Run);
        PreloadResource("as_" + charAudio.Death);
        PreloadResource("as_" + charAudio.Damage);
        PreloadResource("as_" + charAudio.Select);
        PreloadResource("as_" + charAudio.SelectDialog);
    }

    /// <summary>
    /// Sounds get the "as_" prefix and effects the "Fx/" path. Null or empty names are skipped, as
    /// is a null fx.
    /// </summary>
    protected void PreloadFx( FxComponent fx ) {
        if( fx != null ) {
            if( fx.PrimarySound != null && fx.PrimarySound != string.Empty ) {
                PreloadResource("as_"+fx.PrimarySound);
            }

            if( fx.SecondarySound != null && fx.SecondarySound != string.Empty ) {
                PreloadResource("as_"+fx.SecondarySound);
            }

            if( fx.PrimaryEffect == null || fx.PrimaryEffect.Effect == string.Empty ) {
            }
            else {
                PreloadResource("Fx/"+fx.PrimaryEffect.Effect);
            }

            if( fx.SecondaryEffect == null || fx.SecondaryEffect.Effect == string.Empty ) {
            }
            else {
                PreloadResource("Fx/"+fx.SecondaryEffect.Effect);
            }
        }
    }

    /// <summary>
    /// Ignores null or empty names and anything already queued, so shared assets load once.
    /// Contains scans the whole queue.
    /// </summary>
    protected void PreloadResource(string resourceName)
    {
        if (!string.IsNullOrEmpty(resourceName) && !ResourcesToLoad.Contains(resourceName))
        {
            ResourcesToLoad.Enqueue(resourceName);
        }
    }
	
    /// <summary>
    /// Does nothing once LoadingResources is false. Otherwise it dequeues and loads one resource,
    /// then calls itself until the queue is empty, so the whole queue drains within one call with
    /// recursion as deep as the queue is long. The empty queue clears the flag and re-checks
    /// preload completion.
    /// </summary>
    protected void CheckResourcesQueue()
    {
        if (this.LoadingResources)
        {
            if( this.ResourcesToLoad.Count > 0 )
            {
                string nextResource = this.ResourcesToLoad.Dequeue();
				
                ServiceLocator.LoadingScreen.SetText("Loading "+nextResource);
                ServiceLocator.ResourceCache.GetGameObject(nextResource);
                IncrementLoadingProgress();
            }

            if (this.ResourcesToLoad.Count == 0 )
            {
                this.LoadingResources = false;

                CheckForPreloadComplete();
            }
            else
            {
                CheckResourcesQueue();
            }
        }
    }

    /// <summary>
    /// A missing team or squad counts as not loaded. Every unloaded player rig is logged, but the
    /// foe scan stops at the first unloaded one. This only reports success; it never resets loading
    /// state.
    /// </summary>
    protected void checkForCharactersLoaded()
    {
		bool loaded = true;
		
		if( PlayerTeam != null && PlayerTeam.Squad != null )
		{
			for( int i = 0; i < PlayerTeam.Squad.Slots.Count; ++i )
			{
				if( !PlayerTeam.Squad.Slots[i].Animation.CharacterLoaded )
				{
					GameLog.info(PlayerTeam.Squad.Slots[i].Animation.gameObject.name+" not loaded");
					loaded = false;
				}
			}
		}
		else
		{
			loaded = false;
		}

		if( FoeTeam != null && FoeTeam.Squad != null )
		{
			for( int i = 0; i < FoeTeam.Squad.Slots.Count; ++i )
			{
				if( !FoeTeam.Squad.Slots[i].Animation.CharacterLoaded )
				{
					GameLog.info(FoeTeam.Squad.Slots[i].Animation.gameObject.name+" not loaded");
					loaded = false;
					break;
				}
			}
		}
		else
		{
			loaded = false;
		}

        if( loaded )
		{
            onCharactersLoaded();
        }
	}

    /// <summary>
    /// The flag guard lets this move loading forward only once per load, even though every rig
    /// callback reaches it.
    /// </summary>
    protected void onCharactersLoaded()
    {
        if( LoadingCharacters )
        {
            LoadingCharacters = false;
            CheckForPreloadComplete();
        }
    }
	
	protected void onSyncTransactionComplete()
	{
		syncEnsured = true;
		CheckForPreloadComplete();
	}
	
    /// <summary>
    /// Whichever of the six conditions is met last triggers the battle start. PreloadComplete is
    /// set before SimulateBattle, so later calls do nothing. SimulateBattle fills m_allActors
    /// before renderBattle and forcePerspective use them.
    /// </summary>
    protected void CheckForPreloadComplete()
    {
        if( !PreloadComplete &&
            !LoadingCharacters &&
            !LoadingResources &&
            backgroundHasLoaded &&
            bgmHasLoaded &&
			syncEnsured )
        {
			EndRenderDownloadInProgress();
            PreloadComplete = true;
            SimulateBattle( PlayerTeam, FoeTeam );
            renderBattle();
	        forcePerspective();
			FadeBlackScreen();
        }
    }
	
	protected void FadeBlackScreen()
	{
        // Fades the black overlay out over 0.5 seconds.
        AlphaFlasher.FadeOut( BlackScreen, 0.5f, false, false );
    }

	/// <summary>
	/// The flag ensures the meter is activated only once.
	/// </summary>
	protected void BeginRenderDownloadInProgress() {
		if (! m_DownloadInProgressRendered) {
			this.DownloadProgressMeter.SetActive (true);
			m_DownloadInProgressRendered = true;
		}
	}

	/// <summary>
	/// DownloadStatus is reset even when the meter was never shown.
	/// </summary>
	protected void EndRenderDownloadInProgress() {
		if (m_DownloadInProgressRendered) {
			this.DownloadProgressMeter.SetActive (false);
			m_DownloadInProgressRendered = false;
		}

		DownloadStatus.Reset ();
	}
	
    /// <summary>
    /// Player actors are initialized before foes, so players get ActorIds 0 to n-1 and foes follow.
    /// Hate lists are built only after every actor is in m_allActors. In the result, team index 0
    /// is the player and 1 is the foe.
    /// </summary>
    public void SimulateBattle( BattleTeam playerTeam, BattleTeam foeTeam )
    {
		PlayerTeam = playerTeam;
        FoeTeam = foeTeam;
		hasBegun = false;
		hasEnded = false;
		
		m_lastAssignedActorId = 0;
		initializeMana();

        InitializeTeam( PlayerTeam );
        InitializeTeam( FoeTeam );

        foreach( Slot actor in m_allActors ) {
            actor.InitializeHateList( this );
        }

		DidInitBattle = true;
		CurrentResult.Teams = new List<BattleTeam>();
		CurrentResult.Teams.Add( PlayerTeam );
		CurrentResult.Teams.Add( FoeTeam );
		CurrentResult.GenerateIndicies();
    }
	
	/// <summary>
	/// Map battles other than map PvP start from the encounter's mana; all other battles use the
	/// tuned initial value. StartingMana is captured before the horde override and before the cap.
	/// </summary>
	protected void initializeMana() 
	{
		if (IsMapBattle && !IsMapPvpBattle) 
		{
			PlayerTeam.CurrentMana = GameState.CrossSceneState.CurrentEncounter.PlayerStartingMana;
		} 
		else 
		{
			PlayerTeam.CurrentMana = Convert.ToInt16(ServiceLocator.GameTuningManager.InitialRoundMana);
		}

        PlayerTeam.StartingMana = PlayerTeam.CurrentMana;
        PlayerTeam.ManaInc = ServiceLocator.GameTuningManager.ManaPerTurn;
        PlayerTeam.MaxMana = Convert.ToInt16(GameState.Player.GetResourceValue("e_resource_mana_capacity"));

		// DidInitBattle is still false on the first SimulateBattle, so only then are the saved
		// horde mana, increment and turn number restored.
		if (IsHordeBattle && !DidInitBattle)
		{
			PlayerTeam.CurrentMana = GameState.Player.CurrentHorde.PlayerMana;
            PlayerTeam.ManaInc = GameState.Player.CurrentHorde.ManaInc;
			m_turnNumber = GameState.Player.CurrentHorde.TurnNumber;
		}

		// Caps mana at capacity; for example, 12 with a cap of 10 becomes 10.
		if (PlayerTeam.CurrentMana > PlayerTeam.MaxMana)
		{
			PlayerTeam.CurrentMana = PlayerTeam.MaxMana;
		}

		// Mirrors the final mana into SecureDict under the team type plus "_currentMana".
		SecureDict.setIntVal(PlayerTeam.Type + "_currentMana" , PlayerTeam.CurrentMana);
	}
	
    protected void InitializeTeam( BattleTeam team )
    {
        for( int i = 0; i < team.Squad.Slots.Count; ++i ) {
            Slot actor = team.Squad.Slots[i];
            
            actor.CurrentBattleScene = this;
            actor.Team = team;

			// Passes true only for foes in map or horde battles.
			actor.InitHealthBar((team == FoeTeam && ( IsMapBattle || IsHordeBattle ) ));
			actor.UpdateHealthBar(false);
			
			if (team == PlayerTeam) {
				actor.IsPlayerOwned = true;
			} else {
				actor.IsPlayerOwned = false;
			}
			
			actor.ActorId = m_lastAssignedActorId;
            m_lastAssignedActorId++;

            m_allActors.Add (actor);
            initializeSlotIndicatorsAndCallbacks( actor );
        }
    }
	
	/// <summary>
	/// Replaces any old tap event component. If the container has no sphere collider yet, it adds a
	/// tk2dButton that sends BattleCharacterTapEventCallback to this scene with the slot as Data.
	/// It also adds a sphere of radius 100 centred 50 units up. The radius is then multiplied by
	/// the slot's rig scale; this applies to the existing radius, so each call on the same
	/// container scales it again. Both indicators are moved to SelectUnitZ.
	/// </summary>
	protected void initializeSlotIndicatorsAndCallbacks( Slot slot ) {
		GameObject container = slot.Animation.AnimationContainer;

		if( container.GetComponent<BattleCharacterTapEvent>() != null ) {
			Destroy( container.GetComponent<BattleCharacterTapEvent>() );
		}

		if (container.GetComponent<SphereCollider> () == null) {
			tk2dButton tappable = container.AddComponent<tk2dButton> ();
			tappable.messageName = "BattleCharacterTapEventCallback";
			tappable.targetObject = this.gameObject;
			tappable.Data = slot;
			SphereCollider sphere = container.AddComponent<SphereCollider> ();
			sphere.radius = 100f;
			sphere.center = new Vector3 (0, 50f, sphere.center.z);
		}
		
		// determine collider size based on visual treatment and apply
		container.GetComponent<SphereCollider> ().radius *= slot.GetRigScaleWithVisualTreatment();

		Vector3 position = slot.Animation.Character.SelectionIndicator.transform.position;
		position.z = SelectUnitZ;
		slot.Animation.Character.SelectionIndicator.transform.position = position;
		
		position = slot.Animation.Character.MoveIndicator.transform.position;
		position.z = SelectUnitZ;
		slot.Animation.Character.MoveIndicator.transform.position = position;
	}
	
	/// <summary>
	/// Starts at grid slot 1 and steps by 2 each time a slot already uses the current index. For
	/// example, existing indices 1 then 3 move the start to 5, and spawning two minions then uses 5
	/// and 7.
	/// </summary>
	public void SpawnMinions (string entityId, int amount, int level, BattleTeam team, string callback) {
		int gridSlot = 1;
        // search to see if we have minion slots filled, and if there are filled, offset the first added entity further to the back
        for (int i = 0; i < team.Squad.Slots.Count; i++) {
	        if (team.Squad.Slots[i].SlotConfiguration.SlotIndex == gridSlot) {
		        gridSlot += 2;
	        }
        }
        for (int i = 0; i < amount; i++) {
			addMinionToScene(entityId, level, gridSlot, team, callback);
			gridSlot += 2;
        }
	}
	
	/// <summary>
	/// Direction is 1 for the player side and -1 for foes. The entity is recorded in SpawnedMinions
	/// before the null check. All placement happens in the rig-creation callback.
	/// </summary>
	protected void addMinionToScene( string minionId, int level, int gridSlot, BattleTeam team, string callback ) {
		int direction = team == PlayerTeam ? 1 : -1;
		Slot actor = new Slot();

		GameObject newEntity = ServiceLocator.EntityTemplates.createEntityByName(minionId, false);
		SpawnedMinions.Add(newEntity);

		actor.CurrentBattleScene = this;

		actor.EntityInstance = newEntity;
		actor.Minion = true;
		actor.Team = team;
		actor.IsPlayerOwned = team == PlayerTeam ? true : false;
		
		if (newEntity != null) 
		{
			AnimationComponent animation = newEntity.GetAnimation();
			actor.Animation = animation;
			actor.Animation.ClearCharacterRig();

			animation.slot = actor;

			animation.createCharacter( animation.RigScaleX * actor.GetRigScaleWithVisualTreatment(), direction, delegate (AnimationComponent ac) {
				// Player minions start from the scaled left layout offset. Foe minions are
				// measured from the right screen edge plus twice the horizontal offset.
				int startPosX = direction == 1 ? (int)( SquadLayoutEngine.LAYOUT_OFFSET_LEFT * ( 960f / GameConstants.SCREEN_WIDTH ) ) : (int)( GameConstants.SCREEN_OFFSETX * 2 ) + GameConstants.SCREEN_WIDTH - (int) ( SquadLayoutEngine.LAYOUT_OFFSET_RIGHT * ( 960f / GameConstants.SCREEN_WIDTH ) );
				int startPosXOtherSide = direction == 1 ? -500 : 500;
				
				
				actor.gridI = 0;
				actor.gridJ = gridSlot;
				
				// For the player side, the grid position depends on the squad size before this
				// minion is added, which covers counts 1 to 4. Any other count keeps (0,
				// gridSlot).
				if (team == PlayerTeam) {
					switch (team.Squad.Slots.Count) {
						case 1:
							actor.gridI = 0;
							actor.gridJ = gridSlot;
							break;
						case 2:
							actor.gridI = 4;
							actor.gridJ = 2;
							break;
						case 3:
							actor.gridI = 1;
							actor.gridJ = 4;
							break;
						case 4:
							actor.gridI = 1;
							actor.gridJ = 0;
							break;
					}
				}
				
				SquadLayoutEngine.positionUnit(actor, startPosX, direction,  actor.gridI,  actor.gridJ);
				
				addAnimationContainerToScene( ac, actor, direction );
				initializeSlotIndicatorsAndCallbacks( actor );

                SlotConfiguration slotConfiguration = new SlotConfiguration();
                // Player minions always get slot index 5; foe minions take their grid slot.
                if (actor.IsPlayerOwned) {
	                slotConfiguration.SlotIndex = 5;
                }
                else {
                    slotConfiguration.SlotIndex = gridSlot;
                }
                slotConfiguration.RowPosition = "FRONT";
                actor.SlotConfiguration = slotConfiguration;

               	newEntity.GetComponent<LevelUpComponent>().CurrentLevel = level;
			    actor.SetLevel(level);
								
				m_allActors.Add( actor );
				team.Squad.Slots.Add( actor );
								
				addObjectToScene( newEntity );
				
				//put on ground right away
				actor.Animation.Y = actor.HomeY;
				
				//we call sort and pov immediately so that they are in the proper setup before tweening
				sortZ();
				forcePerspective();
				
				// The run-in starts 500 units off to the side the minion comes from.
				slotActorRunsIn( actor, startPosXOtherSide, direction, callback, true );
				
				actor.InitializeHateList( this );

				//add to hate list immediately
				foreach( Slot slot in m_allActors ) {
					if( slot != actor ) {
						slot.HateState.AddActor( actor );
					}
				}
			});
		}
	}

    /// <summary>
    /// Plays the victory pose once and makes idle the resting animation. Clearing CharsWalking lets
    /// OnUpdate run again.
    /// </summary>
    protected void minionTweenComplete ( Hashtable options ) {
        Slot actor = options["actor"] as Slot;
		actor.Animation.playAnimation (actor.Animation.VictoryState, false);
        actor.ActiveIdleAnimation = actor.Animation.IdleState;
		actor.Animation.Character.healthBarVisible = true;
        CharsWalking = false;
    }

    /// <summary>
    /// All of this runs only after the loading screen finishes hiding. The fight text, ability bar
    /// and inventory panel are created hidden and shown later in the battle.
    /// </summary>
    protected void renderBattle ()
    {
        ServiceLocator.LoadingScreen.BeginHide(delegate {
		
			m_FightText = Instantiate(ServiceLocator.ResourceCache.GetGameObject("FightText")) as GameObject;
			m_FightText.SetActive(false);
			
			setupAbilityBar();
			AbilityBarLeft.gameObject.SetActive (false);
			
			setupBattleInventoryPanel ();
			BattleInventoryPanel.gameObject.SetActive(false);
			
            positionPlayerActorsOnStage();
            positionFoeActorsOnStage();
			renderIntroTween();
		});
		
	}

    protected void renderIntroTween ()
    {
        // Setting CharsWalking pauses the main body of OnUpdate during the intro.
        CharsWalking = true;
		
		sortZ();
        ApplyGearBuffs();
		forcePerspective();
		
		ServiceLocator.SoundManager.PlayClip("Step2Clip", true);
        // Foes run in from 500 units right facing left. Dead player actors are snapped home and
        // shown dead without sound; live ones run in from 500 units left.
        for( int i = 0; i < FoeActors.Count; ++i ) {
            Slot actor = FoeActors[i];
            slotActorRunsIn( actor, 500, -1, "actorIntroTweenComplete", true );
        }

        for( int i = 0; i < PlayerActors.Count; ++i ) {
            Slot actor = PlayerActors[i];
			if(actor.CurrentHp <= 0 )
			{
				slotActorAutoIn( actor, 1);
				actor.PlayDeadSilent();
			}
			else
			{
				slotActorRunsIn( actor, -500, 1, "actorIntroTweenComplete", true );
			}
        }

		// In the 1.25 second delay, the fight text waits on the base tween time. Battles excluded
		// here show health bars at once instead, skipping dead allies.
		if ( !IsMapPvpBattle && !IsMapEventPvpBattle && !IsEventPvpBattle ) 
		{
			this.SetTimeout(1.25f, renderFightIntroTween);	
		}
		else
		{
			foreach( Slot enemy in FoeTeam.Squad.Slots ) {
				enemy.Animation.Character.healthBarVisible = true;
			}
			foreach( Slot ally in PlayerTeam.Squad.Slots ) {
				if(ally.CurrentHp > 0)
				{
					ally.Animation.Character.healthBarVisible = true;
				}
			}
		}
		
		if (PlayerTeam.Squad.Slots.Count <= 5) {
			handleGuestNpcs ();
		}
    }
	
	/// <summary>
	/// Each guest entry is read as a dictionary with Name and Level and spawned as one minion on
	/// the player side with the intro callback.
	/// </summary>
	protected void handleGuestNpcs () {
		 
		if (IsMapBattle && GameState.CrossSceneState.CurrentEncounter.GuestNpcs != null) {
			List<object> guestNpcs = GameState.CrossSceneState.CurrentEncounter.GuestNpcs;
			
			foreach (object o in guestNpcs) {
				Dictionary< string, object > npcData = o as Dictionary<string, object>;
				CharsWalking = true;
				SpawnMinions(npcData["Name"].ToString(), 1, Convert.ToInt32(npcData["Level"]), PlayerTeam, "actorIntroTweenComplete");
			}
		}
	}

    /// <summary>
    /// Places the actor at HomeX plus the offset and tweens it linearly to home over 1.25 to 1.75
    /// seconds. The random extra time spreads out the arrivals. The named callback runs on this
    /// scene with the actor in a hashtable.
    /// </summary>
    protected void slotActorRunsIn( Slot actor, int startPosXOffset, int rigDirection, string tweenCompleteCallback, bool isIntro )
    {
		actor.Animation.playAnimation (actor.Animation.WalkState, true);
        actor.Animation.X = actor.HomeX + startPosXOffset;
		actor.RenderingIntroTween = isIntro;
		actor.Animation.Character.rigDirection = rigDirection;
        Hashtable opts = new Hashtable();
        opts.Add("actor", actor);
        iTween.MoveTo(
            actor.Animation.AnimationContainer,
            iTween.Hash(
                "position", new Vector3( actor.HomeX, actor.HomeY, actor.Animation.AnimationContainer.transform.position.z ),
                "time", 1.25f + UnityEngine.Random.Range(0, 0.5f),
                "easeType", "linear",
                "oncomplete", tweenCompleteCallback,
                "oncompletetarget", this.gameObject,
                "oncompleteparams", opts
            )
        );
    }
    
    /// <summary>
    /// Skips the tween but still calls the intro callback, so the actor counts toward
    /// numActorsIntroduced.
    /// </summary>
    protected void slotActorAutoIn( Slot actor, int rigDirection )
    {
        actor.Animation.X = actor.HomeX;
		actor.Animation.Y = actor.HomeY;
		actor.RenderingIntroTween = true;
		actor.Animation.Character.rigDirection = rigDirection;
        Hashtable opts = new Hashtable();
        opts.Add("actor", actor);
		actorIntroTweenComplete( opts );
    }

    /// <summary>
    /// Snaps the actor exactly home after the tween. When arrivals equal m_allActors.Count, it
    /// stops the footstep loop and begins the battle. Minions added meanwhile raise that target.
    /// CharsWalking is cleared on every arrival.
    /// </summary>
    protected void actorIntroTweenComplete( Hashtable options )
    {
		Slot actor = options["actor"] as Slot;
		actor.Animation.playAnimation (actor.Animation.IdleState, true);
		
		if( actor.Animation.X != actor.HomeX ) {
			actor.Animation.X = actor.HomeX;
		}
		if( actor.Animation.Y != actor.HomeY ) {
			actor.Animation.Y = actor.HomeY;
		}
		
		actor.RenderingIntroTween = false;
        actor.ActiveIdleAnimation = actor.Animation.IdleState;

        numActorsIntroduced++;

		CharsWalking = false;
		
		if ( numActorsIntroduced == m_allActors.Count ) {
			ServiceLocator.SoundManager.StopClip("Step2Clip");
			renderBattleBegin();
		}
    }
	
	/// <summary>
	/// With the ability prompt open, back closes it and reverts the selection to the highlighted
	/// unit's basic attack. Otherwise it asks to quit the app.
	/// </summary>
	public override void HandleEscapeIntent () 
	{
		if (m_UseAbilityShown) {
			HideAbilityPrompt ();
			if (CurrentPlayerUnitHighlighted != null) {
				SelectedAbility = CurrentPlayerUnitHighlighted.EntityInstance
.GetComponent<ActionComponent> ().BasicAttack.Ability;
			}
			
			if (AbilityBarLeft != null) {
				AbilityBarLeft.SelectedAbility = SelectedAbility;
			}
			return;
		}
		else {
			YesNoPopup.Open( HB.Loc("close_app_prompt_title", "General"), HB.Loc("close_app_prompt_body", "General"), onQuitAppConfirmed );
		}
	}
	
	protected void onQuitAppConfirmed()
	{
		ServiceLocator.MainGame.Quit();
	}
	
	/// <summary>
	/// Unsubscribes itself first, then quits only if the pressed button's text matches the
	/// localized OK label.
	/// </summary>
	protected void alertButtonClicked( string text ) {
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
		
		if( text == HB.Loc("close_app_prompt_ok") ) {
			ServiceLocator.MainGame.Quit();
		}

	}

	private void alertCancelledEvent()
	{
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
		EtceteraAndroidManager.alertCancelledEvent -= alertCancelledEvent;
        GameLog.debug("alertCancelledEvent");
	}

    protected void renderFightIntroTween ()
    {
        // CatchUp runs before the animation starts.
        TimeShim.CatchUp();
	 	addObjectToScene( m_FightText );
		m_FightText.transform.position = new Vector3(GameConstants.SCREEN_CENTER, GameConstants.SCREEN_HEIGHT * 0.75f, m_FightText.transform.position.z);
		m_FightText.SetActive (true);
		m_FightText.SetLayerRecursively(GameConstants.DIALOG_2_LAYER);
		
		FightTextAnimationBehavior fightAnimation = m_FightText.GetComponent<FightTextAnimationBehavior>();
		fightAnimation.callbackTarget = this.gameObject;
		fightAnimation.onCompleteCallback = "SwordAnimationCompleteCallback";
		
		MapEncounter encounter = GameState.CrossSceneState.CurrentEncounter;
		// Boss and ambush flags apply only to map battles and are false otherwise.
		bool isBossFight = IsMapBattle ? encounter.IsBossFight : false;
		bool isAmbush = IsMapBattle ? encounter.Ambush : false;

		m_FightText.GetComponent<FightTextAnimationBehavior>().play( isBossFight, isAmbush, (IsMapPvpBattle || IsPvpBattle), IsHordeBattle );
	}
	
	/// <summary>
	/// Reached through the fight animation's completion message. It re-enables touch and UI input,
	/// then fires the encounter-start trigger, which includes the encounter id only in real map
	/// battles that are not raids.
	/// </summary>
	public void SwordAnimationCompleteCallback()
	{
		
		m_FightText.SetActive(false);
		IntroTweenRendered = true;

		EasyTouch.SetEnabled(true);
		tk2dUIManager.Instance.InputEnabled = true;

		MapEncounter encounter = GameState.CrossSceneState.CurrentEncounter;

		Dictionary<string, object> eventData = new Dictionary<string, object>();

		if(IsMapBattle && !GameConstants.BATTLE_SCENE_DEBUG && !IsRaidBattle)
		{
			eventData.Add("encounter_id", encounter.EncounterTemplateId);
		}

		GameObject eventTrigger = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_triggerevents_start_encounter", false);
		TriggerEventsComponent triggerEvents = eventTrigger.GetComponent<TriggerEventsComponent>();
		triggerEvents.ProcessActions(eventData);

		renderBattleBegin();
	}

	/// <summary>
	/// With a callback, tapping the shout calls that method on this scene. Without one, the shout
	/// carries the ability id and icon instead.
	/// </summary>
	protected void setupAbilityShoutText( string text, string abilityId, string icon, string callback )
	{
		ShoutTextAnimationBehavior shout = AbilityShouts.addShout(text, false, 0f, 0.25f, 0.5f, 0.5f, 0.5f);
		shout.showInfoButton = true;
		if( callback != null ) {
			shout.CallbackString = callback;
			shout.CallbackTarget = this.gameObject;
		}
		else {
			shout.entityId = abilityId;
			shout.icon = icon;
		}
	}

	public void showBattleInventoryFtue()
	{
		BattleInventoryPopup.Open();
	}

	/// <summary>
	/// Shows the inventory tutorial on the first opening only, then sets its flag. Shouts are
	/// pointed at the tutorial, and the panel fades in.
	/// </summary>
	protected void showBattleInventoryPanel()
	{
		if(!GameState.Player.HasSeenFlag("HasSeenBattleInvFtue"))
		{
			showBattleInventoryFtue();
			GameState.Player.incrementFlag("HasSeenBattleInvFtue");
		}
		AbilityShouts.updateShoutsWithCallback(this.gameObject, "showBattleInventoryFtue");
		BattleInventoryPanel.gameObject.SetActive(true);
		BattleInventoryPanel.FadeIn();
	}
	
	/// <summary>
	/// Closing discards queued buff items, resets the panel and finishes any pending shouts.
	/// </summary>
	protected void hideBattleInventoryPanel()
	{
		BattleInventoryPanel.FadeOut();
        QueuedBuffItems.Clear();
		BattleInventoryPanel.Reset();
		AbilityShouts.finishShouts ();
	}

}
