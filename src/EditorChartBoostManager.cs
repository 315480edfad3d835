/// <summary>
/// Chartboost manager that only writes log lines, on initialisation and for each event name passed
/// in.
/// </summary>
public class EditorChartBoostManager : IChartBoostManager
{
    public EditorChartBoostManager()
    {
    }

    public void Init()
    {
        GameLog.info("Editor Chart Boost Manager Initialized");
    }

    public void LogEvent(string eventName)
    {
        GameLog.info("Editor Chart Boost Manager Logging " + eventName);
    }

}
