/*
 * Shows one pending join request in the guild management list. Setup fills in the name and level
 * from the invite, and Start points both buttons at this row. Each button passes the whole row
 * back to parentPopup, which does the actual accept or decline. parentPopup is not serialized, so
 * the owning popup must assign it before either button can be pressed.
 */
using UnityEngine;

/// <summary>
/// One request to join the guild, with accept and decline buttons for the guild's officers.
/// </summary>
public class PendingInviteEntry : MonoBehaviour
{
    [System.NonSerialized]
    public GuildManagementPopup parentPopup;
    public GuildInvite Member;

    public tk2dTextMesh NameText;
    public tk2dTextMesh LevelText;
    public tk2dButton AcceptButton;
    public tk2dButton DeclineButton;

    void Start()
    {
        AcceptButton.targetObject = gameObject;
        AcceptButton.messageName = "OnAcceptClicked";
        DeclineButton.targetObject = gameObject;
        DeclineButton.messageName = "OnDeclineClicked";
    }

    public void Setup(GuildInvite invite)
    {
        Member = invite;
        NameText.text = invite.SocialData.ScreenName;
        NameText.Commit();
        // The level is the localized label followed by the raw number, joined with a space.
        LevelText.text = HB.Loc("guildmemberentry_levellabel") + " " + invite.SocialData.ChampionLevel;
        LevelText.Commit();
    }

    public void OnAcceptClicked()
    {
        parentPopup.TryAcceptInvite(this);
    }

    public void OnDeclineClicked()
    {
        parentPopup.TryDeclineInvite(this);
    }
}
