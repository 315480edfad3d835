using System.Collections.Generic;

/// <summary>
/// The player's chat settings from the sign-in data: {"enabled": bool, "banned": bool,
/// "channels": {channel name: room id}}; the player joins every listed channel.
/// </summary>
public class ChatConfiguration
{
    public bool Enabled;
    public bool Banned;
    public Dictionary<string, ChannelConfiguration> ChannelById = new Dictionary<string, ChannelConfiguration>();
    public Dictionary<string, ChannelConfiguration> ChannelByName = new Dictionary<string, ChannelConfiguration>();
    public List<ChannelConfiguration> JoinedChannels = new List<ChannelConfiguration>();

    public ChatConfiguration(Dictionary<string, object> data)
    {
        Enabled = data.SafeGetBool("enabled", false);
        Banned = data.SafeGetBool("banned", false);
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("channels") ?? new Dictionary<string, object>())
        {
            ChannelConfiguration channel = new ChannelConfiguration();
            channel.ChannelName = pair.Key;
            channel.ChannelId = pair.Value as string;
            ChannelById[channel.ChannelId] = channel;
            ChannelByName[channel.ChannelName] = channel;
            JoinedChannels.Add(channel);
        }
    }
}
