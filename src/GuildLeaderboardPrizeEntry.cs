/*
 * Fills one prize row of a guild leaderboard reward with up to three grants, each in its own slot
 * as an icon on an anchor plus an "x" amount. Resource, loot table and guild resource grants fetch
 * their icon through a resource cache callback, while card grants build a card preview chiclet
 * immediately; both reach AddPrizeIcon, which places the icon by slot. The second and third amount
 * fields are hidden when those slots go unused, and a reward with no grants hides the whole row.
 */
using System;
using UnityEngine;

public class GuildLeaderboardPrizeEntry : MonoBehaviour
{
    //PROPERTIES

    public LeaderboardReward RewardsObj;

    //ELEMENTS

    public GameObject GuildPrizesLabelTextGO;
    public GameObject GuildPrizeAnchor1GO;
    public GameObject GuildPrizeAnchor2GO;
    public GameObject GuildPrizeAnchor3GO;
    public GameObject GuildPrizeAmount1GO;
    public GameObject GuildPrizeAmount2GO;
    public GameObject GuildPrizeAmount3GO;


    //MEMBERS

    private int numIcons;

    //INIT

    public void Setup(LeaderboardReward reward)
    {

        this.RewardsObj = reward;

        SetupRewards();

        // The label is localized only when the reward supplies a key; otherwise it keeps its
        // existing text.
        if(!String.IsNullOrEmpty(reward.RewardString1))
        {
            GuildPrizesLabelTextGO.Loc(reward.RewardString1, "Leaderboard Rewards");
        }

    }

    // SET UP REWARD ELEMENTS

    private void SetupRewards()
    {

        int i = 0;

        foreach (Grant grant in RewardsObj.RewardGrants)
        {
            GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(grant.EntityTemplateId);
            String IconName = "IAPGinormousGemCollection";
            // Resource-type icons load asynchronously, so each icon is given its grant's slot
            // (a copy of i, which moves on before the icon arrives).
            int slot = i;
            if ((grant.GrantType == "ResourceGrant" || grant.GrantType == "LootTableGrant" || grant.GrantType == "GuildResourceGrant"))
            {
                IconName = entityTemplate.GetComponent<IconComponent>().Default;
                // Whatever the fetch does with GuildPrizeAnchor1GO, the final anchor is chosen by
                // slot in AddPrizeIcon.
                ServiceLocator.ResourceCache.FetchIconComponentAsset(IconName, GuildPrizeAnchor1GO, (GameObject prefab) =>
                {
                    AddPrizeIcon(prefab, 0.7272727f, slot);
                });
            }
            if(grant.GrantType == "CardGrant")
            {
                bool showStats = false;
                

                var cardid = grant.EntityTemplateId;
                var card = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
                card.GetComponent<CardPreviewChiclet>().ShowStats = showStats;
                // A positive "<id>_owned" history value marks the chiclet as owned before.
                if(GameState.Player.GetPlayerHistoryValue(cardid + "_owned") > 0)
                {
                    card.GetComponent<CardPreviewChiclet>().HasOwnedBefore = true;
                }
                // The load callback is empty; the chiclet is placed at once without waiting for
                // its load.
                card.GetComponent<CardPreviewChiclet>().LoadChiclet(cardid, () => { });

                // The layer is applied to every child so the whole chiclet uses the entry's layer.
                card.SetLayerRecursively(this.gameObject.layer);
                AddPrizeIcon(card, 1, slot);
            }
            GameObject thisPrizeGrantAmountGO = null;

            // Only indexes 0 to 2 have an amount field, matching the loop's stop after the third
            // grant.
            if (i == 0)
            {
                thisPrizeGrantAmountGO = GuildPrizeAmount1GO;
            }
            if (i == 1)
            {
                thisPrizeGrantAmountGO = GuildPrizeAmount2GO;
            }
            if (i == 2)
            {
                thisPrizeGrantAmountGO = GuildPrizeAmount3GO;
            }

            if (thisPrizeGrantAmountGO != null)
            {
                // e.g. quantity 1500 shows as "x1,500".
                thisPrizeGrantAmountGO.GetComponent<tk2dTextMesh>().text = "x" + grant.Quantity.ToString("N0");
                thisPrizeGrantAmountGO.GetComponent<tk2dTextMesh>().Commit();
            }

            i++;
            if (i >= 3)
            {
                break;
            }
        }
        // i is now the number of grants shown, 0 to 3; e.g. two grants hide only the third amount,
        // and none hides the whole entry.
        if (i < 3)
        {
            GuildPrizeAmount3GO.SetActive(false);
        }
        if (i < 2)
        {
            GuildPrizeAmount2GO.SetActive(false);
        }
        if (i < 1)
        {
            this.gameObject.SetActive(false);
        }
    }

    // HELPER
    public void AddPrizeIcon(GameObject IconObject, float ScaleMod, int slot)
    {
        if (this == null) // the entry may already be destroyed: toss icon
        {
            Destroy(IconObject);
            return;
        }

        // get x offset
        var prizeOffset = 0f;
        GameObject AnchorGO = null;

        // Each icon goes to its grant's slot, beside that grant's amount. An icon of a fourth or
        // later slot is destroyed, but numIcons still counts it.
        if (slot == 0)
        {
            AnchorGO = GuildPrizeAnchor1GO;
        }
        if (slot == 1)
        {
            AnchorGO = GuildPrizeAnchor2GO;
        }
        if (slot == 2)
        {
            AnchorGO = GuildPrizeAnchor3GO;
        }

        if (AnchorGO != null)
        {
            AnchorGO.AddChild(IconObject);
            // prizeOffset stays 0, so each icon sits at its anchor's origin.
            IconObject.transform.localPosition = new Vector3(prizeOffset, 0, 0);
            IconObject.transform.localScale = new Vector3(ScaleMod, ScaleMod, 1);
            IconObject.layer = this.gameObject.layer;
        }
        else
        {
            Destroy(IconObject);
        }
        numIcons++;
    }
}
