/// <summary>
/// One side of a battle: its squad and its mana. Type names the side ("player" or "foe") and
/// keys its mana in the battle's secure store.
/// </summary>
public class BattleTeam
{
    public const string TYPE_PLAYER = "player";
    public const string TYPE_FOE = "foe";

    public int TeamId;
    public string Type;
    public Squad Squad;
    public int CurrentMana;
    public int StartingMana;
    public int ManaInc;
    public int MaxMana;

    public BattleTeam(int teamId, string type, Squad squad)
    {
        TeamId = teamId;
        Type = type;
        Squad = squad;
    }

    /// <summary>
    /// True when no slot of the team is alive.
    /// </summary>
    public bool IsDefeated
    {
        get
        {
            foreach (Slot slot in Squad.Slots)
            {
                if (!slot.IsDead)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
