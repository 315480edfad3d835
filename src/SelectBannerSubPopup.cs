/*
 * Builds the guild banner picker. SetupDisplay destroys the previous banners and creates one from
 * the bundle for each herald in Heralds, laid out in a grid. Each banner's button sends itself to
 * OnBannerSelected, which hands the herald name to the GuildCreationPopup on the parent object and
 * hides the picker.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The banner picker inside the guild creation form: one button per banner of the banner bundle;
/// picking one sets the form's herald and closes the picker.
/// </summary>
public class SelectBannerSubPopup : MonoBehaviour
{
    /// <summary>
    /// Each name builds the prefab name "GuildBanner_" + herald and becomes the banner's object
    /// name, which is the value handed to the form.
    /// </summary>
    public static readonly string[] Heralds = new string[] {
        "Bull1", "Bull2", "Cat1", "Cat2", "Dragon1", "Dragon2", "Elk1", "Elk2", "Hydra1", "Hydra2",
        "Octopus1", "Octopus2", "Owl1", "Owl2", "Rooster1", "Rooster2", "Skull1", "Skull2",
        "Spartan1", "Spartan2", "Sun1", "Sun2", "Tree1", "Tree2", "Unicorn1", "Unicorn2", "Wolf1", "Wolf2" };

    public CompositeBundle BannersBundle;
    public GameObject BannerContainer;
    public List<GameObject> Banners = new List<GameObject>();

    public void SetupDisplay()
    {
        // Earlier banners are destroyed first, so calling SetupDisplay again does not stack
        // duplicates.
        foreach (GameObject banner in Banners)
        {
            Destroy(banner);
        }
        Banners.Clear();
        for (int i = 0; i < Heralds.Length; i++)
        {
            GameObject banner = BannersBundle.CreateObject("GuildBanner_" + Heralds[i]);
            banner.name = Heralds[i];
            banner.transform.parent = BannerContainer.transform;
            // Seven banners per row. For i = 9, the column is 2 and the row is 1, so x = -300 +
            // 200 = -100 and y = 150 - 100 = 50. The 28 heralds fill four rows.
            banner.transform.localPosition = new Vector3(-300f + (i % 7) * 100f, 150f - (i / 7) * 100f, -1f);
            banner.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
            // The banner takes the container's layer so the same camera renders and hits it.
            banner.layer = BannerContainer.layer;
            tk2dButton button = banner.GetComponent<tk2dButton>();
            button.targetObject = gameObject;
            button.messageName = "OnBannerSelected";
            button.PastSelfAsArg = true;
            Banners.Add(banner);
        }
    }

    public void OnBannerSelected(tk2dButton banner)
    {
        // The picker must be a direct child of the object holding GuildCreationPopup. The form is
        // looked up on the parent transform.
        GuildCreationPopup form = transform.parent.GetComponent<GuildCreationPopup>();
        form.CurrentHeraldChoice = banner.name;
        form.SetupBannerIcon();
        gameObject.SetActive(false);
    }
}
