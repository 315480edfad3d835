using System;
using System.Collections.Generic;

/// <summary>
/// PvP lookups and fights (ServiceLocator.PvpManager). currentOpponent is the player being
/// fought; FightType says which fight is asked for or under way: "map" (a PvP node of a map),
/// "event" (a PvP event matchup) or "arena" (the lobby's fight, or a revenge from the inbox). A
/// fight is recorded by the server when it starts and settled by BattleEnded.
/// </summary>
public class PvpManager
{
    public const string FIGHT_MAP = "map";
    public const string FIGHT_EVENT = "event";
    public const string FIGHT_ARENA = "arena";

    public PvpPlayerData currentOpponent;
    public int weeklySeason;
    public string FightType;
    public string CurrentBattleId;

    /// <summary>
    /// Looks up the named player and starts an arena fight (a revenge, when it answers an inbox
    /// message) against them once the reply is in.
    /// </summary>
    public void GetOpponentData(string screenName, bool isRevenge, string messageId)
    {
        FightType = FIGHT_ARENA;
        GetPvpOpponentsDataTransaction transaction = new GetPvpOpponentsDataTransaction(screenName, isRevenge);
        transaction.MessageId = messageId;
        transaction.queue();
    }

    /// <summary>
    /// Has the server match an opponent and starts a fight of the given kind against them: "map"
    /// (the PvP node of a map; the node's encounter is CrossSceneState.CurrentEncounter), "event"
    /// (the running PvP event's matchup) or "arena".
    /// </summary>
    public void FindOpponent(string fightType)
    {
        FightType = fightType;
        new GetPvpOpponentsDataTransaction(null, false).queue();
    }

    public void GetOpponentToView(string screenName)
    {
        GetPvpOpponentsDataTransaction transaction = new GetPvpOpponentsDataTransaction(screenName, false);
        transaction.Viewing = true;
        transaction.queue();
    }

    public void OnOpponentLoaded(GetPvpOpponentsDataTransaction transaction)
    {
        if (!transaction.Successful || transaction.Opponent == null)
        {
            FightType = null;
            ServiceLocator.LoadingScreen.BeginHide();
            OKPopupBehavior.Open(HB.Loc("pvp_no_opponent_title"), HB.Loc("pvp_no_opponent_body"));
            return;
        }
        currentOpponent = transaction.Opponent;
        if (FightType == FIGHT_MAP)
        {
            if (GameState.CrossSceneState.CurrentEncounter == null)
            {
                MapEncounter encounter = new MapEncounter();
                encounter.EncounterTemplateId = "e_encounter_map_pvp";
                GameState.CrossSceneState.CurrentEncounter = encounter;
            }
            BattleScene.StartBattle(BattleScene.BATTLE_TYPE_MAP_PVP);
        }
        else if (FightType == FIGHT_EVENT)
        {
            BattleScene.StartBattle(BattleScene.BATTLE_TYPE_EVENT_PVP);
        }
        else
        {
            StartFight(FIGHT_ARENA);
            BattleScene.StartBattle(BattleScene.BATTLE_TYPE_PVP);
        }
    }

    public void OnOpponentToViewLoaded(GetPvpOpponentsDataTransaction transaction)
    {
        WaitingScreen.CloseScreen(delegate
        {
            if (!transaction.Successful || transaction.Opponent == null)
            {
                OKPopupBehavior.Open(HB.Loc("pvp_no_opponent_title"), HB.Loc("pvp_no_opponent_body"));
                return;
            }
            OpponentSquadPopup.Open(transaction.Opponent);
        });
    }

    public void FightMapOpponent()
    {
        StartFight(FIGHT_MAP);
    }

    public void FightEventOpponent()
    {
        StartFight(FIGHT_EVENT);
    }

    /// <summary>
    /// Records the fight against currentOpponent with the server, which keeps its stakes.
    /// </summary>
    private void StartFight(string fightType)
    {
        FightType = fightType;
        CurrentBattleId = null;
        PvpFightTransaction transaction = new PvpFightTransaction(currentOpponent.UserId, fightType);
        transaction.SuccessCallback = delegate(BaseTransaction t)
        {
            if (t.Successful)
            {
                CurrentBattleId = t.ResultsRaw.GetOrDefault("battleId") as string;
            }
        };
        transaction.queue();
    }

    /// <summary>
    /// Settles the fight that StartFight recorded: a win pays its stakes (gold, and valor in the
    /// event currency for an event fight) and raises the event win streak; a loss ends the streak.
    /// Honor moves from loser to winner; the server's balances are the ones kept, and so are its
    /// squad levels after a won map fight's XP stake (which BattleScene grants). The opponent
    /// finds the battle in their inbox.
    /// </summary>
    public void BattleEnded(bool playerWon)
    {
        if (currentOpponent == null)
        {
            return;
        }
        if (playerWon)
        {
            GameState.Player.GrantResource("e_resource_coin", currentOpponent.battleStakes.SafeGetDouble("goldReward", 0));
            EventsComponent pvpEvent = FightType == FIGHT_EVENT ? GameState.Player.CurrentPVPEvent : null;
            if (pvpEvent != null)
            {
                GameState.Player.GrantResource(pvpEvent.EventCurrencyId, currentOpponent.battleStakes.SafeGetDouble("valorRewards", 0));
                GameState.Player.incrementCounter("eventPvpWinStreak", 1);
            }
        }
        else if (FightType == FIGHT_EVENT)
        {
            GameState.Player.Counters["eventPvpWinStreak"] = 0;
        }
        PvpResultTransaction transaction = new PvpResultTransaction(CurrentBattleId, playerWon);
        transaction.SuccessCallback = delegate(BaseTransaction t)
        {
            BattleScene.applyCards(t.Successful ? t.ResultsRaw.GetSubtree("cards") : null);
            Dictionary<string, object> resources = t.Successful ? t.ResultsRaw.GetSubtree("resources") : null;
            if (resources != null)
            {
                foreach (KeyValuePair<string, object> pair in resources)
                {
                    GameState.Player.Resources[pair.Key] = Convert.ToDouble(pair.Value);
                }
            }
        };
        transaction.queue();
        CurrentBattleId = null;
        FightType = null;
    }
}
