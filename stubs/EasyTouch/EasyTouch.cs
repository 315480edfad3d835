// Stand-in for the EasyTouch plug-in: headless there are no touches, only the enabled switch.
using UnityEngine;

public class EasyTouch : MonoBehaviour
{
	static bool enable = true;

	public static void SetEnabled(bool enable) { EasyTouch.enable = enable; }
}

public class Gesture { }
