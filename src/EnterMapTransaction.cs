/// <summary>
/// Puts the player on a map, or back where the party stands on the map they are on; the server
/// answers with the map as the player finds it ("currentMap", as Player.CurrentMap reads it).
/// </summary>
public class EnterMapTransaction : BaseTransaction
{
    public EnterMapTransaction(string mapName)
        : base("dungeon", "enterMap")
    {
        Args["mapName"] = mapName;
    }
}
