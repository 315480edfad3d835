/// <summary>
/// A platform's ad and attribution service.
/// </summary>
public interface IChartBoostManager
{
    void Init();
    void LogEvent(string eventName);
}
