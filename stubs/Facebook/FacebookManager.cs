// Stand-in for the Prime31 Facebook plug-in's FacebookManager: the session events the plug-in raises when its login returns.
using System;

public static class FacebookManager
{
	public static event Action sessionOpenedEvent;

	public static bool IsSessionOpen;

	/// <summary>
	/// A test's own call: the player has a Facebook account here and accepts the login, so a session is open.
	/// </summary>
	public static void OpenSession()
	{
		IsSessionOpen = true;
	}

	/// <summary>
	/// The plug-in's report that its login activity has returned; whether a session opened is for
	/// the graph calls that follow to find.
	/// </summary>
	internal static void LoginReturned()
	{
		if (sessionOpenedEvent != null)
		{
			sessionOpenedEvent();
		}
	}
}
