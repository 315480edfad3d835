/*
 * Process-wide settings held as static fields. Most are mutable statics rather than constants, so
 * startup code can overwrite them; GameEnvironment.Load, for one, copies the server URLs here and
 * sets IS_KINDLE. Only COLON and COLON_CHAR are compile-time constants.
 */
using UnityEngine;

/// <summary>
/// Build flags, versions, layers and the tunables that live game settings can change.
/// </summary>
public static class GameConstants
{
    // Versions and server
    public static string APP_VERSION = "1.0";
    public static string MANIFEST_VERSION = "1";
    public static string LOGICAL_VERSION = "1";
    public static string BASE_SERVER_URL = "";
    public static string BASE_STATIC_URL = "";
    public static string PHASMERS_EMBERS = "ember";
    public static string APSKLAL = "";
    /// <summary>
    /// TRANSACTION_QUEUE_DELAY_MS is in milliseconds, so 500 is half a second. The batch size below
    /// is a count.
    /// </summary>
    public static int TRANSACTION_QUEUE_DELAY_MS = 500;
    public static int TRANSACTION_MAX_BATCH_SIZE = 20;
    public static int ERROR_APP_VERSION_BEHIND = 10;
    public static int MANIFEST_ERROR_APP_VERSION_BEHIND = 11;
    public static int USER_OUT_OF_DATE = 12;

    // Device and session
    public static bool COMBO_BREAK = false;
    public static bool IS_KINDLE = false;
    public static bool IS_LOW_MEM_DEVICE = false;
    public static bool FIRST_SESSION = false;
    public static bool FTUE_LOADED_IN_SESSION = false;
    public static int ANDROID_SDK_LEVEL = -1;
    public static string ANDROID_ADVERTISING_ID = "";
    /// <summary>
    /// Quality starts at the default level "Good"; the current level can then move away from it.
    /// </summary>
    public static string DEFAULT_QUALITY_LEVEL = "Good";
    public static string CURRENT_QUALITY_LEVEL = "Good";
    public static LanguageCode CurrentLanguage = LanguageCode.EN;
    public static bool HasLoadedFonts = true;
    public static bool RequiresFonts = true;

    /// <summary>
    /// These are properties rather than fields, so each read asks Unity at that moment.
    /// </summary>
    public static bool isEditor
    {
        get { return Application.isEditor; }
    }

    public static string deviceUniqueIdentifier
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    // Content loading
    public static bool PARSE_ENTITY_TEMPLATES = true;
    public static bool USE_GZIP_GAMEDATA = false;
    public static bool HIDE_ENTITY_TEMPLATES = true;

    // Features
    public static bool ENABLE_CHAT = true;
    public static bool ENABLE_RITUALS = false;
    public static bool ENABLE_PREMIUM_PURCHASES = false;
    public static bool CAN_BUY_PREMIUMGEMS = true;
    public static bool ENABLE_GUILD_EVENT_COMING_SOON = true;
    public static bool GUILD_MEMBERSHIP_SUSPENDED = false;
    public static bool USE_EXT_LEADERBOARD = false;
    public static bool USE_EXT_PERSIST = false;
    public static int APP_REVIEW_PROMPT_MIN_LEVEL = 8;
    public static bool APP_REVIEW_PROMPT_PREQUALIFY = true;

    // Live game settings
    public static double GLOBAL_MONSTER_XP_MOD = 1;
    public static double GLOBAL_CAPTURE_CHANCE_MOD = 1;
    public static bool SHOW_TOP_WEEKLY_LEADER_HEADER = true;
    public static bool RATE_APP_INCENTIVE_ENABLED = true;
    public static float OVERRIDE_PROC_CHANCE = -1f;

    // Battle debugging
    public static bool BATTLE_LAG_STORM = false;
    public static bool BATTLE_SCENE_DEBUG = false;

    // Screen and layers
    public static int SCREEN_WIDTH = 960;
    public static int SCREEN_HEIGHT = 640;
    public static float SCREEN_CENTER = 480f;
    public static float SCREEN_CENTERY = 320f;
    public static float SCREEN_OFFSETX = 0f;
    /// <summary>
    /// These are Unity layer indices; 8 to 11 lie past Unity's built-in layers 0 to 7.
    /// </summary>
    public static int HUD_LAYER = 8;
    public static int DIALOG_LAYER = 9;
    public static int DIALOG_2_LAYER = 10;
    public static int DIALOG_3_LAYER = 11;

    /// <summary>
    /// The separator is given as both a string and a char, for APIs that take either type.
    /// </summary>
    public const string COLON = ":";
    public const char COLON_CHAR = ':';
}
