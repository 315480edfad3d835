/*
 * Loads a limited-time offer's settings from component data, each key optional, then derives
 * display values from them: a location-to-sprite lookup built lazily on first read, the seconds
 * left in the current surfacing, and a pre-discount price string rebuilt from the linked
 * purchase's formatted price. The purchase template is found through the Android linked id.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Globalization;

[Serializable]
public class LimitedTimeOfferComponent : BaseComponent
{
    public const string PRESENTATION_TOWNPOPUP = "town_popup";
    public const string PRESENTATION_TOWNHUD = "town_hud";
    public const string PRESENTATION_STOREFRONT = "shop_storefront";
    public const string PRESENTATION_SHOP_TREASURES = "shop_treasures";

    public const string SHOW_TYPE_ALWAYS_SHOW = "always_show";
    public const string SHOW_TYPE_SHOW_ONCE = "show_once";

    public string ltoName;
    public string ltoDesc;
    public string Type;
    public string Config;
    public string Event;
    public double DiscountPercentage;
    public int SurfacingPriority;

    public RequirementCollection Requirements;

    public string PopupCounterGrant;
    public bool HideWhenPurchased;

    public double InitialSurfaceTime;   //seconds
    public double ResurfaceTime;        //seconds
    /// <summary>
    /// Seconds, since GetRemainingSurfaceTimeInSeconds subtracts elapsed seconds from it.
    /// </summary>
    public double SurfaceDuration;

    public string SurfaceShowType;
    public bool IsSurfaced;
    /// <summary>
    /// Milliseconds on the same clock as ServiceLocator.time.gameTime.
    /// </summary>
    public double LastSurfaceDateInMS;
    public double starttime,
                  endtime;

    public List<SurfacingLocationData> SurfacingLocations;
    /// <summary>
    /// Cache behind SurfacingSpriteNames; it is built once and not rebuilt if SurfacingLocations
    /// changes later.
    /// </summary>
    private Dictionary<string, string> m_surfacingSpriteNames;
    public string AssetBundle;

    public List<string> DisabledShopItems;

    // Used by Analytics, the IAP that would get triggered if the player triggers a purchase of the LTO offer.
    // IF this happens, the LTO should NOT appear again.
    public string iOSLinkedIapId;
	public string AndroidLinkedIapId;

    public Dictionary<string, string> SurfacingSpriteNames
    {
        get
        {
            if (m_surfacingSpriteNames == null)
            {
                m_surfacingSpriteNames = new Dictionary<string, string>();

                foreach (SurfacingLocationData loc in this.SurfacingLocations)
                {
                    // Indexer assignment means a later entry with the same Location replaces an
                    // earlier one instead of throwing.
                    m_surfacingSpriteNames[loc.Location] = loc.SpriteName;
                }
            }

            return m_surfacingSpriteNames;
        }
    }

    public LimitedTimeOfferComponent()
    {
    }

    [Serializable]
    public class SurfacingLocationData
    {
        public string Location;
        public string SpriteName;
    }

    /// <summary>
    /// Every key is optional, so a missing key leaves its field as it was, and a null componentData
    /// leaves the whole component unchanged.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        if(componentData != null)
        {
            if (componentData.ContainsKey("Type"))
            {
                Type = componentData["Type"] as string;
            }

            if (componentData.ContainsKey("Config"))
            {
                Config = componentData["Config"] as string;
            }

            if (componentData.ContainsKey("Event"))
            {
                Event = componentData["Event"] as string;
            }

            if (componentData.ContainsKey("ltoName"))
            {
                ltoName = componentData["ltoName"] as string;
            }
                        
            if (componentData.ContainsKey("ltoDesc"))
            {
                ltoDesc = componentData["ltoDesc"] as string;
            }

            if (componentData.ContainsKey("LinkedIAP"))
            {
                // LinkedIAP is a dict: { ios = "", android = "" }, for the interface to know
                //    which one was purchased.

                var dict = componentData["LinkedIAP"] as Dictionary<string, object>;

                if (dict != null)
                {
                    if (dict.ContainsKey("ios"))
                    {
                        iOSLinkedIapId = Convert.ToString(dict["ios"]);
                    }
                    if (dict.ContainsKey("android"))
                    {
						AndroidLinkedIapId = Convert.ToString(dict["android"]);
                    }
                }
            }

            if (componentData.ContainsKey("DiscountPercentage"))
            {
                DiscountPercentage = Convert.ToDouble(componentData["DiscountPercentage"]);
            }

            if (componentData.ContainsKey("Requirements"))
            {
                Requirements = new RequirementCollection();
                Requirements.Initialize(componentData["Requirements"] as Dictionary<string, object>);
            }

            if (componentData.ContainsKey("PopupCounterGrant"))
            {
                PopupCounterGrant = componentData["PopupCounterGrant"] as string;
            }

            if (componentData.ContainsKey("SurfacingPriority"))
            {
                SurfacingPriority = Convert.ToInt32(componentData["SurfacingPriority"]);
            }

            if (componentData.ContainsKey("HideWhenPurchased"))
            {
                HideWhenPurchased = Convert.ToBoolean(componentData["HideWhenPurchased"]);
            }

            if (componentData.ContainsKey("InitialSurfaceTime"))
            {
                InitialSurfaceTime = Convert.ToDouble(componentData["InitialSurfaceTime"]);
            }
            
            if (componentData.ContainsKey("ResurfaceTime"))
            {
                ResurfaceTime = Convert.ToDouble(componentData["ResurfaceTime"]);
            }

            if (componentData.ContainsKey("SurfaceDuration"))
            {
                SurfaceDuration = Convert.ToDouble(componentData["SurfaceDuration"]);
            }

            if (componentData.ContainsKey("SurfaceShowType"))
            {
                SurfaceShowType = Convert.ToString(componentData["SurfaceShowType"]);
            }
            
            if (componentData.ContainsKey("SurfacingLocations"))
            {
                SurfacingLocations = new List<SurfacingLocationData>();

                List<object> locations = componentData["SurfacingLocations"] as List<object>;
                
                if (locations != null)
                {
                    foreach (object entry in locations)
                    {
                        Dictionary<string, object> locData = entry as Dictionary<string, object>;

                        if (locData != null)
                        {
                            SurfacingLocationData newLocData = new SurfacingLocationData();

                            if (locData.ContainsKey("Location"))
                            {
                                newLocData.Location = locData["Location"] as string;
                            }
                            
                            if (locData.ContainsKey("SpriteName"))
                            {
                                newLocData.SpriteName = locData["SpriteName"] as string;
                            }

                            this.SurfacingLocations.Add(newLocData);
                        }
                    }
                }
            }

            if (componentData.ContainsKey("AssetBundle"))
            {
                this.AssetBundle = componentData["AssetBundle"] as string;
            }
            
            if (componentData.ContainsKey("DisabledShopItems"))
            {
                var shopItems = componentData["DisabledShopItems"] as List<object>;

                if (shopItems != null)
                {
                    DisabledShopItems = new List<string>();
                    foreach(var item in shopItems)
                    {
                        DisabledShopItems.Add(Convert.ToString(item));
                    }
                }
            }
        }
    }

    public double GetRemainingSurfaceTimeInSeconds()
    {
        // The millisecond gap is divided by 1000 to compare with SurfaceDuration in seconds: a
        // duration of 3600 with 600000 ms elapsed leaves 3000, and the result goes negative once
        // the duration has passed.
        return SurfaceDuration - (((ServiceLocator.time.gameTime - LastSurfaceDateInMS) / 1000.0f));
    }

    public string GetOfferUsualPrice(InAppPurchaseComponent iap = null)
    {
        if (DiscountPercentage > 0)
        {
            // Undoes the discount: a DiscountPercentage of 20 gives 1 / (80 / 100) = 1.25.
            double multiplier = 1.0 / ((100 - DiscountPercentage) / 100);

            if (iap == null)
            {
                GameObject linkedEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(LinkedIap, false);

                if (linkedEntity != null)
                    iap = linkedEntity.GetComponent<InAppPurchaseComponent>();
            }

            if (iap != null && !string.IsNullOrEmpty(iap.FormattedPrice))
            {
                string priceWithDot = iap.FormattedPrice.Replace(',', '.'); // for iOS prices with ,00, it would seem.. 
                // Matches an optional leading currency symbol, the number, and a trailing symbol
                // only when no leading one was found; replacing with group 2 keeps the digits, so
                // $4.99 becomes 4.99.
                Regex reg = new Regex(@"(\p{Sc}\s?)?(\d+\.?((?<=\.)\d+)?)(?(1)|\s?\p{Sc})?", RegexOptions.None); // break any currency formatting
                string priceOnly = reg.Replace(priceWithDot, "$2");

                // Any parse failure falls through to the empty string below.
                try
                {
                    double oldPrice = double.Parse(priceOnly, NumberStyles.Any);

                    // Rounds to a whole unit, then subtracts a cent: 7.99 * 1.25 = 9.9875 rounds
                    // to 10 and becomes 9.99.
                    double fullPrice = Math.Round((oldPrice * multiplier), MidpointRounding.AwayFromZero) - 0.01d;

                    return fullPrice.ToString("N2");
                }
                catch (Exception)
                {
                }
            }
        }

        // Returned when there is no discount, no formatted price, or the price can't be parsed.
        return string.Empty;
    }

	/// <summary>
	/// Returns the Android id; GetOfferUsualPrice looks the purchase template up by it when no
	/// component is passed.
	/// </summary>
	public string LinkedIap { get { return AndroidLinkedIapId; } }
}
