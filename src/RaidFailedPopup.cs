using UnityEngine;

/// <summary>
/// Tells the player that the guild's raid ran out of time before the boss fell; closing it marks the
/// run as seen, so the raid can be started again after the failed-raid cooldown.
/// </summary>
public class RaidFailedPopup : PopupBehavior
{
    public string RaidID;
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dButton CloseButton;

    void Start()
    {
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        RaidComponent raid = ServiceLocator.EntityTemplates.getEntityTemplateByName(RaidID).GetComponent<RaidComponent>();
        TitleText.text = HB.LocWithParams("guildraid_bossEscaped", "General", Hash.Create("raidBoss", HB.Loc(raid.RaidBossId, "Cards")));
        TitleText.Commit();
        BodyText.text = HB.LocWithParams("guildraid_failed_body", "General", Hash.Create("time", Util.FormatTime(ServiceLocator.GameTuningManager.GuildRaidFailedCooldown / 1000)));
        BodyText.Commit();
    }

    public static RaidFailedPopup Open(string raidId)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("RaidFailedPopup");
        RaidFailedPopup popup = go.GetComponent<RaidFailedPopup>();
        popup.RaidID = raidId;
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public void OnCloseClicked()
    {
        new ClaimRaidRewardsTransaction(RaidID) { SuccessCallback = OnClaimed }.queue();
        Close();
    }

    private void OnClaimed(BaseTransaction txn)
    {
        GuildManagementPopup popup = ServiceLocator.Popups.GetShownPopup<GuildManagementPopup>();
        if (popup != null && popup.RaidTab != null)
        {
            popup.RaidTab.updateAllRaids();
        }
    }
}
