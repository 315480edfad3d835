/*
 * Open stores the rarity, pack and parent shop entry before the popup manager shows the popup, and
 * Show reads them to lay out one chiclet per hero in the pack's collection. Ownership comes from
 * player history values named after each hero id plus "_owned", and the claim state from a counter
 * derived from the pack's template id. Claiming closes this popup and hands the same rarity, pack
 * and entry to the hero reveal popup with its last flag set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The heroes of a card pack's collection, each marked owned or new, with the count owned. Once
/// every hero has been owned, the claim button claims the collection reward (a free roll of the
/// pack, revealed like an opened pack) once.
/// </summary>
public class CardCollectionPopup : PopupBehavior
{
    public const float ENTRY_WIDTH = 130f;

    public tk2dTextMesh TitleText;
    public tk2dTextMesh CountText;
    public GameObject ChicletsRoot;
    public tk2dButton ClaimButton;
    public tk2dButton CloseButton;

    private string m_rarity;
    private GameObject m_cardPack;
    private ShopCardPackEntry m_parentEntry;

    public static CardCollectionPopup Open(string rarity, GameObject cardPack, ShopCardPackEntry parentEntry)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("CardCollectionPopup");
        CardCollectionPopup popup = go.GetComponent<CardCollectionPopup>();
        popup.m_rarity = rarity;
        popup.m_cardPack = cardPack;
        popup.m_parentEntry = parentEntry;
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void Show()
    {
        // A pack with no collection list shows an empty row and 0/0, and the claim button stays
        // hidden.
        List<string> collection = m_cardPack.GetComponent<CardPackComponent>().Collection ?? new List<string>();
        int owned = 0;
        for (int i = 0; i < collection.Count; i++)
        {
            bool ownedBefore = GameState.Player.GetPlayerHistoryValue(collection[i] + "_owned") > 0;
            if (ownedBefore)
            {
                owned++;
            }
            GameObject chiclet = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
            chiclet.GetComponent<CardPreviewChiclet>().HasOwnedBefore = ownedBefore;
            chiclet.GetComponent<CardPreviewChiclet>().ShowStats = false;
            ChicletsRoot.AddChild(chiclet);
            // Chiclets form one row, 130 units apart: the third hero (i = 2) sits at x = 260.
            chiclet.transform.localPosition = new Vector3(i * ENTRY_WIDTH, 0f, -1f);
            chiclet.GetComponent<CardPreviewChiclet>().LoadChiclet(collection[i], null);
        }

        TitleText.text = m_cardPack.GetMarketName();
        TitleText.Commit();
        CountText.text = owned.ToString() + "/" + collection.Count.ToString();
        CountText.Commit();

        ClaimButton.targetObject = gameObject;
        ClaimButton.messageName = "OnClaimClicked";
        // The button needs a parent shop entry, a non-empty collection, every hero owned and the
        // reward not yet claimed.
        ClaimButton.gameObject.SetActive(m_parentEntry != null && collection.Count > 0 && owned == collection.Count && !isClaimed());
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
    }

    private bool isClaimed()
    {
        // Single and multi versions of a pack share one counter: "pack_multi" and "pack" both read
        // "pack_collection".
        string counterName = m_cardPack.GetEntityTemplateId().Replace("_multi", string.Empty) + "_collection";
        return GameState.Player.GetCounterValue(counterName, 0) > 0;
    }

    public void OnClaimClicked()
    {
        Close();
        HeroRevealPopup.Open(m_rarity, m_cardPack, m_parentEntry, true);
    }

    public void OnCloseClicked()
    {
        Close();
    }
}
