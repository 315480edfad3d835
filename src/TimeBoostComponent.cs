/// <summary>
/// Marks an entity as the content of a map's time-boost node (MapNode.TimeBoost); a node whose
/// entity lacks it becomes an empty node.
/// </summary>
public class TimeBoostComponent : BaseComponent
{
}
