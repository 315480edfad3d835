using UnityEngine;

/// <summary>
/// Places battle actors on the field. A squad's front line stands LAYOUT_OFFSET_LEFT from the left
/// edge (the player's) or LAYOUT_OFFSET_RIGHT from the right edge (the foe's); each column (gridI)
/// steps back from it and each row (gridJ) steps down the field.
/// </summary>
public static class SquadLayoutEngine
{
    public const int LAYOUT_OFFSET_LEFT = 380;
    public const int LAYOUT_OFFSET_RIGHT = 380;
    public const float COLUMN_WIDTH = 110f;
    public const float ROW_HEIGHT = 45f;
    public const float TOP_ROW_Y = 380f;

    /// <summary>
    /// Sets the actor's home; direction 1 faces right (the player's side), -1 left.
    /// </summary>
    public static void positionUnit(Slot actor, int frontLineX, int direction, int gridI, int gridJ)
    {
        actor.HomeX = frontLineX - direction * gridI * COLUMN_WIDTH;
        actor.HomeY = TOP_ROW_Y - gridJ * ROW_HEIGHT;
        actor.Direction = direction;
        actor.gridI = gridI;
        actor.gridJ = gridJ;
    }
}
