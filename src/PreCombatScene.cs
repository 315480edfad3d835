using UnityEngine;

/// <summary>
/// The PvP lobby ("PreCombatScene"): the player's honor, PvP energy and event valor, a Fight
/// button that spends a PvP energy and finds an arena opponent, and the way back to town. A PvP
/// battle returns here. Entered with a fight already asked for (PvpManager.FightType, as the PvP
/// event's Enter does), it goes straight on to that fight's matchup.
/// </summary>
public class PreCombatScene : BaseScene
{
    public tk2dTextMesh HonorText;
    public tk2dTextMesh EnergyText;
    public tk2dTextMesh ValorText;
    public tk2dButton FightButton;
    public tk2dButton BackButton;

    public override void OnShow()
    {
        FightButton.targetObject = gameObject;
        FightButton.messageName = "OnFightClicked";
        BackButton.targetObject = gameObject;
        BackButton.messageName = "OnBackClicked";
        Refresh();
        string fightType = ServiceLocator.PvpManager.FightType;
        if (!string.IsNullOrEmpty(fightType))
        {
            ServiceLocator.PvpManager.FindOpponent(fightType);
        }
    }

    public void Refresh()
    {
        HonorText.text = ((int)GameState.Player.GetResourceValue("e_resource_honor")).ToString();
        HonorText.Commit();
        EnergyText.text = (int)GameState.Player.GetResourceValue("e_resource_pvp_energy") + " / " + GameState.Player.GetMaxValue("e_resource_pvp_energy");
        EnergyText.Commit();
        EventsComponent pvpEvent = GameState.Player.CurrentPVPEvent;
        ValorText.gameObject.SetActive(pvpEvent != null);
        if (pvpEvent != null)
        {
            ValorText.text = ((int)GameState.Player.GetResourceValue(pvpEvent.EventCurrencyId)).ToString();
            ValorText.Commit();
        }
    }

    public void OnFightClicked()
    {
        if (!GameState.Player.ExpendRegenResource("e_resource_pvp_energy", 1))
        {
            ServiceLocator.Stats.Count("Arena.FindOpponents.OutPVPEnergy");
            OutOfResourcePopupBehavior.Open("e_resource_pvp_energy", 1, string.Empty);
            return;
        }
        new SpendPvPEnergyTransaction().queue();
        ServiceLocator.Stats.Count("Arena.FindOpponents");
        ServiceLocator.PvpManager.FindOpponent(PvpManager.FIGHT_ARENA);
    }

    public void OnBackClicked()
    {
        ServiceLocator.SceneManager.showScene("TownScene");
    }

    public override void HandleEscapeIntent()
    {
        OnBackClicked();
    }
}
