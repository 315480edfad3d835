/*
 * Drives an energy counter in the HUD. SetCurrentValue writes the number and a countdown to the
 * next refill tick, and hides the countdown once the player is full. PlayEnergyRefillAnimation
 * shows a localized fly-up label and tweens the yellow bar's clip width to full while particle
 * effects play. The EnergyFreeArea setter dims the bar and icon and swaps the countdown for the
 * free-energy object. iTween calls its callbacks by string name on this GameObject, so
 * UpdateYellowBar, TweenEnergyBarToFullComplete, fadeVipOut and TweenVipAlpha must keep their
 * names.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnergyHUDElementBehavior : CurrencyHUDElementBehavior
{
	public GameObject MoreEnergyInTextMesh;

	public GameObject BonusMoreInText;

	public GameObject YellowBar;

	public GameObject SubText;

	public string ResourceType;

	public ParticleSystem RefillBubblePFX;

	public ParticleSystem RefillShinePFX;

	public GameObject EnergyFree;

	/// <summary>
	/// Static cache shared by every instance; it is fetched on the first PlaySubText and fetched
	/// again while it is still empty.
	/// </summary>
	private static string m_energyRefilledLabel;

	public EnergyHUDElementBehavior()
	{
	}

	public void Awake()
	{
	}

	public void Start()
	{
		if (this.RefillBubblePFX != null)
		{
			this.RefillBubblePFX.Stop();
			this.RefillBubblePFX.Clear();
			this.RefillBubblePFX.gameObject.SetActive(false);
		}
		if (this.RefillShinePFX != null)
		{
			this.RefillShinePFX.Stop();
			this.RefillShinePFX.Clear();
			this.RefillShinePFX.gameObject.SetActive(false);
		}
		// This is the same VIP test the EnergyFreeArea setter applies, and here it can only switch
		// the free state on.
		if (ServiceLocator.VipManager.IsVipActive() && ServiceLocator.VipManager.GetCurrentLevel() == ServiceLocator.VipManager.MaxLevel)
		{
			this.EnergyFreeArea = true;
		}
	}

	private void PlaySubText()
	{
		this.SubText.SetActive(true);
		this.SubText.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
		if (string.IsNullOrEmpty(EnergyHUDElementBehavior.m_energyRefilledLabel))
		{
			EnergyHUDElementBehavior.m_energyRefilledLabel = Language.Get("e_flyup_energyrefilled_label", "General");
		}
		this.SubText.GetComponent<tk2dTextMesh>().text = EnergyHUDElementBehavior.m_energyRefilledLabel;
		this.SubText.GetComponent<tk2dTextMesh>().Commit(false);
		Hashtable hashtable = new Hashtable();
		hashtable.Add("amount", new Vector3(1.3f, 1.3f, 1f));
		hashtable.Add("time", 1f);
		hashtable.Add("delay", 0.5f);
		iTween.PunchScale(this.SubText, hashtable);
		// The fade begins at 1 s. At 2 s the text's alpha is put back to 1, so a later refill does
		// not start with invisible text.
		this.SetTimeout(1f, () =>
		{
			AlphaFlasher.FadeOut(this.SubText, 0.5f, false, false);
		});
		this.SetTimeout(2f, () =>
		{
			Color color = this.SubText.GetComponent<tk2dTextMesh>().color;
			this.SubText.GetComponent<tk2dTextMesh>().color = new Color(color.r, color.g, color.b, 1f);
		});
	}

	public void StopSubText()
	{
		this.SubText.SetActive(false);
	}

	public override void SetCurrentValue(int newVal)
	{
		this.SetCurrentValue(newVal, false);
	}

	public override void SetCurrentValue(int newVal, bool tween)
	{
		// Value and fill are set at once, and the tween argument is not used.
		this.CurrentlyDisplayedValue = newVal;
		this.CurrentlyDisplayedFill = newVal;
		int maxValue = GameState.Player.GetMaxValue(this.ResourceType);
		if (this.TextMesh != null)
		{
			tk2dTextMesh valueText = this.TextMesh.GetComponent<tk2dTextMesh>();
			valueText.text = newVal.ToString();
			valueText.Commit(false);
		}
		int timeUntilNextTick = GameState.Player.GetTimeUntilNextTick(this.ResourceType);
		if (timeUntilNextTick > 0)
		{
			// With 1000 ms per second and 60 s per minute, 125000 ms becomes 125 s, then 2 minutes
			// and 5 seconds, which shows as "2:05".
			timeUntilNextTick /= Util.MILLISECONDS_PER_SECOND;
			int minutes = (int)Math.Floor((float)timeUntilNextTick / Util.SECONDS_PER_MINUTE);
			int seconds = timeUntilNextTick % Util.SECONDS_PER_MINUTE;
			string secondsText = seconds.ToString();
			if (seconds < 10)
			{
				secondsText = "0" + secondsText;
			}
			string timeText = minutes.ToString() + ":" + secondsText;
			bool vipTimerApplies = true;
			// Arena energy skips the VIP countdown when the VIP field arenaEnergyTimer is zero.
			if (this.ResourceType == "e_resource_pvp_energy" && ServiceLocator.VipManager.GetValueForField("arenaEnergyTimer") == 0.0)
			{
				vipTimerApplies = false;
			}
			// Under VIP the time moves into BonusMoreInText, and the main localized line gets an
			// empty time parameter.
			if (vipTimerApplies && ServiceLocator.VipManager.IsVipActive())
			{
				this.BonusMoreInText.GetComponent<tk2dTextMesh>().text = timeText;
				this.BonusMoreInText.GetComponent<tk2dTextMesh>().Commit(false);
				this.BonusMoreInText.SetActive(true);
				timeText = string.Empty;
			}
			else
			{
				this.BonusMoreInText.SetActive(false);
			}
			this.MoreEnergyInTextMesh.GetComponent<tk2dTextMesh>().text = HB.LocWithParams("TownScene_MoreEnergy", "General", Hash.Create(new object[]
			{
				"time",
				timeText
			}));
			this.MoreEnergyInTextMesh.GetComponent<tk2dTextMesh>().Commit(false);
			if (!this.MoreEnergyInTextMesh.activeSelf)
			{
				// The countdown is only revealed when there is no free-energy object or it is
				// hidden, so it never shows over the free state.
				if (this.EnergyFree == null || !this.EnergyFree.activeSelf)
				{
					this.MoreEnergyInTextMesh.SetActive(true);
				}
			}
		}
		else if (newVal == maxValue)
		{
			// When no tick is pending, the countdown hides only at the maximum. Below the maximum
			// its visibility is left as it was.
			this.MoreEnergyInTextMesh.SetActive(false);
		}
	}

	private void TweenEnergyBarToFull()
	{
		if (base.gameObject.activeSelf)
		{
			this.IsFillTweening = true;
			// The tween starts from the current fill fraction. For example, 30 of 60 starts the
			// bar at 0.5 and ends it at 1.
			float from = (float)this.CurrentlyDisplayedFill / this.MaxValue;
			float to = 1f;
			Hashtable hashtable = new Hashtable();
			// The target keys make iTween call these methods on this GameObject.
			hashtable.Add("oncomplete", "TweenEnergyBarToFullComplete");
			hashtable.Add("onupdate", "UpdateYellowBar");
			hashtable.Add("onstarttarget", base.gameObject);
			hashtable.Add("oncompletetarget", base.gameObject);
			hashtable.Add("onupdatetarget", base.gameObject);
			hashtable.Add("from", from);
			hashtable.Add("to", to);
			hashtable.Add("time", 1f);
			hashtable.Add("easetype", iTween.EaseType.easeOutSine);
			iTween.ValueTo(base.gameObject, hashtable);
			if (this.RefillBubblePFX != null)
			{
				this.RefillBubblePFX.gameObject.SetActive(true);
				this.RefillBubblePFX.Play();
			}
			// The shine starts 0.75 s in, which overlaps the last part of the 1 s bar tween.
			this.SetTimeout(0.75f, () =>
			{
				if (this.RefillShinePFX != null)
				{
					this.RefillShinePFX.gameObject.SetActive(true);
					this.RefillShinePFX.Play();
				}
			});
		}
	}

	private void UpdateYellowBar(float newVal)
	{
		// The clip width equals the tweened fraction, so a value of 0.5 shows the left half of the
		// bar.
		this.YellowBar.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0f, 0f, newVal, 1f);
	}

	private void TweenEnergyBarToFullComplete()
	{
		this.IsFillTweening = false;
		if (this.RefillBubblePFX != null)
		{
			this.RefillBubblePFX.Stop();
			this.RefillBubblePFX.Clear();
			this.RefillBubblePFX.gameObject.SetActive(false);
		}
		if (this.RefillShinePFX != null)
		{
			// The shine keeps playing for 2 s after the bar reaches full before it is stopped and
			// hidden.
			this.SetTimeout(2f, () =>
			{
				this.RefillShinePFX.Stop();
				this.RefillShinePFX.Clear();
				this.RefillShinePFX.gameObject.SetActive(false);
			});
		}
	}

	public void PlayEnergyRefillAnimation()
	{
		// The refill needs the whole hierarchy to be active, and TweenEnergyBarToFull checks its
		// own GameObject again.
		if (base.gameObject.activeInHierarchy)
		{
			this.PlaySubText();
			this.TweenEnergyBarToFull();
		}
	}

	public bool EnergyFreeArea
	{
		set
		{
			// A VIP at the maximum level forces true whatever is passed in, so for such a player
			// the free state cannot be cleared.
			if (ServiceLocator.VipManager.IsVipActive() && ServiceLocator.VipManager.GetCurrentLevel() == ServiceLocator.VipManager.MaxLevel)
			{
				value = true;
			}
			// 0.36 darkens the bar and icon while energy is free; 1 leaves them undimmed.
			float brightness = ((!value) ? 1f : 0.36f);
			this.YellowBar.GetComponent<tk2dBaseSprite>().color = new Color(brightness, brightness, brightness, 255f);
			this.Icon.GetComponent<tk2dSprite>().SetSprite("Icon_Energy");
			this.Icon.GetComponent<tk2dSprite>().color = new Color(brightness, brightness, brightness, 255f);
			this.EnergyFree.SetActive(value);
			this.MoreEnergyInTextMesh.SetActive(!value);
		}
	}

	protected void pulseVipIcon()
	{
		this.fadeVipIn();
	}

	protected void fadeVipIn()
	{
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = 0f;
		hashtable["to"] = 1f;
		hashtable["time"] = 1f;
		hashtable["OnUpdate"] = "TweenVipAlpha";
		// Fading in chains into fadeVipOut on completion, and fadeVipOut chains to nothing, so
		// each call gives a single pulse.
		hashtable["OnComplete"] = "fadeVipOut";
		hashtable["easetype"] = iTween.EaseType.linear;
		iTween.ValueTo(base.gameObject, hashtable);
	}

	protected void fadeVipOut()
	{
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = 1f;
		hashtable["to"] = 0f;
		hashtable["time"] = 1f;
		hashtable["OnUpdate"] = "TweenVipAlpha";
		hashtable["easetype"] = iTween.EaseType.linear;
		iTween.ValueTo(base.gameObject, hashtable);
	}

	protected void TweenVipAlpha(float newValue)
	{
		// Only the alpha changes, so the icon's tint is kept.
		Color color = this.VipIcon.color;
		this.VipIcon.color = new Color(color.r, color.g, color.b, newValue);
	}
}
