/// <summary>
/// A squad formation: its slots, each with its index, row and whether it holds the commander.
/// </summary>
public class SquadConfigurationComponent : BaseComponent
{
    public SlotConfiguration[] Slots;
}
