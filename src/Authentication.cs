/// <summary>
/// Who the client is signed in as. PlatformUserId and AuthenticationToken go with every batch.
/// </summary>
public class Authentication
{
    public string PlatformUserId = "";
    public string AuthenticationToken = "";
    public string ScreenName = "";
}
