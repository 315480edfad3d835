/*
 * Exposes tuning numbers by forwarding to the GameTuningComponent on the e_game_tuning template.
 * Nothing is cached. Every property read looks the template up again, so values follow whatever
 * template is loaded at that moment, and reads need the templates loaded first.
 */
using UnityEngine;

/// <summary>
/// The game's tuning values (ServiceLocator.GameTuningManager), read from the catalog entity
/// e_game_tuning once the templates are loaded.
/// </summary>
public class GameTuningManager
{
    public const string TUNING_ENTITY = "e_game_tuning";

    public GameTuningComponent Tuning
    {
        get
        {
            // The lookup runs on each access, so code reading several values repeats it once per
            // read.
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(TUNING_ENTITY);
            return template.GetComponent<GameTuningComponent>();
        }
    }

    public int InitialRoundMana { get { return Tuning.InitialRoundMana; } }
    public int ManaPerTurn { get { return Tuning.ManaPerTurn; } }
    public int FoeMaxMana { get { return Tuning.FoeMaxMana; } }
    public double GlobalBaseXP { get { return Tuning.GlobalBaseXP; } }
    public double GlobalXPMod { get { return Tuning.GlobalXPMod; } }
    public double MaxXpGrant { get { return Tuning.MaxXpGrant; } }
    public double MinXpGrant { get { return Tuning.MinXpGrant; } }
    public int megaBattleCost { get { return Tuning.megaBattleCost; } }
    public double GuildCost { get { return Tuning.GuildCost; } }
    public double GuildRaidFailedCooldown { get { return Tuning.GuildRaidFailedCooldown; } }
}
