/*
 * Shows one guild relic row with its icon, name, description and an action button that equips,
 * buys or stays locked. Setup fills the row from a relic template and calls SetButtonState, which
 * picks the equipped, owned or purchasable state, lays out aether costs for relics not yet owned
 * and disables the button for non-officers. OnBuyEquipClicked uses the owned flag set there to
 * either equip the relic or queue a purchase. onHandleSuccess then applies the purchase locally
 * and refreshes the parent tab.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GuildRelicEntry : MonoBehaviour
{
	public GuildRelicsInterior parentTab;
	public GearComponent Relic;
	public string relicId;

	public GameObject RelicIconAnchor;
	public tk2dTextMesh TitleText;
	public tk2dTextMesh DescriptionText;
	public GameObject AetherContainer;
	public List<tk2dTextMesh> aetherCosts;
	public List<GameObject> aetherCostIcons;
	public GameObject BuyEquipButton;
	public tk2dTextMesh ButtonLabel;
	public GameObject LockIcon;
	public GameObject Overlay;

	/// <summary>
	/// Set at the end of SetButtonState: true when the relic is equipped or in guild inventory,
	/// since the cost container is shown only for unowned relics.
	/// </summary>
	private bool owned = false;
	private bool purchaseAllowed = false;

	public virtual bool Setup( GameObject relicObj, bool isOfficer = false )
	{
		Relic = relicObj.GetComponent<GearComponent>();
		relicId = Relic.GetEntityTemplateId();
		gameObject.name = relicId;

		// With the default false, SetButtonState always ends with the button disabled.
		purchaseAllowed = isOfficer;

		SetButtonState();

		TitleText.text = HB.Loc(relicId, "Gear");
		TitleText.Commit();

		DescriptionText.text = HB.Loc(relicId+"fxDesc", "Gear");
		DescriptionText.Commit();

		// Prefers the Small icon and falls back to Default when Small is empty.
		string assetPath = relicObj.GetComponent<IconComponent>().Small;
		if ( string.IsNullOrEmpty( assetPath ) )
		{
			assetPath = relicObj.GetComponent<IconComponent>().Default;
		}

		ServiceLocator.ResourceCache.FetchIconComponentAsset( assetPath, gameObject, delegate( GameObject inventoryItemIcon ){
			// The fetch completes later; if this row was destroyed by then, the icon is destroyed
			// instead of parented to a dead anchor.
			if( this == null )
			{
				Destroy( inventoryItemIcon );
				return;
			}
			inventoryItemIcon.transform.parent = RelicIconAnchor.transform;
			inventoryItemIcon.layer = RelicIconAnchor.layer;
			inventoryItemIcon.transform.localPosition = Vector3.zero;
		});
		return true;
	}

	public void SetButtonState()
	{
		AetherContainer.SetActive( false );
		Overlay.SetActive( false );
		LockIcon.SetActive( false );

		// Equipped is checked before inventory, so an equipped relic never shows the equip button.
		if ( GameState.Player.Guild.ActiveRelics.Contains( Relic ) )
		{
			ButtonLabel.text = HB.Loc( "equipped" );
			BuyEquipButton.GetComponent<tk2dSprite>().LightGrayOut();
			BuyEquipButton.GetComponent<tk2dButton>().enabled = false;
		}
		else if ( GameState.Player.Guild.Inventory.Values.ContainsKey( Relic.GetEntityTemplateId() ) )
		{
			BuyEquipButton.GetComponent<tk2dSprite>().ResetGray();
			ButtonLabel.text = HB.Loc( "equip" );
			BuyEquipButton.GetComponent<tk2dButton>().enabled = true;
			BuyEquipButton.GetComponent<tk2dButton>().buttonUpSprite = "btn_blue_lg";
			BuyEquipButton.GetComponent<tk2dButton>().buttonPressedSprite = "btn_blue_lg_down";
			BuyEquipButton.GetComponent<tk2dButton>().buttonDownSprite = "btn_blue_lg_down";
			BuyEquipButton.GetComponent<tk2dSprite>().SetSprite( "btn_blue_lg" );
			BuyEquipButton.GetComponent<tk2dButton>().UpdateSpriteIds();
		}
		else
		{
			MarketComponent marketComponent = Relic.gameObject.GetComponent<MarketComponent>();
			
			if ( marketComponent.RequirementsMet )
			{
				BuyEquipButton.GetComponent<tk2dSprite>().ResetGray();
				BuyEquipButton.GetComponent<tk2dButton>().enabled = true;
				ButtonLabel.text = HB.Loc( "guild_buy_relic" );
			}
			else
			{
				LockIcon.SetActive( true );
				
				int reqLevel = marketComponent.Requirements.GetRequiredLevel( "Purchase", null );
				ButtonLabel.text = HB.LocWithParams( "guild_relic_level", Hash.Create( new object[] { "level", reqLevel.ToString() } ) );
				
				BuyEquipButton.GetComponent<tk2dSprite>().LightGrayOut();
				BuyEquipButton.GetComponent<tk2dButton>().enabled = false;
			}
				
			RequirementCollection costs = marketComponent.Costs;
			AetherContainer.SetActive( true );
			Requirement[] requirements = costs.GetRequirementSetByName( "Purchase" ).Requirements;
			// Each aether type in aetherOrder fills its own icon slot i from the matching Purchase
			// requirement k. With two or more costs x = -60 + 120 * (k % 2); with three or more y
			// = 14 - 28 * floor(k / 2), so k = 2 of 3 lands at (-60, -14).
			for( int i=0; i<AetherManager.aetherOrder.Length; ++i )
			{
				for( int k=0; k<requirements.Length; ++k  )
				{
					if ( AetherManager.aetherOrder[ i ] == requirements[ k ].CounterName )
					{
						aetherCostIcons[ i ].SetActive( true );
						aetherCosts[ i ].text = requirements[ k ].Value.ToString( "N0" );
						aetherCosts[ i ].Commit();

						if ( requirements.Length > 1 )
						{
							aetherCostIcons[ i ].transform.setLocalX( -60 + 120 * ( k % 2 ) );
						}
						if ( requirements.Length > 2 )
						{
							aetherCostIcons[ i ].transform.setLocalY( 14 - 28 * (float)( System.Math.Floor( (double)( k ) / 2 ) ) );
						}
						break;
					}
				}
			}
		}
		ButtonLabel.Commit();

		// Overrides whatever enabled state the branches above set.
		if ( !purchaseAllowed )
		{
			BuyEquipButton.GetComponent<tk2dSprite>().LightGrayOut();
			BuyEquipButton.GetComponent<tk2dButton>().enabled = false;
		}
		owned = !AetherContainer.activeSelf;
	}

	public void OnBuyEquipClicked()
	{
		// this is for the equip use case
		if ( owned )
		{
			// need to check if there is space to equip it
			if ( GameState.Player.Guild.ActiveRelics.Count < GameState.Player.Guild.GetRelicCapacity() )
			{
				GuildEquipRelicTransaction txn = new GuildEquipRelicTransaction( relicId, string.Empty );
				txn.queue();
				GameState.Player.Guild.Inventory.Values[ relicId ].Quantity = 0;
				GameState.Player.Guild.ActiveRelics.Add( Relic );
				
				SetButtonState();
				parentTab.ShowRelicState();
			}
			// prompt swap popup
			else
			{
				// opens a relic picking popup
				parentTab.SwapRelics( relicId );
			}
		}
		else
		{
			// gotta purchase the relic
			if ( Relic.gameObject.GetComponent<MarketComponent>().CostsMet && Relic.gameObject.GetComponent<MarketComponent>().RequirementsMet )
			{
				GuildBuyRelicTransaction buyTxn = new GuildBuyRelicTransaction( relicId );
				buyTxn.queue();
				buyTxn.SuccessCallback = new TransactionSuccessHandler( onHandleSuccess );
			}
			else
			{
				MainGame.Alert( HB.Loc( "guildpopup_not_enough_aether_title" ), HB.Loc( "guildpopup_not_enough_aether_body" ) );
				gameObject.MildShake();
			}
			
			// The parent is refreshed whether or not a purchase was queued.
			parentTab.DisplayAetherValues( true );

			SetButtonState();
			parentTab.ShowRelicState();
		}
	}

	public void onHandleSuccess( BaseTransaction txn )
	{
		// A result of Error forces a guild refresh and skips the local grant and cost.
		if ( txn.ResultsRaw.ContainsKey( "result" ) )
		{
			string transactionResult = txn.ResultsRaw["result"] as string;
			if( transactionResult == "Error")
			{
				parentTab.Owner.forceRefresh = true;
				GameState.Player.Guild.RefreshGuild();
				return;
			}
		}

		// On success the costs are spent locally, the purchase is counted in stats and one relic
		// is granted to the guild.
		Relic.gameObject.GetComponent<MarketComponent>().DoCosts(true);
		ServiceLocator.Stats.Count( "Guild.RelicBuy." + relicId );

		GameState.Player.Guild.GrantResource( relicId, 1 );

		parentTab.DisplayAetherValues( true );

		SetButtonState();
		parentTab.ShowRelicState();
	}
}
