using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The town, the game's home scene: the HUD over the town's buildings (TownElements). Showing it
/// runs the town-load triggers and opens the news when an entry asks to be forced open.
/// </summary>
public class TownScene : BaseScene
{
    public GameObject TownElements;

    public override bool HUDEnabled { get { return true; } }

    public override void OnShow()
    {
        base.OnShow();
        // Scenes that lead back here cover the screen while they change to the town.
        ServiceLocator.LoadingScreen.BeginHide();
        if (ServiceLocator.HUD == null)
        {
            HUDBehaviorScript.SetupHud();
            // The HUD lives with the root screen, so a restart takes it along with the session.
            ServiceLocator.HUD.transform.parent = ServiceLocator.MainGame.transform;
            // As the HUD prefab has them: the gem counter opens the shop, the energy counter
            // counts the player's energy and its free-energy badge starts hidden.
            tk2dButton gems = ServiceLocator.HUD.PremiumCurrency.GetComponent<tk2dButton>();
            gems.targetObject = ServiceLocator.HUD.gameObject;
            gems.messageName = "OnPremiumCurrencyClicked";
            EnergyHUDElementBehavior energy = ServiceLocator.HUD.Energy.GetComponent<EnergyHUDElementBehavior>();
            energy.ResourceType = "e_resource_energy";
            energy.EnergyFree.SetActive(false);
        }
        ServiceLocator.HUD.HUDEnabled = HUDEnabled;
        ServiceLocator.HUD.SyncImmediate();

        TownElementsBehavior elements = TownElements.GetComponent<TownElementsBehavior>();
        elements.Setup();
        ServiceLocator.FeatureTabMenuManager.FeatureTabMenu = elements;

        GameObject townLoad = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_triggerevents_town_load", true);
        if (townLoad != null)
        {
            townLoad.GetComponent<TriggerEventsComponent>().ProcessActions(new Dictionary<string, object>());
        }
        if (MOTDPopupBehavior.CheckForForceOpenMOTD())
        {
            elements.OnNewsClicked();
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        ServiceLocator.FeatureTabMenuManager.FeatureTabMenu = null;
    }

    public void OpenResearchPopup()
    {
        TownElements.GetComponent<TownElementsBehavior>().OpenResearch();
    }

    /// <summary>
    /// The debug launcher's fight: the encounter's foes against the deck's squad, then back here.
    /// </summary>
    public void BeginTestEncounter(string encounterId)
    {
        if (string.IsNullOrEmpty(encounterId) || ServiceLocator.EntityTemplates.getEntityTemplateByName(encounterId, true) == null)
        {
            GameLog.warn("No encounter " + encounterId);
            return;
        }
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["EncounterTemplateId"] = encounterId;
        MapEncounter encounter = new MapEncounter();
        encounter.loadFromServerData(data);
        GameState.CrossSceneState.CurrentEncounter = encounter;
        ServiceLocator.LoadingScreen.BeginShow(delegate
        {
            BattleScene.StartBattle(BattleScene.BATTLE_TYPE_TEST);
        });
    }
}
