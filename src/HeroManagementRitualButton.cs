/*
 * Swaps the ritual button's glow while it is held: pressing shows the static ring and hides the
 * pulsing one, and releasing reverses that. Either glow may be left unset, in which case it is
 * skipped.
 */
using UnityEngine;

public class HeroManagementRitualButton : MonoBehaviour
{
	public tk2dSprite StaticRingGlow;
	public HeroManagementRingGlow PulsingRingGlow;
	
	public void Start()
	{
		tk2dButton ritualButton = gameObject.GetComponent<tk2dButton>();
		ritualButton.ButtonDownEvent += new tk2dButton.ButtonHandlerDelegate(OnButtonDown);
		ritualButton.ButtonUpEvent += new tk2dButton.ButtonHandlerDelegate(OnButtonUp);
	}

	public void OnDestroy()
	{
		tk2dButton ritualButton = gameObject.GetComponent<tk2dButton>();
		// Removing with fresh delegates matches the ones added in Start, since C# delegates
		// compare by target and method.
		ritualButton.ButtonDownEvent -= new tk2dButton.ButtonHandlerDelegate(OnButtonDown);
		ritualButton.ButtonUpEvent -= new tk2dButton.ButtonHandlerDelegate(OnButtonUp);
	}

	public void Update()
	{

	}
	
	public void OnButtonDown(tk2dButton button)
	{
		if (StaticRingGlow != null)
		{
			StaticRingGlow.gameObject.SetActive(true); 
		}
		if (PulsingRingGlow != null)
		{
			PulsingRingGlow.gameObject.SetActive(false);
		}
	}
	
	public void OnButtonUp(tk2dButton button)
	{
		if (StaticRingGlow != null)
		{
			StaticRingGlow.gameObject.SetActive(false); 
		}
		if (PulsingRingGlow != null)
		{
			PulsingRingGlow.gameObject.SetActive(true);
		}
	}
}
