/*
 * Keeps a cache of inactive template GameObjects keyed by template id, fills it from one of three
 * sources chosen by GameConstants flags, and makes fresh entity instances from those templates.
 * loadTemplatesFromPrefab picks the source: a scene or locally built catalog hierarchy, a content
 * catalog manager that supplies raw JSON per entity on demand, or the GameData composite bundle.
 * Each path ends in entityLoadComplete, which sets TemplatesLoaded and raises onTemplatesLoaded.
 * Lookups go through getEntityTemplateByName, which on a miss calls createEntityByName and caches
 * the instance it returns. Entity dictionaries become templates through LoadRuntimeEntity, which
 * adds one component per key under "components". The other methods resolve event currency
 * placeholders, discount rates and stats ids against these templates.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public delegate void TemplatesLoadedHandler();


public class EntityTemplateManager  {

    /// <summary>
    /// Set to true by entityLoadComplete and never reset here, not even by destroyLoadedTemplates.
    /// </summary>
    public bool TemplatesLoaded;

    /// <summary>
    /// Raised by entityLoadComplete. On the PARSE_ENTITY_TEMPLATES path it fires synchronously
    /// inside loadTemplatesFromPrefab, so handlers must be attached before that call; late
    /// subscribers can check TemplatesLoaded instead.
    /// </summary>
    public event TemplatesLoadedHandler onTemplatesLoaded;

    /// <summary>
    /// Template cache keyed by template id. Values are inactive GameObjects used as prototypes for
    /// Instantiate. A later write under the same key replaces the entry without destroying the old
    /// object.
    /// </summary>
    public Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();
    //An reference for editor mode to look up all the possible entities
    public EntityTemplateIndex Index;

    /// <summary>
    /// Assigned only on the bundle path of loadTemplatesFromPrefab; createEntityByName's last
    /// fallback and getMapDecoAssetByName read it.
    /// </summary>
    protected CompositeBundle EntityTemplateBundle;

	public EntityTemplateManager()
	{
	}


    /// <summary>
    /// Takes exactly one load path, and PARSE_ENTITY_TEMPLATES wins over USE_GZIP_GAMEDATA. Only
    /// the first path completes before this returns; the other two finish later in
    /// OnCatalogManagerReady or onBundleLoaded.
    /// </summary>
    public void loadTemplatesFromPrefab ()
    {
        if (GameConstants.PARSE_ENTITY_TEMPLATES)
        {
            checkForLocalCatalog();
            entityLoadComplete();
        }
        else if (GameConstants.USE_GZIP_GAMEDATA)
        {
            // This path leaves Templates empty, so createEntityByName fetches each entity's raw
            // JSON from this manager on first use.
            ServiceLocator.CatalogManager = new ContentCatalogManager();
            ServiceLocator.CatalogManager.Init(OnCatalogManagerReady);
        }
        else
        {
            EntityTemplateBundle = new CompositeBundle();
            EntityTemplateBundle.bundleName = "GameData";
            EntityTemplateBundle.Load(onBundleLoaded);
        }
    }

    /// <summary>
    /// Callback for the catalog manager's Init. Only the index is loaded here; templates are still
    /// built lazily.
    /// </summary>
    protected void OnCatalogManagerReady() {
        Index = ServiceLocator.CatalogManager.LoadIndex();
        entityLoadComplete();
    }

    /// <summary>
    /// Reads a prebuilt hierarchy Prefabs &gt; Catalog &gt; (Index, category groups &gt;
    /// templates), keying templates by their GameObject name. If there is no Prefabs object in the
    /// scene, or it has no child named Catalog, the catalog is built from ContentCatalog instead.
    /// </summary>
    protected void checkForLocalCatalog()
    {
        bool foundCatalog = false;
        GameObject PrefabsGameObj = GameObject.Find("Prefabs");
        if (PrefabsGameObj != null)
        {
            foreach (Transform prefab in PrefabsGameObj.transform)
            {
                // Every child named Catalog is scanned, so templates with the same name overwrite
                // earlier entries.
                if (prefab.gameObject.name == "Catalog")
                {
                    foundCatalog = true;
                    foreach (Transform catalogChild in prefab.transform)
                    {
                        GameObject go = catalogChild.gameObject;
                        if (go.name == "Index")
                        {
                            Index = go.GetComponent<EntityTemplateIndex>();
                            Index.WakeUp();
                        }
                        else
                        {
                            // Any child other than Index is a category group, and its direct
                            // children are the templates.
                            foreach (Transform template in go.transform)
                            {
                                Templates[template.gameObject.name] = template.gameObject;
                            }
                        }
                    }
                }
            }
        }
        
        if (!foundCatalog )
        {
            loadFromLocalCatalog();
        }
    }

    public void loadSceneCachedCatalog()
    {
    }

    /// <summary>
    /// Builds a new parentless root named Catalog with one child per category. It moves each
    /// catalog template under the child its tags pick, deactivates the template and caches it by
    /// EntityTemplateId. It then attaches the catalog's Index under the root as Index, which gives
    /// the same shape that checkForLocalCatalog reads.
    /// </summary>
    public GameObject loadFromLocalCatalog()
    {
        ContentCatalog catalog = ContentCatalog.Load(false);

        GameObject parent = new GameObject("Catalog");

        var cardParent = new GameObject("Cards");
        cardParent.transform.parent = parent.transform;
        var fxParent = new GameObject("Fx");
        fxParent.transform.parent = parent.transform;
        var abilityParent = new GameObject("Abilities");
        abilityParent.transform.parent = parent.transform;
        var mapParent = new GameObject("Maps");
        mapParent.transform.parent = parent.transform;
        var resourceParent = new GameObject("Resources");
        resourceParent.transform.parent = parent.transform;
        var consumableParent = new GameObject("Consumables");
        consumableParent.transform.parent = parent.transform;
        var gearParent = new GameObject("Gear");
        gearParent.transform.parent = parent.transform;
        var encounterParent = new GameObject("Encounters");
        encounterParent.transform.parent = parent.transform;
        var narrativeParent = new GameObject("Narrative");
        narrativeParent.transform.parent = parent.transform;
        var timeBoostParent = new GameObject("TimeBoost");
        timeBoostParent.transform.parent = parent.transform;
        var lootTableParent = new GameObject("Loot");
        lootTableParent.transform.parent = parent.transform;
        var triggerEventParent = new GameObject("TriggerEvent");
        triggerEventParent.transform.parent = parent.transform;
        var cardpackParent = new GameObject("CardPacks");
        cardpackParent.transform.parent = parent.transform;
        var achievementParent = new GameObject("Achievements");
        achievementParent.transform.parent = parent.transform;
        var researchParent = new GameObject("Research");
        researchParent.transform.parent = parent.transform;
        var iapParent = new GameObject("IAP");
        iapParent.transform.parent = parent.transform;
        var missionsParent = new GameObject("Missions");
        missionsParent.transform.parent = parent.transform;
        var trainingParent = new GameObject("Training");
        trainingParent.transform.parent = parent.transform;
        var systemParent = new GameObject("System");
        systemParent.transform.parent = parent.transform;
        var eventsParent = new GameObject("Events");
        eventsParent.transform.parent = parent.transform;
        var leaderboardRewardsParent = new GameObject("LeaderboardRewards");
        leaderboardRewardsParent.transform.parent = parent.transform;
        var otherParent = new GameObject("Other");
        otherParent.transform.parent = parent.transform;
       

        foreach (KeyValuePair<string, GameObject> pair in catalog.EntityTemplates)
        {
            var go = pair.Value;
            var honorbound = go.GetComponent<HonorboundGameObjectComponent>();
            var entityId = honorbound.EntityTemplateId;
            // Keyed by the component's EntityTemplateId, not by the catalog dictionary key.
            Templates[entityId] = go;

            // Two chains run in turn. The first only chooses between system and card, and the
            // second overrides it whenever one of its tags matches. For example, tags card and
            // gear end under Gear, system and map under Maps, only card under Cards, and no listed
            // tag under Other.
            GameObject whichParent = otherParent;

            if (honorbound.Tags.Contains("system") )
            {
                whichParent = systemParent;
            }
            else if (honorbound.Tags.Contains("card"))
            {
                whichParent = cardParent;
            }

            if (honorbound.Tags.Contains("gear"))
            {
                whichParent = gearParent;
            }
            else if (honorbound.Tags.Contains("cardpack"))
            {
                whichParent = cardpackParent;
            }
            else if (honorbound.Tags.Contains("ability"))
            {
                whichParent = abilityParent;
            }
            else if (honorbound.Tags.Contains("achievement"))
            {
                whichParent = achievementParent;
            }
            else if (honorbound.Tags.Contains("consumable"))
            {
                whichParent = consumableParent;
            }
            else if (honorbound.Tags.Contains("encounter") || honorbound.Tags.Contains("encounter_pool"))
            {
                whichParent = encounterParent;
            }
            else if (honorbound.Tags.Contains("fx"))
            {
                whichParent = fxParent;
            }
            else if (honorbound.Tags.Contains("iap"))
            {
                whichParent = iapParent;
            }
            else if (honorbound.Tags.Contains("loot_table"))
            {
                whichParent = lootTableParent;
            }
            else if (honorbound.Tags.Contains("map"))
            {
                whichParent = mapParent;
            }
            else if (honorbound.Tags.Contains("mission"))
            {
                whichParent = missionsParent;
            }
            else if (honorbound.Tags.Contains("timeboost"))
            {
                whichParent = timeBoostParent;
            }
            else if (honorbound.Tags.Contains("narrative"))
            {
                whichParent = narrativeParent;
            }
            else if (honorbound.Tags.Contains("training"))
            {
                whichParent = trainingParent;
            }
            else if (honorbound.Tags.Contains("research"))
            {
                whichParent = researchParent;
            }
            else if (honorbound.Tags.Contains("resource"))
            {
                whichParent = resourceParent;
            }
            else if (honorbound.Tags.Contains("events"))
            {
                // Both events and worldEvents go to TriggerEvent.
                whichParent = triggerEventParent;
            }
            else if (honorbound.Tags.Contains("worldEvents"))
            {
                whichParent = triggerEventParent;
            }
            else if (honorbound.Tags.Contains("leaderboardRewards"))
            {
                whichParent = leaderboardRewardsParent;
            }
            
            go.transform.parent = whichParent.transform;
            // The stored template stays inactive; createEntityByName only ever hands out clones of
            // it.
            go.SetActive(false);
        }
        Index = catalog.Index;
        Index.gameObject.transform.parent = parent.transform;
        // The name Index is what checkForLocalCatalog looks for under Catalog.
        Index.gameObject.name = "Index";
        
        Index.WakeUp();

        return parent;
    }

    /// <summary>
    /// Keys of data are ignored, and each value is handed to LoadRuntimeEntity as one entity's
    /// dictionary.
    /// </summary>
    public void LoadLiveContent(Dictionary<string, object> data)
    {
        foreach (var elem in data)
        {
            LoadRuntimeEntity(elem.Value as Dictionary<string, object>);
        }
    }
	
	/// <summary>
	/// Reads the index from the EntityTemplateBundle field, not the bundle argument. A missing
	/// EntityIndex asset logs an error and quits the application, so onTemplatesLoaded is not
	/// raised.
	/// </summary>
	private void onBundleLoaded(CompositeBundle bundle)
	{
        GameObject entityIndex = (GameObject)EntityTemplateBundle.GetGameObject("EntityIndex");
        if (entityIndex != null)
        {
            Index = entityIndex.GetComponent<EntityTemplateIndex>();
            Index.WakeUp();
            // HideInHierarchy keeps the index object out of the editor's Hierarchy window.
            entityIndex.hideFlags = HideFlags.HideInHierarchy;
            entityLoadComplete();
        }
        else
        {
            GameLog.error("Can't get base entity or entity index. Have you generated the entities yet? Honorbound -> Generate Entities");
            Application.Quit();
        }
	}

    /// <summary>
    /// Returns the template's StatsId when it is non-empty, otherwise the id passed in; a missing
    /// template also falls back to that id. For example, a template whose StatsId is "abc" gives
    /// "abc", and one with an empty StatsId gives entityTemplateId back.
    /// </summary>
    public string GetStatsId(string entityTemplateId)
    {
        // suppressError only silences createEntityByName's errors; getEntityTemplateByName still
        // logs its warning on a cache miss.
        GameObject go = this.getEntityTemplateByName(entityTemplateId, true);
        if (go != null)
        {
            string s = go.GetComponent<HonorboundGameObjectComponent>().StatsId;
            if ((!string.IsNullOrEmpty(s)) && ( s.Length > 0))
                return s;
        }
        return entityTemplateId;
    }

    /// <summary>
    /// Each call caches its template on a miss, so these resource templates are ready before first
    /// use.
    /// </summary>
    protected void preloadKeyEntityTemplates()
    {
        getEntityTemplateByName("e_resource_coin");     
        getEntityTemplateByName("e_resource_ember");
        getEntityTemplateByName("e_resource_energy");        
        getEntityTemplateByName("e_resource_energy_capacity");        
        getEntityTemplateByName("e_resource_energy_regen");        
        getEntityTemplateByName("e_resource_library_capacity");        
        getEntityTemplateByName("e_resource_premiumgem");        
        getEntityTemplateByName("e_resource_pvp_energy");        
        getEntityTemplateByName("e_resource_pvp_energy_capacity");        
        getEntityTemplateByName("e_resource_pvp_energy_regen");
    }

    /// <summary>
    /// Caches, via getEntityTemplateByName, every GameObject found under
    /// Resources/Data/Templates/Prefab and skips other asset types. Only the asset names are used,
    /// so each template comes from createEntityByName's source for the current mode, not from the
    /// Resources asset.
    /// </summary>
    public void loadAllTemplates()
    {
        UnityEngine.Object[] entities = Resources.LoadAll("Data/Templates/Prefab");
        for (int i = 0; i < entities.Length; i++)
        {
            UnityEngine.Object o = entities[i];
            if (o is GameObject)
            {
                this.getEntityTemplateByName(entities[i].name);
            }
        }
    }

    /// <summary>
    /// Destroys every cached template immediately and starts a new empty cache. Index and
    /// TemplatesLoaded are left as they are.
    /// </summary>
    public void destroyLoadedTemplates()
    {
        foreach (KeyValuePair<string, GameObject> pair in Templates)
        {
            UnityEngine.Object.DestroyImmediate(pair.Value);
        }
        Templates = new Dictionary<string, GameObject>();
    }

    /// <summary>
    /// Picks a fixed replacement id from persistentData.LevelUp.currentLevel, with one id each for
    /// above 69, 50 to 69 and 30 to 49; a lower level or missing data gets the last one. For
    /// example, level 50 returns the second id, 49 the third and 29 the default.
    /// </summary>
    public string getReplacementTemplateId(Dictionary<string, object> cardDict)
    {
        if (cardDict != null && cardDict.ContainsKey("persistentData"))
        {
            var persistentData = cardDict.GetSubtree("persistentData");
            if (persistentData != null && persistentData.ContainsKey("LevelUp"))
            {
                var levelup = persistentData.GetSubtree("LevelUp");
                if (levelup != null && levelup.ContainsKey("currentLevel"))
                {
                    int level = Convert.ToInt32(levelup["currentLevel"]);
                    if (level > 69)
                    {
                        return "e_1001_olegmarshgoblin_kni_l1_1";
                    }
                    else if (level > 49)
                    {
                        return "e_5002_havenhuman_clr_r2_1";
                    }
                    else if (level > 29)
                    {
                        return "e_7009_runewoodhuman_arc_u2_1";
                    }
                }
            }
        }
        return "e_9014_rimeholmhuman_war_c1_1";
    }

    /// <summary>
    /// Rebuilds a saved entity: it makes a fresh instance of data["template_name"], has the main
    /// component load the data, then calls OnLoadedFromPersistentData on every component from
    /// GameComponents(), the main one included. The dictionary indexer throws if template_name is
    /// absent; an unknown template returns null.
    /// </summary>
    public GameObject loadEntityFromPersistentRepresentation(Dictionary<string, object> data)
    {
        GameObject go = createEntityByName(data["template_name"] as string);
        if (go == null)
        {
            return null;
        }
        var goc = go.GetComponent<HonorboundGameObjectComponent>();
        // Saved state is loaded before the per-component hooks run, so they see it.
        goc.LoadPersistentData(data);
        var comps = go.GameComponents();
        for (int i = 0; i < comps.Length; i++)
        {
            (comps[i] as BaseComponent).OnLoadedFromPersistentData();
        }
        // Replaces the clone name that Instantiate gave with the entity id.
        go.name = go.GetEntityId();
        return go;
    }

    /// <summary>
    /// Returns the cached template, creating and caching one on a miss. The warning is logged on
    /// every miss whatever suppressError says. A failed creation caches nothing, so the next call
    /// tries again.
    /// </summary>
    public GameObject getEntityTemplateByName(string entityName, bool suppressError = false)
    {
        if (!Templates.ContainsKey(entityName))
        {
            GameLog.warn("Couldnt find in Templates: " + entityName + " out of: " + (Templates.Count).ToString());
            // On the PARSE_ENTITY_TEMPLATES path a miss here always gives null, because
            // createEntityByName only looks in Templates there.
            GameObject go = createEntityByName(entityName, suppressError);
            if (go == null)
            {                
                return null;
            }
            go.name = entityName;           
            // The cached value is the inactive instance createEntityByName returned. On the gzip
            // path that call has just stored the JSON-built object via LoadRuntimeEntity, and when
            // the names match this line replaces that entry with the instance.
            Templates[entityName] = go;
        }
        return Templates[entityName];
    }

    /// <summary>
    /// Looks up "&lt;mapName&gt;_mapAsset" in the bundle and casts the result; EntityTemplateBundle
    /// is set only on the bundle load path.
    /// </summary>
    public MapDecorationLayout getMapDecoAssetByName(string mapName)
    {
        UnityEngine.Object result = EntityTemplateBundle.GetGameObject(mapName + "_mapAsset");

        return (MapDecorationLayout)result;
    }

    /// <summary>
    /// Returns a new inactive instance of the named template, or null if no source has it or
    /// Instantiate fails. PARSE_ENTITY_TEMPLATES uses only Templates, while USE_GZIP_GAMEDATA first
    /// builds a missing template from the catalog manager's raw JSON. The bundle mode uses
    /// Templates and then the bundle. After cloning, OnNewEntity runs on the main component first
    /// and then on each other component.
    /// </summary>
    public GameObject createEntityByName(string entityName, bool supressError = false)
    {


        UnityEngine.Object whichAsset = null;
        if (GameConstants.PARSE_ENTITY_TEMPLATES)
        {
            if (Templates.ContainsKey(entityName))
            {
                whichAsset = Templates[entityName];
            }
        }
        else if (GameConstants.USE_GZIP_GAMEDATA)
        {
            if (!Templates.ContainsKey(entityName))
            {
                // LoadRuntimeEntity adds the built object to Templates, so the lookup below finds
                // it when the JSON's name equals entityName.
                var json = ServiceLocator.CatalogManager.GetRawJSON(entityName);
                if (json != null)
                {
                    LoadRuntimeEntity(json);
                }
            }

            if (Templates.ContainsKey(entityName))
            {
                whichAsset = Templates[entityName];
            }
        }
        else if (Templates.ContainsKey(entityName))
        {
            whichAsset = Templates[entityName];
        }
        else
        {
            whichAsset = EntityTemplateBundle.GetGameObject(entityName);
        }


        if (whichAsset == null)
        {
            if (!supressError)
            {
                GameLog.error("Couldn't find an entity id'd by " + entityName);
            }
            return null;
        }
        GameObject result = null;

        // Only this one id is instantiated inside a StopWatch scope; every other id takes the
        // plain branch with the same result.
        if (entityName == "e_research_alchemy_elite_rune")
        {
            using (new StopWatch("Instantiate " + entityName))
            {
                result = UnityEngine.Object.Instantiate(whichAsset) as GameObject;
            }
        }
        else
        {
            result = UnityEngine.Object.Instantiate(whichAsset) as GameObject;
        }

        // The first message honours supressError; the second is logged regardless.
        if (result == null)
        {
            if (!supressError)
            {
                GameLog.error("Couldn't find an entity id'd by " + entityName);
            }
            GameLog.error("Found entity: " + entityName + ", but Instantiate() failed");
            return null;
        }
        // Forced inactive, whatever the state of the source object.
        result.SetActive(false);

        if (GameConstants.HIDE_ENTITY_TEMPLATES)
        {
            result.hideFlags = HideFlags.HideInHierarchy;
        }

	    
		result.GetComponent<HonorboundGameObjectComponent>().OnNewEntity();//So that the HonorboundGameObjEntityTemplateId is set properly
        var comps = result.GameComponents();
        for (int i = 0; i < comps.Length; i++)
        {
            // The main component already had OnNewEntity above, so it is skipped here and not
            // called twice.
            if (!(comps[i] is HonorboundGameObjectComponent))
            {
                (comps[i] as BaseComponent).OnNewEntity();
            }
        }

        return result;
    }

    /// <summary>
    /// Shared end of all three load paths.
    /// </summary>
    protected void entityLoadComplete()
    {
        TemplatesLoaded = true;
        if (onTemplatesLoaded != null)
        {
            onTemplatesLoaded();
        }
    }

    /// <summary>
    /// Builds a template on an existing GameObject, passing the manager's current Index.
    /// </summary>
    public void initializeEntityTemplate(GameObject entity, string entityName, Dictionary<string, object> entityData)
    {
        initializeEntityTemplate(entity, entityName, entityData, Index);
    }

    /// <summary>
    /// Adds the main component, then one component per key of entityData["components"], named as
    /// the key plus Component: a key Resource adds ResourceComponent. Each added component that is
    /// a BaseComponent is initialised with its sub-dictionary, and the entity is then registered
    /// through AddEntityTemplate.
    /// </summary>
    public void initializeEntityTemplate(GameObject entity, string entityName, Dictionary<string, object> entityData, EntityTemplateIndex Index)
    {
        entity.AddComponent("HonorboundGameObjectComponent");
        entity.GetComponent<HonorboundGameObjectComponent>().InitializeComponent(entityName, entityData);                       
        if (entityData.ContainsKey("components"))
        {
            var components = entityData["components"] as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> pair in components)
            {
                string componentType = pair.Key + "Component";
                
                // A component that isn't a BaseComponent is still added, but InitializeComponent
                // is not called on it.
                entity.AddComponent(componentType);
                BaseComponent component = (entity.GetComponent(componentType) as BaseComponent);
                if (component != null)
                {
                    component.InitializeComponent(entityName, (pair.Value as Dictionary<string, object>));
                }
            }       
        }
        AddEntityTemplate(entity, entityName);
    }

    /// <summary>
    /// Maps placeholder resource names to ids from the active generic event: event_currency to
    /// EventCurrencyId, secondary_currency to SecondaryCurrency, event_key to EntryKey, event_rune
    /// to EventPackCurrencyId, and event_key_1 to event_key_4 to EventKey1 to EventKey4. Each falls
    /// back to e_resource_coin when no generic event is active, the event isn't generic or the
    /// field is null. Any other name comes back unchanged; for example, event_key_2 with no active
    /// generic event gives e_resource_coin.
    /// </summary>
    public string ConvertSpecialResource(string resourceName)
    {
        if (resourceName == "event_currency")
        {
            string act_event = GameState.Player.GetActiveGenericEvent();
            if (act_event != null)
            {
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(act_event);
                EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
                if (ec.IsGeneric && ec.EventCurrencyId != null)
                {
                    resourceName = ec.EventCurrencyId;
                }
                else
                {
                    resourceName = "e_resource_coin";
                }
            }
            else
            {
                resourceName = "e_resource_coin";
            }
        }
        else if (resourceName == "secondary_currency")
        {
            string act_event = GameState.Player.GetActiveGenericEvent();
            if (act_event != null)
            {
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(act_event);
                EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
                if (ec.IsGeneric && ec.SecondaryCurrency != null)
                {
                    resourceName = ec.SecondaryCurrency;
                }
                else
                {
                    resourceName = "e_resource_coin";
                }
            }
            else
            {
                resourceName = "e_resource_coin";
            }
        }
        else if (resourceName == "event_key")
        {
            string act_event = GameState.Player.GetActiveGenericEvent();
            if (act_event != null)
            {
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(act_event);
                EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
                if (ec.IsGeneric && ec.EntryKey != null)
                {
                    resourceName = ec.EntryKey;
                }
                else
                {
                    resourceName = "e_resource_coin";
                }
            }
            else
            {
                resourceName = "e_resource_coin";
            }
        }
        else if (resourceName == "event_rune")
        {
            string act_event = GameState.Player.GetActiveGenericEvent();
            if (act_event != null)
            {
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(act_event);
                EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
                if (ec.IsGeneric && ec.EventPackCurrencyId != null)
                {
                    resourceName = ec.EventPackCurrencyId;
                }
                else
                {
                    resourceName = "e_resource_coin";
                }
            }
            else
            {
                resourceName = "e_resource_coin";
            }
        }
        else if (resourceName == "event_key_1")
        {
            string act_event = GameState.Player.GetActiveGenericEvent();
            if (act_event != null)
            {
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(act_event);
                EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
                if (ec.IsGeneric && ec.EventKey1 != null)
                {
                    resourceName = ec.EventKey1;
                }
                else
                {
                    resourceName = "e_resource_coin";
                }
            }
            else
            {
                resourceName = "e_resource_coin";
            }
        }
        else if (resourceName == "event_key_2")
        {
            string act_event = GameState.Player.GetActiveGenericEvent();
            if (act_event != null)
            {
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(act_event);
                EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
                if (ec.IsGeneric && ec.EventKey2 != null)
                {
                    resourceName = ec.EventKey2;
                }
                else
                {
                    resourceName = "e_resource_coin";
                }
            }
            else
            {
                resourceName = "e_resource_coin";
            }
        }
        else if (resourceName == "event_key_3")
        {
            string act_event = GameState.Player.GetActiveGenericEvent();
            if (act_event != null)
            {
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(act_event);
                EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
                if (ec.IsGeneric && ec.EventKey3 != null)
                {
                    resourceName = ec.EventKey3;
                }
                else
                {
                    resourceName = "e_resource_coin";
                }
            }
            else
            {
                resourceName = "e_resource_coin";
            }
        }
        else if (resourceName == "event_key_4")
        {
            string act_event = GameState.Player.GetActiveGenericEvent();
            if (act_event != null)
            {
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(act_event);
                EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
                if (ec.IsGeneric && ec.EventKey4 != null)
                {
                    resourceName = ec.EventKey4;
                }
                else
                {
                    resourceName = "e_resource_coin";
                }
            }
            else
            {
                resourceName = "e_resource_coin";
            }
        }

       
        return resourceName;
    }

    /// <summary>
    /// Entries that aren't string-keyed dictionaries are skipped.
    /// </summary>
    public void LoadRuntimeEntities(List<object> entities)
    {
        foreach (object e in entities)
        {
            Dictionary<string, object> entityData = e as Dictionary<string, object>;
            if (entityData != null)
            {
                LoadRuntimeEntity(entityData);
            }
        }
    }

    /// <summary>
    /// For each active event whose EventsComponent is generic and names an EventPackCurrencyId,
    /// registers two discount rates for that currency, starting from PremiumConversionRate. If the
    /// event isn't marked over and its End is within ReducedPriceStartHours, ReducedPrice replaces
    /// the base rate, provided both settings are positive. Events whose currency template or
    /// ResourceComponent is missing are skipped.
    /// </summary>
    public void PopulateBulkDiscountsByConvention ()
    {
        // Populate List of Events with Premium Currency Templates
        List<string> eventsWithPremCurrencyList = new List<string>();
        List<string> ListOfEvents = GameState.Player.GetActiveEvents();
        // PlayerNowTime divided by 1000 gives seconds, and the End time it is compared with below
        // is treated as seconds as well.
        long currentServerTime = GameState.Player.PlayerNowTime / 1000;
        foreach (var eventId in ListOfEvents) {
            var eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventId);
            EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
            if (ec != null && ec.IsGeneric && ec.EventPackCurrencyId != null) {
                // Get info from premium event currency template
                GameObject premiumCurrencyTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ec.EventPackCurrencyId);
                if (premiumCurrencyTemplate == null) {
                    continue;
                }
                ResourceComponent premiumCurrencyResourceComponent = premiumCurrencyTemplate.GetComponent<ResourceComponent>();
                if (premiumCurrencyResourceComponent == null) {
                    continue;
                }
                double premCurrencyRate = premiumCurrencyResourceComponent.PremiumConversionRate;
                // Is this event active? If the event is actually active then we should set a rate for a price reduction.
                if ((GameState.Player.Events.ContainsKey(eventId) && (GameState.Player.Events[eventId]["status"] as string) == "over")) {
                    // Do nothing
                } else if (ServiceLocator.EventsManager.GetCurrentEventTimes(eventId).ContainsKey("End")) {
                    Dictionary<string, long> eventTimes = ServiceLocator.EventsManager.GetCurrentEventTimes(eventId);
                    long eventEndTime = eventTimes["End"];
                    long eventTtl = eventEndTime - currentServerTime;
                    // Has config specified a reduced price and is the event at that threshold?
                    if (premiumCurrencyResourceComponent.ReducedPriceStartHours > 0 && premiumCurrencyResourceComponent.ReducedPrice > 0) {
                        // Integer division truncates: 7199 seconds left counts as 1 hour, so with
                        // ReducedPriceStartHours 1 the reduced price applies.
                        long eventTtlInHours = eventTtl / 3600;
                        if (eventTtlInHours <= premiumCurrencyResourceComponent.ReducedPriceStartHours) {
                            premCurrencyRate = premiumCurrencyResourceComponent.ReducedPrice;
                        }
                    }
                }
                eventsWithPremCurrencyList.Add(ec.EventPackCurrencyId);
                ServiceLocator.PremiumCurrencyManager.addDiscountRate(ec.EventPackCurrencyId, 1, premCurrencyRate);
                // The tier-10 value is nine times the rate, rounded down to a multiple of 100. A
                // rate of 250 gives 9 * 250 / 100 = 22.5, floored to 22, times 100 = 2200.
                ServiceLocator.PremiumCurrencyManager.addDiscountRate(ec.EventPackCurrencyId, 10,
                    100 * Mathf.Floor((float) (9 * premCurrencyRate / 100)));
            }
        }
    }

    /// <summary>
    /// Builds an inactive template GameObject from one entity dictionary and caches it under its
    /// name, replacing any entry of that name. Dictionaries without a name key are ignored, and
    /// components are created the same way as in initializeEntityTemplate.
    /// </summary>
    public void LoadRuntimeEntity(Dictionary<string, object> entityData)
    {
        if (entityData.ContainsKey("name"))
        {
            string entityName = entityData["name"] as string;
            GameLog.warn("Loaded runtime entity " + entityName);
            GameObject entity = new GameObject(entityName);
            // Deactivated before any component is added, so the components don't get Awake or
            // OnEnable while the object stays inactive.
            entity.SetActive(false);

            entity.AddComponent("HonorboundGameObjectComponent");
            entity.GetComponent<HonorboundGameObjectComponent>().InitializeComponent(entityName, entityData);
            if (entityData.ContainsKey("components"))
            {
                var components = entityData["components"] as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> pair in components)
                {
                    string componentType = pair.Key + "Component";

                    entity.AddComponent(componentType);
                    BaseComponent component = (entity.GetComponent(componentType) as BaseComponent);
                    if (component != null)
                    {
                        component.InitializeComponent(entityName, (pair.Value as Dictionary<string, object>));
                    }
                }
            }

            Templates[entityName] = entity;
            // When Index is still null the template is only cached, not registered.
            if (Index != null)
            {
                Index.AddEntityTemplate(entity);
            }
        }
    }

    /// <summary>
    /// Caches entity under entityName, replacing any earlier entry, and registers it with Index
    /// once an index is loaded.
    /// </summary>
    public void AddEntityTemplate(GameObject entity, string entityName)
    {
        Templates[entityName] = entity;
        if (Index != null)
        {
            Index.AddEntityTemplate(entity);
        }
    }
}
