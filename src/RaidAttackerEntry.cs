/*
 * Fills one raid attacker row with the member's screen name and champion level. When the member
 * has a known commander template, the row also starts building that champion's chiclet image and
 * sets the background to the champion's affinity; OnChicletLoaded attaches the image once it is
 * ready, and CleanUp later destroys it.
 */
using UnityEngine;

public class RaidAttackerEntry : MonoBehaviour
{
    public GuildMember Member;
    protected GameObject Chiclet;
    public GameObject ChicletAnchor;
    public tk2dSprite ChicletBackground;
    public tk2dTextMesh AttackerName;
    public tk2dTextMesh AttackerLevel;
    public tk2dTextMesh AttackerDamage;

    /// <summary>
    /// Returns true on every path; a missing or unknown commander id only leaves the chiclet and
    /// background unset.
    /// </summary>
    public virtual bool Setup(GuildMember member)
    {
        AttackerName.text = member.UserData.ScreenName;
        AttackerName.Commit();
        AttackerLevel.text = HB.LocWithParams("buddies_list_level", "General", Hash.Create("num", member.UserData.ChampionLevel.ToString()));
        AttackerLevel.Commit();
        string commanderEntityId = member.UserData.CommanderEntityId;

        if (!string.IsNullOrEmpty(commanderEntityId))
        {
            GameObject champ = ServiceLocator.EntityTemplates.getEntityTemplateByName(commanderEntityId);
            if (champ != null)
            {
                champ.GetAnimation().createChiclet(OnChicletLoaded);
                ChicletBackground.SetSprite(champ.GetComponent<StatisticsComponent>().Affinity);
            }
        }

        return true;
    }

    protected void OnChicletLoaded(GameObject chiclet, AnimationComponent ac)
    {
        // Kept so that CleanUp can destroy this instance later.
        Chiclet = chiclet;
        Chiclet.layer = gameObject.layer;
        Chiclet.transform.parent = ChicletAnchor.transform;
        // Shrinks the chiclet to 45% pixel-perfect size and places it one unit in front of its
        // anchor.
        Chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleX = Chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleY = 0.45f;
        Chiclet.GetComponent<tk2dSprite>().MakePixelPerfect();

        Chiclet.transform.localPosition = new Vector3(0, 0, -1);
    }

    public void CleanUp()
    {
        // only clean up chiclet image, not prefab
        if (Chiclet != null)
        {
            GameObject.Destroy(Chiclet);
        }
    }
}
