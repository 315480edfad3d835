using System.Collections.Generic;

/// <summary>
/// The signed-in player's state, shared by every scene.
/// </summary>
public static class GameState
{
    public static string SessionId = System.Guid.NewGuid().ToString();
    public static Authentication Authentication = new Authentication();
    public static CrossSceneState CrossSceneState = new CrossSceneState();
    public static Player Player;
    public static Deck Deck;
    public static Dictionary<string, object> MOTDV2Matrix;
    public static bool FriendsDirtyBit;
}
