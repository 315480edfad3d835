/*
 * Renders one guild row in the search results. Start localizes the fixed labels and routes the
 * row's tk2dUIItem click to OnSelected. Setup fills in name, leader, policy icon, member count and
 * banner from a GuildDigest and keeps the digest. OnSelected closes the search popup's parent and
 * opens that guild's management view by its ID, so Setup must have run before the row is clicked.
 */
using UnityEngine;

public class GuildInfoEntry : MonoBehaviour
{
    // PARENT POPUP
    public GuildSearchPopup GSP;

    // ICONS
    public GameObject GuildIcon;
    public GameObject GuildName;
    public GameObject AskType;
    public GameObject OpenType;
    public GameObject LeaderText;
    public GameObject LeaderUserName;
    public GameObject MembersName;
    public GameObject MembersValue;

    // LOCS
    public tk2dTextMesh PolicyAskToJoinText;
    public tk2dTextMesh PolicyOpenToJoinText;
    public tk2dTextMesh LeaderLabelText;
    public tk2dTextMesh MembersLabelText;

    // INTERNAL
    private GuildDigest GuildD;

    public void Start()
    {
        PolicyAskToJoinText.text = HB.Loc("guildinfoentry_policyasktojoin");
        PolicyAskToJoinText.Commit();

        PolicyOpenToJoinText.text = HB.Loc("guildinfoentry_policyopentojoin");
        PolicyOpenToJoinText.Commit();

        LeaderLabelText.text = HB.Loc("guildinfoentry_leaderlabel");
        LeaderLabelText.Commit();

        MembersLabelText.text = HB.Loc("guildinfoentry_memberslabel");
        MembersLabelText.Commit();

        this.gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
        this.gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OnSelected";
    }

    public void Setup(GuildDigest GuildToShow, CompositeBundle BannersBundle)
    {
        // Stored for OnSelected, which needs the guild's ID.
        GuildD = GuildToShow;

        LeaderUserName.GetComponent<tk2dTextMesh>().text = GuildToShow.LeaderName;
        LeaderUserName.GetComponent<tk2dTextMesh>().Commit();

        // Any policy other than "Open" shows the ask-to-join icon.
        if (GuildToShow.Policy == "Open")
        {
            OpenType.SetActive(true);
            AskType.SetActive(false);
        }
        else
        {
            AskType.SetActive(true);
            OpenType.SetActive(false);
        }

        GuildName.GetComponent<tk2dTextMesh>().text = GuildToShow.GuildName;
        GuildName.GetComponent<tk2dTextMesh>().Commit();

        // Member Count
        int membernum = GuildToShow.MemberCount;
        int capacity = GuildToShow.Capacity;
        // e.g. 12 members with capacity 30 shows "12/30".
        string membercount = membernum.ToString() + "/" + capacity.ToString();
        MembersValue.GetComponent<tk2dTextMesh>().text = membercount;
        MembersValue.GetComponent<tk2dTextMesh>().Commit();

        // Same "GuildBanner_" prefix as the creation popup's default, e.g. herald "Owl1" loads
        // "GuildBanner_Owl1".
        string GuildHerald = "GuildBanner_" + GuildToShow.Herald;

        GameObject GuildHeraldEntry = BannersBundle.CreateObject(GuildHerald);
        GuildHeraldEntry.transform.parent = GuildIcon.transform;
        // Banner scaled to 0.4 in x and y to fit the row's icon slot, placed at z = 1 under the
        // icon with its layer.
        GuildHeraldEntry.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
        GuildHeraldEntry.transform.localPosition = new Vector3(0, 0, 1);
        GuildHeraldEntry.layer = GuildIcon.layer;
    }

    public void OnSelected()
    {
        GSP.GEP.OnCloseClicked();
        GuildManagementPopup.OpenWithGuildID(GuildD.GuildId);
    }
}
