using UnityEngine;

public class ArenaButtonEnergyFill : MonoBehaviour 
{
	public tk2dClippedSprite EnergyFill;
	
	public void Start()
	{
		// Pulses the fill between full and 0.6 alpha with a linear ease.
		AlphaFlasher flasher = EnergyFill.gameObject.AddComponent<AlphaFlasher>();
		flasher.pingPong = true;
		flasher.TargetColor = new Color(1.0f, 1.0f, 1.0f, 0.6f);
		flasher.OriginalColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		flasher.NumTimes = -1;
		flasher.Duration = 1.2f;
		flasher.EaseType = iTween.EaseType.linear;                 
	}

	/// <summary>
	/// The fill height is energy / 3, e.g. 2 energy gives a clip height of about 0.667 and 0 gives
	/// none. The object is hidden while the arena is locked.
	/// </summary>
	public void UpdateEnergyFill()
	{
		// only update if we can use the arena
		if (GameState.Player.CanUseArena)
		{
			// enable
			gameObject.SetActive(true);

			// calculate the energy factor
			double playerPvpEnergy = GameState.Player.GetResourceValue("e_resource_pvp_energy");
			
			// if we have max energy we want to show a completely filled in circle
			if (playerPvpEnergy >= 3)
			{
				// Energy of 3 or more is capped at full height so the clip rect never exceeds 1.
				EnergyFill.ClipRect = new Rect(0, 0, 1, 1);
			}
			else
			{
				// to determine the scale we will tween to, we divide the current pvp 
				// energy by the max pvp energy, being 3 energy
				float newScale = ((float)playerPvpEnergy / 3);
				// now we take this value and scale to the height of the clip rect
				EnergyFill.ClipRect = new Rect(0, 0, 1, newScale);
			}
		}
		else
		{
			// disable
			gameObject.SetActive(false);
		}
	}
}
