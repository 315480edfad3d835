/*
 * Adds an AlphaFlasher at Start that ping-pongs the ring glow's alpha between 0.15 and 0.5 on an
 * easeOutSine curve, each cycle taking a random duration between 1.0 and 2.5 seconds.
 */
using UnityEngine;

public class HeroManagementRingGlow : MonoBehaviour
{
	private const float m_tweenDuration = 1.5f;
	
	public tk2dSprite RingGlow;
	
	private iTween.EaseType m_easeTypeForward = iTween.EaseType.easeOutSine;
	private iTween.EaseType m_easeTypeReverse = iTween.EaseType.easeOutSine;

	public void Start()
	{
		AlphaFlasher flasher = RingGlow.gameObject.AddComponent<AlphaFlasher>();
		flasher.pingPong = true;
		flasher.OriginalColor = new Color(1.0f, 1.0f, 1.0f, 0.15f);
		flasher.TargetColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		flasher.NumTimes = -1;
		flasher.EaseType = m_easeTypeForward;
		flasher.IsDurationRandom = true;
		flasher.DurationRangeMin = 1.0f;
		flasher.DurationRangeMax = 2.5f;
	}
}
