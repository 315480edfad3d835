/*
 * Opens the rituals screen in two stages. When the player has active events, it first loads promo
 * bundles for events that are not yet over and counts completions. Only after the last completion
 * does it fetch the HeroManagementSceneElements singleton, hand itself over as ControllerScene and
 * start that object's asset prefetch. When the prefetch finishes, the elements are shown and the
 * loading screen begins to hide. Leaving by the home button or escape runs behind the loading
 * screen: it ejects the promo bundles held in GameState.CrossSceneState, hides the elements and
 * switches to TownScene.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroManagementScene : BaseScene 
{
	public HeroManagementSceneElements SceneElements;
	private HeroDetailsPopup hdp;

    /// <summary>
    /// eventBundleLoadCount is how many bundle callbacks to wait for, and eventBundlesLoaded is how
    /// many have arrived; onEventPromoLoaded compares the two.
    /// </summary>
    public int eventBundleLoadCount = 0;
    public int eventBundlesLoaded = 0;
    
	public HeroManagementScene()
		:base()
	{ 
	}
	
	public override void OnShow()
	{
		base.OnShow();
        ServiceLocator.Stats.Count("Rituals.Open");
        if (GameState.Player.HasActiveEvents)
        {
            // Reset before any load starts, so that completions from this visit are counted from
            // zero.
            eventBundlesLoaded = 0;
            // async load the bundles of each active event, then continue once all are done
            List<string> keys = GameState.Player.GetActiveEvents();
            for (int i = 0; i < keys.Count; i++)
            {
                // Events whose "status" entry is "over" are skipped, so their bundles are neither
                // recorded nor loaded.
                if (GameState.Player.Events[keys[i]]["status"] != "over")
                {
                    // The active-event key is used directly as the entity template name.
                    GameObject eventSource = ServiceLocator.EntityTemplates.getEntityTemplateByName(keys[i],false);
                    EventsComponent ec = eventSource.GetComponent<EventsComponent>();
                    
                    Dictionary<string, string> evBundles = ec.GetBundlesRequired();
                    // do we have event bundles?
                    if(evBundles != null)
                    {
                        foreach(KeyValuePair<string,string> kv in evBundles)
                        {
                            string bName = kv.Value;
                            // Bundle names containing "Town" are neither kept nor loaded here.
                            if (!bName.Contains("Town"))
                            {               
                                // EventPromoBundles is keyed by the event's template id. An event
                                // listing several non-Town bundles therefore ends with one
                                // CompositeBundle holding the last name iterated.
                                GameState.CrossSceneState.BundleToEventMap[bName] = ec.GetEntityTemplateId(); 
                                GameState.CrossSceneState.EventPromoBundles[ec.GetEntityTemplateId()] = new CompositeBundle();
                                GameState.CrossSceneState.EventPromoBundles[ec.GetEntityTemplateId()].bundleName = bName;
                            }
                        }
                    }
                }
            }         
     
            // Loading starts only after every active event has been walked, and the count is the
            // number of bundles loaded below, one per event; with none, the scene goes on at once.
            eventBundleLoadCount = GameState.CrossSceneState.EventPromoBundles.Count;
            // The count covers the whole cross-scene dictionary, so entries already in it when
            // OnShow runs are loaded and waited for as well.
            foreach(CompositeBundle cb in GameState.CrossSceneState.EventPromoBundles.Values)
            {
                cb.Load(new BundleLoaded(onEventPromoLoaded));
            }
            // With nothing to load, the direct call raises eventBundlesLoaded to 1, and 1 < 0
            // fails, so setup continues at once.
            if (eventBundleLoadCount == 0)
                onEventPromoLoaded();
        }
        else
        {
            onEventPromoLoaded();
        }
	}
	
    /// <summary>
    /// Runs once per finished bundle, or once directly when nothing is loaded. Example: with three
    /// bundles, the first two calls raise the counter to 1 and 2 and return. The third call reaches
    /// 3, which is not below 3, so the elements are fetched and prefetching starts.
    /// </summary>
    protected virtual void onEventPromoLoaded(CompositeBundle bundle = null)
    {
        if(this != null)
        {
            eventBundlesLoaded++;
            if(eventBundlesLoaded < eventBundleLoadCount)
                return;
        
            // it is possible that we are no longer in the ritual screen.
            // we could have been waiting on an external asset to load.
            // if so, we MUST bail.        
            SceneElements = HeroManagementSceneElements.Instance;
            SceneElements.ControllerScene = this;
            SceneElements.PrefetchAssets(OnSceneElementsPrefetchComplete);
        }
        else if (bundle != null)
        {
            // When the check fails, the bundle that just arrived is ejected rather than kept.
            bundle.Eject();
       }
    }

	public override void OnHide()
	{
        // Only the elements are hidden here; base.OnHide is called from the home-button path
        // instead.
        SceneElements.Hide();
	}

	public override bool HUDEnabled { get { return false; } }

    public void OnSceneElementsPrefetchComplete()
    {
        SceneElements.Show();
        ServiceLocator.LoadingScreen.BeginHide();
    }

    public void OnHomeButtonClicked()
    {
        // The teardown runs inside the loading screen's show callback, so the screen is up before
        // bundles are ejected and the scene changes.
        ServiceLocator.LoadingScreen.BeginShow(delegate {
            foreach(CompositeBundle cb in GameState.CrossSceneState.EventPromoBundles.Values)
            { 
                if(cb != null)
                    cb.Eject();
            }
            SceneElements.Hide();
            base.OnHide();
            ServiceLocator.SceneManager.showScene("TownScene");
        });
    }

    public override void HandleEscapeIntent()
    {
        OnHomeButtonClicked();
    }

    public override void OnInfoClicked(GameObject card)
    {
        // !hdp is true when the field is null or its Unity object has been destroyed, so a click
        // while the popup is still alive only logs.
        if (!hdp)
        {
            GameLog.debug ("Rendering popup!");
            // create the popup, and set the data..
            GameObject popup = ServiceLocator.ResourceCache.Create("HeroDetailsPopup");
            popup.GetComponent<tk2dCameraAnchor>().tk2dCamera = ServiceLocator.HUDCamera;
    
            hdp = popup.GetComponent<HeroDetailsPopup>();
            hdp.ControllerScene = null;


			// The clicked card and its animation are wrapped in a Slot, which becomes the popup's
			// actor.
			Slot slot = new Slot();
			slot.EntityInstance = card;
			slot.Animation = card.GetAnimation();
			
			hdp.actor = slot;

			ServiceLocator.Popups.OpenPopup(hdp);
			// The close handler is attached after the popup has been opened.
			hdp.OnPopupClosed += OnInfoPopupClosed;

			hdp.startAnimation();
            hdp.SetRenderLayer("Dialogs2");
            // Show turns the HUD off for this scene; it is turned back on while the details popup
            // is up.
            ServiceLocator.HUD.HUDEnabled = true;
        }

        GameLog.debug("On info clicked");
    }

    public void OnShowEquipGearPopup(EquipGearPopup egp)
    {
        if(egp != null)
        {
            // The whole popup is layered first, so the Dialogs3 assignments that follow are not
            // overwritten by the recursive call if the masks or scroll panel sit beneath it.
            egp.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Dialogs2"));
            egp.MaskLeft.layer = LayerMask.NameToLayer("Dialogs3");
            egp.MaskRight.layer = LayerMask.NameToLayer("Dialogs3");
            egp.ScrollPanel.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Dialogs3"));
        }
    }

    public void OnInfoPopupClosed()
    {
    }

    public override bool ShowChat()
    {
        return false;
    }
}
