/*
 * Shows a PvP opponent's name, level and squad. Open stores the PvpPlayerData and opens the popup,
 * and the manager then calls Show, which does all the layout. Reading Player.Squad builds the
 * squad's entities on first access. Show sorts a copy of the cards so the commander comes first,
 * places one HeroChickletButton per card in a row, and builds one text line per hero with its name
 * and level.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Another player's squad, as the PvP lookup sent it: their name and level, and each hero's
/// chiclet with its name and level (commander first).
/// </summary>
public class OpponentSquadPopup : PopupBehavior
{
    private const float CHICLET_SPACING = 100f;

    public tk2dTextMesh NameText;
    public tk2dTextMesh LevelText;
    public tk2dTextMesh SquadText;
    public GameObject SquadContainer;
    public tk2dButton CloseButton;

    public PvpPlayerData Player;

    public static OpponentSquadPopup Open(PvpPlayerData player)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("OpponentSquadPopup");
        OpponentSquadPopup popup = go.GetComponent<OpponentSquadPopup>();
        popup.Player = player;
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void Show()
    {
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        NameText.text = Player.ScreenName;
        NameText.Commit();
        LevelText.text = HB.LocWithParams("buddies_list_level", Hash.Create("num", Player.ChampionLevel.ToString()));
        LevelText.Commit();
        // The sort works on a copy, so the player's own Squad.Cards list keeps its order.
        List<GameObject> cards = new List<GameObject>(Player.Squad.Cards);
        cards.Sort(delegate(GameObject a, GameObject b)
        {
            // The booleans are compared b against a, and true sorts above false, so the
            // commander's card comes first. List.Sort is not stable, so the other cards may come
            // in any order.
            return (b.GetEntityId() == Player.CommanderEntityId).CompareTo(a.GetEntityId() == Player.CommanderEntityId);
        });
        string squadText = string.Empty;
        for (int i = 0; i < cards.Count; i++)
        {
            GameObject chicletGo = new GameObject("Hero" + i);
            chicletGo.layer = gameObject.layer;
            chicletGo.transform.parent = SquadContainer.transform;
            // Chiclets sit 100 units apart: the third hero, i = 2, is at x = 200. A z of -1 puts
            // them in front of the container.
            chicletGo.transform.localPosition = new Vector3(i * CHICLET_SPACING, 0f, -1f);
            HeroChickletButton chiclet = chicletGo.AddComponent<HeroChickletButton>();
            chiclet.Card = cards[i];
            chiclet.Layout();
            LevelUpComponent levelUp = cards[i].GetComponent<LevelUpComponent>();
            // A card without a LevelUpComponent is listed at level 1.
            squadText += cards[i].GetCardName() + " " + HB.LocWithParams("buddies_list_level", Hash.Create("num", (levelUp != null ? levelUp.CurrentLevel : 1).ToString())) + "\n";
        }
        SquadText.text = squadText;
        SquadText.Commit();
    }

    public void OnCloseClicked()
    {
        StatsLogClose();
        Close();
    }
}
