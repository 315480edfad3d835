using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One horde bonus: in the rest area a closed box to pick (locked), then an opened box showing
/// its bonus, which can be bought when it is not the free pick; on the horde HUD just its icon.
/// </summary>
public class HordeBonusItem : MonoBehaviour
{
    [NonSerialized] public HordeRestAreaPopup ParentPopup;
    public float LocationInContainer;
    public bool isLockedState;

    public GameObject BuffIcon;
    public tk2dSprite BoxSprite;
    public tk2dTextMesh NameText;
    public tk2dTextMesh CostText;
    public tk2dButton Button;

    public string BonusId;

    /// <summary>
    /// A closed box; tapping it takes the bonus it holds (the one offered for its place) free.
    /// </summary>
    public void SetupLocked()
    {
        isLockedState = true;
        BoxSprite.SetSprite("horde_bonus_box_closed");
        BuffIcon.SetActive(false);
        NameText.text = string.Empty;
        NameText.Commit();
        CostText.gameObject.SetActive(false);
        WireButton("OnBoxClicked");
    }

    /// <summary>
    /// An opened box with its bonus; one not yet owned shows its price in gems and is bought by a tap.
    /// </summary>
    public void Setup(string bonusId)
    {
        isLockedState = false;
        BonusId = bonusId;
        BoxSprite.SetSprite("horde_bonus_box_open");
        ShowBonus(bonusId);
        bool owned = GameState.Player.CurrentHorde.CurrentBonuses.Contains(bonusId);
        CostText.gameObject.SetActive(!owned);
        if (!owned)
        {
            CostText.text = Bonus(bonusId).Cost.ToString();
            CostText.Commit();
            WireButton("OnBuyClicked");
        }
    }

    public void SetupForHUD(string bonusId)
    {
        BonusId = bonusId;
        BoxSprite.gameObject.SetActive(false);
        CostText.gameObject.SetActive(false);
        ShowBonus(bonusId);
    }

    public void OnBoxClicked()
    {
        if (!isLockedState || ParentPopup.HasSelectedFirstBuff)
        {
            return;
        }
        HordeState horde = GameState.Player.CurrentHorde;
        horde.ChooseBonus(horde.AvailableBonuses[(int)LocationInContainer]);
        ParentPopup.HasSelectedFirstBuff = true;
        ParentPopup.FirstBuffLocation = LocationInContainer;
        ParentPopup.CloseNonSelectedBonuses();
        ParentPopup.ClearOldBonusItems(0.3f, 0.4f);
    }

    public void OnBuyClicked()
    {
        HordeState horde = GameState.Player.CurrentHorde;
        if (isLockedState || horde.CurrentBonuses.Contains(BonusId))
        {
            return;
        }
        int cost = Bonus(BonusId).Cost;
        double gems = GameState.Player.GetResourceValue("e_resource_premiumgem");
        if (gems < cost)
        {
            OutOfResourcePopupBehavior.Open("e_resource_premiumgem", (int)(cost - gems), string.Empty);
            return;
        }
        horde.ChooseBonus(BonusId);
        ParentPopup.PurchasedBuffLocations.Add(LocationInContainer);
        CostText.gameObject.SetActive(false);
        StartAnimateToHud();
    }

    /// <summary>
    /// Flies the bonus icon to the horde HUD's bonus row, which then shows the run's bonuses.
    /// </summary>
    public void StartAnimateToHud()
    {
        Vector3 target = ServiceLocator.HordeHUD.BuffPanel.transform.position;
        Hashtable args = new Hashtable();
        args.Add("position", new Vector3(target.x, target.y, BuffIcon.transform.position.z));
        args.Add("time", 0.6f);
        args.Add("oncompletetarget", gameObject);
        args.Add("oncomplete", "OnArrivedAtHud");
        iTween.MoveTo(BuffIcon, args);
    }

    public void OnArrivedAtHud()
    {
        BuffIcon.SetActive(false);
        ServiceLocator.HordeHUD.SetupBuffs();
    }

    public void RunCloseBoxAnimations()
    {
        Hashtable args = new Hashtable();
        args.Add("scale", Vector3.zero);
        args.Add("time", 0.25f);
        args.Add("oncompletetarget", gameObject);
        args.Add("oncomplete", "OnBoxClosed");
        iTween.ScaleTo(gameObject, args);
    }

    public void OnBoxClosed()
    {
        gameObject.SetActive(false);
    }

    private void ShowBonus(string bonusId)
    {
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(bonusId);
        BuffIcon.SetActive(true);
        BuffIcon.GetComponent<tk2dSprite>().SetSprite(template.GetComponent<IconComponent>().Default);
        NameText.text = template.GetMarketName();
        NameText.Commit();
    }

    private HordeBonusBuffComponent Bonus(string bonusId)
    {
        return ServiceLocator.EntityTemplates.getEntityTemplateByName(bonusId).GetComponent<HordeBonusBuffComponent>();
    }

    private void WireButton(string messageName)
    {
        Button.targetObject = gameObject;
        Button.messageName = messageName;
    }
}
