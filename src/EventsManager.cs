using System;
using System.Collections.Generic;

/// <summary>
/// The events now on: fetched from the server after sign-in (their times and the player's data
/// in each land in Player.Events / CurrentEvents), and the bounty wrap-up's claim.
/// </summary>
public class EventsManager
{
    /// <summary>
    /// Called once the signed-in player is loaded: asks the server for the live events.
    /// </summary>
    public void loadFromServerData(Dictionary<string, object> userData)
    {
        RefreshEvents();
    }

    public void RefreshEvents()
    {
        GetEventsTransaction transaction = new GetEventsTransaction();
        transaction.SuccessCallback = delegate(BaseTransaction t)
        {
            if (!t.Successful || GameState.Player == null)
            {
                return;
            }
            GetEventsTransaction reply = (GetEventsTransaction)t;
            if (reply.PrimaryEvent != null)
            {
                GameState.Player.PrimaryEventId = reply.PrimaryEvent;
            }
            GameState.Player.loadEvents(reply.Events);
            ServiceLocator.EventStreakBonusManager.init();
            ServiceLocator.EntityTemplates.PopulateBulkDiscountsByConvention();
        };
        transaction.queue();
    }

    /// <summary>
    /// The event's "Start" and "End" (server ms); empty for an event the player does not have.
    /// </summary>
    public Dictionary<string, long> GetCurrentEventTimes(string eventId)
    {
        Dictionary<string, long> times = new Dictionary<string, long>();
        PlayerEvent playerEvent = GameState.Player.CurrentEvents.GetOrDefault(eventId);
        if (playerEvent != null)
        {
            times["Start"] = playerEvent.StartTime;
            times["End"] = playerEvent.EndTime;
        }
        return times;
    }

    /// <summary>
    /// Has the server grant the bounty streak rewards the wrap-up showed (the cards as
    /// parameters["cardEntityIds"]) and ready the next mission, then lets the wrap-up go on.
    /// </summary>
    public void LoadNextBountyMission(BountyEndSequence caller, Dictionary<string, object> parameters)
    {
        List<string> cardEntityIds = parameters.GetOrDefault("cardEntityIds") as List<string> ?? new List<string>();
        LoadNextBountyMissionTransaction transaction = new LoadNextBountyMissionTransaction(caller.EventID, caller.TotalSigilCount, cardEntityIds);
        string eventId = caller.EventID;
        transaction.SuccessCallback = delegate(BaseTransaction t)
        {
            LoadNextBountyMissionTransaction reply = (LoadNextBountyMissionTransaction)t;
            PlayerEvent playerEvent = GameState.Player.CurrentEvents.GetOrDefault(eventId);
            if (t.Successful && reply.ExtraData != null && playerEvent != null)
            {
                foreach (KeyValuePair<string, object> pair in reply.ExtraData)
                {
                    playerEvent.ExtraData[pair.Key] = pair.Value is double || pair.Value is long ? (object)Convert.ToInt32(pair.Value) : pair.Value;
                }
            }
            if (t.Successful && reply.Resources != null)
            {
                foreach (KeyValuePair<string, object> pair in reply.Resources)
                {
                    GameState.Player.Resources[pair.Key] = Convert.ToDouble(pair.Value);
                }
            }
            if (caller != null)
            {
                caller.OnTransactionComplete();
            }
        };
        transaction.queue();
    }
}
