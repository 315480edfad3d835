/*
 * Runs one battle from opening to result. OnShow turns the static NextBattleType into the
 * Is…Battle flags. SetupBattle then builds both squads, starts loading music, background and
 * characters, and waits for the server's encounter start or a pre-fight Fight button by way of
 * syncEnsured and CheckForPreloadComplete. renderBattleBegin opens the fight once the banner and
 * every walk-in are done. From then on, BattleLoop runs one turn per TURN_TIME via nextMoveIn:
 * takeTurn picks an actor and ability, and handleWinState closes the fight or moves a horde run
 * on. Mana lives in SecureDict, keyed by team type, and GetMana, SetMana and AddMana are its only
 * readers and writers here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rest of the battle scene: its state, the set-up of the teams from the deck and the
/// encounter (or PvP opponent, or horde wave), the turn loop, the end of the fight, and the
/// members the PvP, horde and battle inventory screens call. A battle is started with
/// StartBattle(type) once its input is in place (CrossSceneState.CurrentEncounter for map and
/// test fights, PvpManager.currentOpponent for PvP, Player.CurrentHorde for a horde run).
/// </summary>
public partial class BattleScene : BaseScene
{
    /// <summary>
    /// These strings are all OnShow knows. Map, test, mappvp and mapeventpvp all set IsMapBattle.
    /// Pvp, eventpvp and spar all set IsPvpBattle. Horde and raid each set only their own flag, so
    /// one type can set several flags at once.
    /// </summary>
    public const string BATTLE_TYPE_MAP = "map";
    public const string BATTLE_TYPE_TEST = "test";
    public const string BATTLE_TYPE_MAP_PVP = "mappvp";
    public const string BATTLE_TYPE_MAP_EVENT_PVP = "mapeventpvp";
    public const string BATTLE_TYPE_PVP = "pvp";
    public const string BATTLE_TYPE_EVENT_PVP = "eventpvp";
    public const string BATTLE_TYPE_HORDE = "horde";
    public const string BATTLE_TYPE_RAID = "raid";
    public const string BATTLE_TYPE_SPAR = "spar";

    protected const string DEFAULT_BGM = "battle_music_01";
    protected const string DEFAULT_BACKGROUND = "Battle-Default:Background";
    /// <summary>
    /// This is the gap in seconds between turns (generateNextTurn). It is also the lifetime of each
    /// floating damage or heal number, so a number is gone before the next turn's numbers appear.
    /// </summary>
    protected const float TURN_TIME = 1f;
    /// <summary>
    /// CanAddBuffItem compares the queue length against this cap. With 1, a second item cannot be
    /// queued until the first is spent.
    /// </summary>
    protected const int MAX_QUEUED_BUFF_ITEMS = 1;
    /// <summary>
    /// setupBattleInventoryPanel builds this many item entries, 100 units apart on x (0, 100, 200).
    /// </summary>
    protected const int BATTLE_INVENTORY_SLOTS = 3;
    protected const float MinScale = 0.8f;
    protected const float MaxScale = 1f;
    protected const float MinY = 100f;
    protected const float MaxY = 400f;
    protected const float CharacterDepthZ = -1f;
    protected const float SelectUnitZ = -50f;

    /// <summary>
    /// The kind of the next battle the scene shows; read (and cleared) when it opens.
    /// </summary>
    public static string NextBattleType;
    /// <summary>
    /// OnShow copies this into RaidID only when the battle type is raid; every other type leaves
    /// RaidID null.
    /// </summary>
    public static string NextRaidId;

    public GameObject BlackScreen;
    public GameObject DownloadProgressMeter;
    public GameObject CharactersContainer;
    public GameObject PlayerBuffIcons;
    public AbilityShouts AbilityShouts;

    [NonSerialized] public AbilityBar AbilityBarLeft;
    [NonSerialized] public BattleInventoryPanel BattleInventoryPanel;
    [NonSerialized] public DungeonExplorerHUD DungeonExplorerHUD;
    [NonSerialized] public PvpOpponentUIBehavior OpponentUI;
    [NonSerialized] public PvpOpponentUIBehavior PlayerScreennameUI;
    [NonSerialized] public EventsComponent CurrentEvent;
    [NonSerialized] public AbilityComponent SelectedAbility;

    public BattleTeam PlayerTeam;
    public BattleTeam FoeTeam;
    public List<Slot> m_allActors;
    /// <summary>
    /// This battle state supplies the next actor, the targets and the damage figures for each turn.
    /// nextHordeWave makes it regenerate its indices whenever the foe roster changes.
    /// </summary>
    public BattleState CurrentResult;
    public Slot CurrentPlayerUnitHighlighted;
    /// <summary>
    /// These items wait here until a player attack kills a capturable foe. takeTurn passes the list
    /// only for player-owned attackers, and spendBuffItems empties it.
    /// </summary>
    public List<string> QueuedBuffItems = new List<string>();
    public string RaidID;
    /// <summary>
    /// While either horde flag is set, BattleLoop does nothing and handleWinState returns at once.
    /// This pauses the fight during the rest area and after the run's end.
    /// </summary>
    public bool HordeRestState;
    public bool HordeEndState;
    public bool IsMapBattle;
    public bool IsPvpBattle;
    public bool IsMapPvpBattle;
    public bool IsMapEventPvpBattle;
    public bool IsEventPvpBattle;
    public bool IsHordeBattle;
    public bool IsRaidBattle;
    public bool IsSparBattle;
    public bool PlayerWon;
    public bool PlayerFled;

    public event PlayerDeathHandler OnPlayerDeath;
    public event PlayerReviveHandler OnPlayerRevive;

    protected GameObject Background;
    protected GameObject m_FightText;
    protected GameObject m_SelectTargetText;
    protected GameObject ClickInterceptor;
    protected GameObject m_PreCombatElements;
    protected string BackgroundName;
    protected CompositeBundle BackgroundBundle;
    protected CompositeBundle BattleBGMBundle;
    protected string combatMusic;
    protected Queue<string> ResourcesToLoad;
    /// <summary>
    /// Current mana for each team is kept here under "&lt;team type&gt;_currentMana", and GetMana
    /// reads only from here. team.CurrentMana is written alongside it by SetMana but is not read
    /// back by the mana methods.
    /// </summary>
    protected SecureDictionary SecureDict = new SecureDictionary("battle");
    protected List<GameObject> SpawnedMinions = new List<GameObject>();
    protected List<AbilityUsage> AbilityUsages = new List<AbilityUsage>();

    protected bool hasBegun;
    protected bool hasEnded;
    protected bool LoadingCharacters;
    protected bool LoadingResources;
    protected bool PreloadComplete;
    protected bool backgroundHasLoaded;
    protected bool bgmHasLoaded;
    protected bool attemptedBgmPlay;
    protected bool syncEnsured;
    protected bool CharsWalking;
    protected bool IntroTweenRendered;
    protected bool DidInitBattle;
    protected bool IsCleaningUp;
    protected bool EndStateStarted;
    protected bool UsedEventPvpBoost;
    protected bool GodMode;
    protected bool m_UseAbilityShown;
    protected bool m_DownloadInProgressRendered;
    protected bool m_UsingBattleDefaultMeterPresentation = true;
    /// <summary>
    /// This is the time the next turn is due. generateNextTurn sets it TURN_TIME ahead; BattleLoop,
    /// handleWinState and handleHordeLost set it back to 0.
    /// </summary>
    protected float nextMoveIn;
    protected int FrameSinceStart;
    protected int LoadTotal;
    protected int LoadedSteps;
    /// <summary>
    /// renderBattleBegin waits until this reaches m_allActors.Count. nextHordeWave resets it to the
    /// number of actors staying on stage.
    /// </summary>
    protected int numActorsIntroduced;
    protected int m_lastAssignedActorId;
    /// <summary>
    /// The parity of this number chooses the acting team: even for the player, odd for the foes.
    /// openHordeRestArea stores it on the horde state.
    /// </summary>
    protected int m_turnNumber;

    /// <summary>
    /// OnShow stores the debug flag here before a test fight can force it on, and OnDestroy
    /// restores it.
    /// </summary>
    private bool m_PreviousDebugFlag;

    /// <summary>
    /// Both properties return the live slot lists of the teams, not copies. They throw a
    /// NullReferenceException if read before SetupBattle has built the teams.
    /// </summary>
    protected List<Slot> PlayerActors
    {
        get { return PlayerTeam.Squad.Slots; }
    }

    protected List<Slot> FoeActors
    {
        get { return FoeTeam.Squad.Slots; }
    }

    /// <summary>
    /// Shows the battle scene for a battle of the given kind.
    /// </summary>
    public static void StartBattle(string battleType)
    {
        // The type is parked in a static because the scene instance that reads it, in OnShow, is
        // the one showScene brings up.
        NextBattleType = battleType;
        ServiceLocator.SceneManager.showScene("BattleScene");
    }

    public override void OnShow()
    {
        // This registration is undone in OnHide only if no other battle scene has replaced it in
        // the meantime.
        GameState.CrossSceneState.CurrentBattleScene = this;
        if (ServiceLocator.HUD != null)
        {
            ServiceLocator.HUD.HUDEnabled = HUDEnabled;
        }
        // A missing type means a map fight. Clearing the static makes a later show without
        // StartBattle default to map again, rather than repeat the last type.
        string battleType = NextBattleType ?? BATTLE_TYPE_MAP;
        NextBattleType = null;
        // For example, "mappvp" sets IsMapBattle and IsMapPvpBattle but not IsPvpBattle. "spar"
        // sets IsPvpBattle and IsSparBattle. "test" sets only IsMapBattle, plus the debug flag
        // below.
        IsMapBattle = battleType == BATTLE_TYPE_MAP || battleType == BATTLE_TYPE_TEST || battleType == BATTLE_TYPE_MAP_PVP || battleType == BATTLE_TYPE_MAP_EVENT_PVP;
        IsMapPvpBattle = battleType == BATTLE_TYPE_MAP_PVP || battleType == BATTLE_TYPE_MAP_EVENT_PVP;
        IsMapEventPvpBattle = battleType == BATTLE_TYPE_MAP_EVENT_PVP;
        IsPvpBattle = battleType == BATTLE_TYPE_PVP || battleType == BATTLE_TYPE_EVENT_PVP || battleType == BATTLE_TYPE_SPAR;
        IsEventPvpBattle = battleType == BATTLE_TYPE_EVENT_PVP;
        IsSparBattle = battleType == BATTLE_TYPE_SPAR;
        IsHordeBattle = battleType == BATTLE_TYPE_HORDE;
        IsRaidBattle = battleType == BATTLE_TYPE_RAID;
        RaidID = IsRaidBattle ? NextRaidId : null;
        // The flag is saved before a test fight can switch it on, so OnDestroy can put back the
        // value from before this scene.
        m_PreviousDebugFlag = GameConstants.BATTLE_SCENE_DEBUG;
        if (battleType == BATTLE_TYPE_TEST)
        {
            // The debug launcher's fights skip the start trigger's encounter id and end in town.
            GameConstants.BATTLE_SCENE_DEBUG = true;
        }
    }

    /// <summary>
    /// The debug launcher's flag lasts as long as its battle, however the scene ends.
    /// </summary>
    void OnDestroy()
    {
        GameConstants.BATTLE_SCENE_DEBUG = m_PreviousDebugFlag;
    }

    public override void OnHide()
    {
        // SetupBattle may have switched touch and UI input off, and only the end of the banner
        // turns them back on elsewhere. Turning them on here means leaving mid-fight never strands
        // the next scene without input.
        EasyTouch.SetEnabled(true);
        tk2dUIManager.Instance.InputEnabled = true;
        // The reference is cleared only if it still points here, so a battle scene shown since
        // then keeps its registration.
        if (GameState.CrossSceneState.CurrentBattleScene == this)
        {
            GameState.CrossSceneState.CurrentBattleScene = null;
        }
    }

    /// <summary>
    /// Builds both teams, loads their characters, the background and the music, and tells the
    /// server the fight begins. PvP fights with a pre-fight screen wait for its Fight button.
    /// </summary>
    protected void SetupBattle()
    {
        // Map PvP and event PvP fights keep input on, so the player can use the pre-fight screen
        // created further down.
        if (!IsMapPvpBattle && !IsEventPvpBattle)
        {
            // Input stays off until the fight banner is done (SwordAnimationCompleteCallback).
            EasyTouch.SetEnabled(false);
            tk2dUIManager.Instance.InputEnabled = false;
        }
        // When more downloads are running than are finished, the scene switches from its default
        // loading meter to the download-in-progress presentation.
        if (DownloadStatus.Instance.Update().DownloadsInProgress > DownloadStatus.Instance.DownloadsComplete)
        {
            m_UsingBattleDefaultMeterPresentation = false;
            BeginRenderDownloadInProgress();
        }
        // The player team gets id 0 and the foes id 1. Each squad is built fresh, but the player's
        // slots are the deck's own objects (buildPlayerSquad).
        PlayerTeam = new BattleTeam(0, BattleTeam.TYPE_PLAYER, buildPlayerSquad());
        FoeTeam = new BattleTeam(1, BattleTeam.TYPE_FOE, buildFoeSquad());
        // Only the foe team's per-turn mana and cap are set here. SetMana clamps every mana change
        // to MaxMana.
        FoeTeam.ManaInc = ServiceLocator.GameTuningManager.ManaPerTurn;
        FoeTeam.MaxMana = ServiceLocator.GameTuningManager.FoeMaxMana;

        setupMusic();
        setupBackgroundAndForeground();
        setupAbilityBar();
        if (IsPvpBattle || IsMapPvpBattle)
        {
            setupNameBars();
        }
        // Direction 1 marks the player side and -1 the foe side. addAnimationContainerToScene uses
        // the same convention to pick the side and name of each character.
        foreach (Slot slot in PlayerTeam.Squad.Slots)
        {
            addMapCharacter(slot.Animation, slot, slot.Animation.RigScaleX, 1);
        }
        foreach (Slot slot in FoeTeam.Squad.Slots)
        {
            addMapCharacter(slot.Animation, slot, slot.Animation.RigScaleX, -1);
        }
        startCombatSimulation();
        if (IsHordeBattle)
        {
            // The run's HUD: its buffs, wave progress and the wave's loot, gone with the scene;
            // the party HUD counts the chests found.
            HordeHUDBehaviorScript.SetupHud();
            addObjectToScene(ServiceLocator.HordeHUD.gameObject);
            ServiceLocator.HordeHUD.HUDEnabled = true;
            ServiceLocator.HordeHUD.ShowPremiumCurrency(false);
            ServiceLocator.HordeHUD.SetProgressbar(GameState.Player.CurrentHorde.Progress);
            ServiceLocator.HordeHUD.SetupBuffs();
            ServiceLocator.HordeHUD.UpdateLootIcon(GameState.Player.CurrentHorde.LootChestType);
            DungeonExplorerHUD = DungeonExplorerHUD.Show(true);
            addObjectToScene(DungeonExplorerHUD.gameObject);
        }

        // A map fight that is not PvP (test fights included) asks the server to begin the
        // encounter. syncEnsured turns true only in that transaction's callback, whether or not it
        // succeeded.
        if (IsMapBattle && !IsMapPvpBattle)
        {
            BeginEncounterTransaction transaction = new BeginEncounterTransaction(GameState.CrossSceneState.CurrentEncounter.EncounterTemplateId);
            transaction.SuccessCallback = onSyncTransactionComplete;
            transaction.queue();
        }
        else if (IsMapPvpBattle)
        {
            // The pre-fight screen for map PvP gets this scene and leaves syncEnsured false. Its
            // Fight button (StartMapPvP) is what lets loading finish.
            m_PreCombatElements = ServiceLocator.ResourceCache.Create("PreMapPvPCombatSceneElements");
            addObjectToScene(m_PreCombatElements);
            m_PreCombatElements.GetComponent<PreMapPvpCombatSceneElementsBehavior>().Setup(this);
        }
        else if (IsEventPvpBattle)
        {
            m_PreCombatElements = ServiceLocator.ResourceCache.Create("PreEventPvPCombatSceneElements");
            addObjectToScene(m_PreCombatElements);
            m_PreCombatElements.GetComponent<PreEventPvpCombatSceneElements>().Setup(this);
        }
        else
        {
            // Plain PvP, spar, horde and raid fights need neither a server start nor a pre-fight
            // screen, so sync counts as done at once.
            syncEnsured = true;
        }
    }

    protected void onSyncTransactionComplete(BaseTransaction transaction)
    {
        // A failed start is only logged. The battle still goes ahead, because syncEnsured is set
        // either way and preload is rechecked.
        if (!transaction.Successful)
        {
            GameLog.warn("Encounter not begun on the server: " + transaction.ErrorMessage);
        }
        syncEnsured = true;
        CheckForPreloadComplete();
    }

    /// <summary>
    /// The deck's squad for this fight. The slots are the deck's own, so a horde run carries its
    /// damage from wave to wave; any other fight starts at full health.
    /// </summary>
    protected Squad buildPlayerSquad()
    {
        // The squad configuration is shared with the deck, not copied. Skipped slots leave the
        // rest with their deck SlotIndex, so the indices can have gaps.
        Squad squad = new Squad();
        squad.SquadConfiguration = GameState.Deck.Squad.SquadConfiguration;
        foreach (Slot slot in GameState.Deck.Squad.Slots)
        {
            if (slot == null || slot.EntityInstance == null)
            {
                continue;
            }
            // prepareSlot clears the slot's team, procs and turn flag and rebuilds its unlocked
            // ability list before the slot joins the new squad.
            prepareSlot(slot);
            // Only a horde run keeps DamageTaken. A hero hurt in wave 1 starts wave 2 with the
            // same damage, while any other fight resets it to 0.
            if (!IsHordeBattle)
            {
                slot.DamageTaken = 0;
            }
            squad.Slots.Add(slot);
            squad.Cards.Add(slot.EntityInstance);
        }
        return squad;
    }

    protected Squad buildFoeSquad()
    {
        Squad squad = new Squad();
        // A PvP foe squad reuses the opponent's own slots. Their damage is always reset, and empty
        // slots are skipped.
        if (IsPvpBattle || IsMapPvpBattle)
        {
            foreach (Slot slot in ServiceLocator.PvpManager.currentOpponent.Squad.Slots)
            {
                if (slot.EntityInstance == null)
                {
                    continue;
                }
                prepareSlot(slot);
                slot.DamageTaken = 0;
                squad.Slots.Add(slot);
                squad.Cards.Add(slot.EntityInstance);
            }
            return squad;
        }
        // Each foe entry is a dictionary with "Name", an optional "VisualTreatment" and an
        // optional "Level", which defaults to 1. A horde run reads its current encounter; every
        // other fight reads the cross-scene one.
        MapEncounter encounter = IsHordeBattle ? GameState.Player.CurrentHorde.CurrentEncounter : GameState.CrossSceneState.CurrentEncounter;
        for (int i = 0; i < encounter.Foes.Count; i++)
        {
            Dictionary<string, object> foeData = encounter.Foes[i] as Dictionary<string, object>;
            GameObject foe = ServiceLocator.EntityTemplates.createEntityByName(foeData["Name"].ToString());
            // A name the entity templates cannot create is skipped. The next foe still takes its
            // own index i, so the SlotIndex values can skip a number.
            if (foe == null)
            {
                continue;
            }
            Slot slot = new Slot();
            slot.EntityInstance = foe;
            slot.EntityId = foe.GetEntityId();
            slot.VisualTreatment = foeData.GetOrDefault("VisualTreatment") as string ?? string.Empty;
            slot.SlotConfiguration = new SlotConfiguration();
            slot.SlotConfiguration.SlotIndex = i;
            // The first three entries stand in the front row and the rest in the back. With five
            // foes, indices 0 to 2 are FRONT and 3 and 4 are BACK.
            slot.SlotConfiguration.RowPosition = i < 3 ? "FRONT" : "BACK";
            prepareSlot(slot);
            // The level is set after prepareSlot, so it applies to the slot as rebuilt for this
            // fight.
            slot.SetLevel(foeData.SafeGetInt("Level", 1));
            squad.Slots.Add(slot);
            squad.Cards.Add(foe);
        }
        return squad;
    }

    private void prepareSlot(Slot slot)
    {
        // The ability list is rebuilt from the entity's script, keeping only unlocked abilities.
        // Abilities lost or gained since the last fight are therefore reflected.
        slot.Animation = slot.EntityInstance.GetAnimation();
        slot.Abilities = new List<AbilityInstanceConfiguration>();
        foreach (AbilityInstanceConfiguration ability in slot.EntityInstance.GetComponent<ActionComponent>().GetAbilitiesFromScript())
        {
            if (ability.Unlocked)
            {
                slot.Abilities.Add(ability);
            }
        }
        slot.UsedProcs.Clear();
        slot.hasTakenTurn = false;
        slot.Team = null;
    }

    protected void setupMusic()
    {
        MapEncounter encounter = GameState.CrossSceneState.CurrentEncounter;
        // Only a map fight that is not PvP, with an encounter naming a music override, loads a
        // bundle. Every other case plays the default track without loading anything.
        if (IsMapBattle && !IsMapPvpBattle && encounter != null && !string.IsNullOrEmpty(encounter.EncounterMusicOveride))
        {
            combatMusic = encounter.EncounterMusicOveride;
            BattleBGMBundle = new CompositeBundle(combatMusic.GetBundleName());
            BattleBGMBundle.Load(new BundleLoaded(onBgmBundleLoaded));
        }
        else
        {
            combatMusic = DEFAULT_BGM;
            // The default track needs no bundle, so it counts as loaded at once and never holds up
            // preload.
            bgmHasLoaded = true;
        }
    }

    protected void onBgmBundleLoaded(CompositeBundle bundle)
    {
        bgmHasLoaded = true;
        // If playback was already attempted before the bundle arrived, the music is added now. The
        // loaded flag is set first, and preload is rechecked either way.
        if (attemptedBgmPlay)
        {
            ServiceLocator.SoundManager.AddBackgroundMusicFromBundle(BattleBGMBundle, combatMusic.GetAssetName());
        }
        CheckForPreloadComplete();
    }

    protected void setupBackgroundAndForeground()
    {
        MapEncounter encounter = IsHordeBattle ? GameState.Player.CurrentHorde.CurrentEncounter : GameState.CrossSceneState.CurrentEncounter;
        // Plain PvP fights always use the default background. Map PvP fights may still take the
        // encounter's background, and an encounter without one falls back to the default too.
        string backgroundName = encounter != null && !IsPvpBattle && !string.IsNullOrEmpty(encounter.Background) ? encounter.Background : DEFAULT_BACKGROUND;
        Background = new GameObject("Background");
        addObjectToScene(Background);
        SetupNewHordeBackground(backgroundName);
    }

    /// <summary>
    /// Puts the loaded background art in place of the old one.
    /// </summary>
    protected void onBackgroundBundleLoaded(CompositeBundle bundle)
    {
        // If the Background object is already gone, no art is created, but the loaded flag is
        // still set so preload is not held up.
        if (Background != null)
        {
            // Any earlier art is removed first, so only one background shows even after a reload.
            Background.DestroyAllChildren();
            GameObject art = bundle.CreateObject(BackgroundName.GetAssetName());
            if (art != null)
            {
                art.transform.parent = Background.transform;
            }
        }
        backgroundHasLoaded = true;
        CheckForPreloadComplete();
    }

    protected void IncrementLoadingProgress()
    {
        // Each loaded step adds to the counter. For example, LoadedSteps 3 of LoadTotal 8 shows 37
        // percent (integer division). Math.Min stops at 100 if steps outrun the total, and the
        // text is skipped when there is no total or preload is done.
        LoadedSteps++;
        if (LoadTotal > 0 && !PreloadComplete)
        {
            int percent = Math.Min(100, LoadedSteps * 100 / LoadTotal);
            ServiceLocator.LoadingScreen.SetText(HB.LocWithParams("battle_loading", "Battle", Hash.Create("percent", percent)));
        }
    }

    /// <summary>
    /// Puts a loaded character in the scene's character container, named after its side and
    /// place ("Hero1", "Foe2", ...), with the collider and button (passing itself, with the slot as
    /// its data) that make it tappable.
    /// </summary>
    protected void addAnimationContainerToScene(AnimationComponent anim, Slot slot, int direction)
    {
        GameObject container = anim.AnimationContainer;
        // The place is the slot's 1-based index on its side. For example, the second player slot
        // becomes "Hero2". A slot not found on its side gets one more than the actor count so far.
        List<Slot> side = direction == 1 ? (PlayerTeam != null ? PlayerTeam.Squad.Slots : null) : (FoeTeam != null ? FoeTeam.Squad.Slots : null);
        int place = side != null && side.Contains(slot) ? side.IndexOf(slot) + 1 : m_allActors != null ? m_allActors.Count + 1 : 1;
        container.name = (direction == 1 ? "Hero" : "Foe") + place;
        container.transform.parent = CharactersContainer.transform;
        container.SetLayerRecursively(CharactersContainer.layer);
        // The collider doubles as a marker of the set-up already done. A second call for the same
        // container adds no second button or collider.
        if (container.GetComponent<SphereCollider>() == null)
        {
            tk2dButton tappable = container.AddComponent<tk2dButton>();
            tappable.messageName = "BattleCharacterTapEventCallback";
            // Taps go to this scene's GameObject. BattleCharacterTapEventCallback receives the
            // button and reads the slot back from its Data.
            tappable.targetObject = gameObject;
            tappable.PastSelfAsArg = true;
            tappable.Data = slot;
            SphereCollider sphere = container.AddComponent<SphereCollider>();
            sphere.radius = 100f;
            sphere.center = new Vector3(0f, 50f, 0f);
        }
        IncrementLoadingProgress();
    }

    protected void positionPlayerActorsOnStage()
    {
        // The left offset is scaled by 960 over the screen width. With a 1920-wide screen, for
        // example, the front line sits at half of LAYOUT_OFFSET_LEFT.
        int frontLineX = (int)(SquadLayoutEngine.LAYOUT_OFFSET_LEFT * (960f / GameConstants.SCREEN_WIDTH));
        foreach (Slot actor in PlayerActors)
        {
            bool back = actor.SlotConfiguration != null && actor.SlotConfiguration.RowPosition == "BACK";
            // Players face direction 1. The row is 1 for BACK and 0 otherwise, and a negative
            // SlotIndex is placed as 0.
            SquadLayoutEngine.positionUnit(actor, frontLineX, 1, back ? 1 : 0, actor.SlotIndex < 0 ? 0 : actor.SlotIndex);
        }
    }

    protected void positionFoeActorsOnStage()
    {
        // The foes' front line is measured in from the right edge: twice the horizontal screen
        // offset plus the width, minus the scaled right offset.
        int frontLineX = (int)(GameConstants.SCREEN_OFFSETX * 2) + GameConstants.SCREEN_WIDTH - (int)(SquadLayoutEngine.LAYOUT_OFFSET_RIGHT * (960f / GameConstants.SCREEN_WIDTH));
        foreach (Slot actor in FoeActors)
        {
            bool back = actor.SlotConfiguration != null && actor.SlotConfiguration.RowPosition == "BACK";
            // Foe indices run 0 to 5 across both rows, so modulo 3 gives the place within a row.
            // For example, index 4 in the back row is placed at position 1.
            SquadLayoutEngine.positionUnit(actor, frontLineX, -1, back ? 1 : 0, actor.SlotIndex < 0 ? 0 : actor.SlotIndex % 3);
        }
    }

    /// <summary>
    /// The buffs the fight starts with: the event, mission or raid buffs of each hero and, in a
    /// horde run, the bonuses won so far and the wave's own strength. (Gear carries no stats in
    /// this game's data.)
    /// </summary>
    protected void ApplyGearBuffs()
    {
        // Each player hero first gets its event, mission or raid buffs. In a horde run the run's
        // bonuses and the wave's enemy buffs follow, and then every actor, foes included, shows
        // its buff effects.
        foreach (Slot actor in PlayerActors)
        {
            SetupEventScriptBuffs(actor);
        }
        if (IsHordeBattle)
        {
            ApplyHordeBonusBuffs();
            BuffHordeEnemyWave();
        }
        foreach (Slot actor in m_allActors)
        {
            actor.ActivateBuffParticleEffects();
        }
    }

    protected void setupAbilityBar()
    {
        // The bar is built only once. A repeated call keeps the existing bar and its prompt
        // object.
        if (AbilityBarLeft != null)
        {
            return;
        }
        GameObject bar = Instantiate(ServiceLocator.ResourceCache.GetGameObject("AbilityBarLeft")) as GameObject;
        bar.name = "AbilityBarLeft";
        addObjectToScene(bar);
        AbilityBarLeft = bar.GetComponent<AbilityBar>();
        AbilityBarLeft.Scene = this;
        // The prompt text stays hidden until OnAbilitySelected fills it in and shows it.
        m_SelectTargetText = new GameObject("AbilityPrompt");
        m_SelectTargetText.AddComponent<tk2dTextMesh>();
        addObjectToScene(m_SelectTargetText);
        m_SelectTargetText.SetActive(false);
    }

    /// <summary>
    /// The fighters' name bars: the player's on the left, the opponent's on the right, each laid
    /// out for its guild banner.
    /// </summary>
    protected void setupNameBars()
    {
        // This needs a current PvP opponent. A player with no guild gets a null herald for the
        // left bar.
        PvpPlayerData opponent = ServiceLocator.PvpManager.currentOpponent;
        Guild guild = GameState.Player.Guild;
        PlayerScreennameUI = createNameBar("PlayerScreennameUI", true, GameState.Authentication.ScreenName, guild != null ? guild.Herald : null);
        OpponentUI = createNameBar("OpponentUI", false, opponent.ScreenName, opponent.GuildBanner);
    }

    private PvpOpponentUIBehavior createNameBar(string barName, bool isLeft, string screenName, string guildBanner)
    {
        GameObject bar = ServiceLocator.ResourceCache.Create("PvpOpponentUI");
        bar.name = barName;
        addObjectToScene(bar);
        PvpOpponentUIBehavior nameBar = bar.GetComponent<PvpOpponentUIBehavior>();
        nameBar.isLeft = isLeft;
        nameBar.OpponentNameTextMesh.GetComponent<tk2dTextMesh>().text = screenName;
        nameBar.Layout(guildBanner);
        return nameBar;
    }

    /// <summary>
    /// Builds the battle inventory panel with its item slots, each a button sending OnItemClicked
    /// to its entry and named after its item once set up.
    /// </summary>
    protected void setupBattleInventoryPanel()
    {
        GameObject panelObject = new GameObject("BattleInventoryPanel");
        addObjectToScene(panelObject);
        BattleInventoryPanel = panelObject.AddComponent<BattleInventoryPanel>();
        BattleInventoryPanel.controller = this;
        BattleInventoryPanel.Background = addChild(panelObject, "Background").AddComponent<tk2dSprite>();
        BattleInventoryPanel.AlphaUnderlay = addChild(panelObject, "AlphaUnderlay").AddComponent<tk2dSprite>();
        BattleInventoryPanel.ItemEntries = new List<BattleInventoryEntry>();
        // Each entry gets the children that BattleInventoryEntry fills in: click effect, cost,
        // quantity, pending text and icon root.
        for (int i = 0; i < BATTLE_INVENTORY_SLOTS; i++)
        {
            GameObject entryObject = addChild(panelObject, "Item" + (i + 1));
            entryObject.transform.localPosition = new Vector3(i * 100f, 0f, 0f);
            BattleInventoryEntry entry = entryObject.AddComponent<BattleInventoryEntry>();
            entry.ControlPanel = BattleInventoryPanel;
            entry.ClickEffect = addChild(entryObject, "ClickEffect").AddComponent<ParticleSystem>();
            entry.CostRoot = addChild(entryObject, "CostRoot");
            entry.CostText = addChild(entry.CostRoot, "CostText").AddComponent<tk2dTextMesh>();
            entry.QuantityText = addChild(entryObject, "QuantityText").AddComponent<tk2dTextMesh>();
            entry.PendingText = addChild(entryObject, "PendingText").AddComponent<tk2dTextMesh>();
            entry.IconRoot = addChild(entryObject, "IconRoot");
            tk2dButton button = entryObject.AddComponent<tk2dButton>();
            // The button targets the entry's own object, so OnItemClicked reaches the entry
            // component there with the button as its argument.
            button.targetObject = entryObject;
            button.messageName = "OnItemClicked";
            button.PastSelfAsArg = true;
            BattleInventoryPanel.ItemEntries.Add(entry);
        }
        // Entries are renamed only after Setup, and only those that have an item name.
        BattleInventoryPanel.Setup();
        foreach (BattleInventoryEntry entry in BattleInventoryPanel.ItemEntries)
        {
            if (!string.IsNullOrEmpty(entry.itemName))
            {
                entry.gameObject.name = entry.itemName;
            }
        }
    }

    /// <summary>
    /// The child sits at the parent's origin and on the parent's layer, so it shares whatever the
    /// parent's layer is drawn and hit-tested with.
    /// </summary>
    private static GameObject addChild(GameObject parent, string childName)
    {
        GameObject child = new GameObject(childName);
        child.transform.parent = parent.transform;
        child.transform.localPosition = Vector3.zero;
        child.layer = parent.layer;
        return child;
    }

    /// <summary>
    /// Starts the fight once both the fight banner (where one plays) and every actor's walk-in
    /// are done; it is reached from both, and acts only on the call that completes the pair.
    /// </summary>
    protected void renderBattleBegin()
    {
        // Map PvP and event PvP fights have no banner to wait for, so for them the banner counts
        // as done.
        bool bannerDone = IntroTweenRendered || IsMapPvpBattle || IsMapEventPvpBattle || IsEventPvpBattle;
        // hasBegun makes sure only the call that completes the pair acts, and a later call from
        // either source does nothing. hasEnded also stops a start after a flee.
        if (hasBegun || hasEnded || !bannerDone || numActorsIntroduced < m_allActors.Count)
        {
            return;
        }
        hasBegun = true;
        foreach (Slot actor in m_allActors)
        {
            if (!actor.IsDead)
            {
                actor.Animation.Character.healthBarVisible = true;
                actor.UpdateHealthBar(false);
            }
        }
        // This writes the foe team's starting mana into the secure store, so GetMana returns it
        // from the first turn on.
        SetMana(FoeTeam, FoeTeam.CurrentMana);
        AbilityBarLeft.gameObject.SetActive(true);
        // The first living player hero is highlighted, which also lays out the ability bar for it.
        foreach (Slot actor in PlayerActors)
        {
            if (!actor.IsDead)
            {
                highlightPlayerUnit(actor);
                break;
            }
        }
        // Only map fights that are not PvP show the battle inventory panel, which holds the
        // capture items.
        if (IsMapBattle && !IsMapPvpBattle)
        {
            showBattleInventoryPanel();
        }
        generateNextTurn();
    }

    protected void generateNextTurn()
    {
        nextMoveIn = Time.time + TURN_TIME;
    }

    /// <summary>
    /// One turn: the teams alternate, player first; the team's mana rises by its ManaInc (to its
    /// cap) and one of its living actors acts.
    /// </summary>
    protected void BattleLoop()
    {
        // nextMoveIn is cleared on entry. Only the generateNextTurn at the end schedules another
        // turn, so any early return leaves no turn pending.
        nextMoveIn = 0f;
        if (!hasBegun || hasEnded || HordeRestState || HordeEndState)
        {
            return;
        }
        // These flags are cleared for every actor at the start of each turn. Only this turn's
        // attacker and targets set them again.
        foreach (Slot actor in m_allActors)
        {
            actor.AnimAttacking = false;
            actor.AnimDefending = false;
        }
        // Turn 0 goes to the player, turn 1 to the foes, turn 2 to the player, and so on. The
        // counter is read before it is incremented.
        BattleTeam team = m_turnNumber % 2 == 0 ? PlayerTeam : FoeTeam;
        m_turnNumber++;
        // The team's mana rises before it acts, so it can spend this turn's gain at once. AddMana
        // clamps the total to the team's cap.
        AddMana(team, team.ManaInc);
        takeTurn(team);
        // The win check runs after every turn, whichever team acted.
        handleWinState();
        if (!EndStateStarted && !HordeRestState && !HordeEndState)
        {
            generateNextTurn();
        }
    }

    /// <summary>
    /// The player's chosen ability, paid in mana, goes first when the team can pay; otherwise the
    /// next actor in turn uses its basic attack, or (a foe) its first special ability the team can
    /// pay for.
    /// </summary>
    protected void takeTurn(BattleTeam team)
    {
        Slot actor = null;
        AbilityComponent ability = null;
        // A queued special (not a basic attack) is used by the highlighted living hero whenever
        // the player team's turn comes and the team can pay. If mana is short, the queue stays and
        // this turn falls back to the usual next actor.
        if (team == PlayerTeam && SelectedAbility != null && !SelectedAbility.isBasic && CurrentPlayerUnitHighlighted != null && !CurrentPlayerUnitHighlighted.IsDead && GetMana(team) >= SelectedAbility.Cost)
        {
            actor = CurrentPlayerUnitHighlighted;
            ability = SelectedAbility;
        }
        else
        {
            // When the state offers no next actor, the team acts no further this turn. The mana it
            // gained above is kept.
            actor = CurrentResult.NextActor(team);
            if (actor == null)
            {
                return;
            }
            ability = chooseAbility(actor);
        }

        // Only non-basic abilities cost mana and show a shout. Basic attacks go straight to the
        // animation.
        if (!ability.isBasic)
        {
            AddMana(team, -ability.Cost);
            setupAbilityShoutText(HB.LocWithParams("battle_ability_used", "Battle", Hash.Create("hero", actor.DisplayName, "ability", HB.Loc(ability.GetEntityTemplateId(), "Abilities"))), ability.GetEntityTemplateId(), ability.Icon, null);
            // The player's queue is cleared only when this very use was the queued choice. A foe
            // special leaves the player's selection alone.
            if (actor == CurrentPlayerUnitHighlighted && ability == SelectedAbility)
            {
                resetSelectedAbility();
            }
        }
        actor.hasTakenTurn = true;
        actor.AnimAttacking = true;
        actor.Animation.playAnimation(actor.Animation.AttackState, false);
        actor.ActiveIdleAnimation = actor.Animation.IdleState;
        ServiceLocator.SoundManager.PlayClip(actor.CharacterAudio.Attack);
        SpecialAttackAnimationSequence.PlayVFX(ability.AttackEffect, actor, ability.Affinity, ability.TargetAttribute, null, actor.Direction < 0, null);

        // Each target's figures are worked out separately. Queued items are offered only to
        // player-owned attackers, and items are spent only when the calculation reports them used
        // on a capturable target.
        foreach (Slot target in CurrentResult.ChooseTargets(actor, ability))
        {
            AbilityUseDetails details = CurrentResult.CalculateAbilityDetails(actor, target, ability, actor.IsPlayerOwned ? QueuedBuffItems : null);
            renderAbilityUse(details);
            BroadcastAbilityUsed(actor, target, ability);
            if (details.BuffItemsUsed != null && isCapturable(details.Target))
            {
                spendBuffItems(details);
            }
        }
    }

    protected AbilityComponent chooseAbility(Slot actor)
    {
        // A foe uses the first ability in its list that the team can pay for and that reports
        // itself valid. A player hero always gets its basic attack here, since its specials come
        // only through SelectedAbility.
        if (!actor.IsPlayerOwned)
        {
            foreach (AbilityInstanceConfiguration instance in actor.Abilities)
            {
                AbilityComponent ability = instance.Ability;
                if (ability != null && GetMana(actor.Team) >= ability.Cost && ability.isValid(actor, CurrentResult))
                {
                    return ability;
                }
            }
        }
        return actor.EntityInstance.GetComponent<ActionComponent>().BasicAttack.Ability;
    }

    protected void renderAbilityUse(AbilityUseDetails details)
    {
        Slot target = details.Target;
        // Only damage, meaning a positive amount that is not a heal, marks the target as
        // defending. A target that is already dead gets no hit animation or sound.
        if (!details.IsHeal && details.Amount > 0)
        {
            target.AnimDefending = true;
            if (!target.IsDead)
            {
                target.Animation.playAnimation(target.Animation.HitState, false);
                ServiceLocator.SoundManager.PlayClip(target.CharacterAudio.Damage);
            }
        }
        // The hit effect plays for every target, even when the amount is zero.
        SpecialAttackAnimationSequence.PlayVFX(details.Ability.HitEffect, target, details.Ability.Affinity, details.Ability.TargetAttribute, details.User.Animation.AnimationContainer, false, null);
        if (details.Amount > 0)
        {
            // A heal uses the shout text, a critical hit the critical text, and other damage the
            // damage text. For example, 12 damage shows "-12" and a 12 heal "+12".
            string prefab = details.IsHeal ? "ColoredText/ShoutText" : details.IsCritical ? "ColoredText/CriticalText" : "ColoredText/DamageText";
            GameObject text = ServiceLocator.ResourceCache.Create(prefab);
            text.name = details.IsHeal ? "HealText" : "DamageText";
            text.transform.parent = target.Animation.AnimationContainer.transform;
            text.transform.localPosition = new Vector3(0f, 120f, -10f);
            tk2dTextMesh label = text.GetComponent<tk2dTextMesh>();
            label.text = (details.IsHeal ? "+" : "-") + details.Amount;
            label.Commit();
            // The number is destroyed after TURN_TIME, so it has gone before the next turn shows
            // its own.
            Destroy(text, TURN_TIME);
        }
        if (details.Killed)
        {
            // A killed target loses its selection indicator, even if it was the highlighted hero.
            target.Animation.Character.selectionIndicatorVisible = false;
        }
    }

    /// <summary>
    /// Notes an ability use in the fight's log and refreshes the mana shown.
    /// </summary>
    protected void BroadcastAbilityUsed(Slot user, Slot target, AbilityComponent ability)
    {
        AbilityUsage usage = new AbilityUsage();
        usage.User = user;
        usage.Target = target;
        usage.Ability = ability;
        AbilityUsages.Add(usage);
        if (AbilityBarLeft != null)
        {
            AbilityBarLeft.UpdateMana();
        }
    }

    public int GetMana(BattleTeam team)
    {
        // The key is the team's Type plus "_currentMana", so the two teams must have different
        // Type values to keep separate totals.
        return SecureDict.getIntVal(team.Type + "_currentMana");
    }

    public void SetMana(BattleTeam team, int mana)
    {
        // The value is clamped to 0 through MaxMana. For example, with MaxMana 10, setting 13
        // gives 10 and setting -2 gives 0. The clamped value goes both to the team and to the
        // secure store.
        team.CurrentMana = Mathf.Clamp(mana, 0, team.MaxMana);
        SecureDict.setIntVal(team.Type + "_currentMana", team.CurrentMana);
        if (AbilityBarLeft != null && team == PlayerTeam)
        {
            AbilityBarLeft.UpdateMana();
        }
    }

    public void AddMana(BattleTeam team, int amount)
    {
        // A negative amount spends mana, as takeTurn does for ability costs. Any shortfall stops
        // at 0 through SetMana.
        SetMana(team, GetMana(team) + amount);
    }

    /// <summary>
    /// Ends the fight once a team has no living actor: a horde wave goes to the rest area (or,
    /// after the last wave or a loss, ends the run); any other fight pays out and shows its result.
    /// </summary>
    protected void handleWinState()
    {
        // Once an end or horde pause has started, the method does nothing. It also does nothing
        // before both teams exist.
        if (EndStateStarted || HordeRestState || HordeEndState || PlayerTeam == null || FoeTeam == null)
        {
            return;
        }
        bool foesDefeated = FoeTeam.IsDefeated;
        bool playersDefeated = PlayerTeam.IsDefeated;
        if (!foesDefeated && !playersDefeated)
        {
            return;
        }
        nextMoveIn = 0f;
        // If both teams fall on the same turn, the player has not won.
        PlayerWon = foesDefeated && !playersDefeated;

        if (IsHordeBattle)
        {
            // A lost horde wave ends the run. Winning the last wave plays the victory, shows the
            // loot and completes the wave before nextHordeWave. Any other won wave pauses for the
            // loot and then the rest area.
            if (!PlayerWon)
            {
                handleHordeLost();
            }
            else if (GameState.Player.CurrentHorde.IsLastWave)
            {
                HordeEndState = true;
                endFight();
                showHordeLoot(delegate
                {
                    GameState.Player.CurrentHorde.WaveComplete(null);
                    nextHordeWave();
                });
            }
            else
            {
                HordeRestState = true;
                showHordeLoot(openHordeRestArea);
            }
            return;
        }

        hasEnded = true;
        endFight();
        List<string> lines = new List<string>();
        // A map fight that is not PvP grants XP locally on a win. It then tells the server the
        // outcome, win or loss, with the player's non-minion card ids. The server's answer then
        // replaces the local levels and resources in onEncounterSettled.
        if (IsMapBattle && !IsMapPvpBattle)
        {
            if (PlayerWon)
            {
                lines = grantBattleXP();
                if (GameState.CrossSceneState.MapNodePlayerOn != null)
                {
                    // The party stands on a beaten node, as the server keeps it.
                    GameState.CrossSceneState.MapNodePlayerOn.Type = MapNode.NODE_TYPE_BEAT;
                }
            }
            List<string> cardIds = new List<string>();
            foreach (Slot actor in PlayerActors)
            {
                if (!actor.Minion)
                {
                    cardIds.Add(actor.EntityInstance.GetEntityId());
                }
            }
            EndEncounterTransaction transaction = new EndEncounterTransaction(GameState.CrossSceneState.CurrentEncounter.EncounterTemplateId, PlayerWon, cardIds);
            transaction.SuccessCallback = onEncounterSettled;
            transaction.queue();
        }
        else if ((IsPvpBattle || IsMapPvpBattle) && !IsSparBattle)
        {
            if (PlayerWon && IsMapPvpBattle)
            {
                lines = grantBattleXP();
            }
            ServiceLocator.PvpManager.BattleEnded(PlayerWon);
        }
        // The result shows at once, without waiting for the server. Its lines come from the local
        // XP grant.
        showResult(lines);
    }

    private void endFight()
    {
        // Setting EndStateStarted stops BattleLoop from scheduling another turn and stops
        // handleWinState from acting again.
        EndStateStarted = true;
        if (BattleInventoryPanel != null)
        {
            hideBattleInventoryPanel();
        }
        if (AbilityBarLeft != null)
        {
            AbilityBarLeft.gameObject.SetActive(false);
        }
        HideAbilityPrompt();
        // The winners' living actors loop their victory animation, so after a loss it is the foes
        // who celebrate.
        BattleTeam winners = PlayerWon ? PlayerTeam : FoeTeam;
        foreach (Slot actor in winners.Squad.Slots)
        {
            if (!actor.IsDead)
            {
                actor.Animation.playAnimation(actor.Animation.VictoryState, true);
            }
        }
    }

    private void showResult(List<string> lines)
    {
        string title = HB.Loc(PlayerWon ? "battle_victory_title" : "battle_defeat_title", "Battle");
        // Each XP line is appended on its own line below the body. Closing the popup calls
        // OnBattleResultClosed on this scene's GameObject.
        string body = PlayerWon ? HB.Loc("battle_victory_body", "Battle") : HB.Loc("battle_defeat_body", "Battle");
        foreach (string line in lines)
        {
            body += "\n" + line;
        }
        OKPopupBehavior.Open(title, body, gameObject, "OnBattleResultClosed");
    }

    protected void OnBattleResultClosed()
    {
        // IsCleaningUp is set before UnloadStuff runs.
        IsCleaningUp = true;
        UnloadStuff();
    }

    /// <summary>
    /// Gives each hero of the squad the XP LevelUpComponent works out for the foes beaten (in a
    /// map PvP fight, the XP stake the pre-fight screen showed); returns a line per hero for the
    /// result.
    /// </summary>
    protected List<string> grantBattleXP()
    {
        List<string> lines = new List<string>();
        // Minions are left out of the count and the average. For example, heroes of level 4 and 6
        // give numEnemies 2 and avgEnemyLevel 5; with no hero foes the average is 1.
        int numEnemies = 0;
        int levels = 0;
        foreach (Slot foe in FoeActors)
        {
            if (!foe.Minion)
            {
                numEnemies++;
                levels += foe.Level;
            }
        }
        float avgEnemyLevel = numEnemies > 0 ? (float)levels / numEnemies : 1f;
        foreach (Slot actor in PlayerActors)
        {
            // Minions and heroes without a LevelUpComponent get no XP and no line.
            LevelUpComponent levelUp = actor.Minion ? null : actor.EntityInstance.GetComponent<LevelUpComponent>();
            if (levelUp == null)
            {
                continue;
            }
            // When the entity data has no LevelUp record, LevelBonus is first taken off
            // CurrentLevel. levelBefore is read after that, so the level-up check compares against
            // the adjusted level.
            if (levelUp.EntityData.LevelUp == null)
            {
                levelUp.CurrentLevel = levelUp.CurrentLevel - levelUp.LevelBonus;
            }
            int levelBefore = levelUp.CurrentLevel;
            // In a map PvP fight the XP is the opponent's "xpReward" stake, or 0 if absent.
            // Otherwise it is the formula over the hero foes beaten.
            int xp = IsMapPvpBattle ? ServiceLocator.PvpManager.currentOpponent.battleStakes.SafeGetInt("xpReward", 0) : levelUp.XPFormula(numEnemies, avgEnemyLevel, 0, 1);
            levelUp.GrantXP(xp);
            // The message key depends only on whether the level rose during GrantXP.
            string key = levelUp.CurrentLevel > levelBefore ? "battle_xp_level_up" : "battle_xp_gained";
            lines.Add(HB.LocWithParams(key, "Battle", Hash.Create("hero", actor.DisplayName, "xp", xp, "level", levelUp.CurrentLevel)));
            actor.UpdateHealthBar(false);
        }
        return lines;
    }

    /// <summary>
    /// The server's levels and XP for the heroes, and its resources, are the ones kept.
    /// </summary>
    protected void onEncounterSettled(BaseTransaction transaction)
    {
        EndEncounterTransaction settled = transaction as EndEncounterTransaction;
        // A failed settlement is logged, and the levels and resources granted locally stay as they
        // are.
        if (!settled.Successful)
        {
            GameLog.warn("Encounter not settled on the server: " + settled.ErrorMessage);
            return;
        }
        applyCards(settled.Cards);
        applyResources(settled.Resources);
    }

    /// <summary>
    /// The server's levels and XP for the heroes it names ({entityId: {"currentLevel",
    /// "xpInLevel"}}).
    /// </summary>
    public static void applyCards(Dictionary<string, object> cards)
    {
        if (cards == null)
        {
            return;
        }
        // Only cards the server names are touched. A card without LevelUp data gets a new record
        // before the server's values load into it.
        foreach (GameObject card in GameState.Deck.GetAllCardsSorted(false))
        {
            Dictionary<string, object> levelUpData = cards.GetSubtree(card.GetEntityId() ?? string.Empty);
            if (levelUpData != null && card.GetData() != null)
            {
                if (card.GetData().LevelUp == null)
                {
                    card.GetData().LevelUp = new LevelUpData();
                }
                card.GetData().LevelUp.LoadPersistentData(levelUpData);
            }
        }
    }

    private static void applyResources(Dictionary<string, object> resources)
    {
        if (resources == null)
        {
            return;
        }
        foreach (KeyValuePair<string, object> pair in resources)
        {
            // Each resource named is overwritten with the server's value, not added to, and
            // converted to double on the way.
            GameState.Player.Resources[pair.Key] = Convert.ToDouble(pair.Value);
        }
    }

    /// <summary>
    /// A won wave's loot shows on the horde HUD (its chest pulses, then the party HUD's); then
    /// the run goes on.
    /// </summary>
    protected void showHordeLoot(LootAnimCompleteCallback next)
    {
        string chestType = GameState.Player.CurrentHorde.LootChestType;
        // A wave without a loot chest goes straight on to the next step.
        if (chestType == null)
        {
            next();
            return;
        }
        ServiceLocator.HordeHUD.OnLootFound(chestType, next);
    }

    protected void openHordeRestArea()
    {
        HordeRestState = true;
        // Before the rest area opens, the battle UI is hidden and the player's mana, mana gain and
        // turn count are kept on the run's state.
        hideBattleInventoryPanel();
        AbilityBarLeft.gameObject.SetActive(false);
        HordeState horde = GameState.Player.CurrentHorde;
        horde.PlayerMana = GetMana(PlayerTeam);
        horde.ManaInc = PlayerTeam.ManaInc;
        horde.TurnNumber = m_turnNumber;
        GameObject restArea = ServiceLocator.ResourceCache.Create("HordeRestAreaPopup");
        addObjectToScene(restArea);
        HordeRestAreaPopup popup = restArea.GetComponent<HordeRestAreaPopup>();
        popup.ParentScene = this;
        popup.Setup();
    }

    /// <summary>
    /// Brings on the horde's next wave (the run's current wave): the old foes leave, the new ones
    /// run in after the wave banner, and the fight goes on; after the last wave the run ends.
    /// The wave just completed is saved first, and the streak rewards the server granted for it
    /// show before (their OK, ClaimedStreakRewards, comes back here).
    /// </summary>
    public void nextHordeWave(bool animate = true)
    {
        HordeRestState = false;
        HordeState horde = GameState.Player.CurrentHorde;
        // HordeRestState is cleared first. The method then retries every 0.1 seconds until
        // StreakRewardsToShow has been set, even to an empty list.
        if (horde.StreakRewardsToShow == null)
        {
            this.SetTimeout(0.1f, delegate { nextHordeWave(animate); });
            return;
        }
        // Pending streak rewards are shown first, and the wave does not advance until they have
        // been handled.
        if (horde.StreakRewardsToShow.Count > 0)
        {
            ShowStreakRewards();
            return;
        }
        // A completed run ends here and shows the result with no XP lines.
        if (horde.IsComplete)
        {
            horde.EndRun();
            showResult(new List<string>());
            return;
        }
        ServiceLocator.HordeHUD.SetProgressbar(GameState.Player.CurrentHorde.Progress);
        ServiceLocator.HordeHUD.UpdateLootIcon(GameState.Player.CurrentHorde.LootChestType);
        // The old foes' assets are unloaded and they leave m_allActors. The player actors stay in
        // the list.
        foreach (Slot foe in FoeActors)
        {
            foe.Animation.UnloadAssets();
            m_allActors.Remove(foe);
        }
        FoeTeam.Squad = buildFoeSquad();
        foreach (Slot foe in FoeActors)
        {
            addMapCharacter(foe.Animation, foe, foe.Animation.RigScaleX, -1);
        }
        // Once the new foes are in, the team is initialised, every actor rebuilds its hate list,
        // and the battle state regenerates its indices over the new roster.
        InitializeTeam(FoeTeam);
        foreach (Slot actor in m_allActors)
        {
            actor.InitializeHateList(this);
        }
        CurrentResult.GenerateIndicies();
        foreach (Slot actor in PlayerActors)
        {
            // The players' buffs are removed before the horde bonuses are applied again, so the
            // bonuses do not stack from wave to wave.
            actor.RemoveAllBuffs();
        }
        ApplyHordeBonusBuffs();
        BuffHordeEnemyWave();
        positionFoeActorsOnStage();
        // The staying actors count as already introduced, so only the new foes' walk-ins remain to
        // be counted.
        numActorsIntroduced = m_allActors.Count - FoeActors.Count;
        // With animate false, only the wave banner is skipped; the foes' intro tween still plays.
        if (animate)
        {
            renderNextWaveAnnouncement();
        }
        renderWaveIntroTween();
        ServiceLocator.HordeHUD.UpdateProgressBar(GameState.Player.CurrentHorde.Progress, false);
        if (AbilityBarLeft != null)
        {
            AbilityBarLeft.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Ends the horde run as lost (the squad fell, or the player left it) and shows the result.
    /// </summary>
    public void handleHordeLost()
    {
        // A second call does nothing once the run has ended. The teams may be missing if the run
        // is left before set-up, in which case the victory animations are skipped.
        if (HordeEndState)
        {
            return;
        }
        HordeEndState = true;
        HordeRestState = false;
        hasEnded = true;
        PlayerWon = false;
        nextMoveIn = 0f;
        if (PlayerTeam != null && FoeTeam != null)
        {
            endFight();
        }
        if (GameState.Player.CurrentHorde != null)
        {
            GameState.Player.CurrentHorde.EndRun();
        }
        showResult(new List<string>());
    }

    /// <summary>
    /// The map PvP pre-fight screen's Fight: the fight starts once loaded.
    /// </summary>
    public void StartMapPvP()
    {
        startPreparedPvP();
    }

    /// <summary>
    /// The event PvP pre-fight screen's Fight: the fight starts once loaded.
    /// </summary>
    public void StartEventPvP()
    {
        startPreparedPvP();
    }

    private void startPreparedPvP()
    {
        // Both Fight buttons lead here. The pre-fight screen is removed, and no encounter-start
        // transaction is sent, so sync counts as done at once.
        if (m_PreCombatElements != null)
        {
            Destroy(m_PreCombatElements);
            m_PreCombatElements = null;
        }
        syncEnsured = true;
        CheckForPreloadComplete();
    }

    /// <summary>
    /// Leaves the fight without fighting it (the map PvP pre-fight screen's Flee).
    /// </summary>
    public void Flee()
    {
        // Fleeing sets every end flag at once and goes straight to cleanup. No result popup is
        // shown and the PvP manager is not told.
        PlayerFled = true;
        PlayerWon = false;
        hasEnded = true;
        EndStateStarted = true;
        IsCleaningUp = true;
        UnloadStuff();
    }

    public bool HasCapturableTarget()
    {
        // Captures exist only in map fights that are not PvP, and only once the foe team has been
        // built.
        if (!IsMapBattle || IsMapPvpBattle || FoeTeam == null)
        {
            return false;
        }
        foreach (Slot foe in FoeActors)
        {
            if (!foe.IsDead && isCapturable(foe))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A foe hero (a card, not a minion) of a map fight can be captured.
    /// </summary>
    private bool isCapturable(Slot foe)
    {
        // A foe counts as a hero only if its tags include "card". Minions and player-owned slots
        // never qualify.
        return IsMapBattle && !IsMapPvpBattle && !foe.IsPlayerOwned && !foe.Minion && foe.EntityInstance.GetComponent<HonorboundGameObjectComponent>().Tags.Contains("card");
    }

    public bool CanAddBuffItem()
    {
        // Items can be queued only while the fight is running and the queue is below
        // MAX_QUEUED_BUFF_ITEMS.
        return hasBegun && !hasEnded && QueuedBuffItems.Count < MAX_QUEUED_BUFF_ITEMS;
    }

    /// <summary>
    /// Queues a battle item on the squad's next attacks; it is spent on the first foe hero one of
    /// them kills.
    /// </summary>
    public void OnBuffItemClicked(string itemName)
    {
        if (!CanAddBuffItem())
        {
            return;
        }
        // The item stays queued across turns until a player attack kills a capturable foe. The
        // panel marks it pending, and a shout names it by its market name.
        QueuedBuffItems.Add(itemName);
        BattleInventoryPanel.UpdatePending(itemName);
        AbilityShouts.addShout(HB.LocWithParams("battle_item_ready", "Battle", Hash.Create("item", ServiceLocator.EntityTemplates.getEntityTemplateByName(itemName).GetMarketName())), false, 0f, 0.25f, 1f, 0.5f, 1f);
    }

    /// <summary>
    /// Spends the queued items on the foe just killed: each is taken from the player's stock at
    /// once and the server rolls its capture.
    /// </summary>
    private void spendBuffItems(AbilityUseDetails details)
    {
        foreach (string itemName in details.BuffItemsUsed)
        {
            // One unit is deducted from the player's stock before the server answers. One capture
            // transaction per item goes out with the foe's template id and level.
            GameState.Player.GrantResource(itemName, -1);
            CaptureTransaction transaction = new CaptureTransaction(itemName, details.Target.EntityInstance.GetEntityTemplateId(), details.Target.Level);
            transaction.SuccessCallback = onCaptureResult;
            transaction.queue();
        }
        // The queue is emptied and the panel reset, so later targets of the same attack get no
        // items.
        QueuedBuffItems.Clear();
        BattleInventoryPanel.Reset();
    }

    protected void onCaptureResult(BaseTransaction transaction)
    {
        CaptureTransaction capture = transaction as CaptureTransaction;
        // Any resources in the answer are applied whatever the capture's outcome. The panel is
        // reset only while the fight is still running.
        applyResources(capture.Resources);
        if (BattleInventoryPanel != null && !EndStateStarted)
        {
            BattleInventoryPanel.Reset();
        }
        // The failure text stays unless the transaction succeeded, reported a capture, carried a
        // card, and that card could be loaded.
        string text = HB.Loc("battle_capture_failed", "Battle");
        if (capture.Successful && capture.Captured && capture.Card != null)
        {
            GameObject card = ServiceLocator.EntityTemplates.loadEntityFromPersistentRepresentation(capture.Card);
            if (card != null)
            {
                // The captured card is kept across scene loads and added to the deck's bench.
                DontDestroyOnLoad(card);
                GameState.Deck.Bench.Add(card);
                text = HB.LocWithParams("battle_captured", "Battle", Hash.Create("hero", card.GetCardName()));
            }
        }
        if (AbilityShouts != null)
        {
            AbilityShouts.addShout(text, false, 0f, 0.25f, 1.5f, 0.5f, 1f);
        }
    }

    /// <summary>
    /// A tap on a character: a living hero of the squad becomes the one whose abilities the bar
    /// shows.
    /// </summary>
    public void BattleCharacterTapEventCallback(tk2dButton button)
    {
        // The slot comes from the button Data set in addAnimationContainerToScene. Taps before the
        // start, after the end, or on foes or dead heroes are ignored.
        Slot slot = button.Data as Slot;
        if (slot == null || !hasBegun || hasEnded || !slot.IsPlayerOwned || slot.IsDead)
        {
            return;
        }
        ServiceLocator.SoundManager.PlayClip(slot.CharacterAudio.Select);
        highlightPlayerUnit(slot);
    }

    private void highlightPlayerUnit(Slot slot)
    {
        // The old hero's indicator is hidden first. Highlighting a new hero also drops any queued
        // special through resetSelectedAbility.
        if (CurrentPlayerUnitHighlighted != null && CurrentPlayerUnitHighlighted.Animation.Character != null)
        {
            CurrentPlayerUnitHighlighted.Animation.Character.selectionIndicatorVisible = false;
        }
        CurrentPlayerUnitHighlighted = slot;
        slot.Animation.Character.selectionIndicatorVisible = true;
        resetSelectedAbility();
        AbilityBarLeft.Layout(slot);
    }

    /// <summary>
    /// The ability bar's choice: the hero uses the ability on the team's next turn.
    /// </summary>
    public void OnAbilitySelected(Slot slot, AbilityComponent ability)
    {
        // Choosing an ability for another hero highlights that hero first. Since that resets the
        // selection, the new ability is assigned only afterwards.
        if (slot != CurrentPlayerUnitHighlighted)
        {
            highlightPlayerUnit(slot);
        }
        SelectedAbility = ability;
        AbilityBarLeft.SelectedAbility = ability;
        tk2dTextMesh prompt = m_SelectTargetText.GetComponent<tk2dTextMesh>();
        prompt.text = HB.LocWithParams("battle_ability_queued", "Battle", Hash.Create("hero", slot.DisplayName, "ability", HB.Loc(ability.GetEntityTemplateId(), "Abilities")));
        prompt.Commit();
        // The prompt stays visible until the ability is used, the hero changes, or the fight ends.
        m_SelectTargetText.SetActive(true);
        m_UseAbilityShown = true;
    }

    private void resetSelectedAbility()
    {
        HideAbilityPrompt();
        // With no special queued, the selection falls back to the hero's basic attack, which
        // takeTurn treats as having nothing queued.
        SelectedAbility = CurrentPlayerUnitHighlighted != null ? CurrentPlayerUnitHighlighted.EntityInstance.GetComponent<ActionComponent>().BasicAttack.Ability : null;
        if (AbilityBarLeft != null)
        {
            AbilityBarLeft.SelectedAbility = SelectedAbility;
        }
    }

    protected void HideAbilityPrompt()
    {
        if (m_SelectTargetText != null)
        {
            m_SelectTargetText.SetActive(false);
        }
        m_UseAbilityShown = false;
    }

    public void PlayerDied(Slot slot)
    {
        // Subscribers are called with no arguments, so the slot is not passed on.
        if (OnPlayerDeath != null)
        {
            OnPlayerDeath();
        }
    }

    public void PlayerRevived(Slot slot)
    {
        if (OnPlayerRevive != null)
        {
            OnPlayerRevive();
        }
    }

    /// <summary>
    /// Debug builds of the battle scene end the fight from the keyboard: W wins, L loses.
    /// </summary>
    protected void checkForDebugKeys()
    {
        // The keys work only while the debug flag is on, which OnShow forces for test fights and
        // OnDestroy restores afterwards.
        if (!GameConstants.BATTLE_SCENE_DEBUG)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.W))
        {
            DefeatEnemies();
        }
        else if (Input.GetKeyDown(KeyCode.L))
        {
            DefeatPlayer();
        }
    }
}
