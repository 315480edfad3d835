/// <summary>
/// A lasting bonus an event script gives a hero outside combat (such as extra event time).
/// </summary>
public class Buff
{
    public string TargetStat;
    public double Amount;
}
