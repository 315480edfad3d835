/// <summary>
/// Data: per guild level (index = level - 1) the member capacity, the relic slots and the cap of
/// each aether kind.
/// </summary>
public class GuildLevelCurveComponent : BaseComponent
{
    public int[] Capacity;
    public int[] RelicSlots;
    public double[] AetherCap;
}
