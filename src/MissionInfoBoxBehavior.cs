using UnityEngine;

/// <summary>
/// The box beside a selected mission flag: the mission's name and description and how many of its
/// maps the player has completed. Closing it on the guild assault map returns to all flags.
/// </summary>
public class MissionInfoBoxBehavior : MonoBehaviour
{
    public bool isOnAssaultPop;
    public GuildAssaultMapPopupFlagBehavior ParentPop { get; set; }
    public GameObject CloseButton;
    public GameObject MissionGameObj { get; set; }
    public tk2dTextMesh TitleText;
    public tk2dTextMesh DescriptionText;
    public tk2dTextMesh ProgressText;

    /// <summary>
    /// Fills the box; the close button's name is the mission's (the flag the box belongs to).
    /// </summary>
    public void SetupWithMission(MissionComponent mission)
    {
        string missionName = mission.GetEntityTemplateId();
        TitleText.text = HB.Loc(missionName, "Maps");
        TitleText.Commit();
        DescriptionText.text = HB.Loc(missionName + "_description", "Maps");
        DescriptionText.Commit();

        int total = 0;
        int complete = 0;
        foreach (GameObject entity in ServiceLocator.EntityTemplates.Templates.Values)
        {
            MapComponent map = entity != null ? entity.GetComponent<MapComponent>() : null;
            if (map != null && map.MissionName == missionName)
            {
                total++;
                if (map.Complete)
                {
                    complete++;
                }
            }
        }
        ProgressText.text = HB.LocWithParams("mission_maps_complete", Hash.Create("complete", complete, "total", total));
        ProgressText.Commit();

        tk2dButton close = CloseButton.GetComponent<tk2dButton>();
        close.targetObject = gameObject;
        close.messageName = "OnCloseClicked";
        gameObject.SetActive(true);
    }

    public void OnCloseClicked()
    {
        // ClearMap sets the box up again for its flag, so it is hidden after.
        if (isOnAssaultPop && ParentPop != null)
        {
            ParentPop.ClearMap(CloseButton.name);
        }
        gameObject.SetActive(false);
    }
}
