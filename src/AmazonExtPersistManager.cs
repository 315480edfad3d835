/*
 * Sets up Amazon GameCircle on Kindle builds and reads or writes string values in its Whispersync
 * game data. Init creates a GameCircleManager object that survives scene loads, hooks the ready
 * and not-ready events, then starts the client. Whichever event fires records whether syncing is
 * supported and runs the stored callback. When the feature is off, the callback runs at once
 * instead, so callers always continue either way.
 */
using UnityEngine;

public class AmazonExtPersistManager : IExtPersistManager
{
	private Callback m_InitCallback = null;
	/// <summary>
	/// Set only by the two service event handlers; IsEnabled also requires the client to still
	/// report ready at the time of the call.
	/// </summary>
	private bool m_Supported = false;
	public AmazonExtPersistManager ()
	{
	}

	public void Init(Callback cb){
		if (GameConstants.IS_KINDLE && GameConstants.USE_EXT_PERSIST){
			GameObject gameObject = new GameObject();
			gameObject.name = "GameCircleManager";
			gameObject.AddComponent<GameCircleManager>();
			GameObject.DontDestroyOnLoad(gameObject);

			this.m_InitCallback = cb;
			AGSClient.ServiceReadyEvent += serviceReadyHandler;
			AGSClient.ServiceNotReadyEvent += serviceNotReadyHandler;
            AGSClient.Init(true, false, true);
		} else {
			cb();
		}
	}

	public void serviceReadyHandler() {
        GameLog.warn("Ext Persist is ready!! " );
        this.m_Supported = true;
        if (this.m_InitCallback != null) {
			this.m_InitCallback();
		}
	}

	public void serviceNotReadyHandler(string reason) {
        GameLog.warn("Ext Persist - NOT READY! " + reason );
        this.m_Supported = false;
        if (this.m_InitCallback != null) {
			this.m_InitCallback();
		}
	}

	public bool IsEnabled() {
		return m_Supported && AGSClient.IsServiceReady();
    }

	/// <summary>
	/// Returns null when the game data map has no string for the key; both handles are disposed by
	/// the using blocks before the method returns.
	/// </summary>
	public string getProperty(string key){
        using (AGSGameDataMap gameData = AGSWhispersyncClient.GetGameData())
        {

            using (AGSSyncableString syncString = gameData.GetLatestString(key))
            {
                if (syncString != null){
					return syncString.GetValue();
				}
            }
        }
        return null;
    }

    /// <summary>
    /// A missing key is skipped without writing anything.
    /// </summary>
    public void setProperty(string key, string val){

        using (AGSGameDataMap gameData = AGSWhispersyncClient.GetGameData())
        {

            using (AGSSyncableString syncString = gameData.GetLatestString(key))
            {
                if (syncString != null)
                {
                    syncString.Set(val);
                }
            }
        }

	}

}
