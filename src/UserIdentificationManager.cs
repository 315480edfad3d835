using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which account this device signs in to: a credential mapping (device id, email or Facebook id)
/// kept in PlayerPrefs with the account's auth token.
/// </summary>
public class UserIdentificationManager
{
    public const string DEVICE_MAPPING_TYPE = "device";
    public const string EMAIL_MAPPING_TYPE = "email";
    public const string FB_MAPPING_TYPE = "fb";

    private const string MAPPING_TYPE_KEY = "UserMappingType";
    private const string MAPPING_ID_KEY = "UserMappingId";
    private const string AUTH_TOKEN_KEY = "UserAuthToken";

    /// <summary>
    /// Signs in with the stored mapping, or with the device's id when none is stored. The
    /// callback gets the account's user data, or null when the server refused.
    /// </summary>
    public void SignIn(CheckCredentialsTransaction.TransactionCompleteHandler onSignedIn)
    {
        string mappingType = PlayerPrefs.GetString(MAPPING_TYPE_KEY);
        string mappingId = PlayerPrefs.GetString(MAPPING_ID_KEY);
        if (string.IsNullOrEmpty(mappingType) || string.IsNullOrEmpty(mappingId))
        {
            mappingType = DEVICE_MAPPING_TYPE;
            mappingId = GameConstants.deviceUniqueIdentifier;
        }
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["authToken"] = PlayerPrefs.GetString(AUTH_TOKEN_KEY);
        CheckCredentialsTransaction ct = new CheckCredentialsTransaction(mappingId, mappingType, data);
        ct.TransactionCompleteCallback += onSignedIn;
        ct.queue();
    }

    public void StoreMapping(string mappingType, string mappingId)
    {
        PlayerPrefs.SetString(MAPPING_TYPE_KEY, mappingType);
        PlayerPrefs.SetString(MAPPING_ID_KEY, mappingId);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Makes the given account's data the game's state.
    /// </summary>
    public void LoadUserData(Dictionary<string, object> data)
    {
        GameState.Authentication.PlatformUserId = data["userId"] as string;
        GameState.Authentication.AuthenticationToken = data["authToken"] as string;
        GameState.Authentication.ScreenName = data["screenName"] as string;
        PlayerPrefs.SetString(AUTH_TOKEN_KEY, GameState.Authentication.AuthenticationToken);
        PlayerPrefs.Save();

        GameState.Player = new Player();
        GameState.Player.loadFromServerData(data.GetSubtree("player"));
        GameState.Deck = new Deck();
        GameState.Deck.loadFromServerData(data.GetSubtree("deck"));
        ServiceLocator.EventsManager.loadFromServerData(data);
        ServiceLocator.Chat.init();
        ServiceLocator.LtoManager.CheckForSurfacedLtos();
        ServiceLocator.QuestManager.loadFromServerData(data);
        HarvestComponent.loadFromServerData(data);
    }
}
