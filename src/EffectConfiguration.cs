using System.Collections.Generic;

/// <summary>
/// A visual effect: the Fx prefab Effect (loaded as "Fx/" + Effect), shown for Duration seconds.
/// </summary>
public class EffectConfiguration
{
    public string Effect = string.Empty;
    public float Duration = 1f;

    public void InitializeFromConfiguration(Dictionary<string, object> configuration)
    {
        if (configuration != null)
        {
            BaseComponent.FillFields(this, configuration);
        }
    }
}
