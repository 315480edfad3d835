/*
 * Stage that shows a hero card as an animated rig under RigAnchor and plays particle effects
 * around it. SetTarget first clears any previous card, then builds the new rig and shows the
 * anchor. Clear destroys the rig, hides the anchor and stops every effect. Awake stops and hides
 * all effects, so the stage starts empty.
 */
using UnityEngine;

public class HeroManagementTarget : MonoBehaviour
{
	public ParticleSystem FireBaseSmall;
	public ParticleSystem FireBaseLarge;
	public ParticleSystem Underlight;
	public ParticleSystem UnderlightParticles;
	public ParticleSystem Beams;
	public ParticleSystem FireBaseLarger;
	public ParticleSystem LightExplosion;
	public ParticleSystem UnderlightLarger;
	
	public bool IsPreview = false;
	public Transform RigAnchor = null;
	public PopupBehavior ParentPopup = null;

	private GameObject m_targetCard = null;
	public GameObject TargetCard
	{
		get
		{
			return m_targetCard;
		}
		private set
		{
			m_targetCard = value;
		}
	}
	
	public void Awake()
	{
		StopAllEffects();
	}
	
	public void PlayFireBaseSmall()
	{
		// Switching the object off and on resets the system so Play starts over even if it was
		// mid-run; the other Play methods follow the same pattern.
		FireBaseSmall.gameObject.SetActive(false);
		FireBaseSmall.gameObject.SetActive(true);
		FireBaseSmall.Play();
	}
	
	public void PlayFireBaseLarge()
	{
		FireBaseLarge.gameObject.SetActive(false);
		FireBaseLarge.gameObject.SetActive(true);
		FireBaseLarge.Play();
	}
	
	public void PlayBeams()
	{
		Beams.gameObject.SetActive(false);
		Beams.gameObject.SetActive(true);
		Beams.Play();
	}
	
	public void StopBeams()
	{
		Beams.Stop();
	}

	public void PlayUnderlight()
	{
		Underlight.gameObject.SetActive(false);
		Underlight.gameObject.SetActive(true);
		Underlight.Play();
	}
	
	public void PlayUnderlightParticles()
	{
		UnderlightParticles.gameObject.SetActive(false);
		UnderlightParticles.gameObject.SetActive(true);
		UnderlightParticles.Play();
	}
	
	public void StopUnderlightParticles()
	{
		UnderlightParticles.Stop();
	}

	public void PlayFireBaseLarger()
	{
		FireBaseLarger.gameObject.SetActive(false);
		FireBaseLarger.gameObject.SetActive(true);
		FireBaseLarger.Play();
	}

	public void PlayLightExplosion()
	{
		LightExplosion.gameObject.SetActive(false);
		LightExplosion.gameObject.SetActive(true);
		LightExplosion.Play();
	}

	public void StopLightExplosion()
	{
		LightExplosion.Stop();
	}

	public void PlayUnderlightLarger()
	{
		UnderlightLarger.gameObject.SetActive(false);
		UnderlightLarger.gameObject.SetActive(true);
		UnderlightLarger.Play();
	}
	
	public void StopAllEffects()
	{
		FireBaseSmall.gameObject.SetActive(false);
		FireBaseSmall.Stop();	
		FireBaseLarge.Stop();
		FireBaseLarge.gameObject.SetActive(false);	
		Underlight.Stop();
		Underlight.gameObject.SetActive(false);
		UnderlightParticles.Stop();
		UnderlightParticles.gameObject.SetActive(false);
		Beams.Stop();
		Beams.gameObject.SetActive(false);
		FireBaseLarger.Stop();
		FireBaseLarger.gameObject.SetActive(false);
		LightExplosion.Stop();
		LightExplosion.gameObject.SetActive(false);
		UnderlightLarger.Stop();	
		UnderlightLarger.gameObject.SetActive(false);
	}
	
	public void SetTarget(GameObject card, ActorPrefabCreatedCallback setTargetCompleteCallback, int direction = 1)
	{
		Clear();
		
		m_targetCard = card;

		if (m_targetCard != null)
		{
			// The card's animation builds the rig under RigAnchor and receives the completion
			// callback and the direction.
			m_targetCard.GetAnimation().CreateAnimatedRig(new Vector3(0, 0, 0), direction, setTargetCompleteCallback, RigAnchor);
		}
		
		// The anchor is activated even when card is null, leaving an empty but active stage.
		RigAnchor.gameObject.SetActive(true);
	}

	public void Clear()
	{
		// IsPreview is reset even when there is nothing to clear.
		IsPreview = false;

		// Unity's overloaded equality makes this == null true for a destroyed component, so Clear
		// returns early on a torn-down target as well as when no card is set.
		if (this == null || TargetCard == null)
		{
			return;
		}
		
		TargetCard.GetAnimation().DestroyCharacterRig();
		m_targetCard = null;
		
		RigAnchor.gameObject.SetActive(false);
		
		StopAllEffects();
		
	}
	
	public void OnTargetMinusClicked()
	{
		if (ParentPopup != null)
		{
			// The parent popup receives this target as the message argument, so it can tell which
			// target was clicked.
			ParentPopup.SendMessage("OnTargetMinusClicked", this);
		}
	}
	
	public void ShowRigXPBar(bool visible)
	{
		// Requires a card set by SetTarget.
		TargetCard.GetAnimation().Character.xpBarVisible = visible;
	}

	public void SetBoxColliderEnabled(bool colliderEnabled)
	{
		BoxCollider boxCollider = RigAnchor.gameObject.GetComponent<BoxCollider>();

		if (boxCollider != null)
		{
			boxCollider.enabled = colliderEnabled;
		}
	}
}
