/*
 * A sample toast that shows one randomly chosen line from TEST_BLURBS, anchored to the top centre
 * of the screen. Create builds it from the cached TestToaster prefab and runs Setup, but does not
 * queue it, so the caller still calls EnqueueSelf.
 */
using System;
using UnityEngine;

public class TestToaster : ToasterBehavior
{
    static public string[] TEST_BLURBS = new string[]
    {
        "To dear old Penn",
        "May you be in heaven an hour before the devil knows you're dead.",
        "May your pockets be heavy and your heart be light",
        "To life!",
        "To life, and a long one! To death, and a quick one! To love, and a pretty one! And to beer, and another one!",
        "Here's to ol' Frisco, out on the coast; when you ask there for bread, they give you a roast!",
        "Here's to good old Boston, the home of the bean and the cod. Where Lowells talk only to Cabots, and Cabots talk only to God."
    };

    public GameObject ToastText;

    public override string ToasterName
    {
        get
        {
            return "TEST_TOASTER";
        }
    }

    public void Setup()
    {
        // Random.Range with int bounds excludes the maximum, so the index runs from 0 to Length -
        // 1.
        ToastText.GetComponent<tk2dTextMesh>().text = TEST_BLURBS[UnityEngine.Random.Range(0, TEST_BLURBS.Length)];
        ToastText.GetComponent<tk2dTextMesh>().Commit(false);
        // Position picks the anchor and slide direction that the base class tweens use.
        Position = tk2dCameraAnchor.Anchor.UpperCenter;
    }

    public static TestToaster Create()
    {
        GameObject toasterObject = ServiceLocator.ResourceCache.Create("TestToaster");
        TestToaster toaster = toasterObject.GetComponent<TestToaster>();
        toaster.Setup();
        return toaster;
    }
}
