using UnityEngine;

/// <summary>
/// The friends popup, opened at a tab ("friendlist" after a spar). Its title names the tab;
/// Close (or back) closes it.
/// </summary>
public class FriendsPopup : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dButton CloseButton;
    public string Tab;

    public static FriendsPopup Open(string tab)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("FriendsPopup");
        FriendsPopup popup = go.GetComponent<FriendsPopup>();
        popup.Tab = tab;
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void Show()
    {
        TitleText.text = HB.Loc("friends_tab_" + Tab);
        TitleText.Commit();
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        GameState.FriendsDirtyBit = false;
    }

    public void OnCloseClicked()
    {
        Close();
    }
}
