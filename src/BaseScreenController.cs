/*
 * Base class for screen scripts. On Start it fills the ServiceLocator camera slots by matching
 * scene camera names, creates a UI manager bound to a camera, and then calls the OnStart hook.
 * Each frame it records itself as ServiceLocator.currentScreen before calling OnUpdate. Subclasses
 * override OnStart, OnUpdate and HUDEnabled rather than Start and Update.
 */
using UnityEngine;

public class BaseScreenController : MonoBehaviour 
{
	void Start () 
    {
        findCameras();
        initializeSound();
        initializeUIManager();
		
		// Runs after the camera scan, so a subclass's OnStart sees whatever cameras were found.
		OnStart();
	}

    protected void findCameras()
    {
        //    THESE TWO ARE ESSENTIAL FOR SCREENS, SHOULD ALWAYS BE INITIALIZED!
        if (ServiceLocator.HUDCamera == null || ServiceLocator.GameboardCamera == null)
        {
            foreach (Camera cam in Camera.allCameras)
            {
                // These are case-insensitive substring matches, and a later matching camera
                // overwrites an earlier one; a camera named like "HudTopCamera" would fill both
                // the HUD and TOP slots.
                if (cam.name.ToUpper().Contains("HUD"))
                {
                    ServiceLocator.HUDCamera = cam.GetComponent<tk2dCamera>();
                }
                if (cam.name.ToUpper().Contains("GAMEBOARD"))
                {
                    ServiceLocator.GameboardCamera = cam.GetComponent<tk2dCamera>();
                }

                // Unlike the HUD, GAMEBOARD and TOP checks, these names must match exactly,
                // including case.
                if (cam.name == "DialogCamera")
                {
                    ServiceLocator.DialogCamera = cam.GetComponent<tk2dCamera>();
                }
                else if (cam.name == "Dialog2Camera")
                {
                    ServiceLocator.Dialog2Camera = cam.GetComponent<tk2dCamera>();
                }
                else if (cam.name == "Dialog3Camera")
                {
                    ServiceLocator.Dialog3Camera = cam.GetComponent<tk2dCamera>();
                }
                else if (cam.name == "ToasterCamera")
                {
                    ServiceLocator.ToasterCamera = cam.GetComponent<tk2dCamera>();
                }
                else if (cam.name == "SpotlightCamera")
                {
                    ServiceLocator.SpotlightCamera = cam.GetComponent<tk2dCamera>();
                }
                else if (cam.name == "LoadingScreenCamera")
                {
                    ServiceLocator.LoadingScreenCamera = cam.GetComponent<tk2dCamera>();
                }
                else if (cam.name == "SlideOutCamera")
                {
                    ServiceLocator.SlideOutCamera = cam.GetComponent<tk2dCamera>();
                }
				else if (cam.name == "SlideOutMaskCamera")
                {
                    ServiceLocator.SlideOutMaskCamera = cam.GetComponent<tk2dCamera>();
                }
                
                if (cam.name.ToUpper().Contains("TOP"))
                {
                    ServiceLocator.TOPCamera = cam.GetComponent<tk2dCamera>();
                }
            }
        }
    }

    protected void initializeSound()
    {
    }

    protected void initializeUIManager()
    {
        GameObject uiManager = new GameObject();
        uiManager.name = "UI Manager";
        uiManager.AddComponent<tk2dUIManager>();

        foreach (Camera cam in Camera.allCameras) // Find the UI caemra and attach it to the UIManager
        {
            // "Dialog2Camera" matches here; if several cameras match, the last one wins, and if
            // none does, UICamera is left unassigned.
            if (cam.name.ToUpper().Contains("DIALOG2"))
            {
                uiManager.GetComponent<tk2dUIManager>().UICamera = cam;
            }
        }
    }

    public virtual bool HUDEnabled { get { return false; } }

    public virtual void OnStart() {}

    public void ChangeScreens(string newScreen)
    {
		Application.LoadLevel(newScreen);
    }
	
	void Update () 
    {
        // Set every frame, so the screen that updated most recently is the current one.
        ServiceLocator.currentScreen = this;
		OnUpdate();
	}

	public virtual void OnUpdate() {}


}
