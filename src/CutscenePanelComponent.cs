/*
 * Fades in one comic panel. Init hides every sub-panel sprite and text mesh by setting its alpha
 * to zero, then deactivates the object. StartPanel runs two iTween chains at once: one reveals the
 * text meshes one after another, the other reveals the sub-panels one after another. When the
 * sub-panel chain ends, the parent popup is told to move on.
 */
using UnityEngine;
using System.Collections;

public class CutscenePanelComponent : MonoBehaviour
{
	public tk2dSprite[] SubPanels;
	public tk2dTextMesh[] TextMeshes;

	/// <summary>
	/// Indexes of the sub-panel and text mesh being faded. Each completion callback advances only
	/// its own index, so the two chains progress independently.
	/// </summary>
	protected int frame;
	protected int stringNum;
	protected CutscenePopup parentPopup;

	public void Init( CutscenePopup parent )
	{
		parentPopup = parent;

		for(int i=0; i<SubPanels.Length; i++)
		{
			SubPanels[i].color = new Color( 1, 1, 1, 0 );
		}

		for (int i=0; i<TextMeshes.Length; i++)
		{
			TextMeshes[i].color = new Color( 1, 1, 1, 0 );
			TextMeshes[i].Commit();
		}

		gameObject.SetActive( false );
	}

	public void StartPanel()
	{
		// Starts text tween first is there is any text
		if(TextMeshes.Length > 0)
		{
			showTextTween();
		}

		if(SubPanels.Length > 0)
		{
			showIntroAnimation();
		}
	}

	/// <summary>
	/// Each text mesh waits 0.75 s and then fades in over 1.25 s, so one more string is fully shown
	/// every 2 s.
	/// </summary>
	private void showTextTween()
	{
		Hashtable tweens = new Hashtable();
		// From tween value
		tweens["from"] = 0f;
		// To tween value
		tweens["to"] = 1f;	
		// Tween Length
		tweens["time"] = 1.25f;
		// Wait before starting the tween
		tweens["delay"] = 0.75f;
		tweens["OnUpdate"] = "UpdateTextTween";
		tweens["oncomplete"] = "OnTextTweenComplete";
		
		iTween.ValueTo(gameObject, tweens);
	}

	private void UpdateTextTween( float val )
	{
		// uses the defined values from showTextTween hash to pass animation
		TextMeshes[stringNum].color = new Color( 1, 1, 1, val );
		TextMeshes[stringNum].Commit();
	}

	private void OnTextTweenComplete()
	{
		stringNum++;
		if ( stringNum < TextMeshes.Length )
		{
			showTextTween();
		}
	}

	private void showIntroAnimation()
	{

		Hashtable tweens = new Hashtable();
		tweens["from"] = 0f;
		tweens["to"] = 1f;	
		tweens["time"] = 2f;
		tweens["OnUpdate"] = "UpdateIntroTween";
		tweens["oncomplete"] = "OnIntroTweenComplete";

		iTween.ValueTo(gameObject, tweens);
	}

	private void UpdateIntroTween( float val )
	{
		SubPanels[frame].color = new Color( 1, 1, 1, val );
	}

	/// <summary>
	/// Each sub-panel takes 2 s, so a panel with three sprites hands off after 6 s. The text chain
	/// is not waited for here.
	/// </summary>
	private void OnIntroTweenComplete()
	{
		frame++;

		if ( frame < SubPanels.Length )
		{
			showIntroAnimation();
		}
		else
		{
			parentPopup.showNextPanel();
		}
	}

	private void OnOutroTweenComplete()
	{
		parentPopup.showNextPanel();
	}

}
