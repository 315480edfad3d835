/// <summary>
/// Where a hero stands in a squad: its slot number, its row ("FRONT" or "BACK"), and whether the
/// slot is the commander's.
/// </summary>
public class SlotConfiguration
{
    public int SlotIndex;
    public bool Commander;
    public string RowPosition = "FRONT";
}
