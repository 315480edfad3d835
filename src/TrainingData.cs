/*
 * Loads a card's training rank from saved component data, using 0 when it is absent.
 */
using System.Collections.Generic;

public class TrainingData : BaseComponentPersistentData
{
    public int RankLevel;

    public override void LoadPersistentData(Dictionary<string, object> componentData)
    {
        RankLevel = componentData.SafeGetInt("RankLevel", 0);
    }
}
