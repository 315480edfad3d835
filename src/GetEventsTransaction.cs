using System.Collections.Generic;

/// <summary>
/// Asks the server for the events now on: {"events": {eventId: {"status", "start", "end",
/// "extraData"}}, "primaryEvent": eventId}.
/// </summary>
public class GetEventsTransaction : BaseTransaction
{
    public Dictionary<string, object> Events;
    public string PrimaryEvent;

    public GetEventsTransaction()
        : base("events", "getEvents")
    {
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        Events = data.GetSubtree("events") ?? new Dictionary<string, object>();
        PrimaryEvent = data.GetOrDefault("primaryEvent") as string;
    }
}
