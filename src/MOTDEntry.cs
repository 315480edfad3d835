/*
 * Fills one message-of-the-day entry with its title, body and date, trimming the body to a maximum
 * height and showing a read-more button when it does.
 */
using System;
using UnityEngine;

public class MOTDEntry : MonoBehaviour
{
	public tk2dTextMesh Body;
	public tk2dTextMesh Date;
	public GameObject IconContainer;
	public string OriginalBody;
	public string Icon;
	public GameObject ReadMoreBtn;
	public int StartDate;
	public tk2dTextMesh Title;

	public void Setup(string title, string body, string icon, int date, int maxHeight)
	{
		Title.text = title;
		Title.Commit();

		OriginalBody = body;

		Body.text = body;
		Body.Commit();

		// A maxHeight of zero or less turns trimming off; each pass cuts at the last newline or
		// space, or drops two characters if neither exists.
		while ((maxHeight > 0) && (Body.gameObject.renderer.bounds.size.y > maxHeight))
        {
			ReadMoreBtn.SetActive(true);

			// try not to cut off a word
            int lastReturn = Math.Max(body.LastIndexOf("\n"), body.LastIndexOf(" "));
            if (lastReturn == -1)
            {
                lastReturn = body.Length - 2;
            }

            body = body.Substring(0, lastReturn);
			Body.text = body;
			Body.Commit();
        }

		StartDate = date;
		// The date is in Unix seconds: 86400 gives 2 January 1970 UTC, shown in local time.
		DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		time = time.AddSeconds(date).ToLocalTime();
		Date.text = time.ToLongDateString();
		Date.Commit();
		Icon = icon;
	}

	public void OnExpandClicked()
	{
		SettingsPopup.Instance.ExpandMOTD(this);
	}
}
