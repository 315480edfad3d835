/*
 * Chat service contract. Guild uses its configuration to find the guild channel by id, and its
 * send methods to post system messages and guild updates there.
 */
using System.Collections.Generic;

/// <summary>
/// The in-game chat (ServiceLocator.Chat).
/// </summary>
public interface IChatManager
{
    ChatConfiguration ChatConfiguration { get; set; }

    void init();

    void HideView();

    void ShowView();

    void JoinGuildChat(string guildChannelId);

    void LeaveGuildChat();

    void SendSystemMessageToChannel(ChannelConfiguration channel, string message);

    void SendBasicMessageToChannel(ChannelConfiguration channel, string message);

    /// <summary>
    /// Guild passes a type of "guild", "motd", "herald" or "relics", with the new text or the guild
    /// id as the parameter.
    /// </summary>
    void SendGuildUpdateToChannel(ChannelConfiguration channel, string type, string updateParam);

    void ReceiveMessage(ChatMessage message, bool isEcho);

    void ReceiveMessages(List<ChatMessage> messages, bool isEcho);
}
