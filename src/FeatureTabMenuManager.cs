/// <summary>
/// Knows the town's feature buttons while the town is shown, so popups can refresh them.
/// </summary>
public class FeatureTabMenuManager
{
    /// <summary>
    /// The shown town's elements (null outside the town).
    /// </summary>
    public TownElementsBehavior FeatureTabMenu;
}
