/// <summary>
/// How an ability's damage changes with the row: AttackModifier when the user stands in Row,
/// DefenseModifier when the target does.
/// </summary>
public class RowPositionDamageModifier
{
    public string Row;
    public double AttackModifier = 1;
    public double DefenseModifier = 1;
}
