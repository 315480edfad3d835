/*
 * Fades a sprite from invisible up to its original color at random intervals: Start hides it and
 * schedules a first flash within half of MinTime, and Update flashes and reschedules whenever that
 * time passes.
 */
using System;
using UnityEngine;

public class LightRay : MonoBehaviour
{
    public float MinTime = 15.0f;
    public float MaxTime = 30.0f;
    public float AlphaTime = 1.0f;

    public float NextPlayTime;

    protected tk2dSprite Sprite;
    protected Color OriginalColor;

	// Use this for initialization
	void Start ()
    {
        Sprite = GetComponent<tk2dSprite>();
        OriginalColor = Sprite.color;
        Sprite.color = new Color(OriginalColor.r, OriginalColor.g, OriginalColor.b, 0);

        NextPlayTime = Time.time + UnityEngine.Random.RandomRange(0, MinTime / 2);
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (NextPlayTime == 0 || NextPlayTime < Time.time)
        {
            // Later gaps are random between MinTime and MaxTime seconds.
            NextPlayTime = Time.time + UnityEngine.Random.RandomRange(MinTime, MaxTime);
            Agitate();
        }
	}

    protected void Agitate()
    {
        // Each flash adds a new AlphaFlasher running from the current color to the original over
        // AlphaTime.
        AlphaFlasher flasher = gameObject.AddComponent<AlphaFlasher>();
        flasher.Target = gameObject;
        flasher.TargetColor = this.OriginalColor;
        flasher.OriginalColor = Sprite.color;
        flasher.Duration = AlphaTime;
    }
}
