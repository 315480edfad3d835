/// <summary>
/// Takes the player off their map (after a lost map battle); a null map name means the current
/// map.
/// </summary>
public class ClearMapTransaction : BaseTransaction
{
    public ClearMapTransaction(string mapName)
        : base("battle", "clearMap")
    {
        Args["mapName"] = mapName;
    }
}
