/*
 * Reads the environment JSON from Resources, stores its four values, and copies the server URLs
 * and a variant flag into GameConstants. It then calls the optional callback. GameLog.debug checks
 * ENVIRONMENT, so it sees the "prod" default until this runs.
 */
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// The build's environment, read from the settings file Data/environment.
/// </summary>
public static class GameEnvironment
{
    public static string ENVIRONMENT = "prod";
    public static string BUILD_VARIANT = "";
    public static string BASE_SERVER_URL = "";
    public static string BASE_STATIC_URL = "";

    public static void Load(Callback onLoaded)
    {
        TextAsset settingsFile = Resources.Load("Data/environment") as TextAsset;
        // A missing file logs a fatal message and returns without calling onLoaded.
        if (settingsFile == null)
        {
            GameLog.fatal("No environment settings in Data/environment");
            return;
        }
        var settings = Json.Deserialize(settingsFile.text) as Dictionary<string, object>;
        // Each key must be present, because the Dictionary indexer throws on a missing one. A
        // value that isn't a string becomes null through as.
        ENVIRONMENT = settings["ENVIRONMENT"] as string;
        BUILD_VARIANT = settings["BUILD_VARIANT"] as string;
        BASE_SERVER_URL = settings["BASE_SERVER_URL"] as string;
        BASE_STATIC_URL = settings["BASE_STATIC_URL"] as string;

        GameConstants.BASE_SERVER_URL = BASE_SERVER_URL;
        GameConstants.BASE_STATIC_URL = BASE_STATIC_URL;
        GameConstants.IS_KINDLE = BUILD_VARIANT == "Amazon";

        if (onLoaded != null)
        {
            onLoaded();
        }
    }
}
