using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's horde run, as the server keeps it (sign-in data "horde" and each horde reply):
/// {"eventId", "skirmish", "currency", "currentWave", "waves": [{"encounter": {...}, "bonuses":
/// [bonus ids], "nextBG": "bundle:asset", "reward": n, "loot": [grants], "chestType", "boss": bool}],
/// "currentBonuses": [ids],
/// "playerMana", "manaInc", "turnNumber", "enemyBuffPercent"}. Wave numbers count from 0; the
/// rest area after a wave offers that wave's bonuses and shows its next background.
/// </summary>
public class HordeState
{
    public string EventEntityName;
    public bool IsSkirmish;
    public string HordeCurrencyEntityName;
    public int CurrentWave;
    public List<Dictionary<string, object>> Waves = new List<Dictionary<string, object>>();
    public List<string> CurrentBonuses = new List<string>();
    public int PlayerMana;
    public int ManaInc;
    public int TurnNumber;
    public float EnemyBuffPercent;
    public List<Grant> StreakRewardsToShow = new List<Grant>();

    public HordeState(Dictionary<string, object> data)
    {
        Load(data);
    }

    public void Load(Dictionary<string, object> data)
    {
        EventEntityName = data.GetOrDefault("eventId") as string;
        IsSkirmish = data.SafeGetBool("skirmish", false);
        HordeCurrencyEntityName = data.GetOrDefault("currency") as string;
        CurrentWave = data.SafeGetInt("currentWave", 0);
        PlayerMana = data.SafeGetInt("playerMana", 0);
        ManaInc = data.SafeGetInt("manaInc", 0);
        TurnNumber = data.SafeGetInt("turnNumber", 0);
        EnemyBuffPercent = (float)data.SafeGetDouble("enemyBuffPercent", 0);
        Waves.Clear();
        List<object> waves = data.GetOrDefault("waves") as List<object>;
        if (waves != null)
        {
            foreach (object wave in waves)
            {
                Waves.Add(wave as Dictionary<string, object>);
            }
        }
        CurrentBonuses.Clear();
        List<object> bonuses = data.GetOrDefault("currentBonuses") as List<object>;
        if (bonuses != null)
        {
            foreach (object bonus in bonuses)
            {
                CurrentBonuses.Add(bonus as string);
            }
        }
    }

    public bool IsComplete
    {
        get { return CurrentWave >= Waves.Count; }
    }

    /// <summary>
    /// The wave being fought, or the one just won while the rest area is up; null once the run is done.
    /// </summary>
    public Dictionary<string, object> CurrentWaveData
    {
        get { return IsComplete ? null : Waves[CurrentWave]; }
    }

    /// <summary>
    /// The last wave is the boss wave, unless a wave says otherwise.
    /// </summary>
    public bool IsAtBossNode
    {
        get
        {
            if (IsComplete)
            {
                return false;
            }
            return CurrentWaveData.SafeGetBool("boss", CurrentWave == Waves.Count - 1);
        }
    }

    public bool IsLastWave
    {
        get { return CurrentWave == Waves.Count - 1; }
    }

    /// <summary>
    /// The current wave's foes, in the form MapEncounter reads.
    /// </summary>
    public MapEncounter CurrentEncounter
    {
        get
        {
            if (IsComplete)
            {
                return null;
            }
            MapEncounter encounter = new MapEncounter();
            encounter.loadFromServerData(CurrentWaveData.GetSubtree("encounter"));
            return encounter;
        }
    }

    /// <summary>
    /// The bonuses offered after the current wave, those already taken first (the rest area lays
    /// the first one out where the player picked it).
    /// </summary>
    public List<string> AvailableBonuses
    {
        get
        {
            List<string> result = new List<string>();
            List<object> bonuses = IsComplete ? null : CurrentWaveData.GetOrDefault("bonuses") as List<object>;
            if (bonuses != null)
            {
                int taken = 0;
                foreach (object bonus in bonuses)
                {
                    result.Insert(CurrentBonuses.Contains(bonus as string) ? taken++ : result.Count, bonus as string);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The current wave's loot, read as a map node reads its own; null when it has none.
    /// </summary>
    public MapLoot CurrentLoot
    {
        get
        {
            if (IsComplete || !CurrentWaveData.ContainsKey("loot"))
            {
                return null;
            }
            MapLoot loot = new MapLoot();
            loot.loadFromServerObject(CurrentWaveData["loot"] as List<object>);
            return loot;
        }
    }

    /// <summary>
    /// The chest the current wave's loot comes in (a common one unless the wave says otherwise);
    /// null when the wave has no loot.
    /// </summary>
    public string LootChestType
    {
        get { return CurrentLoot == null ? null : CurrentWaveData.GetOrDefault("chestType") as string ?? TreasureChestLoot.COMMON_CHEST; }
    }

    public string NextBattleBG
    {
        get { return IsComplete ? null : CurrentWaveData.GetOrDefault("nextBG") as string; }
    }

    /// <summary>
    /// The templates of the bonuses won so far, each with a HordeBonusBuffComponent.
    /// </summary>
    public List<GameObject> CurrentBonusObjects
    {
        get
        {
            List<GameObject> result = new List<GameObject>();
            foreach (string bonus in CurrentBonuses)
            {
                GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(bonus);
                if (template != null && template.GetComponent<HordeBonusBuffComponent>() != null)
                {
                    result.Add(template);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Wave progress for the horde HUD: the waves run from 1 to "end", "current" is the wave
    /// being fought (1-based) and "distance" the length of the run.
    /// </summary>
    public Dictionary<string, int> Progress
    {
        get
        {
            Dictionary<string, int> progress = new Dictionary<string, int>();
            progress["start"] = 1;
            progress["end"] = Waves.Count;
            progress["current"] = Math.Min(CurrentWave + 1, Waves.Count);
            progress["distance"] = Waves.Count;
            return progress;
        }
    }

    /// <summary>
    /// The rest area's first bonus is free: the first bonus offered after this wave joins the
    /// run's bonuses. Each further one costs its HordeBonusBuff Cost in gems.
    /// </summary>
    public bool HasChosenBonusThisWave
    {
        get
        {
            foreach (string bonus in AvailableBonuses)
            {
                if (CurrentBonuses.Contains(bonus))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void ChooseBonus(string bonusId)
    {
        if (CurrentBonuses.Contains(bonusId) || !AvailableBonuses.Contains(bonusId))
        {
            return;
        }
        if (HasChosenBonusThisWave)
        {
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(bonusId);
            GameState.Player.GrantResource("e_resource_premiumgem", -template.GetComponent<HordeBonusBuffComponent>().Cost);
        }
        CurrentBonuses.Add(bonusId);
        new HordeChooseBonusTransaction(bonusId).queue();
    }

    /// <summary>
    /// Ends the current wave: its reward of horde currency and its loot are granted and the next
    /// wave begins. The server keeps the same count; the streak rewards it grants for the wave
    /// are granted here too and wait in StreakRewardsToShow (null until the server has replied).
    /// onSaved runs once it has.
    /// </summary>
    public void WaveComplete(Callback onSaved)
    {
        if (IsComplete)
        {
            return;
        }
        double reward = CurrentWaveData.SafeGetDouble("reward", 0);
        if (reward > 0 && !string.IsNullOrEmpty(HordeCurrencyEntityName))
        {
            GameState.Player.GrantResource(HordeCurrencyEntityName, reward);
        }
        MapLoot loot = CurrentLoot;
        if (loot != null)
        {
            foreach (Grant grant in loot.Grants)
            {
                grant.DoGrant("horde_loot");
            }
        }
        StreakRewardsToShow = null;
        HordeWaveCompleteTransaction transaction = new HordeWaveCompleteTransaction(CurrentWave);
        transaction.SuccessCallback = delegate(BaseTransaction t)
        {
            StreakRewardsToShow = new List<Grant>();
            List<object> streakRewards = t.Successful ? t.ResultsRaw.GetOrDefault("streakRewards") as List<object> : null;
            if (streakRewards != null)
            {
                foreach (object data in streakRewards)
                {
                    Grant grant = Grant.CreateFromData(data as Dictionary<string, object>);
                    grant.DoGrant("horde_streak");
                    StreakRewardsToShow.Add(grant);
                }
            }
            if (onSaved != null)
            {
                onSaved();
            }
        };
        transaction.queue();
        CurrentWave++;
    }

    /// <summary>
    /// Ends the run, won or lost, on the server and here; the server's reply brings the event's
    /// totals (the run's currency added).
    /// </summary>
    public void EndRun()
    {
        HordeEndTransaction transaction = new HordeEndTransaction();
        string eventId = EventEntityName;
        transaction.SuccessCallback = delegate(BaseTransaction t)
        {
            Dictionary<string, object> extraData = t.Successful ? t.ResultsRaw.GetSubtree("extraData") : null;
            PlayerEvent playerEvent = GameState.Player.CurrentEvents.GetOrDefault(eventId);
            if (extraData != null && playerEvent != null)
            {
                foreach (KeyValuePair<string, object> pair in extraData)
                {
                    playerEvent.ExtraData[pair.Key] = pair.Value is double || pair.Value is long ? (object)Convert.ToInt32(pair.Value) : pair.Value;
                }
            }
        };
        transaction.queue();
        if (GameState.Player.CurrentHorde == this)
        {
            GameState.Player.CurrentHorde = null;
        }
    }

    /// <summary>
    /// Starts a run of the given horde event (a horde key is spent unless it is a skirmish); a run
    /// of that event already under way is resumed. Once the run is the player's, the next battle
    /// is a horde battle: onStarted gets the run (or null when the server refused) and shows the
    /// battle scene; without onStarted the battle starts here.
    /// </summary>
    public static void StartRun(string eventId, Action<HordeState> onStarted)
    {
        HordeState current = GameState.Player.CurrentHorde;
        if (current != null && current.EventEntityName == eventId && !current.IsComplete)
        {
            runStarted(current, onStarted);
            return;
        }
        HordeStartTransaction transaction = new HordeStartTransaction(eventId);
        transaction.SuccessCallback = delegate(BaseTransaction t)
        {
            if (!t.Successful)
            {
                if (onStarted != null)
                {
                    onStarted(null);
                }
                else
                {
                    OKPopupBehavior.Open(HB.Loc("horde_start_failed_title"), HB.Loc("horde_start_failed_" + t.ErrorMessage));
                }
                return;
            }
            Dictionary<string, object> resources = t.ResultsRaw.GetSubtree("resources");
            if (resources != null)
            {
                foreach (KeyValuePair<string, object> pair in resources)
                {
                    GameState.Player.Resources[pair.Key] = Convert.ToDouble(pair.Value);
                }
            }
            GameState.Player.CurrentHorde = new HordeState(t.ResultsRaw.GetSubtree("horde"));
            runStarted(GameState.Player.CurrentHorde, onStarted);
        };
        transaction.queue();
    }

    private static void runStarted(HordeState state, Action<HordeState> onStarted)
    {
        if (onStarted == null)
        {
            BattleScene.StartBattle(BattleScene.BATTLE_TYPE_HORDE);
            return;
        }
        BattleScene.NextBattleType = BattleScene.BATTLE_TYPE_HORDE;
        onStarted(state);
    }
}
