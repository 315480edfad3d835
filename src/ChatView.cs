/*
 * Messages reach the view in batches through ReceiveMessages and are kept in one list per channel
 * name; each change of channel or buffer re-renders the panel text from the active channel's list.
 * Tab buttons switch the active channel, the open button only toggles the panel, and sending hands
 * the trimmed input to the chat service without adding it to any buffer here. Init must run before
 * anything that renders, since rendering reads the channel configuration.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chat panel: a tab per joined channel, the active channel's latest messages, and an input
/// to send to it. It lives across scenes; each scene shows or hides it.
/// </summary>
public class ChatView : MonoBehaviour
{
    private const int VISIBLE_MESSAGES = 8;

    public GameObject Panel;
    public tk2dTextMesh ChannelText;
    public tk2dTextMesh MessagesText;
    public tk2dUITextInput MessageInput;
    public tk2dButton SendButton;
    public tk2dButton GlobalTabButton;
    public tk2dButton AllianceTabButton;
    public tk2dButton OpenButton;

    public string ActiveChannel = "Global";
    public int MessageBatchesReceived;
    public bool IsOpen;

    private ChatConfiguration m_Configuration;
    private Dictionary<string, List<ChatMessage>> m_Buffers = new Dictionary<string, List<ChatMessage>>();

    public void Init(ChatConfiguration configuration)
    {
        m_Configuration = configuration;
        SendButton.targetObject = gameObject;
        SendButton.messageName = "OnSendClicked";
        GlobalTabButton.targetObject = gameObject;
        GlobalTabButton.messageName = "OnGlobalClicked";
        AllianceTabButton.targetObject = gameObject;
        AllianceTabButton.messageName = "OnAllianceClicked";
        OpenButton.targetObject = gameObject;
        OpenButton.messageName = "OnOpenClicked";
        // The panel starts in whatever state IsOpen already holds on this object.
        Panel.SetActive(IsOpen);
        Render();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void PopOpen()
    {
        IsOpen = true;
        Panel.SetActive(true);
        Render();
    }

    /// <summary>
    /// Unlike PopOpen, toggling does not re-render; messages received while closed were already
    /// rendered on arrival.
    /// </summary>
    public void OnOpenClicked()
    {
        IsOpen = !IsOpen;
        Panel.SetActive(IsOpen);
    }

    public void SetActiveChannel(string channelName)
    {
        ActiveChannel = channelName;
        Render();
    }

    public void OnGlobalClicked()
    {
        SetActiveChannel("Global");
    }

    public void OnAllianceClicked()
    {
        SetActiveChannel("Alliance");
    }

    /// <summary>
    /// Dropping a buffer discards its history; a later message for that channel starts a new list.
    /// </summary>
    public void PurgeBuffer(string channelName)
    {
        m_Buffers.Remove(channelName);
        Render();
    }

    /// <summary>
    /// Buffers the messages by channel. A guild update from another member marks the player's guild
    /// as changed, so the guild view loads it again; it is not shown.
    /// </summary>
    public void ReceiveMessages(List<ChatMessage> messages, bool isEcho)
    {
        // Counts batches, not messages, including a batch that is empty or holds only guild
        // updates.
        MessageBatchesReceived++;
        foreach (ChatMessage message in messages)
        {
            if (message.Type == "GUILD_UPDATE")
            {
                if (!isEcho)
                {
                    GameState.CrossSceneState.LastGuildUpdatedTime = ServiceLocator.time.gameTime;
                }
                continue;
            }
            string channelName = message.Channel.ChannelName;
            if (!m_Buffers.ContainsKey(channelName))
            {
                m_Buffers[channelName] = new List<ChatMessage>();
            }
            m_Buffers[channelName].Add(message);
        }
        Render();
    }

    public void OnSendClicked()
    {
        string text = MessageInput.Text.Trim();
        ChannelConfiguration channel = m_Configuration.ChannelByName.GetOrDefault(ActiveChannel);
        // Whitespace-only text, or an active channel missing from the configuration (such as
        // Alliance without one), sends nothing and keeps the input.
        if (text.Length == 0 || channel == null)
        {
            return;
        }
        MessageInput.Text = string.Empty;
        ServiceLocator.Chat.SendBasicMessageToChannel(channel, text);
    }

    /// <summary>
    /// The guild tab shows while the player's chat has a guild channel.
    /// </summary>
    private void Render()
    {
        AllianceTabButton.gameObject.SetActive(m_Configuration.ChannelByName.ContainsKey("Alliance"));
        ChannelText.text = ActiveChannel;
        ChannelText.Commit();
        // A channel with no messages yet renders as empty.
        List<ChatMessage> buffer = m_Buffers.GetOrDefault(ActiveChannel) ?? new List<ChatMessage>();
        List<string> lines = new List<string>();
        // Only the last eight messages show: with 11 buffered, i runs from 3 to 10.
        for (int i = Mathf.Max(0, buffer.Count - VISIBLE_MESSAGES); i < buffer.Count; i++)
        {
            ChatMessage message = buffer[i];
            string raw = message.MessageArgs.GetOrDefault("raw") as string;
            // System messages print as "* text"; all others as "name: text".
            lines.Add(message.Type == "SYSTEM" ? "* " + raw : message.SenderScreenName + ": " + raw);
        }
        MessagesText.text = string.Join("\n", lines.ToArray());
        MessagesText.Commit();
    }
}
