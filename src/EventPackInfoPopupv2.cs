/*
 * Shows a popup describing an event's pack. Start looks up the event's EventsComponent, builds a
 * backing object from the event's promo bundle, and fills every text mesh from localisation keys
 * made from the component's LocPrefix. A third info column appears only when its key exists, and
 * that choice also sets where the other columns sit. Open creates the prefab, sets EventName and
 * hands the popup to the popup service, so EventName is in place before Start reads it. The okay,
 * close and escape paths all call Close; CleanUp ejects EventPromoBundle when it is set and
 * destroys the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventPackInfoPopupv2 : PopupBehavior 
{
	public string EventName;
	public GameObject BackingContainerGO;
	public GameObject TitleTextGO;
	public GameObject BodyTextGO;
	public GameObject FlavorTextGO1;
	public GameObject FlavorTextGO2;
	public GameObject HeaderTextGO;
	public GameObject Info1ContainerGO;
	public GameObject Info1TextGO;
	public GameObject Info1SubtextGO;
	public GameObject Info2ContainerGO;
	public GameObject Info2TextGO;
	public GameObject Info2SubtextGO;
	public GameObject Info3ContainerGO;
	public GameObject Info3TextGO;
	public GameObject Info3SubtextGO;
    public GameObject StarBonus1;
    public GameObject StarBonus2;
    public GameObject StarBonus3;
    public GameObject StarBonus4;
    public GameObject CurrencyBonus4;

    private CompositeBundle EventPromoBundle;

	void Start ()
	{
		// The event template named by EventName supplies the EventsComponent whose LocPrefix
		// starts every key below, e.g. prefix "e_x" gives "e_x_packinfo_title".
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(EventName, false);
		
		EventsComponent ec = template.GetComponent<EventsComponent>();
		string locPrefix = ec.LocPrefix;

        // The promo bundle is looked up by EventName, so the bundle for this event must already be
        // in EventPromoBundles when Start runs.
        GameObject backingGo = GameState.CrossSceneState.EventPromoBundles[EventName].CreateObject("InfoPackBacking", false);
		BackingContainerGO.AddChild(backingGo);
        backingGo.transform.localPosition = new Vector3(1, 0, 0);
        // The layer is set after AddChild so that the new backing object is moved to the dialog
        // layer along with the container.
        BackingContainerGO.SetLayerRecursively(GameConstants.DIALOG_2_LAYER);

		TitleTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_packinfo_title", "Events");
		// A tk2dTextMesh does not show new text until Commit rebuilds its mesh, so each text
		// assignment here is followed by Commit.
		TitleTextGO.GetComponent<tk2dTextMesh>().Commit();
		BodyTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_packinfo_body", "Events");
		BodyTextGO.GetComponent<tk2dTextMesh>().Commit();
		FlavorTextGO1.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_packinfo_flavor", "Events");
		FlavorTextGO1.GetComponent<tk2dTextMesh>().Commit();
        FlavorTextGO2.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_packinfo_flavor2", "Events");
		FlavorTextGO2.GetComponent<tk2dTextMesh>().Commit();
		// This header key is fixed rather than built from locPrefix, so every event shows the same
		// header text.
		HeaderTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("e_events_bounty3_packinfo_bonusflyout", "Events");
		HeaderTextGO.GetComponent<tk2dTextMesh>().Commit();

		Info1TextGO.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_packinfo_info1", "Events");
		Info1TextGO.GetComponent<tk2dTextMesh>().Commit();
		Info1SubtextGO.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_packinfo_info1sub", "Events");
		Info1SubtextGO.GetComponent<tk2dTextMesh>().Commit();

		Info2TextGO.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_packinfo_info2", "Events");
		Info2TextGO.GetComponent<tk2dTextMesh>().Commit();
		Info2SubtextGO.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_packinfo_info2sub", "Events");
		Info2SubtextGO.GetComponent<tk2dTextMesh>().Commit();

		// The third column is shown only when its key exists, and its text takes the commander's
		// current level as the "commanderLevel" parameter.
		if (HB.HasKey(locPrefix + "_packinfo_info3", "Events"))
		{
			Info3ContainerGO.SetActive(true);
			int commanderLevel = GameState.Deck.Commander.GetComponent<LevelUpComponent>().CurrentLevel;
			Dictionary<string, string> paramDict = new Dictionary<string, string>();
			paramDict["commanderLevel"] = commanderLevel.ToString();
			Info3TextGO.GetComponent<tk2dTextMesh>().text = HB.LocWithParams(locPrefix + "_packinfo_info3",  "Events", paramDict);
			Info3TextGO.GetComponent<tk2dTextMesh>().Commit();
			Info3SubtextGO.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_packinfo_info3sub", "Events");
			Info3SubtextGO.GetComponent<tk2dTextMesh>().Commit();

			// With three columns they sit at x 510, 780 and 975; pvp events stagger the second and
			// third at y 560 and 540 instead of a shared 550.
			Info1ContainerGO.transform.localPosition = new Vector3(510, 550, -50);
            if (ec.EventType != "pvp")
            {
                Info2ContainerGO.transform.localPosition = new Vector3(780, 550, -50);
                Info3ContainerGO.transform.localPosition = new Vector3(975, 550, -50);
            }
            else
            {
                Info2ContainerGO.transform.localPosition = new Vector3(780, 560, -50);
                Info3ContainerGO.transform.localPosition = new Vector3(975, 540, -50);
            }
		}
		else
		{
			// With two columns both move right, to x 590 and 860 at y 555, and the third container
			// is hidden.
			Info1ContainerGO.transform.localPosition = new Vector3(590, 555, -50);
			Info2ContainerGO.transform.localPosition = new Vector3(860, 555, -50);
			Info3ContainerGO.SetActive(false);
		}


        // The star and currency bonus texts are set without a HasKey check, so each of these keys
        // is read for every event.
        StarBonus1.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_star_bonus1", "Events");
        StarBonus1.GetComponent<tk2dTextMesh>().Commit();
        StarBonus2.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_star_bonus2", "Events");
        StarBonus2.GetComponent<tk2dTextMesh>().Commit();
        StarBonus3.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_star_bonus3", "Events");
        StarBonus3.GetComponent<tk2dTextMesh>().Commit();
        StarBonus4.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_star_bonus4", "Events");
        StarBonus4.GetComponent<tk2dTextMesh>().Commit();
        CurrencyBonus4.GetComponent<tk2dTextMesh>().text = HB.Loc(locPrefix + "_currency_bonus4", "Events");
        CurrencyBonus4.GetComponent<tk2dTextMesh>().Commit();
	}

	#region Event Handling

	void OnOkayClicked()
	{
		Close();
	}

    void OnCloseClicked()
	{
		Close();
	}

	#endregion Event Handling

	#region Popup Opening

	/// <summary>
	/// Makes a new popup instance for eventId and opens it; the caller gets the component back
	/// before its Start has run.
	/// </summary>
	public static EventPackInfoPopupv2 Open(string eventId)
	{
		GameObject viewObject = ServiceLocator.ResourceCache.Create("EventPackInfoPopupv2");
		EventPackInfoPopupv2 popup = viewObject.GetComponent<EventPackInfoPopupv2>();
		popup.EventName = eventId;
		ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}
	#endregion Popup Opening


    public override void HandleEscapeIntent()
    {
        Close();
    }

	#region Popup Overrides

	public override void Show()
	{
	}

	/// <summary>
	/// Ejects the promo bundle only when the field holds one, then destroys the whole popup object.
	/// </summary>
	public override void CleanUp()
	{
        if (EventPromoBundle != null)
            EventPromoBundle.Eject();

		UnityEngine.Object.DestroyObject(gameObject);
	}

	public override string PopupName { get { return "EventPackInfoPopupv2"; } }


    public override bool ShowHUD
    {
        get
        {
            // The HUD is shown with this popup exactly when the active scene has its HUD enabled.
            return ServiceLocator.SceneManager.getActiveScene().HUDEnabled;
        }
    }
	#endregion Popup Overrides
}
