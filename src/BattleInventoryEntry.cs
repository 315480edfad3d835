/*
 * Drives one item button in the battle inventory panel. It shows either how many of the item the
 * player owns, less uses already queued, or the item's purchase price. A click passes the
 * ControlPanel's checks and then either hands the item to ControlPanel.OnItemClicked or opens a
 * purchase popup, whose result comes back through PurchaseSuccess or PurchaseFailed by message
 * name.
 */
using System;
using System.Collections;
using UnityEngine;

public class BattleInventoryEntry : MonoBehaviour
{
	
	public string itemName {get;protected set; }
	public BattleInventoryPanel ControlPanel;
	
	protected GameObject 	buffItemGo;
	/// <summary>
	/// Uses queued but not yet applied; the shown quantity is currentQuant minus this.
	/// </summary>
	protected int 			numberPending;
	protected double 		currentQuant;
	
	public ParticleSystem	ClickEffect;
	public GameObject CostRoot;
	public tk2dTextMesh CostText;
	public tk2dTextMesh QuantityText;
	public tk2dTextMesh PendingText;
	public GameObject IconRoot;
	
	public void Setup( string a_itemName ) {
		itemName = a_itemName;
		// Reset runs before the icon fetch and needs itemName set, since it looks up the template
		// and the resource by that name.
		Reset();
		GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemName);
		string iconName = prefab.GetComponent<IconComponent>().Default;
		ServiceLocator.ResourceCache.FetchIconComponentAsset(iconName, gameObject, (inventoryItemIcon)=>{
			inventoryItemIcon.layer = IconRoot.layer;
			inventoryItemIcon.transform.parent = IconRoot.transform;
			inventoryItemIcon.transform.localPosition = new Vector3(0, 0, -5);
		});
	}

	public void Reset() {
		numberPending = 0;
		PendingText.gameObject.SetActive(false);
		buffItemGo = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemName);
		currentQuant = GameState.Player.GetResourceValue(itemName);
		if ( currentQuant > 0 ) {
			CostRoot.SetActive(false);
			updateQuantityText();
		} else {
			// The price is the first requirement of the template's Purchase requirement set,
			// converted to an int.
			int cost = Convert.ToInt32(buffItemGo.GetComponent<MarketComponent>().ComputedCosts.GetRequirementSetByName("Purchase").Requirements[0].Value);
			CostText.text = cost.ToString();
			CostText.Commit();
			CostRoot.SetActive(true);
			QuantityText.gameObject.SetActive(false);
		}
	}
	
	protected void updateQuantityText() {
		// For example, 3 owned with 1 pending shows 2.
		QuantityText.text = (currentQuant - numberPending).ToString();
		QuantityText.Commit();
		QuantityText.gameObject.SetActive(true);
	}
	
	public void IncrementPending() {
		numberPending++;
		PendingText.text = numberPending.ToString();
		PendingText.Commit();
		PendingText.gameObject.SetActive(true);
		updateQuantityText();
	}
	
	public void OnItemClicked(tk2dButton button) {
		// Checks run in order: panel capacity, then a capturable target, then available quantity.
		// The item is used only when all pass; an empty stock opens the purchase popup instead.
		if ( !ControlPanel.CanAddBuffItem() ) {
            //Display max capacity visuals...
			FlyupStatusText.Show( "Max Used", string.Empty, IconRoot.transform.position );
            NegativeFeedbackShake();
			return;
		} 
        else if (!ControlPanel.HasCapturableTarget())
        {
            //Display nothing to capture visuals...
            FlyupStatusText.Show("Can't Capture", string.Empty, IconRoot.transform.position);
            NegativeFeedbackShake();
            return;
        }
        else if (currentQuant - numberPending > 0) {
			ServiceLocator.SoundManager.PlayClip("UI_select_ability_01");
			ClickEffect.gameObject.SetActive(true);
			ClickEffect.Play();
			ControlPanel.OnItemClicked(itemName);
		} else {
			//show impulse buy
			showImpulseBuy();
		}
	}

	public void NegativeFeedbackShake() {
		// Shakes the button 10 units along x over half a second in local space.
		Hashtable args = new Hashtable();
		args.Add("x", 10f);
		args.Add("time", 0.5f);
		args.Add("islocal", true);
		
		iTween.ShakePosition(gameObject, args);
	}

	protected void showImpulseBuy() {
		ConfirmPurchasePopupBehavior popup = ConfirmPurchasePopupBehavior.Open();
		popup.ObjectToBuy = buffItemGo;
		// The popup reports back by sending these message names to this object.
		popup.CallBackTarget = this.gameObject;
		popup.SuccessMessage = "PurchaseSuccess";
		popup.FailMessage = "PurchaseFailed";
		popup.Layout();
	}
	
	public void PurchaseSuccess(ResourceComponent resourceCom) {
        
		// A null resource component means nothing was bought. Otherwise the count is refreshed and
		// the bought item is used right away.
		if (resourceCom != null) {
            currentQuant = GameState.Player.GetResourceValue(itemName);
            CostRoot.SetActive(false);
			updateQuantityText();
			ControlPanel.OnItemClicked(itemName);
		}
	}
	
	public void PurchaseFailed() {
	}
}
