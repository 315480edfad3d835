/*
 * Messages are turned to and from JSON text with MiniJSON; the channel is never part of the JSON
 * and is attached by FromJSON from its caller. A message is Valid only with a type, arguments and
 * a channel, so text that does not parse to an object yields an invalid message rather than null.
 */
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// A chat message as it travels: {"senderUserId", "senderScreenName", "messageType" ("BASIC",
/// "SYSTEM", "GUILD_UPDATE"), "messageArgs": {"raw": text, ...}, "sentOn": ms}.
/// </summary>
public class ChatMessage
{
    public string Type;
    public Dictionary<string, object> MessageArgs;
    public ChannelConfiguration Channel;
    public long SentOn;
    public long ReceivedOn;
    public string SenderUserId;
    public string SenderScreenName;

    public bool Valid
    {
        get { return !string.IsNullOrEmpty(Type) && MessageArgs != null && Channel != null; }
    }

    public string ToJSON()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["senderUserId"] = SenderUserId;
        data["senderScreenName"] = SenderScreenName;
        data["messageType"] = Type;
        data["messageArgs"] = MessageArgs;
        data["sentOn"] = SentOn;
        return Json.Serialize(data);
    }

    public static ChatMessage FromJSON(string json, ChannelConfiguration channel)
    {
        ChatMessage message = new ChatMessage();
        message.Channel = channel;
        Dictionary<string, object> data = Json.Deserialize(json) as Dictionary<string, object>;
        if (data == null)
        {
            return message;
        }
        message.SenderUserId = data.GetOrDefault("senderUserId") as string;
        message.SenderScreenName = data.GetOrDefault("senderScreenName") as string;
        message.Type = data.GetOrDefault("messageType") as string;
        message.MessageArgs = data.GetSubtree("messageArgs");
        // The timestamp is read as a double and truncated to whole milliseconds; it is 0 when
        // missing.
        message.SentOn = (long)data.SafeGetDouble("sentOn", 0);
        // Receipt time is stamped from the local game clock, not taken from the message.
        message.ReceivedOn = (long)ServiceLocator.time.gameTime;
        return message;
    }
}
