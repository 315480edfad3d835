/*
 * Popup that fills its title, body and button text from localized strings in the General table at
 * Start and keeps the HUD visible while open; both buttons close it.
 */
using UnityEngine;

public class HavingDifficultyPopup : PopupBehavior
{
	public delegate void BundledLoadedCallback(CompositeBundle cb);

	public tk2dTextMesh PopupTitleText;
	public tk2dTextMesh PopupBodyText;
	public tk2dTextMesh GotItButtonText;
	
	public override bool ShowHUD
	{
		get
		{
			return true;
		}
	}
	
	public override string PopupName
	{
		get
		{
			return "HavingDifficultyPopup";
		}
	}
	
	public void Start()
	{
		PopupTitleText.text = Language.Get("havingdifficultypopup_title", "General");
		PopupTitleText.Commit();

		PopupBodyText.text = Language.Get("havingdifficultypopup_body", "General");
		PopupBodyText.Commit();
		
		GotItButtonText.text = Language.Get("havingdifficultypopup_gotit", "General");
		GotItButtonText.Commit();
	}
	
	public void Update()
	{
	}
	
	public void Open()
	{
		ServiceLocator.Popups.OpenPopup(this);
	}

	public static void Prefetch(BundledLoadedCallback onCompleteCallback)
	{
		CompositeBundle bundle = new CompositeBundle();
		bundle.bundleName = "HavingDifficultyPopup-Prefab";

		// The callback runs with the loaded bundle and is skipped when none was given.
		bundle.Load(delegate(CompositeBundle cb)
		            {   
			if (onCompleteCallback != null)
			{
				onCompleteCallback(cb);
			}
		});

	}
	
	public override void CleanUp()
	{
		// prevents the map from trying to open the popup when it is closed a second time
		GameState.Player.setFlag("showHavingDifficultyPopupOnWorldMap", 0);
		GameObject.Destroy(gameObject);
	}
	
	public void OnCloseButtonClicked()
	{
		Close();
	}

	public void OnGotItButtonClicked()
	{
		Close();
	}
}
