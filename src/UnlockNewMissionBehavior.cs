/*
 * Animates a red flag appearing. start activates and positions the flag, then tweens its clip
 * rectangle's y from 1 to 0 while moving it. It also plays a sound and adds a dust effect that
 * shows partway through, and the flag gets a box collider when the tween completes.
 */
using System.Collections;

using UnityEngine;

public class UnlockNewMissionBehavior : MonoBehaviour
{

    public GameObject RedFlag;

    private GameObject dust;

    /// <summary>
    /// Lowercase start is not Unity's Start message, so it runs only when called.
    /// </summary>
    public void start()
    {
        RedFlag.SetActive(true);
        RedFlag.transform.localPosition = new Vector3(0f,-125f,-50f);
        RedFlag.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0f,1f,1f,1f);

        MoveFlagUp();

        dust = ServiceLocator.ResourceCache.Create("Fx/WorldMapUIAnimations/FlagImpactDust");
        ServiceLocator.SoundManager.PlayClip("UI_flag_appear_01");

        gameObject.AddChild(dust);
        dust.transform.localPosition = new Vector3(0f,-40f,-10f);
        dust.SetActive(false);
    }

    public void MoveFlagUp()
    {
        float time = 0.1f;
        iTween.ValueTo(RedFlag, new Hashtable()
        {
            {"onupdate","updateClippedSprite"},
            {"onupdatetarget", gameObject},
            {"oncomplete","addBoxCollider"},
            {"oncompletetarget", gameObject},
            {"time", time},
            {"from", 1f},
            {"to", 0f}
        });

        iTween.MoveBy(RedFlag, iTween.Hash("amount", new Vector3(0,0,-50), "time", time, "easeType", "linear", "onupdate", "updateClippedSprite"));
    }

    public void updateClippedSprite(float dy)
    {
        RedFlag.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0f,dy,1f,1f);

        // Dust shows once the tweened value drops below 0.25, and only the first time.
        if(dy < .25f && !dust.activeSelf)
        {
            dust.SetActive(true);
        }
    }

    public void addBoxCollider()
    {
        RedFlag.GetComponent<tk2dClippedSprite>().CreateBoxCollider = true;
    }
}
