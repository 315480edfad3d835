/// <summary>
/// A chat room: the server's room id and the name the chat shows ("Global", "Alliance").
/// </summary>
public class ChannelConfiguration
{
    public string ChannelId;
    public string ChannelName;
}
