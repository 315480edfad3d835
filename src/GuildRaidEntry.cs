using UnityEngine;

/// <summary>
/// One raid row of the guild's raid tab: the boss, the raid's state and, for a running raid, the
/// time left. A finished raid whose rewards wait for the player shows the alert icon; tapping the
/// row then opens the raid's result.
/// </summary>
public class GuildRaidEntry : MonoBehaviour
{
    [System.NonSerialized]
    public GuildRaidInterior parentTab;
    [System.NonSerialized]
    public RaidComponent rc;
    public string RaidID;
    public bool IsActive;

    public tk2dTextMesh NameText;
    public tk2dTextMesh StatusText;
    public tk2dTextMesh TimeLeftText;
    public GameObject AlertIcon;
    public tk2dButton RaidButton;

    void Start()
    {
        RaidButton.targetObject = gameObject;
        RaidButton.messageName = "OnRaidClicked";
    }

    public void Setup(string raidId, bool isActive)
    {
        RaidID = raidId;
        IsActive = isActive;
        rc = ServiceLocator.EntityTemplates.getEntityTemplateByName(raidId).GetComponent<RaidComponent>();
        NameText.text = HB.Loc(rc.RaidBossId, "Cards");
        NameText.Commit();
        updateRaidStatus();
        updateTime();
    }

    /// <summary>
    /// Shows the time left of a running raid; false once the raid has stopped running.
    /// </summary>
    public bool updateTime()
    {
        RaidEntry raid = GameState.Player.Guild.Raids.GetOrDefault(RaidID);
        if (raid == null || raid.RaidVictoryTime > raid.RaidStartTime)
        {
            TimeLeftText.gameObject.SetActive(false);
            return !IsActive;
        }
        double timeLeft = raid.RaidStartTime + rc.Duration - GameState.Player.PlayerNowTime;
        TimeLeftText.gameObject.SetActive(timeLeft > 0);
        TimeLeftText.text = Util.FormatTime(timeLeft / 1000);
        TimeLeftText.Commit();
        return !IsActive || timeLeft > 0;
    }

    public void updateRaidStatus()
    {
        string status = Status();
        StatusText.text = HB.Loc("guildraid_status_" + status);
        StatusText.Commit();
        AlertIcon.SetActive(status == "victory" || status == "failed");
    }

    /// <summary>
    /// "available" (not running), "active", or for a finished run whose rewards the player has not
    /// claimed: "victory" or "failed".
    /// </summary>
    public string Status()
    {
        RaidEntry raid = GameState.Player.Guild.Raids.GetOrDefault(RaidID);
        if (raid == null)
        {
            return "available";
        }
        RaidRewardEntry reward = GameState.Player.Guild.RaidRewards.GetOrDefault(RaidID);
        bool claimed = reward != null && reward.RaidRewardTime >= raid.RaidStartTime;
        if (raid.RaidVictoryTime > raid.RaidStartTime)
        {
            return claimed ? "available" : "victory";
        }
        if (raid.RaidStartTime + rc.Duration > GameState.Player.PlayerNowTime)
        {
            return "active";
        }
        return claimed ? "available" : "failed";
    }

    public void OnRaidClicked()
    {
        string status = Status();
        if (status == "victory")
        {
            RaidCompletePopup.Open(RaidID);
        }
        else if (status == "failed")
        {
            RaidFailedPopup.Open(RaidID);
        }
    }
}
