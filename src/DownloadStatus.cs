/// <summary>
/// How the asset downloads a scene waits for are going. The game ships its assets, so nothing is
/// downloaded unless a bundle load reports one through DownloadStarted and DownloadFinished.
/// </summary>
public class DownloadStatus
{
    private static DownloadStatus s_Instance = new DownloadStatus();
    private static int s_Started;
    private static int s_Finished;

    public int DownloadsInProgress;
    public int DownloadsComplete;

    public static DownloadStatus Instance
    {
        get { return s_Instance; }
    }

    /// <summary>
    /// Takes the current counts and returns this status.
    /// </summary>
    public DownloadStatus Update()
    {
        DownloadsInProgress = s_Started;
        DownloadsComplete = s_Finished;
        return this;
    }

    public static void DownloadStarted()
    {
        s_Started++;
    }

    public static void DownloadFinished()
    {
        s_Finished++;
    }

    public static void Reset()
    {
        s_Started = 0;
        s_Finished = 0;
        s_Instance.Update();
    }
}
