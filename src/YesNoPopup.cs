/*
 * Shows a two-button confirmation dialog. Open stores the title, body, button labels and callbacks
 * on a new prefab instance, and Start copies the four strings into their text meshes. Either
 * button closes the popup first and then invokes its callback if one was given, and escape acts as
 * No. The shorter Open overloads pass a null no-callback and localised yes and no labels.
 */
using System;
using UnityEngine;

public class YesNoPopup : PopupBehavior 
{
	public string TitleText;
	public string BodyText;
	public string OKText;
    public string NoText;
    public GameObject TitleTextGO;
	public GameObject BodyTextGO;
	public GameObject YesButtonTextGo;
    public GameObject NoButtonTextGo;
    public Callback YesClicked;
    public Callback NoClicked;

	void Start ()
	{
		TitleTextGO.GetComponent<tk2dTextMesh>().text = TitleText;
		TitleTextGO.GetComponent<tk2dTextMesh>().Commit();

		BodyTextGO.GetComponent<tk2dTextMesh>().text = BodyText;
		BodyTextGO.GetComponent<tk2dTextMesh>().Commit();

		YesButtonTextGo.GetComponent<tk2dTextMesh>().text = OKText;
		YesButtonTextGo.GetComponent<tk2dTextMesh>().Commit();

        NoButtonTextGo.GetComponent<tk2dTextMesh>().text = NoText;
        NoButtonTextGo.GetComponent<tk2dTextMesh>().Commit();
	}

	#region Event Handling

	/// <summary>
	/// The popup is closed before YesClicked runs, and a null callback just closes it.
	/// </summary>
	void OnYesClicked()
	{
		Close();

        if (YesClicked != null)
        {
            YesClicked.Invoke();
        }
	}

    void OnNoClicked()
    {
        Close();

        if (NoClicked != null)
        {
            NoClicked.Invoke();
        }
    }

	#endregion Event Handling

	#region Popup Overrides

    public override void HandleEscapeIntent()
	{
		// Escape counts as a No answer, so NoClicked runs when it is set.
		OnNoClicked();
	}

	#endregion Popup Overrides

	#region Popup Opening

	public static YesNoPopup Open(string titleText, string bodyText, Callback yesCallback)
	{
		// With no no-callback, pressing No or escape only closes the dialog.
		return Open(titleText, bodyText, yesCallback, null);
	}

    public static YesNoPopup Open(string titleText, string bodyText, Callback yesCallback, Callback noCallback)
    {
        // The button labels default to the generic localised yes and no strings.
        return Open(titleText, bodyText, yesCallback, noCallback, HB.Loc("generic_yes_no_yes_option"), HB.Loc("generic_yes_no_no_option"));
    }

    /// <summary>
    /// All six values are stored before OpenPopup, so Start finds them set when it fills the text
    /// meshes.
    /// </summary>
    public static YesNoPopup Open(string titleText, string bodyText, Callback yesCallback, Callback noCallback, string yesButtonText, string noButtonText)
    {
        GameObject viewObject = ServiceLocator.ResourceCache.Create("YesNoPopup");
        YesNoPopup popup = viewObject.GetComponent<YesNoPopup>();
        popup.TitleText = titleText;
        popup.BodyText = bodyText;
        popup.YesClicked = yesCallback;
        popup.NoClicked = noCallback;
        popup.OKText = yesButtonText;
        popup.NoText = noButtonText;
        ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}

	#endregion Popup Opening

	#region Popup Overrides

	public override void Show()
	{
	}

	public override void CleanUp()
	{
		UnityEngine.Object.DestroyObject(gameObject);
	}

	public override string PopupName { get { return "YesNoPopup"; } }

	#endregion Popup Overrides
}
