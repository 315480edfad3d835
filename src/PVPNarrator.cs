/*
 * Starts two of the ghost sprites fading: on start, the beard and flesh sprites each get an
 * AlphaFlasher that moves a white tint's alpha between 0.7 and 0.3, with ping-pong, sine easing, a
 * 2.25 duration and NumTimes of -1.
 */
using UnityEngine;

public class PVPNarrator : MonoBehaviour {

	public tk2dSprite GhostBeard;
	public tk2dSprite GhostFlesh;
	public tk2dSprite GhostEyes;
	public tk2dSprite GhostSkeleton;

	// Use this for initialization
	void Start () {

		AlphaFlasher ghostBeardFlasher = GhostBeard.gameObject.AddComponent<AlphaFlasher>();
		ghostBeardFlasher.pingPong = true;
		ghostBeardFlasher.TargetColor = new Color(1f, 1f, 1f, 0.3f);
		ghostBeardFlasher.OriginalColor = new Color(1f, 1f, 1f, 0.7f);
		ghostBeardFlasher.NumTimes = -1;
		ghostBeardFlasher.Duration = 2.25;
		ghostBeardFlasher.EaseType = iTween.EaseType.easeOutSine;

		// Copies the beard flasher's values so both layers pulse alike.
		AlphaFlasher ghostFleshFlasher = GhostFlesh.gameObject.AddComponent<AlphaFlasher>();
		ghostFleshFlasher.pingPong = true;
		ghostFleshFlasher.TargetColor = new Color(1f, 1f, 1f, 0.3f);
		ghostFleshFlasher.OriginalColor = new Color(1f, 1f, 1f, 0.7f);
		ghostFleshFlasher.NumTimes = -1;
		ghostFleshFlasher.Duration = 2.25;
		ghostFleshFlasher.EaseType = iTween.EaseType.easeOutSine;

	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
