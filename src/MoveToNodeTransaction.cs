/// <summary>
/// Moves the party to a node next to the one it stands on (its place in the map's node list); the
/// server keeps where the party stands, and the end node finishes the map.
/// </summary>
public class MoveToNodeTransaction : BaseTransaction
{
    public MoveToNodeTransaction(int position)
        : base("dungeon", "moveTo")
    {
        Args["position"] = position;
    }
}
