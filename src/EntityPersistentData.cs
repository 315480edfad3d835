using System.Collections.Generic;

/// <summary>
/// The state an entity keeps between sessions, one part per component kind, keyed in the saved
/// data by the part's name.
/// </summary>
public class EntityPersistentData
{
    public LevelUpData LevelUp;
    public TrainingData Training;

    public void LoadPersistentData(Dictionary<string, object> data)
    {
        if (data == null)
        {
            return;
        }
        if (data.ContainsKey("LevelUp"))
        {
            LevelUp = new LevelUpData();
            LevelUp.LoadPersistentData(data.GetSubtree("LevelUp"));
        }
        if (data.ContainsKey("Training"))
        {
            Training = new TrainingData();
            Training.LoadPersistentData(data.GetSubtree("Training"));
        }
    }
}
