/// <summary>
/// A horde bonus: raises one stat of the player's squad by Value percent for the rest of the run.
/// Cost is its price in gems when bought beyond the rest area's free pick.
/// </summary>
public class HordeBonusBuffComponent : BaseComponent
{
    public string TargetAttribute;
    public double Value;
    public int Cost;
}
