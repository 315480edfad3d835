/// <summary>
/// Chartboost manager for iOS builds that writes a log line on initialisation and for each logged
/// event.
/// </summary>
public class IOSChartBoostManager : IChartBoostManager
{
    public IOSChartBoostManager()
    {

    }
    public void Init()
    {
        GameLog.info("IOS Editor Chart Boost Manager Initialized");
    }

    public void LogEvent(string eventName)
    {
        GameLog.info("IOS Chart Boost Manager Logging " + eventName);
    }

}
