// Stand-in for the Prime31 Facebook plug-in's FacebookManager: the session events, raised only when a test opens a session.
using System;

public static class FacebookManager
{
	public static event Action sessionOpenedEvent;

	public static bool IsSessionOpen;

	/// <summary>
	/// What the Facebook app does once the player accepts the login: the session opens and its
	/// listeners hear of it.
	/// </summary>
	public static void OpenSession()
	{
		IsSessionOpen = true;
		if (sessionOpenedEvent != null)
		{
			sessionOpenedEvent();
		}
	}
}
