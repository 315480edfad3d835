/*
 * Adds an AlphaFlasher at Start that ping-pongs the button glow's alpha linearly between fully
 * opaque and fully transparent over 1.5 seconds.
 */
using UnityEngine;

public class DailyBonusTownButton : MonoBehaviour
{
	public tk2dSprite ButtonGlow;
	
	public void Start()
	{
		AlphaFlasher flasher = ButtonGlow.gameObject.AddComponent<AlphaFlasher>();
		flasher.pingPong = true;
		flasher.TargetColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		flasher.OriginalColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		flasher.NumTimes = -1;
		flasher.Duration = 1.5;
		flasher.EaseType = iTween.EaseType.linear;
	}
}
