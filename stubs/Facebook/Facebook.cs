// Stand-in for the Prime31 Facebook plug-in's Facebook graph client: answers "me" from the open session's profile.
using System;

public class Facebook
{
	public static Facebook instance = new Facebook();

	/// <summary>
	/// The profile of the signed-in Facebook user, when a test gives the session one.
	/// </summary>
	public FacebookMeResult Me;

	/// <summary>
	/// Without an open session the graph call fails; with one it answers the session's profile,
	/// which is null when the session has none.
	/// </summary>
	public void getMe(Action<string, FacebookMeResult> completionHandler)
	{
		if (!FacebookManager.IsSessionOpen)
		{
			completionHandler("No active Facebook session", null);
			return;
		}
		completionHandler(null, Me);
	}
}
