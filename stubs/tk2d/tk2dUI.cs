// Stand-in for 2D Toolkit's UI system (tk2dUIManager, tk2dUIItem, tk2dUITextInput, tk2dUIScrollableArea): headless, Tap() and Type() stand for touches and typing.
using System;
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	public static tk2dUIManager Instance;

	public Camera UICamera;
	public bool InputEnabled = true;

	public event Action keyboardDone;

	void Awake() { Instance = this; }

	void OnDestroy() { if (Instance == this) Instance = null; }

	public void KeyboardDone() { if (keyboardDone != null) keyboardDone(); }
}

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";
	public float PressedScale = 1f;
	tk2dUIItem parentUIItem;

	public event Action OnDown, OnUp, OnClick, OnRelease;
	public event Action<tk2dUIItem> OnClickUIItem;

	/// <summary>
	/// Only stores the parent; events are never passed on to it as 2D Toolkit does.
	/// </summary>
	public void ManuallySetParent(tk2dUIItem newParentUIItem) { parentUIItem = newParentUIItem; }

	public void Tap()
	{
		if (!enabled || !gameObject.activeInHierarchy || tk2dUIManager.Instance && !tk2dUIManager.Instance.InputEnabled) return;
		if (OnDown != null) OnDown();
		if (OnUp != null) OnUp();
		if (OnClick != null) OnClick();
		if (OnClickUIItem != null) OnClickUIItem(this);
		if (sendMessageTarget && !string.IsNullOrEmpty(SendMessageOnClickMethodName)) sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
		if (OnRelease != null) OnRelease();
	}
}

public class tk2dUITextInput : MonoBehaviour
{
	[PlaceholderChild] public tk2dTextMesh inputLabel;
	public bool isPasswordField;
	string text = "";

	public event Action<tk2dUITextInput> OnTextChange;

	public string Text
	{
		get { return text; }
		set
		{
			text = value ?? "";
			if (inputLabel) inputLabel.text = isPasswordField ? new string('*', text.Length) : text;
		}
	}

	// What typing into the field does: the text changes and listeners hear of it.
	public void Type(string typed)
	{
		Text = typed;
		if (OnTextChange != null) OnTextChange(this);
	}
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	[PlaceholderChild] public GameObject contentContainer;
	public float ContentLength, VisibleAreaLength;
	/// <summary>
	/// Setting Value moves nothing here; in 2D Toolkit it scrolls the content.
	/// </summary>
	public float Value;
}
