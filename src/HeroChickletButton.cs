/*
 * A tappable hero chiclet. Layout builds a background and an outline under this object and asks
 * the card's animation to create the chiclet sprite, which onChicletReady then parents, scales and
 * rotates. SetHighlightState shows or hides the outline, and a background hit is forwarded to
 * MessageRecipient. The child objects are destroyed on destroy or on application quit, and a flag
 * stops cleanup from running twice.
 */
using UnityEngine;

public class HeroChickletButton : MonoBehaviour {

	// -----------------------------------------------------
	// Member Variables
	// -----------------------------------------------------

	public const string HIGHLIGHT_STATE_NONE = "none";
	/// <summary>
	/// Only the green and red states show the outline. Every other state, including none and
	/// checkmark, leaves it hidden.
	/// </summary>
	public const string HIGHLIGHT_STATE_GREEN = "green";
	public const string HIGHLIGHT_STATE_RED = "red";
	public const string HIGHLIGHT_STATE_CHECKMARK = "checkmark";

	/// <summary>
	/// Set by OnApplicationQuit so that the OnDestroy that follows skips cleanup.
	/// </summary>
	private bool m_isApplicationClosing = false;

	public GameObject MessageRecipient;

	/// <summary>
	/// Sent to MessageRecipient with this button as the argument.
	/// </summary>
	public string MessageName;

    public GameObject BackgroundContainer;

    public GameObject Chiclet;

	public GameObject ClassTextMesh;

	public bool ClassTextMeshVisible;

	public GameObject NameTextMesh;

	public GameObject RarityTextMesh;

	public GameObject Card;

	public GameObject Outline;

	public GameObject ClassIcon;

	public GameObject ChicletFrame;

	/// <summary>
	/// Degrees about the y axis, applied to the chiclet in onChicletReady.
	/// </summary>
	public float Rotation;
	// -----------------------------------------------------
	// Member Methods
	// -----------------------------------------------------

	public void Layout()
    {
        // Each call creates a new background at local z -1, behind the chiclet at -5.
        BackgroundContainer = ServiceLocator.ResourceCache.Create("ChicletBackground");
        BackgroundContainer.transform.parent = gameObject.transform;
		BackgroundContainer.layer = gameObject.layer;

        BackgroundContainer.transform.localPosition = new Vector3(0, 0, -1);

		BackgroundContainer.layer = gameObject.layer;

		if(ChicletFrame != null){
			Destroy(ChicletFrame);
			ChicletFrame = null;
		}

		if(BackgroundContainer == null)
		{
			BackgroundContainer = ServiceLocator.ResourceCache.Create("CardContainer");
			BackgroundContainer.transform.parent = gameObject.transform;
			BackgroundContainer.layer = gameObject.layer;
			BackgroundContainer.transform.localPosition = new Vector3(0, 0, -1);
		}

		// Created once at z -200, in front of the chiclet, and kept hidden until SetHighlightState
		// enables it.
		if(Outline == null)
		{
			Outline = ServiceLocator.ResourceCache.Create("GreenOutLine");
			Outline.transform.parent = gameObject.transform;
			Outline.layer = gameObject.layer;
			Outline.transform.localPosition = new Vector3(0, 0, -200);
			Outline.renderer.enabled = false;
		}

		// With an existing chiclet, the chiclet, name text, class text and class icon are
		// destroyed before a new chiclet is requested. The new one arrives through onChicletReady.
		if(Card != null && Chiclet == null)
		{
			Card.GetAnimation().createChiclet(new ChicletReadyPrefab(onChicletReady));
		}
		else
		{
			if(Chiclet != null)
			{
				Destroy(Chiclet);
				Chiclet = null;

				Destroy(NameTextMesh);
				NameTextMesh = null;

				Destroy(ClassTextMesh);
				ClassTextMesh = null;

				Destroy(ClassIcon);
				ClassIcon = null;
			}
			if(Card != null)
			{
				Card.GetAnimation().createChiclet(new ChicletReadyPrefab(onChicletReady));
			}
		}
    }

	public void SetHighlightState(string newState)
	{
		// Hidden first, so any state other than green or red leaves the outline off.
		Outline.renderer.enabled = false;
		
		switch (newState)
		{
		case HIGHLIGHT_STATE_GREEN:
		case HIGHLIGHT_STATE_RED:
			if(Card != null)
			{
				// C, U and R use highlight1, while L and E use highlight2. Any other rarity keeps
				// whatever outline sprite was set last.
				switch(Card.GetComponent<StatisticsComponent>().RarityAbbrev)
				{
					case "C":
					case "U":
					case "R":
					Outline.GetComponent<tk2dSprite>().SetSprite("chiclet_highlight1");
						break;
					case "L":
					case "E":
					Outline.GetComponent<tk2dSprite>().SetSprite("chiclet_highlight2");
						break;
				}
			}else
			{
				Outline.GetComponent<tk2dSprite>().SetSprite("chiclet_highlight1");
			}
			
			Outline.renderer.enabled = true;
			break;
		default:
			break;
		}
	}
	
	// -----------------------------------------------------
	// Lifecylce Methods
	// -----------------------------------------------------
	
	protected void OnHeroChicletCardBackGroundHit()
	{
		if (MessageRecipient != null)
		{
			MessageRecipient.SendMessage(MessageName, this);
		}
	}

	protected void onChicletReady(GameObject chicletPrefab,
	                               AnimationComponent ac)
	{
		// A null prefab is ignored, which leaves Chiclet as it was.
		if (chicletPrefab != null)
		{
			Chiclet = chicletPrefab;
			Chiclet.layer = gameObject.layer;
			Chiclet.transform.parent = gameObject.transform;
			
			// Offset necessary for proper snapping while animating
			Chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleY = Chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleX = 1.0f;
			Chiclet.GetComponent<tk2dSprite>().MakePixelPerfect();
			
			Chiclet.transform.localPosition = new Vector3(0f, 0f, -5);
			// Rotation is an angle in degrees about the y axis.
			Chiclet.transform.localRotation = Quaternion.Euler(0f, Rotation, 0f);
			// The scale is reset after parenting so the chiclet shows at its pixel-perfect size
			// under this object.
			Chiclet.transform.localScale = new Vector3(1f, 1f, 1f);
		}
	}

    public void OnDestroy()
    {
		// OnDestroy also gets called when the application quits. Cleanup has already run in OnApplicationQuit then,
		// so it is skipped here.
		if (!m_isApplicationClosing)
		{
	        cleanup();
		}
    }

	public void OnApplicationQuit()
	{
		// Indicate in our member variable that we are stoping the application.
		m_isApplicationClosing = true;

		// Call the cleanup method immediately when quitting the app, to let us safely destroy resources.
		cleanup();
	}

	private void cleanup()
	{
		// Destroys every child created by Layout or onChicletReady.
		Destroy(BackgroundContainer);

		Destroy(ChicletFrame);
		
		Destroy(NameTextMesh);

		Destroy(Outline);

		Destroy(ClassIcon);

		Destroy(NameTextMesh);

		Destroy(ClassTextMesh);
		
		if(Chiclet != null)
        	Destroy(Chiclet);
	}
	
}
