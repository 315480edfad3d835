/// <summary>
/// The game's tuning values, held by the catalog entity GameTuningManager.TUNING_ENTITY.
/// </summary>
public class GameTuningComponent : BaseComponent
{
    public int InitialRoundMana;
    public int ManaPerTurn;
    public int FoeMaxMana;
    public double GlobalBaseXP;
    public double GlobalXPMod;
    public double MaxXpGrant;
    public double MinXpGrant;
    public int megaBattleCost;
    public double GuildCost;
    public double GuildRaidFailedCooldown;
}
