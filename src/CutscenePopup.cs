/*
 * Plays the first-run comic. Each CutscenePanelComponent is shown in turn, with a white
 * AlphaOverlay faded in between panels. After the last panel, an outro overlay and text fade in, a
 * timer runs, and the popup closes. Panels call showNextPanel back once their art is shown. Taps
 * go through AdvanceToNextSlide, which cancels the popup's pending tween and jumps ahead. Both
 * paths share the panel index.
 */
using UnityEngine;
using System.Collections;

public class CutscenePopup : PopupBehavior
{
	public override string PopupName
	{ get { return "CutscenePopup"; }}
	public override bool ShowHUD
	{ get { return false; }}

	public CutscenePanelComponent[] Panels;
	public tk2dSprite AlphaOverlay;
	public tk2dSprite OutroOverlay;
	public GameObject ContinueButton;
	public tk2dTextMesh OutroText;
	public tk2dTextMesh SkipText;

	/// <summary>
	/// Index of the panel on screen. It reaches Panels.Length only once the sequence has run past
	/// the last panel.
	/// </summary>
	protected int panel;
	protected int tapCount;
	/// <summary>
	/// Set once the outro begins; from then on any tap closes the popup instead of advancing.
	/// </summary>
	protected bool outroTweenStarted;

	// Use this for initialization
	void Start ()
	{
		ServiceLocator.SoundManager.AddBackgroundMusic( "HB Theme 7" );
		AlphaOverlay.color = new Color(1,1,1,0);
		OutroText.color = new Color(0,0,0,0);
		OutroText.Commit();
		OutroOverlay.color = new Color(1,1,1,0);
		ContinueButton.SetActive(false);

		// Every panel is hidden and linked to this popup before the first one starts, because each
		// later calls showNextPanel here.
		for(int i=0; i<Panels.Length; i++)
		{
			Panels[i].Init( this );
		}

		showIntroAnimation();
	}
	protected void showIntroAnimation()
	{
		Panels[panel].gameObject.SetActive(true);
		Panels[panel].StartPanel();
		// The stats key uses the zero-based index, so the first panel counts FTUE.Comic.Panel0.
		ServiceLocator.Stats.Count( "FTUE.Comic.Panel" + panel.ToString() );
		// Clears the white fade left by the previous transition so it does not cover the new
		// panel.
		AlphaOverlay.color = new Color(1,1,1,0);
		OutroOverlay.color = new Color(1,1,1,0);
	}

	public void showNextPanel()
	{
		bool isLast = panel == Panels.Length - 1;

		if (isLast)
		{
			tweenOutAnimation();
		}
		else
		{
			panelTransition();
		}
	}

	protected void panelTransition()
	{
		Hashtable tweens = new Hashtable();
		
		// From tween value
		tweens["from"] = 0f;
		// To tween value
		tweens["to"] = 1f;

		// Holds the finished panel on screen before the white fade: 2.5 s after the panel at index
		// 2 and 4.5 s after every other panel, followed by 0.75 s of fade.
		if(panel == 2)
		{
			tweens["delay"] = 2.5f;
		}
		else
		{
			tweens["delay"] = 4.5f;
		}


		// Tween Length
		tweens["time"] = 0.75f;
		tweens["OnUpdate"] = "UpdateTransitionAlphaTween";
		tweens["oncomplete"] = "OnTransitionTweenComplete";
		
		iTween.ValueTo(gameObject, tweens);
	}

	private void UpdateTransitionAlphaTween( float val )
	{
		AlphaOverlay.color = new Color( 1, 1, 1, val );
	}

	private void OnTransitionTweenComplete()
	{
		Panels[panel].gameObject.SetActive(false);
		panel++;
		
		if ( panel < Panels.Length )
		{
			showIntroAnimation();
		}
		else
		{
			OnContinueClicked();
			
		}
	}

	protected void tweenOutAnimation()
	{
		tweenOutAnimation( 3f );
	}

	/// <summary>
	/// Swaps the between-panel overlay for the outro overlay. After the delay, 2 s of
	/// UpdateOutroTween fade the outro overlay and black text in while the skip label fades out.
	/// </summary>
	protected void tweenOutAnimation(float delay)
	{
		AlphaOverlay.gameObject.SetActive(false);
		OutroOverlay.gameObject.SetActive(true);
		outroTweenStarted = true;
		
		Hashtable tweens = new Hashtable();
		tweens["from"] = 0f;
		tweens["to"] = 1f;
		tweens["delay"] = delay;		
		tweens["time"] = 2f;
		tweens["OnUpdate"] = "UpdateOutroTween";
		tweens["oncomplete"] = "OnOutroTweenComplete";
		
		iTween.ValueTo(gameObject, tweens);
	}

	private void UpdateOutroTween( float val )
	{
		// uses the defined values from tweenOutAnimation hash to pass animation
		OutroOverlay.color = new Color( 1, 1, 1, val );
		OutroText.color = new Color( 0, 0, 0, val );
		OutroText.Commit();
		SkipText.color = new Color( 1, 1, 1, 1-val );
		SkipText.Commit();
	}

	private void OnOutroTweenComplete()
	{
		waitForDelayOrTap();
	}

	/// <summary>
	/// A 0-to-1 tween whose update does nothing serves as a 3 s timer before closing. A tap during
	/// it closes the popup at once, because outroTweenStarted is already set.
	/// </summary>
	private void waitForDelayOrTap()
	{
		Hashtable tweens = new Hashtable();

		tweens["from"] = 0f;
		tweens["to"] = 1f;
		tweens["time"] = 3f;
		tweens["OnUpdate"] = "onDelayUpdate";
		tweens["oncomplete"] = "onDelayComplete";
		
		iTween.ValueTo(gameObject, tweens);
	}

	private void onDelayUpdate( float val )
	{

	}

	private void onDelayComplete()
	{
		OnContinueClicked();
	}

	public void onSkipClicked()
	{
		ServiceLocator.Stats.Count( "FTUE.Comic.Skip" );
		OnContinueClicked();
	}

	//--------------------------
	// Public Static Methods
	//--------------------------

	public static CutscenePopup Open()
	{
		// The popup is built from the FTUE bundle, opened through the popup service and then
		// counted as a start.
		GameObject popupObj = GameState.CrossSceneState.FTUEBundle.CreateObject( "CutscenePopup", false );
		CutscenePopup popup = popupObj.GetComponent<CutscenePopup>();
		ServiceLocator.Popups.OpenPopup(popup);
		ServiceLocator.Stats.Count( "FTUE.Comic.Start" );
		return popup;
	}
	
	//--------------------------
	// Callbacks
	//--------------------------

	public void OnContinueClicked()
	{
		Close ();
	}

	public void OnOverlayTap()
	{
		GameLog.debug("OnOverlayTap");
		AdvanceToNextSlide();
	}

	public void AdvanceToNextSlide()
	{
		// Stops the popup's pending transition, outro or timer tween so that its callback cannot
		// advance or close a second time.
		iTween.Stop(gameObject);
		
		if ( outroTweenStarted )
		{
			OnContinueClicked();
			return;
		}

		Panels[panel].gameObject.SetActive(false);
		panel++;
		
		if ( panel < Panels.Length )
		{
			showIntroAnimation();
		}
		else
		{
			// Tapping past the last panel starts the outro with no delay instead of the usual 3 s.
			AlphaOverlay.color = new Color(1,1,1,0);
			tweenOutAnimation( 0 );
		}
	}

	public override void CleanUp() 
	{
		Destroy(gameObject);
	}
}
