/*
 * Holds the game's shared services and cameras in plain public static fields. There is no
 * initialization or checking: each field is null until something assigns it, and assigning a field
 * changes what every later reader gets.
 */
using UnityEngine;

/// <summary>
/// The game's services, created by MainGame when the game boots.
/// </summary>
public static class ServiceLocator
{
    public static MainGame MainGame;
    /// <summary>
    /// A static class cannot start Unity coroutines itself. StartCoroutine needs a MonoBehaviour
    /// instance such as this.
    /// </summary>
    public static MonoBehaviour CoroutineEngine;
    public static BaseScreenController currentScreen;

    /// <summary>
    /// SettingsPopup reads projectedServerTimeInMilliseconds from this to decide which news entries
    /// are live.
    /// </summary>
    public static GameTime time;
    public static StatsManager Stats;
    public static ReadOnlyTransactionManager TransactionManager;
    public static UserIdentificationManager userIdManager;
    public static EntityTemplateManager EntityTemplates;
    public static ContentCatalogManager CatalogManager;
    public static ResourceCache ResourceCache;
    public static PopupManager Popups;
    public static SceneManager SceneManager;
    public static SoundManager SoundManager;
    public static ShowLoadingAndAssetRequests LoadingScreen;
    public static GameTuningManager GameTuningManager;
    public static GrowthCurveManager GrowthCurveManager;
    public static TimerManager TimerManager;
    public static EventsManager EventsManager;
    public static EventStreakBonusManager EventStreakBonusManager;
    public static PvpTitleCurveManager PvpTitleCurveManager;
    public static PvpManager PvpManager;
    public static InboxManager InboxManager;
    public static QuestManager QuestManager;
    public static VipManager VipManager;
    public static AchievementManager AchievementManager;
    public static ToasterManager Toasters;
    public static FeatureTabMenuManager FeatureTabMenuManager;
    public static GuildManager Guilds;
    public static GuildLevelCurveManager GuildLevelCurveManager;
    public static AetherManager AetherManager;
    /// <summary>
    /// Chat and IAP are typed by interface, so any implementation assigned here serves every
    /// caller.
    /// </summary>
    public static IChatManager Chat;
    public static IIAPManager IAP;
    public static LtoManager LtoManager;
    public static LtoExpiryObserver LtoExpiryObserver;
    public static PremiumCurrencyManager PremiumCurrencyManager;

    /// <summary>
    /// The HUD fields, like the cameras below, are scene objects: they stay null until assigned.
    /// </summary>
    public static HUDBehaviorScript HUD;
    public static HordeHUDBehaviorScript HordeHUD;
    public static BountyHUD BountyHUD;

    public static tk2dCamera HUDCamera;
    public static tk2dCamera GameboardCamera;
    public static tk2dCamera DialogCamera;
    public static tk2dCamera Dialog2Camera;
    public static tk2dCamera Dialog3Camera;
    public static tk2dCamera ToasterCamera;
    public static tk2dCamera SpotlightCamera;
    public static tk2dCamera LoadingScreenCamera;
    public static tk2dCamera SlideOutCamera;
    public static tk2dCamera SlideOutMaskCamera;
    public static tk2dCamera TOPCamera;
}
