/*
 * Popup shown when the player reaches a new arena title. Open builds it from the cached prefab,
 * fills it through SetupUI and registers it with the popup service. SetupUI also grants the
 * title's reward resource and queues a TitleCollectTransaction, so the reward is given each time
 * Open runs. Start plays the stinger sound, and CleanUp destroys the popup's object.
 */
using System.Collections.Generic;
using UnityEngine;
public class TitleUpPopup : PopupBehavior
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh RewardsText;
    public tk2dTextMesh NumRewardsText;
	public GameObject IconRoot;

	private string rewardName;
	private int numRewards;
	private double titleLevel;
	// Use this for initialization
	private void Start ()
	{	
        ServiceLocator.SoundManager.PlayClip("title_up_stinger");
	}
	
	private void SetupUI(double levelToShow)
	{
        titleLevel = levelToShow;

        // The level is cast to int to index TitleRewards, so 3.0 reads the entry at 3. That entry
        // pairs the reward template name with the amount.
        KeyValuePair<string,int> rewardsInfo = ServiceLocator.PvpTitleCurveManager.TitleRewards[(int)levelToShow];
        rewardName = rewardsInfo.Key;
        numRewards = rewardsInfo.Value;

        GameObject rewardEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(rewardName);
        string rewardIconName = rewardEntity.GetComponent<IconComponent>().Default;
        RewardsText.text = rewardEntity.GetFriendlyName();
        RewardsText.Commit();

        ServiceLocator.ResourceCache.FetchIconComponentAsset(rewardIconName, IconRoot.gameObject,
            itemIcon =>{
                 itemIcon.transform.parent = IconRoot.transform;
                 itemIcon.layer = IconRoot.layer;
				 itemIcon.transform.localPosition = new Vector3(-5, 0f, -1);
        });

        // The double is turned into text here, so level 3.0 builds the key "e_honor_title_3".
        TitleText.text = HB.Loc("e_honor_title_" + titleLevel, "Arena Titles");
        TitleText.Commit();

        NumRewardsText.text = numRewards.ToString();
		NumRewardsText.Commit();

        // The grant and the queued transaction happen during setup, before the player closes the
        // popup.
        GameState.Player.GrantResource(rewardName, numRewards);

        TitleCollectTransaction titleCollectTransaction = new TitleCollectTransaction(titleLevel);
        titleCollectTransaction.queue();
	}
	
	#region onClicked Callbacks
	
	
	public void onExitClicked()
	{
		Close();
	}
	#endregion

	public override void CleanUp()
	{
		DestroyObject(gameObject);
	}


    public static TitleUpPopup Open(double levelToShow)
	{
		GameObject popupObject = ServiceLocator.ResourceCache.Create("TitleUpPopup");
        TitleUpPopup popup = popupObject.GetComponent<TitleUpPopup>();
		popup.SetupUI(levelToShow);
		ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}
	
	#region internal structure
	public override string PopupName 
	{
		get { return "TitleUpPopup"; }
	}
	#endregion
}
