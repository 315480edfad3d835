/*
 * Holds the shop layout read from entity data: shelves of entries, bundle frames and timed
 * specials. InitializeComponent parses the Specials, Shelves and Bundles subtrees and records a
 * category version number per shelf. For each shelf entry with an ExpiresOn value, it rewrites the
 * item template's Visible market requirement through handleExpiration. LoadLiveData runs after
 * that, placing card packs tied to the player's active events and generic card packs on the
 * CardPacks shelf and adding their frames to Bundles, once per instance. The getters read the
 * parsed lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopConfigurationComponent : BaseComponent 
{
    public const string SHELF_ITEMS = "Consumables";
    public const string SHELF_CARDPACKS = "CardPacks";
    public const string SHELF_TREASURES = "Treasure";
    public const string SHELF_GEARPACKS = "GearPacks";
    public const string STOREFRONT = "StoreFront";

    public List<ShelfData> Shelves;
    public List<ShopBundle> Bundles;
    public List<SpecialData> Specials;

    /// <summary>
    /// Each version is read from its own shelf's subtree and stays 0 when that shelf or key is
    /// missing; ShopHeroCategoryVersion comes from the CardPacks shelf.
    /// </summary>
    public int ShopItemCategoryVersion = 0;
    public int ShopGearCategoryVersion = 0;
    public int ShopTreasureCategoryVersion = 0;
    public int ShopHeroCategoryVersion = 0;
    public int ShopStoreFrontCategoryVersion = 0;

    /// <summary>
    /// Set at the end of LoadLiveData so a repeat call adds nothing.
    /// </summary>
    protected bool hasLoadedLiveData = false;

    /// <summary>
    /// Replaces all three lists and leaves hasLoadedLiveData alone, so run this before
    /// LoadLiveData. Entries that are not dictionaries are skipped, and a missing Item or time key
    /// leaves that field null. A shelf entry's ExpiresOn is not stored; it is applied to the item's
    /// template, and only when Item is also present. Each key of each Bundles dictionary becomes
    /// its own ShopBundle, so {"Frame":"Gold"} gives BundleType Frame and BundleId Gold, and a
    /// non-string value gives a null id.
    /// </summary>
    public override void InitializeComponent( string entityName, Dictionary<string, object> componentData )
    {
        Bundles = new List<ShopBundle>();
        Shelves = new List<ShelfData>();
        Specials = new List<SpecialData>();

        // read specials
        if( componentData.ContainsKey( "Specials" ) )
        {
            Dictionary<string, object> specialData = componentData.GetSubtree( "Specials" );
            if( specialData.ContainsKey( "Contents" ) )
            {
                List<object> specialsList = specialData[ "Contents" ] as List<object>;
                foreach( object special in specialsList )
                {
                    Dictionary<string, object> dict = special as Dictionary<string, object>;
                    if( dict != null )
                    {
                        SpecialData data = new SpecialData();
                        if( dict.ContainsKey( "Item" ) )
                        {
                            data.EntityId = dict[ "Item" ].ToString();
                        }
                        if( dict.ContainsKey( "ExpiresOn" ) )
                        {
                            data.ExpireTime = dict[ "ExpiresOn" ].ToString();
                        }
                        
                        Specials.Add( data );
                    }
                }
            }
        }

        if( componentData.ContainsKey( "Shelves" ) )
        {
            Dictionary<string, object> shelves = componentData.GetSubtree( "Shelves" );

            foreach( string shelfName in shelves.Keys )
            {
                ShelfData shelf = new ShelfData();

                shelf.ShelfName = shelfName;

                shelf.Contents = new List<EntryData>();

                Dictionary<string, object> shelfContentsDict = shelves.GetSubtree( shelfName );
                if( shelfContentsDict.ContainsKey( "Contents" ) )
                {
                    List<object> contentsList = shelfContentsDict[ "Contents" ] as List<object>;

                    foreach( object content in contentsList )
                    {
                        Dictionary<string, object> dict = content as Dictionary<string, object>;
                        if( dict != null )
                        {
                            EntryData data = new EntryData();
                            if( dict.ContainsKey( "Item" ) )
                            {
                                data.EntityId = dict[ "Item" ].ToString();
                            }
                            if( dict.ContainsKey( "NewTime" ) )
                            {
                                data.NewTime = dict[ "NewTime" ].ToString();
                            }
                            
                            if( dict.ContainsKey(  "ExpiresOn" ) && dict.ContainsKey( "Item" ) )
                            {
                                handleExpiration( dict[ "Item" ].ToString(), dict[ "ExpiresOn" ].ToString() );
                            }

                            shelf.Contents.Add( data );
                        }

                    }
                }

                if( shelfName == SHELF_ITEMS )
                {
                    if( shelves.GetSubtree( shelfName ).ContainsKey( "ShopItemCategoryVersion" ) )
                    {
                        ShopItemCategoryVersion = System.Convert.ToInt32( shelves.GetSubtree( shelfName )[ "ShopItemCategoryVersion" ] );
                    }
                }
                if( shelfName == SHELF_CARDPACKS)
                {
                    if( shelves.GetSubtree( shelfName ).ContainsKey( "ShopHeroCategoryVersion" ) )
                    {
                        ShopHeroCategoryVersion = System.Convert.ToInt32( shelves.GetSubtree( shelfName )[ "ShopHeroCategoryVersion" ] );
                    }
                }
                if( shelfName == SHELF_TREASURES )
                {
                    if( shelves.GetSubtree( shelfName ).ContainsKey( "ShopTreasureCategoryVersion" ) )
                    {
                        ShopTreasureCategoryVersion = System.Convert.ToInt32( shelves.GetSubtree( shelfName )[ "ShopTreasureCategoryVersion" ] );
                    }
                }
                if( shelfName == SHELF_GEARPACKS )
                {
                    if( shelves.GetSubtree( shelfName ).ContainsKey( "ShopGearCategoryVersion" ) )
                    {
                        ShopGearCategoryVersion = System.Convert.ToInt32( shelves.GetSubtree( shelfName )[ "ShopGearCategoryVersion" ] );
                    }
                }
                if( shelfName == STOREFRONT )
                {
                    if( shelves.GetSubtree( shelfName ).ContainsKey( "ShopStoreFrontCategoryVersion" ) )
                    {
                        ShopStoreFrontCategoryVersion = System.Convert.ToInt32( shelves.GetSubtree( shelfName )[ "ShopStoreFrontCategoryVersion" ] );
                    }
                }

                

                Shelves.Add( shelf );
            }
        }
        if( componentData.ContainsKey( "Bundles" ) )
        {
            List<object> bundles = componentData[ "Bundles" ] as List<object>;

            foreach( object bundle in bundles )
            {
                Dictionary<string, object> dict = bundle as Dictionary<string, object>;
                if( dict != null )
                {
                    foreach( string key in dict.Keys )
                    {
                        ShopBundle newBundle = new ShopBundle();
                        newBundle.BundleType = key;
                        newBundle.BundleId = dict[ key ] as string;
                        Bundles.Add( newBundle );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Edits the entity template's MarketComponent so its Visible requirement set holds a
    /// TimestampRequirement for the given date, or drops that requirement when expiresOn is
    /// "never". Unknown templates and templates without a market are left unchanged.
    /// </summary>
    private void handleExpiration( string entityId, string expiresOn )
    {
        GameObject obj = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityId, false );
        if( obj != null )
        {
            MarketComponent market = obj.GetComponent<MarketComponent>();
            if( market != null )
            {
                // Ends as the slot to overwrite: 0 in a newly made set, the position of an
                // existing timestamp requirement, or the old length after the array grows.
                int insertIndex = 0;

                RequirementSet visibileRequirementSet = market.Requirements.GetRequirementSetByName( "Visible" );
                if( visibileRequirementSet == null )
                {
                    // With no Visible set and no expiry there is nothing to remove, so no set is
                    // created.
                    if( expiresOn == "never" )
                    {
                        return;
                    }
                    else
                    {
                        visibileRequirementSet = new RequirementSet();
                        visibileRequirementSet.RequirementName = "Visible";
                        // One slot, filled at index 0 below.
                        visibileRequirementSet.Requirements = new Requirement[ 1 ];
                        market.Requirements.RequirementsByName.Add( visibileRequirementSet ); 
                    }                       
                }
                else
                {
                    // find index of timestamp requirement
                    for( insertIndex = 0; insertIndex < visibileRequirementSet.Requirements.Length; ++insertIndex )
                    {
                        // Only the first TimestampRequirement found is removed or replaced.
                        if( visibileRequirementSet.Requirements[ insertIndex ].Type == "TimestampRequirement" )
                        {
                            if( expiresOn == "never" )
                            {
                                // The array is rebuilt through a List because arrays cannot
                                // shrink.
                                List<Requirement>  list = new List<Requirement>( visibileRequirementSet.Requirements );
                                list.RemoveAt( insertIndex );
                                visibileRequirementSet.Requirements = list.ToArray();
                                return;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    // The loop found no timestamp requirement. For a set holding 2 other
                    // requirements, insertIndex is 2, the array grows to 3 and slot 2 is filled
                    // below.
                    if( insertIndex == visibileRequirementSet.Requirements.Length )
                    {
                        if( expiresOn == "never" )
                        {
                            return;
                        }
                        List<Requirement> grown = new List<Requirement>( visibileRequirementSet.Requirements );
                        grown.Add( new Requirement() );
                        visibileRequirementSet.Requirements = grown.ToArray();
                    }
                }

                Requirement timestampRequirement = new Requirement();
                timestampRequirement.Type = "TimestampRequirement";
                // The expiry date string is converted to a Unix timestamp for the requirement's
                // value.
                timestampRequirement.Value = GameTime.DateTimeToUnixTimestamp( GameTime.DateStringToDateTime( expiresOn ) );
                timestampRequirement.CheckType = "<=";
                visibileRequirementSet.Requirements[ insertIndex ] = timestampRequirement;
            }
        }
        
            
    }

    /// <summary>
    /// Linear scan that keeps the last match, so with duplicate names the later shelf is returned;
    /// returns null when no shelf has that name.
    /// </summary>
    public ShelfData GetShelfData( string shelfName )
    {
        ShelfData shelf = null;
        foreach( ShelfData d in Shelves )
        {
            if( d.ShelfName == shelfName )
            {
                shelf = d;
            }
        }

        return shelf;
    }

    public List<SpecialData> GetSpecialsData()
    {
        // Returns the component's own list, so changes a caller makes show up here.
        return Specials;
    }

    /// <summary>
    /// Collapses Bundles into a type-to-id map. A later bundle of the same type overwrites an
    /// earlier one, so frames that LoadLiveData appends replace configured ones of the same type.
    /// </summary>
    public Dictionary<string, string> GetBundlesRequired()
    {
        Dictionary<string, string> required = new Dictionary<string, string>();
        foreach( ShopBundle bundle in Bundles )
        {
            required[ bundle.BundleType ] = bundle.BundleId;
        }
        return required;
    }

    public void LoadLiveData()
    {
        // we only want to do this once.
        if( hasLoadedLiveData == false )
        {
            // Template ids already placed on the shelf; the generic-pack pass below skips these.
            List<string> nonGenericCardPacks = new List<string>();

            // Requires the CardPacks shelf from InitializeComponent, since its Contents receive
            // every insert below.
            ShelfData packShelf = GetShelfData( SHELF_CARDPACKS );

            List<string> eventIds = GameState.Player.GetActiveEvents();
            foreach( string entityId in eventIds )
            {
                GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityId, false );
                EventsComponent events = go.GetComponent<EventsComponent>();
                // Events not flagged generic are skipped entirely, including their secondary pack.
                if( events.IsGeneric == false )
                    continue;
                string primaryPackId = events.PrimaryCardPack;
                if( string.IsNullOrEmpty( primaryPackId ) == false )
                {
                    GameObject packObject = ServiceLocator.EntityTemplates.getEntityTemplateByName( primaryPackId, false );
                    if( packObject != null )
                    {
                        MarketComponent market = packObject.GetComponent<MarketComponent>();
                        if( market != null )
                        {
                            ShopBundle bundle = new ShopBundle();
                            bundle.BundleType = market.MarketFrame;
                            // Type and id are both the pack's market frame, unchanged.
                            bundle.BundleId = market.MarketFrame;
                            Bundles.Add( bundle );

                            EntryData entry = new EntryData();
                            entry.EntityId = primaryPackId;
                            // Live entries always carry ExpireTime 0 and NewTime "0".
                            entry.ExpireTime = 0;
                            entry.NewTime = "0";
                            // Inserted after the shelf's first entry, which needs at least one
                            // entry. With several events, each later primary pack lands at index 1
                            // and pushes earlier ones down.
                            packShelf.Contents.Insert( 1, entry );

                            nonGenericCardPacks.Add( primaryPackId );
                        }
                    }
                }

                string secondaryPackId = events.SecondaryCardPack;
                if( string.IsNullOrEmpty( secondaryPackId ) == false )
                {
                    GameObject packObject = ServiceLocator.EntityTemplates.getEntityTemplateByName( secondaryPackId, false );
                    if( packObject != null )
                    {
                        MarketComponent market = packObject.GetComponent<MarketComponent>();
                        // A secondary pack needs both components to be placed; a primary needs
                        // only the market.
                        CardPackComponent pack = packObject.GetComponent<CardPackComponent>();

                        if( market != null )
                        {

                            if( pack != null )
                            {
                                ShopBundle bundle = new ShopBundle();
                                bundle.BundleType = market.MarketFrame;
                                bundle.BundleId = market.MarketFrame;
                                // Secondary packs always get a shelf entry but add a bundle only
                                // when IsBundleStyle is set.
                                if( pack.IsBundleStyle )
                                {
                                    Bundles.Add( bundle );
                                }

                                EntryData entry = new EntryData();
                                entry.EntityId = secondaryPackId;
                                entry.ExpireTime = 0;
                                entry.NewTime = "0";
                                // Needs at least two entries. For shelf [A,B] with primary P and
                                // secondary S: P at 1 gives [A,P,B], then S at 2 gives [A,P,S,B].
                                packShelf.Contents.Insert( 2, entry );

                                nonGenericCardPacks.Add( secondaryPackId );
                            }
                        }
                    }
                }
            }

            // Second pass over every template tagged cardpack, adding the generic packs not
            // already placed.
            List<GameObject> cardPacks = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag( "cardpack" );

            foreach( GameObject pack in cardPacks )
            {
                // Skips packs placed by the event loop and packs already added by this loop.
                if( nonGenericCardPacks.Contains( pack.GetEntityTemplateId() ) == false )
                {
                    CardPackComponent cardPack = pack.GetComponent<CardPackComponent>();
                    if( cardPack != null )
                    {
                        if( cardPack.IsGeneric )
                        {
                            // Generic packs are expected to carry a MarketComponent; it is used
                            // without a check.
                            MarketComponent market = pack.GetComponent<MarketComponent>();

                            ShopBundle bundle = new ShopBundle();
                            // Removes every "10" from the frame name: "Frame10" becomes "Frame",
                            // and "A10B10" becomes "AB".
                            bundle.BundleType = market.MarketFrame.Replace( "10", string.Empty );
                            bundle.BundleId = market.MarketFrame.Replace( "10", string.Empty );
                            Bundles.Add( bundle );

                            EntryData entry = new EntryData();
                            entry.EntityId = pack.GetEntityTemplateId();
                            entry.ExpireTime = 0;
                            entry.NewTime = "0";
                            // Like primary event packs, each generic pack goes to index 1, ahead
                            // of packs inserted before it.
                            packShelf.Contents.Insert( 1, entry );

                            nonGenericCardPacks.Add( pack.GetEntityTemplateId() );
                        }
                    }
                }
            }

            // Set only after both passes complete; an exception partway leaves it false, so a
            // retry repeats the inserts made before the failure.
            hasLoadedLiveData = true;
        }

    }
}

[System.Serializable]
public class ShopBundle
{
    public string BundleId;
    public string BundleType;
}

[System.Serializable]
public class ShelfData
{
    public string ShelfName;
    public List<EntryData> Contents;
}

[System.Serializable]
public class EntryData
{
    public string EntityId;
    public string NewTime;
    /// <summary>
    /// A float here but a string in SpecialData; InitializeComponent never sets it, so parsed
    /// entries keep 0.
    /// </summary>
    public float ExpireTime;
}

[System.Serializable]
public class SpecialData
{
    public string EntityId;
    public string ExpireTime;
}
