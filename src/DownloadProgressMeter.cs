using UnityEngine;

/// <summary>
/// Shows how many of the started downloads are done.
/// </summary>
public class DownloadProgressMeter : MonoBehaviour
{
    public tk2dTextMesh ProgressText;

    public void UpdateStatus(DownloadStatus status)
    {
        ProgressText.text = HB.LocWithParams("battle_downloading", "Battle", Hash.Create("done", status.DownloadsComplete, "total", status.DownloadsInProgress));
        ProgressText.Commit();
    }
}
