/*
 * Runs in-game chat over a Socket.IO connection and feeds what arrives into a ChatView. init
 * copies the player's chat configuration and starts the client, and Update starts it again
 * whenever it is neither connecting nor connected. On open the client registers the user; on
 * register_success it builds a fresh view, sends any pending guild greeting and joins every
 * configured channel. Outgoing messages are shown locally as echoes, then sent as Base64-encoded
 * JSON, and incoming messages and history are decoded back and kept only for known channel ids.
 * Guild chat uses the fixed channel name Alliance, and joining a guild destroys the view and
 * registers again.
 */
using System.Collections.Generic;
using UnityEngine;
using SocketIO;
using System.Text;
using System;

public class WebChatManager: MonoBehaviour, IChatManager
{
    /// <summary>
    /// Shared lookup of channels by id and by name plus the joined list; every send, receive and
    /// guild change reads or edits it.
    /// </summary>
    private ChatConfiguration m_ChatConfiguration;
    /// <summary>
    /// Recreated on each successful registration and destroyed on disconnect or guild join, so
    /// every use checks it for null first.
    /// </summary>
    private ChatView m_ChatView;
    public GameObject ChatViewGO;

    /// <summary>
    /// Found on the scene object named SocketIO the first time the client starts, then kept for
    /// every later call.
    /// </summary>
    private SocketIOComponent socket;
    /// <summary>
    /// IsConnecting is raised when a start begins and lowered only by a successful registration;
    /// Update restarts the client only when both flags are false.
    /// </summary>
    public bool IsConnected;
    public bool IsConnecting;

    /// <summary>
    /// Reused for every emit, with each caller clearing it before filling it; it is created
    /// together with the socket handlers, so it does not exist before the first start.
    /// </summary>
    private Dictionary<string, string> data;
    /// <summary>
    /// Set by JoinGuildChat so the next view built after registration switches to the guild channel
    /// and announces the player; cleared once used.
    /// </summary>
    public bool DoGuildChatInitiatlization = false;

    /// <summary>
    /// Guards against starting twice and keeps Update and the guild methods from acting before chat
    /// is configured.
    /// </summary>
    protected bool m_HasInit = false;

    public ChatConfiguration ChatConfiguration
    {
        get { return m_ChatConfiguration; }
        set { m_ChatConfiguration = value; }
    }

    public ChatView ChatView
    {
        get{ return m_ChatView; }
        set{ m_ChatView = value; }
    }

    /// <summary>
    /// The checks short-circuit, so the player's configuration is read for Enabled only after it is
    /// known to be non-null.
    /// </summary>
    public void init()
    {
        if (!m_HasInit && GameConstants.ENABLE_CHAT && GameState.Player.CanChat && GameState.Player.ChatConfiguration != null && GameState.Player.ChatConfiguration.Enabled) {
            m_HasInit = true;
            this.ChatConfiguration = GameState.Player.ChatConfiguration;
            StartChatClient();
        }
        
    }

    public void HideView()
    {
        if (this.ChatView != null)
        {
            this.ChatView.Hide();
        }
    }

    public void ShowView()
    {
        if (this.ChatView != null)
        {
            this.ChatView.Show();
        }
    }

    /// <summary>
    /// Removing the guild channel by id as well as by name matters because incoming messages are
    /// filtered through ChannelById, so later Alliance traffic is dropped.
    /// </summary>
    public void LeaveGuildChat()
    {
        if (!m_HasInit) {
            return;
        }
        if (this.ChatConfiguration.ChannelByName.ContainsKey("Alliance"))
        {
            var oldChannel = this.ChatConfiguration.ChannelByName["Alliance"];
            this.ChatConfiguration.ChannelById.Remove(oldChannel.ChannelId);
            this.ChatConfiguration.ChannelByName.Remove("Alliance");
            this.ChatConfiguration.JoinedChannels.Remove(oldChannel);
            
        }

        // Make sure we aren't on the alliance channel
        if (this.ChatView != null)
        {
            this.ChatView.SetActiveChannel("Global");
            this.ChatView.PurgeBuffer("Alliance");
        }
    }

    /// <summary>
    /// Called after registration succeeds. Destroys any earlier view, instantiates a new one from
    /// the resource cache and leaves it hidden unless the active scene shows chat and no popups are
    /// open.
    /// </summary>
    public void InitializeView() {
        if (this.ChatView != null)
        {
            GameObject.Destroy(this.ChatView.gameObject);
        }

        ChatViewGO = ServiceLocator.ResourceCache.Create("ChatView");
        this.ChatView = ChatViewGO.GetComponent<ChatView>();
        this.ChatView.Init(this.ChatConfiguration);
        ChatViewGO.SetActive(true);

        if (ServiceLocator.SceneManager.getActiveScene().ShowChat() && ServiceLocator.Popups.PopupsOpened == 0)
        {
            ShowView();
        } else
        {
            HideView();
        }

        // A pending guild join is finished here because the view it needs exists only after
        // registering again.
        if (DoGuildChatInitiatlization)
        {
            DoGuildChatInitiatlization = false;

            this.ChatView.SetActiveChannel("Alliance");
            this.ChatView.PopOpen();
            // Requires the Alliance entry that JoinGuildChat added to ChannelByName to still be
            // present.
            this.SendSystemMessageToChannel(this.ChatConfiguration.ChannelByName["Alliance"], GameState.Authentication.ScreenName + " joined our Guild");
            GameState.Player.Guild.BroadcastUpdate();
        }
    }

    /// <summary>
    /// Runs every frame; after a successful init, a close or disconnect clears IsConnected while
    /// IsConnecting is already false, which triggers a new start here.
    /// </summary>
    public void Update()
    {
        if (m_HasInit && !this.IsConnecting && !this.IsConnected) {
            this.StartChatClient ();
        }
    }

    /// <summary>
    /// Replaces any previous guild channel with one for the given id under the name Alliance, then
    /// destroys the view and starts the client. The new view is built, the channel joined and the
    /// player announced only after the server confirms registration.
    /// </summary>
    public void JoinGuildChat(string guildChannelId) {
        if (!m_HasInit) {
            return;
        }
        this.LeaveGuildChat();

        var channelConfig = new ChannelConfiguration();
        channelConfig.ChannelId = guildChannelId;
        channelConfig.ChannelName = "Alliance";

        // Add in the new
        this.ChatConfiguration.ChannelById[guildChannelId] = channelConfig;
        this.ChatConfiguration.ChannelByName["Alliance"] = channelConfig;
        this.ChatConfiguration.JoinedChannels.Add(channelConfig);

        DoGuildChatInitiatlization = true;

        if (this.ChatView != null)
        {
            GameObject.Destroy(this.ChatView.gameObject);
        }

        this.StartChatClient();
    }

    /// <summary>
    /// Builds a SYSTEM message with the text under raw and game time truncated to a long as both
    /// send and receive time, shows it locally as an echo through the chat service, then sends it.
    /// No sender screen name is set.
    /// </summary>
    public void SendSystemMessageToChannel(ChannelConfiguration channel, string message)
    {
        var chatMessage = new ChatMessage();
        chatMessage.Type = "SYSTEM";
        chatMessage.MessageArgs = new Dictionary<string, object>();
        chatMessage.MessageArgs["raw"] = message;
        chatMessage.Channel = channel;
        chatMessage.SentOn = (long)ServiceLocator.time.gameTime;
        chatMessage.ReceivedOn = chatMessage.SentOn;
        chatMessage.SenderUserId = GameState.Authentication.PlatformUserId;

        ServiceLocator.Chat.ReceiveMessage(chatMessage, true);
        this.SendMessageToChannel(chatMessage);
    }

    /// <summary>
    /// Same flow as the system message, but typed BASIC and carrying the sender's screen name.
    /// </summary>
    public void SendBasicMessageToChannel(ChannelConfiguration channel, string message)
    {
        var chatMessage = new ChatMessage();
        chatMessage.Type = "BASIC";
        chatMessage.SenderScreenName = GameState.Authentication.ScreenName;
        chatMessage.SenderUserId = GameState.Authentication.PlatformUserId;

        chatMessage.MessageArgs = new Dictionary<string, object>();
        chatMessage.MessageArgs["raw"] = message;

        chatMessage.Channel = channel;
        chatMessage.SentOn = (long)ServiceLocator.time.gameTime;
        chatMessage.ReceivedOn = chatMessage.SentOn;

        ServiceLocator.Chat.ReceiveMessage(chatMessage, true);

        this.SendMessageToChannel(chatMessage);
    }

    /// <summary>
    /// A banned player can still send to the Alliance channel; sends to other channels are skipped.
    /// The message JSON is UTF-8 encoded, then Base64-encoded, and emitted with the room id and a
    /// millisecond timestamp.
    /// </summary>
    public void SendMessageToChannel(ChatMessage cm)
    {
        if (cm.Channel.ChannelName == "Alliance" || !this.ChatConfiguration.Banned)
        {
            var messageText = cm.ToJSON();
            var textBytes = Encoding.UTF8.GetBytes(messageText);

            var encodedMessage = Convert.ToBase64String(textBytes);

            data.Clear();
            // Ticks are 100-nanosecond units and TicksPerMillisecond is 10000, so 12,345,670,000
            // ticks gives "1234567"; the count runs from year 1 in local time, not from the Unix
            // epoch.
            data["msTime"] = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString();
            data["room"] = cm.Channel.ChannelId;
            data["message"] = encodedMessage;

            socket.Emit("message", new JSONObject(data));
        }
    }

    /// <summary>
    /// Emits one join per joined channel; called after registration, so a guild channel added by
    /// JoinGuildChat is joined on the next registration.
    /// </summary>
    public void JoinChannels(ChatConfiguration config)
    {
        foreach (var channelConfig in config.JoinedChannels)
        {
            Debug.Log("Chat. Trying to join room " + channelConfig.ChannelId);
            data.Clear();
            data["room"] = channelConfig.ChannelId;

            socket.Emit("join", new JSONObject(data));
        }
    }

    /// <summary>
    /// Clearing IsConnected lets Update start the client again; a new view is built on the next
    /// successful registration.
    /// </summary>
    public void OnDisconnected()
    {
        IsConnected = false;
        if (this.ChatView != null)
        {
            GameObject.Destroy(this.ChatView.gameObject);
        }
    }

    /// <summary>
    /// GUILD_UPDATE messages carry the update type and parameter in their args beside a fixed raw
    /// text and, unlike the basic sender, set no sender fields.
    /// </summary>
    public void SendGuildUpdateToChannel(ChannelConfiguration channel, string type, string updateParam)
    {
        var chatMessage = new ChatMessage();
        chatMessage.Type = "GUILD_UPDATE";
        chatMessage.MessageArgs = new Dictionary<string, object>();
        chatMessage.MessageArgs["raw"] = "guildUpdate";
        chatMessage.MessageArgs["updateType"] = type;
        chatMessage.MessageArgs["updateParam"] = updateParam;

        chatMessage.Channel = channel;
        chatMessage.SentOn = (long)ServiceLocator.time.gameTime;
        chatMessage.ReceivedOn = chatMessage.SentOn;

        ServiceLocator.Chat.ReceiveMessage(chatMessage, true);
        this.SendMessageToChannel(chatMessage);
    }

    /// <summary>
    /// Runs after each registration. A positive greetGuild flag is reset to 0 before the guild
    /// check, so the greeting is tried at most once even when the player has no guild.
    /// </summary>
    public void CheckForAutoSendMessages()
    {
        if (this.ChatView != null)
        {
            if (GameState.Player.GetFlagValue("greetGuild", 0) > 0)
            {
                GameState.Player.setFlag("greetGuild", 0);
                if (GameState.Player.Guild != null)
                {
                    // Send hello to guild
                    this.ChatView.SetActiveChannel("Alliance");
                    this.ChatView.PopOpen();
                    this.SendSystemMessageToChannel(this.ChatConfiguration.ChannelByName["Alliance"], GameState.Authentication.ScreenName + " joined our Guild");
                    GameState.Player.Guild.BroadcastUpdate();
                }
            }
        }
    }

    /// <summary>
    /// Wraps the single message in a one-item list so both paths share ReceiveMessages.
    /// </summary>
    public void ReceiveMessage(ChatMessage message, bool isEcho) {
        List<ChatMessage> messages = new List<ChatMessage>();
        messages.Add(message);
        this.ReceiveMessages(messages, isEcho);
    }

    /// <summary>
    /// Messages are dropped while no view exists, for example before registration succeeds.
    /// </summary>
    public void ReceiveMessages(List<ChatMessage> messages, bool isEcho) {
        if (this.ChatView != null)
        {
            this.ChatView.ReceiveMessages(messages, isEcho);
        }        
    }

    public void StartChatClient(){
        // Stays true until registration succeeds, which keeps Update from calling this again in
        // the meantime.
        IsConnecting = true;
        // Handlers and the data dictionary are set up on the first call only. Registration is sent
        // at once while the socket is open (so joining a guild's chat registers again and rejoins
        // the channels), and otherwise from the open handler.
        if (socket == null)
        {
            GameObject go = GameObject.Find("SocketIO");
            socket = go.GetComponent<SocketIOComponent>();

            data = new Dictionary<string, string>();

            socket.On("open", OnSocketConnected);
            socket.On("error", OnSocketError);
            socket.On("close", OnSocketClosed);
            socket.On("register_success", OnRegisterSuccess);
            socket.On("register_failed", OnRegisterFailed);
            socket.On("chat_history", OnChatHistory);
            socket.On("message", OnMessageReceived);
        }

        if (socket.IsConnected)
        {
            data.Clear();
            data["user"] = GameState.Authentication.PlatformUserId;
            socket.Emit("register", new JSONObject(data));
        }
    }

    /// <summary>
    /// Registers with the platform user id; the server answers with register_success or
    /// register_failed.
    /// </summary>
    private void OnSocketConnected(SocketIOEvent e)
    {
        Debug.Log("[SocketIO] Open received: " + e.name + " " + e.data);
        data.Clear();
        data["user"] = GameState.Authentication.PlatformUserId;
        socket.Emit("register", new JSONObject(data));
    }

    private void OnSocketError(SocketIOEvent e)
    {
        Debug.Log("[SocketIO] Error received: " + e.name + " " + e.data);
    }

    /// <summary>
    /// IsConnecting is left as it is; after a successful registration it is false, so Update starts
    /// the client again.
    /// </summary>
    private void OnSocketClosed(SocketIOEvent e)
    {
        Debug.Log("[SocketIO] Close received: " + e.name + " " + e.data);
        IsConnected = false;
    }

    /// <summary>
    /// The view must be built before the greeting check, which needs ChatView, and the channel
    /// joins follow.
    /// </summary>
    private void OnRegisterSuccess(SocketIOEvent e) {
        Debug.Log("[SocketIO] Registration success " + e.name + " " + e.data);

        IsConnecting = false;
        IsConnected = true;

        this.InitializeView();
        this.CheckForAutoSendMessages();

        // Join permanent channels
        this.JoinChannels(this.ChatConfiguration);
    }

    /// <summary>
    /// Only logs; IsConnecting stays true, so Update does not try again.
    /// </summary>
    private void OnRegisterFailed(SocketIOEvent e)
    {
        Debug.Log("[SocketIO] Registration failed " + e.name + " " + e.data);
    }

    /// <summary>
    /// Resets the view's batch counter, decodes each history entry whose room is a known channel
    /// id, and hands all valid messages to the view as echoes in one batch.
    /// </summary>
    private void OnChatHistory(SocketIOEvent e)
    {
        Debug.Log("[SocketIO] Chat history " + e.name + " " + e.data);
        JSONObject payload = e.data;
        List<ChatMessage> messages = new List<ChatMessage>();

        if (this.ChatView != null)
        {
            this.ChatView.MessageBatchesReceived = 0;
        }

        foreach (var m in payload["history"].list)
        {
            // Quotes are stripped so the text matches the plain channel ids used as keys.
            var channel = m["room"].ToString().Replace("\"", string.Empty);
            if (this.ChatConfiguration.ChannelById.ContainsKey(channel))
            {
                // Convert.FromBase64String throws a FormatException on malformed text.
                var msgBytes = Convert.FromBase64String(m["entry"]["message"].ToString().Replace("\"", string.Empty));
                var decodedMessage = Encoding.UTF8.GetString(msgBytes);
                if (decodedMessage != null)
                {
                    var chatMessage = ChatMessage.FromJSON(decodedMessage, this.ChatConfiguration.ChannelById[channel]);
                    if (chatMessage.Valid)
                    {
                        if (this.ChatView != null)
                        {
                            // The purge repeats for every valid entry, but the decoded messages
                            // are collected in the list and delivered after the loop, so only what
                            // the view held before is cleared.
                            this.ChatView.PurgeBuffer(chatMessage.Channel.ChannelName);
                        }
                        messages.Add(chatMessage);
                    }
                }
            }
        }

        if (this.ChatView != null)
        {
            this.ReceiveMessages(messages, true);
        }
    }

    /// <summary>
    /// Live messages name their channel under chat rather than room; unknown channel ids are
    /// ignored, and a valid message is delivered as a non-echo. An invalid one leaves an empty list
    /// that is still passed on.
    /// </summary>
    private void OnMessageReceived(SocketIOEvent e)
    {
        JSONObject payload = e.data;

        var channelId = payload["chat"].ToString().Trim().Replace("\"", string.Empty);

        if (this.ChatConfiguration.ChannelById.ContainsKey(channelId))
        {

            List<ChatMessage> messages = new List<ChatMessage>();
            var msgBytes = Convert.FromBase64String(payload["message"].ToString().Replace("\"", string.Empty));
            var decodedMessage = Encoding.UTF8.GetString(msgBytes);
            if (decodedMessage != null)
            {
                var chatMessage = ChatMessage.FromJSON(decodedMessage, this.ChatConfiguration.ChannelById[channelId]);
                if (chatMessage.Valid)
                {
                    messages.Add(chatMessage);
                }
            }

            this.ReceiveMessages(messages, false);
        }
    }

    private void RalvaviaDebug()
    {
        byte[] textBytes = Encoding.UTF8.GetBytes("{ \"senderUserId\": \"PLACEHOLDER_USER_ID\", \"senderScreenName\": \"player01\", \"messageType\": \"BASIC\", \"messageArgs\":{ \"raw\": \"Mensaje 1\"}, \"sentOn\":1561048006062}");
        var encodedMessage = Convert.ToBase64String(textBytes);

        data.Clear();
        data["msTime"] = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString();
        data["room"] = "Global0-Prod";
        data["message"] = encodedMessage;

        socket.Emit("message", new JSONObject(data));
    }
}
