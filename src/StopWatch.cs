using System;
using System.Diagnostics;

/// <summary>
/// Logs how long the code inside its using block took.
/// </summary>
public class StopWatch : IDisposable
{
    private string m_Label;
    private Stopwatch m_Watch = Stopwatch.StartNew();

    public StopWatch(string label)
    {
        m_Label = label;
    }

    public void Dispose()
    {
        GameLog.info(m_Label + " took " + m_Watch.ElapsedMilliseconds + " ms");
    }
}
