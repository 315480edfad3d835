// Stand-in for 2D Toolkit's tk2dButton as this project modified it (PastSelfAsArg, clickSoundName, Data): Tap() does what a touch does.
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
	public delegate void ButtonHandlerDelegate(tk2dButton source);

	public Camera viewCamera;
	public string buttonDownSprite = "", buttonUpSprite = "", buttonPressedSprite = "";
	public GameObject targetObject;
	public string messageName = "";
	public bool PastSelfAsArg;
	public string clickSoundName = "";
	public float targetScale = 1.1f, scaleTime = 0.05f, pressedWaitTime = 0.3f;
	public object Data;

	public event ButtonHandlerDelegate ButtonPressedEvent;
	public event ButtonHandlerDelegate ButtonDownEvent;
	public event ButtonHandlerDelegate ButtonUpEvent;

	public void UpdateSpriteIds() { }

	/// <summary>
	/// Fires every event and the message in one call, skipping 2D Toolkit's scale tween and
	/// pressedWaitTime wait.
	/// </summary>
	public void Tap()
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		if (ButtonDownEvent != null) ButtonDownEvent(this);
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite && buttonUpSprite.Length > 0) sprite.SetSprite(buttonUpSprite);
		if (ButtonUpEvent != null) ButtonUpEvent(this);
		if (ButtonPressedEvent != null) ButtonPressedEvent(this);
		if (targetObject && !string.IsNullOrEmpty(messageName))
		{
			if (PastSelfAsArg) targetObject.SendMessage(messageName, this);
			else targetObject.SendMessage(messageName);
		}
	}
}
