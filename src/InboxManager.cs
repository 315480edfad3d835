/*
 * Fetches the player's inbox through a queued transaction. It stores the raw message dictionaries,
 * plus a SocialData for each key of the reply's social blobs. InboxPopup reads Messages after the
 * load callback fires.
 */
using System.Collections.Generic;

/// <summary>
/// The player's inbox (ServiceLocator.InboxManager): the messages the server keeps for them, and
/// SocialBlobs, the public data of each sender still around, keyed by screen name.
/// </summary>
public class InboxManager
{
    public List<Dictionary<string, object>> Messages = new List<Dictionary<string, object>>();
    public Dictionary<string, SocialData> SocialBlobs = new Dictionary<string, SocialData>();

    public void LoadMessages(Callback onLoaded)
    {
        GetInboxTransaction transaction = new GetInboxTransaction();
        transaction.SuccessCallback = delegate(BaseTransaction t)
        {
            // On a failed reply both collections keep their previous contents, yet onLoaded still
            // runs so the caller can stop waiting.
            if (t.Successful)
            {
                Messages.Clear();
                List<object> messages = t.ResultsRaw.GetOrDefault("messages") as List<object>;
                if (messages != null)
                {
                    foreach (object message in messages)
                    {
                        // Elements that aren't dictionaries are stored as null.
                        Messages.Add(message as Dictionary<string, object>);
                    }
                }
                // Cleared separately from Messages; a reply without "socialBlobs" leaves it empty.
                SocialBlobs.Clear();
                Dictionary<string, object> blobs = t.ResultsRaw.GetSubtree("socialBlobs");
                if (blobs != null)
                {
                    foreach (KeyValuePair<string, object> pair in blobs)
                    {
                        SocialBlobs[pair.Key] = new SocialData(pair.Value as Dictionary<string, object>);
                    }
                }
            }
            if (onLoaded != null)
            {
                onLoaded();
            }
        };
        transaction.queue();
    }
}
