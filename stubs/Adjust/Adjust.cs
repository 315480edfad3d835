// Stand-in for the Adjust attribution SDK: events are kept in memory instead of being sent.
using System.Collections.Generic;

public static class Adjust
{
	public static List<string> TrackedEvents = new List<string>();

	public static void trackEvent(string eventToken, Dictionary<string, string> parameters)
	{
		TrackedEvents.Add(eventToken);
	}
}
