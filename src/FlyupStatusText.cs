/*
 * Spawns a fly-up text object from the resource cache, moves it up each frame, and destroys it
 * once its time is over. Create sets the text, position and delay. Show adds a sprite icon or
 * hides it. The MultiShow overloads stagger several fly-ups by giving the i-th one a delay of i
 * seconds.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A short text (with an optional icon) that floats up from a point and fades away, e.g. "+500"
/// after a purchase. Several are shown one after another, a second apart.
/// </summary>
public class FlyupStatusText : MonoBehaviour
{
    public tk2dTextMesh Text;
    public tk2dSprite Icon;

    /// <summary>
    /// Seconds before the text appears and starts rising. Duration and Rise are the seconds and the
    /// distance of the climb.
    /// </summary>
    public float Delay;
    public float Duration = 1.5f;
    public float Rise = 120f;

    private float m_Elapsed;

    void Start()
    {
        // The text is hidden at start only while a delay is pending; the icon isn't touched here.
        Text.gameObject.SetActive(Delay <= 0);
    }

    void Update()
    {
        m_Elapsed += Time.deltaTime;
        if (m_Elapsed < Delay)
        {
            return;
        }
        Text.gameObject.SetActive(true);
        // Rise is spread over Duration. At the defaults each second adds 120 / 1.5 = 80 units, so
        // the full climb is 120.
        transform.localPosition += new Vector3(0, Rise * Time.deltaTime / Duration, 0);
        // Elapsed counts from spawn, so the object lives Delay + Duration seconds. The third item
        // of a MultiShow, with delay 2, is removed at 3.5 seconds.
        if (m_Elapsed >= Delay + Duration)
        {
            Destroy(gameObject);
        }
    }

    public static FlyupStatusText Show(string text, string iconName, Vector3 position)
    {
        return Show(text, iconName, position, 0.0f);
    }

    public static FlyupStatusText Show(string text, string iconName, Vector3 position, float delay)
    {
        FlyupStatusText flyup = Create(text, position, delay);
        if (!string.IsNullOrEmpty(iconName))
        {
            flyup.Icon.SetSprite(iconName);
        }
        else
        {
            flyup.Icon.gameObject.SetActive(false);
        }
        return flyup;
    }

    /// <summary>
    /// One fly-up per text, each carrying the icon object at the same index (moved under it).
    /// </summary>
    public static void MultiShow(List<string> texts, List<GameObject> icons, Vector3 position)
    {
        for (int i = 0; i < texts.Count; i++)
        {
            FlyupStatusText flyup = Create(texts[i], position, i);
            flyup.Icon.gameObject.SetActive(false);
            if (icons != null && i < icons.Count && icons[i] != null)
            {
                // Once reparented under the fly-up, the icon moves with it and is destroyed along
                // with it.
                icons[i].transform.parent = flyup.transform;
                icons[i].transform.localPosition = flyup.Icon.transform.localPosition;
                icons[i].SetActive(true);
            }
        }
    }

    public static void MultiShow(List<string> texts, List<string> iconNames, Vector3 position)
    {
        for (int i = 0; i < texts.Count; i++)
        {
            Show(texts[i], iconNames != null && i < iconNames.Count ? iconNames[i] : null, position, i);
        }
    }

    private static FlyupStatusText Create(string text, Vector3 position, float delay)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("FlyupStatusText");
        FlyupStatusText flyup = go.GetComponent<FlyupStatusText>();
        go.transform.position = position;
        flyup.Delay = delay;
        flyup.Text.text = text;
        flyup.Text.Commit();
        return flyup;
    }
}
