/*
 * Debug popup that lists test encounters as buttons. Instance creates it hidden on first access.
 * Show disables the HUD and builds one button for each line of a text asset. Pushing a button
 * starts that encounter in the town scene, and Hide destroys the popup and clears the cached
 * instance, so the next access creates a fresh one.
 */
using System.Collections.Generic;
using UnityEngine;

public class EncounterTestPopup : MonoBehaviour {
    private static EncounterTestPopup m_Instance;

    public static EncounterTestPopup Instance 
    {
        get
        {
            if (m_Instance == null) {

                GameObject go = ServiceLocator.ResourceCache.Create ("EncounterTestPopup");
                go.SetActive(false);
                m_Instance = go.GetComponent<EncounterTestPopup>();
            }
            return m_Instance;
        }
    }

	public void Show() 
	{
        ServiceLocator.HUD.HUDEnabled = false;

		this.gameObject.SetActive (true);

		this.GetComponent<tk2dCameraAnchor>().tk2dCamera = ServiceLocator.GameboardCamera;
		this.gameObject.transform.setZ(-2000f);

		TextAsset datafile = (TextAsset)Resources.Load("Data/Test/debug_encounters");
		string[] lines = datafile.text.Split('\n');

		List<string> buttonNames = new List<string> ();
		foreach(string line in lines)
		{
			buttonNames.Add(line.Trim());
		}

		int row = 0;
		int column = 0;
		foreach (string key in buttonNames) {
			BasicButton b = BasicButton.Create (key, key, this.gameObject, "onEncounterButtonPushed");
			// Named after its encounter, so each button can be told apart.
			b.gameObject.name = key;

			//five buttons per column
			if(row >4)
			{
				column++;
				row = 0;
			}

			this.gameObject.AddChild(b.gameObject);
			// Five rows per column, 250 apart in x and 70 in y. The sixth key starts column 1 at
			// row 0, so it sits at (-50, 200).
			b.gameObject.transform.localPosition = new Vector3(-300+(column*250),200-(row*70),-50f);

			row++;
		}
	}
	
	public void onEncounterButtonPushed(BasicButton button)
	{
		(ServiceLocator.SceneManager.getActiveScene () as TownScene).BeginTestEncounter (button.Data);
		Hide(true);
	}

	public void OnCloseClicked()
	{
		Hide (true);
	}

	public void Hide(bool hudEnabled)
	{
        ServiceLocator.HUD.HUDEnabled = hudEnabled;

		this.gameObject.SetActive (true);
		DestroyObject (this.gameObject);

        m_Instance = null;
	}
}
