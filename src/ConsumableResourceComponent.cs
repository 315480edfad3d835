/// <summary>
/// Resource component carrying a flat and a percentage healing amount.
/// </summary>
public class ConsumableResourceComponent : ResourceComponent
{
	public int HealingValue = 0;
	public int HealingPercentage = 0;
}
