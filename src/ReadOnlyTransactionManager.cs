/*
 * Queues read-only server calls, packs them into numbered batches, posts each batch as a
 * compressed JSON body, and hands each call its reply once the response passes a hash check.
 * addTransaction stamps a sequence number and enqueues. checkOrFlush runs from both addTransaction
 * and the periodic Update; it decides when to move up to TRANSACTION_MAX_BATCH_SIZE items into
 * m_CurrentBatch and call postUpCurrentBatch. Only one batch is out at a time: a non-empty
 * m_CurrentBatch marks it in flight until OnRequestSuccess clears it or attemptRetry trims it and
 * arms m_NextRetryTime and m_isRetrying. Init must run before any transaction is added.
 */
using System;
using UnityEngine;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using MiniJSON;

public class ReadOnlyTransactionManager : BaseUpdateable
{
    /// <summary>
    /// Details of the most recent failing call, set by OnRequestSuccess or OnRequestError and
    /// reported by attemptRetry in stats and panic messages.
    /// </summary>
    protected string m_LastError = "Unknown";
    protected string m_ErrorService = "Unknown Service";
    protected string m_ErrorMethod = "Unknown Method";
    protected double m_LastBatchPostTime = 0;
    /// <summary>
    /// Stays zero until the first successful batch, which checkOrFlush treats as flush now and
    /// SecondsSinceLastTransaction reports as 0.
    /// </summary>
    public double m_LastBatchReceivedAbsoluteTime = 0;  // Absolute time when the last batch arrived to client.  Used to figure out how long it has been since the last batch.

    /// <summary>
    /// Set only by attemptRetry when a fatal transaction runs out of retries; from then on
    /// checkOrFlush returns at once, so nothing more is posted.
    /// </summary>
    protected bool m_IsStopped = false;

    /// <summary>
    /// Client-time deadline in milliseconds before which checkOrFlush will not post; -1 means no
    /// wait is pending.
    /// </summary>
    protected double m_NextRetryTime = -1;

    /// <summary>
    /// True after a failure that allows retrying; the next allowed checkOrFlush resends
    /// m_CurrentBatch as it stands instead of building a new batch.
    /// </summary>
    protected bool m_isRetrying = false;

    /// <summary>
    /// Ids go 0, 1, 2, ... and the server echoes them as seqNum so replies can be matched;
    /// m_BatchNumber counts only newly built batches, so a retried batch keeps its batchId.
    /// </summary>
    protected int m_SequenceNumber = 0;
    protected int m_BatchNumber = 0;

    public bool FirstTransactionQueued = false;

    private MD5 m_Md5;

    /// <summary>
    /// m_Queue holds transactions waiting for a batch; m_CurrentBatch holds the batch being posted
    /// or retried and stays non-empty while its reply is awaited.
    /// </summary>
    protected Queue<ReadOnlyTransaction> m_Queue;
    protected Queue<ReadOnlyTransaction> m_CurrentBatch;
    protected HTTPRequest m_Request;

    protected bool m_versionValid = true;
    protected bool m_manifestVersionValid = true;

    public ReadOnlyTransactionManager()
        : base()
    {

    }

    /// <summary>
    /// Creates the hasher, the request and both queues; addTransaction and checkOrFlush use the
    /// queues, so Init has to run first.
    /// </summary>
    public void Init()
    {
        m_Md5 = MD5.Create();

        RebuildRequest();

        QueueForUpdates();

        m_Queue = new Queue<ReadOnlyTransaction>();
        m_CurrentBatch = new Queue<ReadOnlyTransaction>();
        
    }

    /// <summary>
    /// One request object is reused for every batch and retry until this is called again, which
    /// replaces it and binds the callbacks to the new one.
    /// </summary>
    public void RebuildRequest()
    {
        m_Request = new HTTPRequest(GameConstants.BASE_SERVER_URL+"readonlybatch");
        m_Request.IsPost = true;
        m_Request.OnError += OnRequestError;
        m_Request.OnSuccess += OnRequestSuccess;
    }

    /// <summary>
    /// Example: last batch at 10000 ms client time and now 12500 ms gives 2.5 seconds.
    /// </summary>
    public double SecondsSinceLastTransaction {
        get {
            if(m_LastBatchReceivedAbsoluteTime > 0)
            {
                return (ServiceLocator.time.clientAbsoluteTimeInMilliseconds - m_LastBatchReceivedAbsoluteTime)/1000d;
            }
            return 0;
        } 
    }

    public override string Name
    {
        get
        {
            return "ReadOnlyTransactionManager";
        }
    }

    public override void Update(int delta)
    {
        checkOrFlush(false);
    }

    /// <summary>
    /// HoldTheDoor transactions only wait in m_Queue and leave with the next flush caused by
    /// another add or by Update; others may go out at once when FlushImmediately is set.
    /// </summary>
    public void addTransaction(ReadOnlyTransaction transaction)
    {
        transaction.TransactionId = m_SequenceNumber++;
        transaction.EnqueueTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;

        m_Queue.Enqueue(transaction);

        if (!transaction.HoldTheDoor)
        {
            checkOrFlush(transaction.FlushImmediately);
        }
    }

    /// <summary>
    /// Returns without posting when stopped, when nothing is queued and no retry is pending, or
    /// while a retry deadline is still in the future.
    /// </summary>
    public void checkOrFlush(bool force)
    {
        if(m_IsStopped)
        {
            return;
        }
        if (m_Queue.Count == 0 && !m_isRetrying)
        {
            return;
        }

        if( m_NextRetryTime > 0 && m_NextRetryTime > ServiceLocator.time.clientAbsoluteTimeInMilliseconds)
        {
            return;
        }

        // The deadline has passed or was never set, so it is cleared; only a later failure sets a
        // new one.
        m_NextRetryTime = -1;

        bool shouldFlush = force || m_isRetrying;
        if (!shouldFlush)
        {
            // Without force or retry, a batch is posted only before the first successful reply or
            // once TRANSACTION_QUEUE_DELAY_MS has passed since the last one, so quick adds gather
            // into one batch. Example with a delay of 1000: a call 600 ms after the last reply
            // waits, one at 1200 ms posts.
            if (m_LastBatchReceivedAbsoluteTime == 0 || ServiceLocator.time.clientAbsoluteTimeInMilliseconds - m_LastBatchReceivedAbsoluteTime > GameConstants.TRANSACTION_QUEUE_DELAY_MS)
            {
                    shouldFlush = true;
            }
        }

        if (shouldFlush)
        {
            // A non-empty m_CurrentBatch means a batch is still in flight, so no new one starts
            // unless this is the retry of that same batch.
            if (m_CurrentBatch.Count == 0 || m_isRetrying)
            {
                // On retry m_Queue is left alone and the trimmed m_CurrentBatch is resent under
                // its old batch number.
                if (!m_isRetrying && m_Queue.Count > 0)
                {
                    // build queue.
                    while (m_Queue.Count > 0)
                    {
                        ReadOnlyTransaction trans = m_Queue.Dequeue();
                        trans.BatchTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
                        trans.onBatched();
                        m_CurrentBatch.Enqueue(trans);

                        // Leftovers stay in m_Queue and go out through the forced flush after this
                        // batch succeeds. Example: a cap of 10 with 25 queued sends 10, 10, then
                        // 5.
                        if (m_CurrentBatch.Count >= GameConstants.TRANSACTION_MAX_BATCH_SIZE)
                        {
                            break;
                        }
                    }
                    m_BatchNumber++;
                }

                m_isRetrying = false;
                if (m_CurrentBatch.Count > 0)
                {
                    postUpCurrentBatch();
                }
            }
        }
    }

    /// <summary>
    /// Builds one call entry per transaction in m_CurrentBatch and adds session, auth, device and
    /// version fields. It then serializes with JsonFx, zips and performs the request; the reply
    /// comes back through OnRequestSuccess or OnRequestError.
    /// </summary>
    public void postUpCurrentBatch()
    {
        // Cleared here as well as in checkOrFlush, so after a post only a new failure sets retry
        // mode again.
        m_isRetrying = false;

        // calls of the batch.
        List<Dictionary<string, object>> calls = new List<Dictionary<string, object>>();
        // batch of transactions.
        Dictionary<string, object> batch = new Dictionary<string, object>();
        // body of the post.
        Dictionary<string, object> bodyObj = new Dictionary<string, object>();

        foreach (ReadOnlyTransaction trans in m_CurrentBatch)
        {
            Dictionary<string, object> call = new Dictionary<string, object>();
            call.Add("method",trans.Method);
            call.Add("service",trans.Service);
            call.Add("seqNum",trans.TransactionId);
            call.Add("clientVersion",GameConstants.APP_VERSION);
            Dictionary<string, object> argObj = new Dictionary<string, object>();
            // Args are copied entry by entry into a new dictionary for each call.
            foreach(KeyValuePair<string,object> arg in trans.Args)
            {
                argObj.Add(arg.Key,arg.Value);
            }
            call.Add("args",argObj);
            calls.Add(call);
        }

        batch.Add("calls",calls);
        bodyObj.Add("batch",batch);
        bodyObj.Add("manifestVersion",GameConstants.MANIFEST_VERSION);
        bodyObj.Add("sessionId",GameState.SessionId);
        bodyObj.Add("userid", GameState.Authentication.PlatformUserId);
        bodyObj.Add("authHash",GameState.Authentication.AuthenticationToken);
        bodyObj.Add("deviceId",GameConstants.deviceUniqueIdentifier);
        bodyObj.Add("localeCode",Language.CurrentLanguage().ToString());
        if(GameConstants.IS_KINDLE)
        {
            bodyObj.Add("clientPlatform","Kindle");
        }
        else
        {
            string platform = UnityEngine.Application.platform.ToString();
            bodyObj.Add("clientPlatform",platform);
        }
        bodyObj.Add("batchId",m_BatchNumber);
        bodyObj.Add("firstSession", GameConstants.FIRST_SESSION.ToString());
        bodyObj.Add("appVersion",GameConstants.APP_VERSION);
        bodyObj.Add("logicalVersion",GameConstants.LOGICAL_VERSION);
        bodyObj.Add("deviceModel",SystemInfo.deviceModel);
        bodyObj.Add("language",GameConstants.CurrentLanguage.ToString());
        // referralId is one of two fixed codes chosen by GameConstants.COMBO_BREAK.
        if (GameConstants.COMBO_BREAK)
        {
            bodyObj.Add("referralId", "ap20");
        }
        else
        {
            bodyObj.Add("referralId", "fr50");
        }
        // serialize them into body string using a JsonWriter.
        StringBuilder bodyBuilder = new StringBuilder();
        JsonFx.Json.JsonWriter writer = new JsonFx.Json.JsonWriter(bodyBuilder);
        writer.Write(bodyObj);

        // The JSON text is zipped into the request bytes, so the server receives a compressed
        // body, not plain JSON.
        string body = bodyBuilder.ToString();

        // compress the body into our request and post it.
        m_Request.Bytes = StringExtensions2.Zip(body);
        m_Request.Perform();          
    }
    /// <summary>
    /// Rebuilds the expected signature: MD5 over player id, app version, manifest version,
    /// GameConstants.PHASMERS_EMBERS and the reply body, joined in that order. It then compares the
    /// result with the received text as exact lowercase hex. Changing any part or the order makes
    /// every reply fail and be retried.
    /// </summary>
    protected bool HashCheck(string body, string hash)
    {
        bool hashCheckSuccess = true;                       
        string toBeHashed = GameState.Authentication.PlatformUserId;
        toBeHashed += GameConstants.APP_VERSION;
        toBeHashed += GameConstants.MANIFEST_VERSION;
        toBeHashed += GameConstants.PHASMERS_EMBERS;
        toBeHashed += body;
        string createdSignedKey = Hash(toBeHashed);
        if (createdSignedKey != hash)
        {
            hashCheckSuccess = false;
        }
        return hashCheckSuccess;
    }

    /// <summary>
    /// Hashes the UTF-16 little-endian bytes (Encoding.Unicode), not UTF-8. It writes MD5's 16
    /// bytes as two lowercase hex digits each, giving the 32 characters that OnRequestSuccess cuts
    /// from the reply.
    /// </summary>
    private string Hash(string input)
    {
        byte[] encodedBytes = System.Text.Encoding.Unicode.GetBytes(input);           //copy the string bytes
        byte[] hash = m_Md5.ComputeHash(encodedBytes);

        StringBuilder hashOut = new StringBuilder();
        //iterate through array
        for (int i = 0; i < hash.Length; i++)
            hashOut.Append(hash[i].ToString("x2"));
        return hashOut.ToString();
    }

    /// <summary>
    /// Any exception in here, such as a body too short for the Substring offsets or an unexpected
    /// JSON shape, ends in attemptRetry through the outer catch.
    /// </summary>
    protected void OnRequestSuccess(HTTPRequest request)
    {
        
        string body = request.ResponseBody;
        try
        {
            // Offsets are fixed. Example: a 100-character body gives the hash as characters 66 to
            // 97 and the payload as characters 5 to 59; characters 0 to 4, 60 to 65 and the last 2
            // are skipped.
            string receivedHash = body.Substring(body.Length - 32 - 2, 32);
            string receivedBody = body.Substring(5, (body.Length - 32 - 5 - 8));
            var decoded = MiniJSON.Json.Deserialize(receivedBody) as Dictionary<string, object>;
            // The maintenance flag is acted on before the hash check, and handling ends without a
            // retry while the batch stays in m_CurrentBatch.
            if (decoded.ContainsKey("appDown"))
            {
                ServiceLocator.MainGame.PanicExplicit("AppDown", "Server Maintenance", "The HonorBound servers are currently undergoing scheduled maintenance. Please try again soon!");
                return;
            }
            // On mismatch nothing from the reply is applied and the same batch is retried.
            if (!HashCheck(receivedBody, receivedHash))
            {
                if (GameConstants.isEditor || GameEnvironment.ENVIRONMENT == "dev")
                {
                    GameLog.warn("Hash check failure");
                }
                attemptRetry();
                return;
            }

            // This can only set the cross-scene flag, never clear it.
            if (decoded.ContainsKey("softSyncRequested"))
            {
                bool softSyncRequested = System.Convert.ToBoolean(decoded["softSyncRequested"]);
                if (softSyncRequested)
                    GameState.CrossSceneState.SoftSyncRequested = softSyncRequested;
            }
	
            if (decoded.ContainsKey("guildLastUpdated"))
                GameState.CrossSceneState.LastGuildUpdatedTime = Convert.ToDouble(decoded["guildLastUpdated"]);
            // The server clock is updated from every hash-checked reply, even one whose calls fail
            // and are retried.
            long nextServerTime = (long)decoded["time"];
            ServiceLocator.time.serverAbsoluteTimeInMilliseconds = nextServerTime;
            ServiceLocator.time.updateTimers();
            bool allCallsSucceeded = true;
            bool batchReceived = true;
            // Maps seqNum to each reply's data object; entries with an error code are stored too,
            // but any error or missing data makes allCallsSucceeded false.
            Dictionary<int, Dictionary<string, object>> calls = new Dictionary<int, Dictionary<string, object>>();
            List<object> callResults = decoded["calls"] as List<object>;
            foreach (object callResult in callResults)
            {
                var entry = callResult as Dictionary<string, object>;
                if (entry.ContainsKey("data") && entry["data"] != null)
                {
                    var Data = entry["data"] as Dictionary<string, object>;
                    if (Data.ContainsKey("errorCode"))
                    {
                        // An errorCode of 0 or below counts as success; above 0 records message,
                        // service and method, using the Unknown texts when a field is missing.
                        if ((int)Data["errorCode"] > 0)
                        {
                            allCallsSucceeded = false;
                            if (Data.ContainsKey("errorMessage"))
                            {
                                m_LastError = Data["errorMessage"] as string;
                            }
                            else
                            {
                                m_LastError = "Unknown call failure";
                            }
                            if (entry.ContainsKey("service"))
                            {
                                m_ErrorService = entry["service"] as string;
                            }
                            else
                            {
                                m_ErrorService = "Unknown Service";
                            }
                            if (entry.ContainsKey("method"))
                            {
                                m_ErrorMethod = entry["method"] as string;
                            }
                            else
                            {
                                m_ErrorMethod = "Unknown Method";
                            }
                            // Version errors only set flags here; attemptRetry turns them into a
                            // version panic after this loop.
                            if ((int)Data["errorCode"] == GameConstants.ERROR_APP_VERSION_BEHIND)
                            {
                                m_versionValid = false;
                            }
                            if ((int)Data["errorCode"] == GameConstants.MANIFEST_ERROR_APP_VERSION_BEHIND)
                            {
                                m_manifestVersionValid = false;
                            }
                            // An out-of-date user panics at once and returns, skipping both the
                            // success path and attemptRetry.
                            if ((int)Data["errorCode"] == GameConstants.USER_OUT_OF_DATE)
                            {
                                ServiceLocator.MainGame.PanicExplicit("DataSync", "Data Sync", "We've updated your game state and need you to refresh!");
                                return;
                            }
                            ServiceLocator.Stats.Count("SYSTEM.TransactionFailed", m_ErrorService, m_ErrorMethod, m_LastError);
                        }                        
                    }
                    // A later entry with the same seqNum overwrites an earlier one.
                    calls[(int)entry["seqNum"]] = Data;                    
                }
                else
                {
                    allCallsSucceeded = false;
                }
            }
            // Every posted transaction needs a reply entry; one missing seqNum fails the whole
            // batch.
            foreach (ReadOnlyTransaction serverTransaction in m_CurrentBatch)
            {
                if (!calls.ContainsKey(serverTransaction.TransactionId))
                {
                    m_LastError = "Missing seq num " + serverTransaction.TransactionId;
                    GameLog.warn(m_LastError);
                    batchReceived = false;
                }
            }
            // Settings are applied first, then each transaction's handler runs in batch order.
            if (batchReceived && allCallsSucceeded)
            {
                if (decoded.ContainsKey("gameSettings") && decoded["gameSettings"] != null)
                {
                    loadLatestLiveGameSettings(decoded.GetSubtree("gameSettings"));
                }
                foreach (ReadOnlyTransaction trans in m_CurrentBatch)
                {
                    trans.ResponseTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
                    // Entries marked seqMismatch get no handler call but are still dropped along
                    // with the batch.
                    if(!calls[trans.TransactionId].ContainsKey("seqMismatch"))
                    {
                        try
                        {
                            trans.onHandleSuccess(calls[trans.TransactionId]);
                        }
                        catch (Exception ex)
                        {
                            // One handler's exception is counted and logged without stopping the
                            // others; only a Fatal transaction also panics.
                            ServiceLocator.Stats.Count("SYSTEM.TransactionFailed", trans.Service, trans.Method, ex.Message);
                            GameLog.error("Caught exception processing response for " + trans.Service + ":" + trans.Method + ", " + ex.Message + " - " + ex.StackTrace);
                            if (trans.Fatal)
                            {
                                ServiceLocator.MainGame.Panic("Exception handling response " + trans.Service + " - " + trans.Method);                                
                            }
                        }
                    }
                }
                // The timestamp starts the queue delay window, clearing m_CurrentBatch marks
                // nothing in flight, and the forced flush sends whatever queued up meanwhile.
                m_LastBatchReceivedAbsoluteTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
                m_CurrentBatch = new Queue<ReadOnlyTransaction>();
                checkOrFlush(true);
            }
            else
            {
                if(!batchReceived)
                {
                    GameLog.warn("Didn't receive a reply for all requests");
                }
                // Any failed call or missing reply retries the whole batch, including calls that
                // succeeded.
                attemptRetry();
            }
        }
        catch (Exception ex)
        {
            GameLog.exception(ex, "TransactionManager");
            attemptRetry();
        }
    }

    /// <summary>
    /// Missing keys reset values to defaults: modifiers to 1, the two flags to true and the PVP
    /// season to 0. Each successful batch that carries gameSettings therefore rewrites these
    /// statics instead of keeping old values.
    /// </summary>
    protected void loadLatestLiveGameSettings(Dictionary<string, object> liveGameSettings)
    {
        if (liveGameSettings != null)
        {
            GameConstants.GLOBAL_MONSTER_XP_MOD = liveGameSettings.SafeGetDouble("GLOBAL_MONSTER_XP_MOD", 1);
            GameConstants.GLOBAL_CAPTURE_CHANCE_MOD = liveGameSettings.SafeGetDouble("GLOBAL_CAPTURE_CHANCE_MOD", 1);

            if (liveGameSettings.ContainsKey("SHOW_TOP_WEEKLY_LEADER_HEADER"))
                GameConstants.SHOW_TOP_WEEKLY_LEADER_HEADER = Convert.ToBoolean(liveGameSettings["SHOW_TOP_WEEKLY_LEADER_HEADER"]);
            else
                GameConstants.SHOW_TOP_WEEKLY_LEADER_HEADER = true;
            
            if (liveGameSettings.ContainsKey("RATE_APP_INCENTIVE_ENABLED"))
                GameConstants.RATE_APP_INCENTIVE_ENABLED = Convert.ToBoolean(liveGameSettings["RATE_APP_INCENTIVE_ENABLED"]);
            else
                GameConstants.RATE_APP_INCENTIVE_ENABLED = true;

            if (liveGameSettings.ContainsKey("MOTDV2_MATRIX") && liveGameSettings["MOTDV2_MATRIX"] != null)
            {
                GameState.MOTDV2Matrix = Json.Deserialize(liveGameSettings["MOTDV2_MATRIX"].ToString()) as Dictionary<string, object>;
            }
			
	        if (liveGameSettings.ContainsKey("FRIENDS_DIRTY_BIT"))
	        {
			    // ORed in, so a false value here never clears a bit already set.
			    GameState.FriendsDirtyBit |= liveGameSettings.SafeGetBool("FRIENDS_DIRTY_BIT", false);
		        // The sign-in reply comes before the player is loaded; the bit stays in GameState.
		        if (GameState.Player != null)
			        GameState.Player.HasNewFriends |= GameState.FriendsDirtyBit;
            }

            if(ServiceLocator.PvpManager != null)
            {
                ServiceLocator.PvpManager.weeklySeason = (int)liveGameSettings.SafeGetDouble("PVP_WEEKLY_SEASON", 0);
            }

			// Each key names a template; an unknown one is built from the entry's value, and its
			// LimitedTimeOfferComponent is added to EnabledLtos only if not already there.
			var runtimeLTOS = liveGameSettings.GetOrDefault("RUNTIME_LTOS") as Dictionary<string,object>;
			if(runtimeLTOS != null )
			{
                foreach(KeyValuePair<string, object> entry in runtimeLTOS)
				{
                    GameObject ltoEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(entry.Key);
				    if(ltoEntity == null)
				    {
                        ltoEntity = new GameObject(entry.Key);
					    ServiceLocator.EntityTemplates.initializeEntityTemplate(ltoEntity, entry.Key, entry.Value as Dictionary<string, object>);
				    }
                    if(!ServiceLocator.LtoManager.EnabledLtos.Contains(ltoEntity.GetComponent<LimitedTimeOfferComponent>()))
                    {
                        ServiceLocator.LtoManager.EnabledLtos.Add(ltoEntity.GetComponent<LimitedTimeOfferComponent>());
                    }
				} 
                
                //Need to initialize the "currentlimited offer"
                ServiceLocator.LtoManager.CheckForSurfacedLtos();
				 
			}
			
        }
    }

    /// <summary>
    /// Raises every RetryCount, drops transactions past RetryMax and waits for the largest backoff.
    /// Example: RetryBackoffMs 500 with counts 1 and 3 gives 501 and 1501 ms, so the next post is
    /// at least 1501 ms away. Dropped transactions still count toward that wait.
    /// </summary>
    protected void attemptRetry()
    {
        bool allowRetries = true;
        double nextRetryOffset = 0;

        Queue<ReadOnlyTransaction> nextQueue = new Queue<ReadOnlyTransaction>();

        foreach (ReadOnlyTransaction trans in m_CurrentBatch)
        {
            trans.RetryCount++;

            // A non-fatal transaction that runs out of retries is just dropped; a fatal one
            // forbids retrying the rest.
            if (trans.RetryCount > trans.RetryMax)
            {
                if (trans.Fatal)
                {
                    allowRetries = false;
                }
            }
            else
            {
                nextQueue.Enqueue(trans);
            }

            double thisBackoff = 1+(trans.RetryBackoffMs * trans.RetryCount);
            if (thisBackoff > nextRetryOffset)
            {
                nextRetryOffset = thisBackoff;
            }
        }
        m_CurrentBatch = nextQueue;

        // Version flags come first: they panic even when retries are allowed, and neither sets a
        // retry deadline.
        if (!m_versionValid)
        {
            ServiceLocator.Stats.Count("SYSTEM.OOS", m_ErrorService, m_ErrorMethod, m_LastError);
            ServiceLocator.MainGame.VersionPanic();
        }
        else if (!m_manifestVersionValid)
        {
            ServiceLocator.Stats.Count("SYSTEM.OOS", m_ErrorService, m_ErrorMethod, m_LastError);
            ServiceLocator.MainGame.ManifestVersionPanic();
        }
        else if (allowRetries)
        {
            m_NextRetryTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds + nextRetryOffset;
            m_isRetrying = true;
        }
        else if (!m_IsStopped)
        {
            // Set before the panic so a repeated failure does not reach this branch again.
            m_IsStopped = true;
            ServiceLocator.Stats.Count("SYSTEM.OOS", m_ErrorService, m_ErrorMethod, m_LastError);
            ServiceLocator.MainGame.Panic("OOS: " + m_ErrorService + ":" + m_ErrorMethod + " - " + m_LastError);
        }
    }

    /// <summary>
    /// Transport failures follow the same retry path as bad replies, with the request's error text
    /// as m_LastError.
    /// </summary>
    protected void OnRequestError(HTTPRequest request)
    {
        m_LastError = request.Error;
        GameLog.warn("Request error : " + m_LastError);
        attemptRetry();
    }

    /// <summary>
    /// Update is the path that fires due retries and delayed flushes when no new transaction
    /// arrives.
    /// </summary>
    public override int FrameFrequency
    {
        get
        {
            return 60;
        }
    }
}
