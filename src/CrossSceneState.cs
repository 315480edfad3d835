using System.Collections.Generic;

/// <summary>
/// What one scene hands to the next.
/// </summary>
public class CrossSceneState
{
    public bool SoftSyncRequested;
    public double LastGuildUpdatedTime;

    /// <summary>
    /// The map a scene asked to be loaded next.
    /// </summary>
    public string ScenarioRequested;
    public string PopupToOpen = string.Empty;
    public BattleScene CurrentBattleScene;
    public MapEncounter CurrentEncounter;
    public MapEncounter OverrideEncounter;
    public MapNode MapNodePlayerOn;
    public CompositeBundle BattleBGMBundle;
    public CompositeBundle FTUEBundle;

    /// <summary>
    /// Each running event's promo bundle, by event id, and the event of each bundle, by bundle name.
    /// </summary>
    public Dictionary<string, CompositeBundle> EventPromoBundles = new Dictionary<string, CompositeBundle>();
    public Dictionary<string, string> BundleToEventMap = new Dictionary<string, string>();
}
