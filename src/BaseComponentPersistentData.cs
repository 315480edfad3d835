using System.Collections.Generic;

/// <summary>
/// One component's share of an entity's persistent data.
/// </summary>
public abstract class BaseComponentPersistentData
{
    public abstract void LoadPersistentData(Dictionary<string, object> componentData);
}
