using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the inbox. A message from the server reads {"messageId", "type",
/// "senderUserId", "senderScreenName", "championLevel", "timestamp", "args": {...}}; the
/// subclass shows its type's args; ButtonTextObject labels the row's main button.
/// </summary>
public class PlayerInboxEntry : MonoBehaviour
{
    public GameObject TitleTextObject;
    public GameObject ButtonTextObject;
    [NonSerialized] public InboxPopup parentPopup;

    public string messageId;
    public string SenderUserId;
    public string SenderScreenName;
    public int championLevel;
    public Dictionary<string, object> argsData;

    /// <summary>
    /// False for a message that names no sender; such a row shows nothing.
    /// </summary>
    public virtual bool Setup(Dictionary<string, object> dataFromServer)
    {
        if (dataFromServer == null)
        {
            return false;
        }
        messageId = dataFromServer.GetOrDefault("messageId") as string;
        SenderUserId = dataFromServer.GetOrDefault("senderUserId") as string;
        SenderScreenName = dataFromServer.GetOrDefault("senderScreenName") as string;
        championLevel = dataFromServer.SafeGetInt("championLevel", 1);
        argsData = dataFromServer.GetSubtree("args") ?? new Dictionary<string, object>();
        return !string.IsNullOrEmpty(SenderUserId);
    }
}
