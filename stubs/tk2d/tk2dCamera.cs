// Stand-in for 2D Toolkit's tk2dCamera and tk2dCameraAnchor: headless, the screen is Screen.width x Screen.height.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
	public static tk2dCamera inst;

	public Camera mainCamera { get { return GetComponent<Camera>(); } }

	public Rect ScreenExtents { get { return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height); } }

	void Awake() { if (!inst) inst = this; }

	void OnDestroy() { if (inst == this) inst = null; }
}

public class tk2dCameraAnchor : MonoBehaviour
{
	public enum Anchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public Anchor anchor = Anchor.UpperLeft;
	public Vector2 offset;
	public tk2dCamera tk2dCamera;
}
