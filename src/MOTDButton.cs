/*
 * Acts as one tab button in the message-of-the-day popup. Setup stores the popup and id, sets the
 * label and the new banner, and starts a download of this message's button image. A click on a
 * button that is not already active adds its id to a comma-separated list of seen messages in
 * PlayerPrefs. It then hides the banner, makes the popup show that entry and switches to the
 * selected sprites, raising the button 5 units. Deselect reverses those sprites and offsets.
 */
using System.Collections;
using UnityEngine;

public class MOTDButton : MonoBehaviour
{
	public tk2dButton Button;
	public GameObject IconContainer;
	public tk2dTextMesh Label;
	public string MOTDId;
	public GameObject NewBanner;
	protected MOTDPopupBehavior ParentPopup;

	public void Setup(string motd, string label, string id, bool isNew, MOTDPopupBehavior parent)
	{
		ParentPopup = parent;
		MOTDId = id;

		Label.text = label;
		Label.Commit();
		NewBanner.SetActive(isNew);
		StartCoroutine(SetupIcon(motd));
	}

	private IEnumerator SetupIcon(string motd)
	{
		// Builds the image path as assets/motdV2/, then the current language, the message name and
		// button.png.
		WWW www = new WWW(GameConstants.BASE_STATIC_URL + "assets/motdV2/" + Language.CurrentLanguage() + "/" + motd + "/button.png");
		// Yielding the request pauses the coroutine until the download ends, so the texture is
		// read only afterwards.
		yield return www;
		IconContainer.GetComponent<tk2dSpriteFromTexture>().texture = www.texture;
		IconContainer.GetComponent<tk2dSpriteFromTexture>().spriteCollectionSize = tk2dSpriteCollectionSize.ForTk2dCamera();
		IconContainer.GetComponent<tk2dSpriteFromTexture>().ForceBuild();
	}

	public void OnClick()
	{
		// don't bother with duplicate clicks
		if (this != ParentPopup.ActiveButton)
		{
			// mark this motd as read
			string seen = PlayerPrefs.GetString("MOTD_SEEN_CSV", string.Empty);
			// Wrapping both sides in commas matches whole ids only: with seen "3,14", id "1" looks
			// for ",1," in ",3,14," and misses, so the list becomes "3,14,1".
			if (("," + seen + ",").Contains("," + MOTDId + ",") == false)
			{
				// The first id is stored bare, so the list never gains a leading comma.
				if (string.IsNullOrEmpty(seen))
				{
					seen = MOTDId;
				}
				else
				{
					seen = seen + "," + MOTDId;
				}

				PlayerPrefs.SetString("MOTD_SEEN_CSV", seen);
				PlayerPrefs.Save();
			}

			NewBanner.SetActive(false);

			// go!
			ParentPopup.SetActiveButton(this);

			ParentPopup.SetupEntry(MOTDId);

			Button.buttonUpSprite = "btn_140_overlay_selected";
			Button.buttonDownSprite = "btn_140_overlay_selected";
			Button.buttonPressedSprite = "btn_140_overlay_selected";
			Button.gameObject.GetComponent<tk2dSprite>().SetSprite("btn_140_overlay_selected");
			Button.UpdateSpriteIds();
			gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y + 5f, gameObject.transform.localPosition.z);
			gameObject.transform.localScale = Vector3.one;
			IconContainer.transform.localPosition = new Vector3(0, -5f, 1f);
			Label.transform.localPosition = new Vector3(0, Label.transform.localPosition.y - 5f, -1f);
		}
	}

	public void Deselect()
    {
		Button.buttonUpSprite = "btn_140_overlay";
		Button.buttonDownSprite = "btn_140_overlay";
		Button.buttonPressedSprite = "btn_140_overlay";
		Button.gameObject.GetComponent<tk2dSprite>().SetSprite("btn_140_overlay");
		Button.UpdateSpriteIds();
		// These offsets mirror the ones set in OnClick; calling this on a button that is not
		// selected leaves it 5 units below its resting place.
		gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y - 5f, gameObject.transform.localPosition.z);
		IconContainer.transform.localPosition = new Vector3(0, 0, 1f);
		Label.transform.localPosition = new Vector3(0, Label.transform.localPosition.y + 5f, -1f);
	}
}
