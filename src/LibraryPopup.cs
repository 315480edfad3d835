/*
 * Builds and manages a horizontally scrolling strip of hero chiclets, one per card, inside a
 * popup, and keeps their availability, filters, order and the library capacity readout in step
 * with game state. SetChiclets or PrefetchChiclets clear the strip, create a chiclet per non-null
 * card, then run filterChiclets and refreshCapacityStatus. Every filter ends in
 * AlignShownChiclets, which packs active chiclets left to right at ENTRY_WIDTH spacing and resizes
 * the scroll area from shownCardsCount. Clicks on a chiclet reach OnCardClicked through its
 * ClickEvent, which either selects or shakes it and forwards it to the controlling popup. Chiclets
 * live in two lists, shown and hidden, and ClearChiclets destroys both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LibraryPopup : PopupBehavior
{
    /// <summary>
    /// Horizontal distance between neighbouring chiclets; slot n sits at x = n * 165, so the fourth
    /// slot is at 495.
    /// </summary>
    private const float ENTRY_WIDTH = 165.0f;
    public GameObject Background;
    public tk2dUIScrollableArea ScrollPanel;
    public GameObject ScrollContentAnchor;
    public tk2dTextMesh CapacityText;
    public GameObject LibraryCapacityContainer;
    public GameObject ExpandLibraryContainer;
    public GameObject MaxedLibraryContainer;
    public GameObject CapacityTextContainer;
    public string HighlightStyle;
    public bool ShowAether = false;
    public bool ConsiderEvents = false;
    public tk2dSprite FilterButton;
    public GameObject FilterToggle;
    public GameObject FiltersContainer;
    public GameObject CapacityTextGO;
    public tk2dButton CurrentClassFilter;
    public tk2dButton AllFilter;

    /// <summary>
    /// Every chiclet not removed by HideChiclet, including ones a filter has only deactivated;
    /// filters, layout and Refresh walk this list.
    /// </summary>
    protected List<SquadDragElement> m_shownChiclets = new List<SquadDragElement>();
    /// <summary>
    /// Chiclets taken out by HideChiclet; they stay alive and are still found by GetChicletByCard
    /// and SetChicletsEnabled.
    /// </summary>
    private List<SquadDragElement> m_hiddenChiclets = new List<SquadDragElement>();

    public GameObject OrderButton;
    /// <summary>
    /// When true, AlignShownChiclets lays the shown list out from last to first.
    /// </summary>
    protected bool Reversed = false;

    protected GameObject EmptySlotButton;

    /// <summary>
    /// Number of chiclets currently laid out as active; recalcScrollArea sizes the scroll content
    /// from it.
    /// </summary>
    private int shownCardsCount = 0;
    /// <summary>
    /// Running slot index while chiclets are created or filtered; each placed chiclet takes slot
    /// currentCardCount, which is then incremented.
    /// </summary>
    private int currentCardCount = 0;

    /// <summary>
    /// Chiclet picked in the Armory; null when nothing is selected.
    /// </summary>
    public SquadDragElement selectedElement { get; protected set; }

    public void SetupSquadLib()
    {
        HighlightStyle = "green";
        // Selections in this mode highlight with the green style; the deck's sorted cards are
        // passed in with ConsiderEvents.
        SetChiclets(GameState.Deck.GetAllCardsSorted(ConsiderEvents));
    }

    public void Refresh()
    {
        // Squad members are disabled with the active status, non-mercenary heroes on a passive
        // quest are disabled as questing, and every other chiclet is re-enabled with its status
        // cleared; all highlights are dropped.
        foreach (SquadDragElement sde in m_shownChiclets)
        {
            if (GameState.Deck.Squad.Cards.Contains(sde.Card)) {
                sde.Enabled = false;
                sde.SetStatus(HB.Loc("sde_active_label"));
            } else if (!sde.IsMercenary && ServiceLocator.QuestManager.CharacterIsAdventuring(sde.Card.GetEntityId())) {
                sde.SetStatus(HB.Loc("quest_char_questing_status", "Passive Quests"));
                sde.Enabled = false;
            } else {
                sde.Enabled = true;
                sde.SetStatus(string.Empty);
            }
            sde.SetHighlightState("none");
        }
        refreshCapacityStatus();
    }

    public override void HandleEscapeIntent()
    {
        // Escape goes to the Armory scene when it controls this popup; otherwise it is passed on
        // only when the controlling popup is a retire, evolve or fortify popup, and is ignored in
        // any other case.
        if(ControllerScene != null && ControllerScene is ArmoryScene)
            (ControllerScene as ArmoryScene).HandleEscapeIntent();
        else
        {
            PopupBehavior controller = ControllerPopup;
            if (controller != null && controller is RetireHeroPopup)
                controller.HandleEscapeIntent();
            if (controller != null && controller is EvolveHeroPopup)
                controller.HandleEscapeIntent();
            if (controller != null && controller is FortifyHeroPopup)
                controller.HandleEscapeIntent();
        }
    }

    public void SetupQuestLibrary()
    {
        List<GameObject> deck = GameState.Deck.GetBenchSorted();
        List<GameObject> withFirstIndexEmpty = new List<GameObject>();
        // The leading entry is a new, empty GameObject rather than null, so SetChiclets makes a
        // chiclet for it ahead of the bench cards.
        withFirstIndexEmpty.Insert(0, new GameObject());
        withFirstIndexEmpty.AddRange(deck);

        SetChiclets(withFirstIndexEmpty);
    }

    public void SetChiclets(List<GameObject> cards)
    {
        // Starts from an empty strip and slot 0, so repeated calls never stack chiclets.
        ClearChiclets();
        currentCardCount = 0;

        foreach (GameObject card in cards)
        {
            // Null entries are skipped and take no slot.
            if (card != null)
                CreateChiclet(card, null);
        }

        shownCardsCount = m_shownChiclets.Count;

        // Reapplies the filter that was active, which also lays out the strip and resets the
        // scroll.
        filterChiclets(CurrentClassFilter.name);

        refreshCapacityStatus();
    }

    public void SetChicletsEnabled(List<GameObject> cards, bool enabled)
    {
        foreach (GameObject card in cards)
        {
            if (card != null)
            {
                // Looks in both the shown and hidden chiclets; cards with no chiclet are skipped.
                SquadDragElement chiclet = GetChicletByCard(card);
                if (chiclet != null)
                {
                    chiclet.Enabled = enabled;
                }
            }
        }
    }

    public void onToggleFilters()
    {
        // Each call flips the filter panel; the arrow sprite points up while it is open.
        bool on = !FiltersContainer.activeSelf;
        FiltersContainer.SetActive(on);
        FilterButton.SetSprite(on ? "Green_S_triangle_Up" : "Green_S_triangle_Right");

        foreach (Transform child in FiltersContainer.transform)
        {
            // Only children with both a sprite and a button count as filter icons; all are reset
            // to their Off sprite on both opening and closing.
            if (child.gameObject.GetComponent<tk2dSprite>() != null && child.gameObject.GetComponent<tk2dButton>() != null)
            {
                child.gameObject.GetComponent<tk2dSprite>().SetSprite("Filter_" + child.name + "_Off");
            }
        }

        CurrentClassFilter = AllFilter;
        // Closing the panel reapplies All, so no class filter stays in force while its buttons are
        // hidden.
        if (!on)
        {
            onClassClicked(AllFilter);
        }
    }

    public void onClassClicked(tk2dButton filterIcon)
    {
        // The previous filter's icon is always switched off first.
        CurrentClassFilter.gameObject.GetComponent<tk2dSprite>().SetSprite("Filter_" + CurrentClassFilter.name + "_Off");

        // Clicking All, or the filter already active, falls back to All; e.g. with filter X
        // active, clicking X again switches X off and shows every chiclet.
        if (filterIcon.name != "All" && CurrentClassFilter != filterIcon)
        {
            filterIcon.gameObject.GetComponent<tk2dSprite>().SetSprite("Filter_" + filterIcon.name + "_On");
        }
        else
        {
            filterIcon = AllFilter;
        }
        CurrentClassFilter = filterIcon;

        TimeShim.CatchUp();
        filterChiclets(filterIcon.name);
    }

    protected void filterChiclets(string className)
    {
        currentCardCount = 0;

        foreach (SquadDragElement sde in m_shownChiclets)
        {
            // A chiclet passes when the filter is All or its card's ClassFriendlyName equals the
            // filter button name; chiclets without a card pass only under All.
            if (className == "All" || (sde.Card != null && sde.Card.GetComponent<StatisticsComponent>().ClassFriendlyName == className))
            {
                sde.gameObject.SetActive(true);
                // Passing chiclets get consecutive slots, e.g. the third match lands at x = 330;
                // AlignShownChiclets below then redoes the layout, honouring Reversed.
                sde.gameObject.transform.localPosition = new Vector3(currentCardCount * ENTRY_WIDTH, 0, -0.5f);
                currentCardCount++;
            }
            else
            {
                sde.gameObject.SetActive(false);
            }
        }
        shownCardsCount = currentCardCount;
        recalcScrollArea();
        ScrollPanel.Value = 0;
        AlignShownChiclets();
    }

    public void MasterFilter(string className, string affinity, int rarity, int minLevel)
    {
        // A null or "All" className or affinity, a rarity of 0 or a minLevel of 0 disables that
        // test; rarity and minLevel are minimums. Chiclets failing class, affinity or rarity are
        // hidden, while a too-low level leaves the chiclet visible but disabled.
        currentCardCount = 0;

        foreach (SquadDragElement sde in m_shownChiclets)
        {
            if(sde.Card == null)
            {
                GameLog.error("Null card in SDE?");
                sde.gameObject.SetActive(false);
                continue;
            }

            // Mercenaries are shown regardless of every filter and of the level check.
            if(sde.IsMercenary)
            {
                sde.gameObject.SetActive(true);
                sde.gameObject.transform.localPosition = new Vector3(currentCardCount * ENTRY_WIDTH, 0, -0.5f);
                currentCardCount++;
                continue;
            }

            // Matches on ClassType here, whereas filterChiclets compares ClassFriendlyName.
            if(className != null && className != "All" && sde.Card.GetComponent<StatisticsComponent>().ClassType != className)
            {
                sde.gameObject.SetActive(false);
                continue;
            }
            if(affinity != null && affinity != "All" && sde.Card.GetComponent<StatisticsComponent>().Affinity != affinity)
            {
                sde.gameObject.SetActive(false);
                continue;
            }
            // With rarity 3, a rarity-2 card is hidden while rarity 3 or 4 stays.
            if(rarity != 0 && sde.Card.GetComponent<StatisticsComponent>().Rarity < rarity)
            {
                sde.gameObject.SetActive(false);
                continue;
            }

            // E.g. minLevel 10 with a level-8 hero disables it with the under-level status.
            var minLevelCheck = sde.Card.GetComponent<LevelUpComponent>().CurrentLevel < minLevel;
            if (minLevelCheck)
            {
                sde.Enabled = false;
                sde.SetStatus(HB.Loc("quest_char_under_level", "Passive Quests"));
            } 
            else if (sde.highlightState == "checkmark_green") {
                sde.SetStatus(string.Empty);
            }
            else if (!GameState.Deck.Squad.Cards.Contains(sde.Card) && !sde.IsMercenary && !ServiceLocator.QuestManager.CharacterIsAdventuring(sde.Card.GetEntityId()))
            {
                sde.Enabled = true;
                sde.SetStatus(string.Empty);
            }

            sde.gameObject.SetActive(true);
            sde.gameObject.transform.localPosition = new Vector3(currentCardCount * ENTRY_WIDTH, 0, -0.5f);
            currentCardCount++;
        }
        shownCardsCount = currentCardCount;
        recalcScrollArea();
        ScrollPanel.Value = 0;
        AlignShownChiclets();
    }

    public void onReverseOrder()
    {
        Reversed = !Reversed;
        // Flips direction and swaps the button sprite, then relays the strip without reapplying
        // any filter.
        OrderButton.GetComponent<tk2dSprite>().SetSprite(Reversed ? "btn_ascending_sml" : "btn_descending_sml");
        AlignShownChiclets();
    }

    public void ClearChiclets()
    {
        selectedElement = null;
        // Hidden chiclets are brought back first so they are destroyed with the rest.
        ShowAllChiclets();
        // destroyChiclet removes each chiclet from the list, so index 0 is always the next one and
        // the loop ends when the list is empty.
        while(m_shownChiclets.Count > 0) {
            destroyChiclet(m_shownChiclets[0]);
        }
        m_shownChiclets = new List<SquadDragElement>();
    }

    protected void updateCardSelection(SquadDragElement element)
    {
        // Disabled chiclets cannot be selected.
        if (!element.Enabled)
            return;

        if (selectedElement != null)
            selectedElement.SetHighlightState("none");

        // Clicking the selected chiclet again deselects it; clicking another moves the highlight
        // to it.
        if (selectedElement == element)
            selectedElement = null;
        else
        {
            selectedElement = element;
            selectedElement.SetHighlightState(HighlightStyle);
        }

        // The Armory scene checks for a swap after every accepted click, including a deselect.
        if (ControllerScene != null && ControllerScene is ArmoryScene)
            (ControllerScene as ArmoryScene).CheckAndSwapCards();
    }

    public void ClearSelection()
    {
        // Expects selectedElement to be set, since it is dereferenced directly.
        selectedElement.SetHighlightState("none");
        selectedElement = null;
    }

    protected void refreshCapacityStatus()
    {
        CapacityTextGO.Loc("hero_library_label", "General");

        // Update Numbers
        double total = GameState.Player.GetResourceValue("e_resource_library_capacity");
        double current = GameState.Deck.CardCount();
        string capacityString = current.ToString() + "/" + total.ToString();
        CapacityText.text = capacityString;
        // Shown as current/total, e.g. 48/50 in white; once current reaches total, e.g. 50/50, the
        // text turns red.
        if (current < total)
            CapacityText.color = Color.white;
        else
            CapacityText.color = Color.red;
        CapacityText.Commit(false);

        // Update Expansion
        GameObject expansion = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_consumable_library_capacity_10", false);
        // The expansion consumable's market requirements choose the container: the expand button
        // when it can be bought, the maxed notice otherwise.
        if (expansion.GetComponent<MarketComponent>().RequirementsMet)
        {
            ExpandLibraryContainer.SetActive(true);
            MaxedLibraryContainer.SetActive(false);
        }
        else
        {
            ExpandLibraryContainer.SetActive(false);
            MaxedLibraryContainer.SetActive(true);
        }
    }

    public void onImpulseClosed()
    {
        // Runs as the callback named in OnExpandClicked's impulse buy popup, so the numbers
        // reflect any purchase before the Armory is told.
        refreshCapacityStatus();
    
        if(ControllerScene is ArmoryScene) {
            (ControllerScene as ArmoryScene).OnExpandLibClosed();
        }
    }

    public void OnExpandClicked()
    {
        // The Armory is notified before either popup opens.
        if (ControllerScene is ArmoryScene)
        {
            (ControllerScene as ArmoryScene).OnExpandLibClicked();
        }
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_consumable_library_capacity_10", false);
        // Same requirement test as refreshCapacityStatus: if purchasable, the impulse buy popup
        // calls onImpulseClosed on this object when done; otherwise an OK popup reports the limit
        // and calls OnExpandLibClosed.
        if (template.GetComponent<MarketComponent>().RequirementsMet)
        {

            ImpulseBuyPopup impulsePopup = ImpulseBuyPopup.Open("e_consumable_library_capacity_10",
                                                           gameObject,
                                                           "onImpulseClosed",
                                                           HB.Loc("expand_library_standard_title", "General"),
                                                           HB.Loc("expand_library_standard_body", "General"));
            impulsePopup.ControllerScene = ServiceLocator.SceneManager.getActiveScene();
        }
        else
            OKPopupBehavior.Open(HB.Loc("expand_library_max_title", "General"), 
                                HB.Loc("expand_library_max_body", "General"), 
                                gameObject, 
                                "OnExpandLibClosed");
    }

    /// <summary>
    /// Expects ControllerScene to be an ArmoryScene, as does OnEmptySlotButtonClicked.
    /// </summary>
    public void OnExpandLibClosed()
    {
        (ControllerScene as ArmoryScene).OnExpandLibClosed();
    }

    public void OnEmptySlotButtonClicked()
    {
        (ControllerScene as ArmoryScene).EmptySlotButtonCliked();
    }

    public void OnCardClicked(DraggableElement element)
    {
        GameLog.debug("Card clicked!");
        
        if (ControllerScene != null && ControllerScene is ArmoryScene) {
            // Inside a dungeon, Armory clicks only shake the chiclet instead of changing the
            // selection.
            if (GameState.Player.IsInDungeon) {
                ShakeChiclet(element as SquadDragElement);
            } else {
                updateCardSelection(element as SquadDragElement);
            }
        }
        if (ControllerPopup != null) {
            // DontRequireReceiver lets a controlling popup without an OnSquadDragElementClicked
            // handler ignore the click.
            ControllerPopup.gameObject.SendMessage("OnSquadDragElementClicked", element as SquadDragElement, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void setupClickListeners(SquadDragElement elem)
    {
        // Paired with clearClickListeners in destroyChiclet, so destroyed chiclets no longer call
        // into this popup.
        elem.ClickEvent += OnCardClicked;
    }

    private void clearClickListeners(SquadDragElement elem)
    {
        elem.ClickEvent -= OnCardClicked;
    }

    public void onExitClicked()
    {
        Close();
    }

    private void recalcScrollArea()
    {
        float area = shownCardsCount * ENTRY_WIDTH;
        // Content is 2% longer than the laid-out chiclets and at least one unit longer than the
        // visible area; e.g. 10 chiclets give 1650 * 1.02 = 1683, while 0 give VisibleAreaLength +
        // 1.
        ScrollPanel.ContentLength = Mathf.Max(ScrollPanel.VisibleAreaLength+1, (area * 1.02f));
    }

    public override void CleanUp()
    {
        // Chiclets, hidden ones included, are destroyed and the Armory notified before the popup
        // object itself is destroyed.
        ClearChiclets();
        if(ControllerScene != null && ControllerScene is ArmoryScene)
            (ControllerScene as ArmoryScene).OnLibraryClosed();

        UnityEngine.Object.DestroyObject(this.gameObject);
    }


    public static LibraryPopup Open(bool considerEvents=false)
    {
        GameObject instance = ServiceLocator.ResourceCache.Create("LibraryPopup");
        LibraryPopup panel = instance.GetComponent<LibraryPopup>();
        panel.ConsiderEvents = considerEvents;
        // A new library starts on the All filter; filterChiclets knows it by the name "All".
        panel.AllFilter.name = "All";
        panel.CurrentClassFilter = panel.AllFilter;
        ServiceLocator.Popups.OpenPopup(panel);

        // Set after the popup is opened, to the screen width.
        panel.ScrollPanel.VisibleAreaLength = GameConstants.SCREEN_WIDTH;
        TimeShim.CatchUp();

        return panel;
    }
    public override string PopupName { get { return "LibraryPopup"; } }

    //--------------------------------------------------------------------------
    // START OF COPY PASTA HELL
    private void destroyChiclet(SquadDragElement sde) {
        // Removing from the list first is what lets ClearChiclets' loop advance.
        m_shownChiclets.Remove(sde);
        clearClickListeners(sde);
        UnityEngine.Object.Destroy(sde.gameObject);
    }
    public SquadDragElement CreateChiclet(GameObject card, Action chicletLayoutCompleteCallback)
    {
        SquadDragElement sde = SquadDragElement.Create(card);
        // The chiclet's own button is off; clicks arrive through its tk2dUIItem, which sends
        // OnSDEClick to the chiclet, and its ClickEvent then reaches OnCardClicked.
        sde.gameObject.GetComponent<tk2dButton>().enabled = false;
        sde.gameObject.layer = this.gameObject.layer;
        sde.gameObject.transform.parent = this.ScrollPanel.contentContainer.transform;
        sde.gameObject.SetLayerRecursively(ScrollPanel.contentContainer.layer);
        // Provisional slot from the running count; filtering and AlignShownChiclets later set the
        // final position.
        sde.transform.localPosition = new Vector3(currentCardCount * ENTRY_WIDTH, 0, -0.5f);
        // The callback runs when this chiclet's layout completes; PrefetchChiclets counts these.
        sde.Layout(chicletLayoutCompleteCallback);
        sde.SetupUIItem(this.ScrollPanel.GetComponent<tk2dUIItem>());
        sde.GetComponent<tk2dUIItem>().sendMessageTarget = sde.gameObject;
        sde.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OnSDEClick";
        setupClickListeners(sde);

        // Mark the chiclet as unavailable if its card is already in the squad
        if (GameState.Deck.Squad.Cards.Contains(card))
        {
            sde.SetStatus(HB.Loc("sde_active_label"));
            sde.Enabled = false;
        }
        // Runs after the squad test, so a chiclet matching both ends with the Questing status.
        if (!sde.IsMercenary && ServiceLocator.QuestManager.CharacterIsAdventuring(card.GetEntityId()))
        {
            sde.SetStatus("Questing");
            sde.Enabled = false;
        }
        // Aether values appear only when ShowAether is on and the hero is not a commander.
        sde.AetherContainer.SetActive(ShowAether && !sde.Card.isCommander());

        if (ShowAether && !sde.Card.isCommander())
        {
            Dictionary<string, int> conversionMap = ServiceLocator.AetherManager.GetAetherConversionForHero(sde.Card);
            string affinity = sde.Card.GetComponent<StatisticsComponent>().Affinity;

            // The map must hold the basic key and the key for the hero's affinity; N0 prints no
            // decimals with group separators, e.g. 1234 as 1,234 in an English culture.
            sde.AetherText.text = conversionMap["e_resource_aether_basic"].ToString("N0");
            sde.AetherText.Commit(false);
            int colorValue = conversionMap["e_resource_aether_" + affinity];
            sde.ColoredAetherIcon.GetComponent<tk2dSprite>().SetSprite("icon_aether_" + affinity);
            // The colored icon appears only when the affinity value is above zero.
            sde.ColoredAetherIcon.SetActive(colorValue > 0);
            sde.ColoredAetherText.text = colorValue.ToString("N0");
            sde.ColoredAetherText.Commit(false);
        }

        if (ControllerPopup != null)
            sde.ControllerPopup = ControllerPopup;

        // Appended in input order, and the slot count advances for the next chiclet.
        m_shownChiclets.Add(sde);
        currentCardCount++;
        return sde;
    }

    public void OnSquadDragElementMinusButtonClicked(SquadDragElement sde)
    {
        if (ControllerPopup != null)
            ControllerPopup.SendMessage("OnSquadDragElementMinusButtonClicked", sde, SendMessageOptions.DontRequireReceiver);
    }

    public SquadDragElement GetChicletByCard(GameObject card)
    {
        // Shown chiclets are searched first, then hidden ones; null when neither holds the card.
        foreach (SquadDragElement chiclet in m_shownChiclets)
        {
            if (chiclet.Card == card)
            {
                return chiclet;
            }
        }

        foreach (SquadDragElement chiclet in m_hiddenChiclets)
        {
            if (chiclet.Card == card)
            {
                return chiclet;
            }
        }
        return null;
    }

    public void ShakeChiclets()
    {
        Hashtable hash = new Hashtable();
        hash.Add("y", 20.0f);
        hash.Add("time", 0.5f);
        hash.Add("islocal", true);
        // Shakes the whole strip vertically by up to 20 units over half a second, twice
        // ShakeChiclet's amplitude on a single chiclet.
        iTween.ShakePosition(ScrollPanel.gameObject, hash);
    }

    public void ShakeChiclet(SquadDragElement sde)
    {
        Hashtable hash = new Hashtable();
        hash.Add("y", 10.0f);
        hash.Add("time", 0.5f);
        hash.Add("islocal", true);
        iTween.ShakePosition(sde.gameObject, hash);
    }

    public void ShakeChicletWithFlyup(SquadDragElement sde, string flyupText)
    {
        ShakeChiclet(sde);

        // Clamp flyup to screen area
        float minX = ServiceLocator.Dialog3Camera.ScreenExtents.xMin;
        float maxX = ServiceLocator.Dialog3Camera.ScreenExtents.xMax;
        Vector3 flyupPosition = sde.gameObject.transform.position;
        // Keeps the flyup at least 150 units inside each screen edge; e.g. with xMin = -480, a
        // chiclet at x = -400 gets its flyup at -330.
        if(flyupPosition.x < minX + 150) {
            flyupPosition.x = minX + 150;
        } else if(flyupPosition.x > maxX - 150) {
            flyupPosition.x = maxX - 150;
        }

        FlyupStatusText.Show(flyupText, string.Empty, flyupPosition, 0.0f);
    }

    public void PrefetchChiclets(List<GameObject> cards, Action allCardsPrefetchedCallback)
    {
        int chicletsPrefetched = 0;
        List<GameObject> validCards = new List<GameObject>();

        currentCardCount = 0;

        ClearChiclets();
        foreach (GameObject card in cards)
        {
            if (card != null)
                validCards.Add(card);
        }

        foreach (GameObject card in validCards)
        {
            // Each layout callback bumps the count, and the outer callback fires once it reaches
            // the number of non-null cards; with none, no chiclet is made and it is never called.
            CreateChiclet(card, () =>
            {
                chicletsPrefetched++;
                if (chicletsPrefetched >= validCards.Count && allCardsPrefetchedCallback != null)
                {
                    allCardsPrefetchedCallback();
                }
            });
        }

        shownCardsCount = m_shownChiclets.Count;
        filterChiclets(CurrentClassFilter.name);
        refreshCapacityStatus();
    }

    public void AlignShownChiclets()
    {
        int currentChicletLayoutOffset = 0;
        for (int i = 0; i < m_shownChiclets.Count; ++i)
        {
            // When Reversed, index i reads from the end, so with 5 chiclets i = 0 picks the last.
            SquadDragElement sde = m_shownChiclets[Reversed ? m_shownChiclets.Count-i-1 : i];
            // Active chiclets take consecutive slots and inactive ones are parked at the origin;
            // e.g. 5 chiclets, third inactive, reversed, put chiclets 5, 4, 2, 1 at x = 0, 165,
            // 330, 495.
            if (sde.gameObject.activeSelf)
            {
                sde.gameObject.transform.parent = ScrollPanel.contentContainer.transform;
                sde.transform.localPosition = new Vector3(currentChicletLayoutOffset * ENTRY_WIDTH, 0, -0.5f);
                currentChicletLayoutOffset++;
            } else
            {
                sde.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            }
        }

        // The content container and scroll value return to the start, and the scroll length is
        // recomputed from the new count.
        ScrollPanel.contentContainer.gameObject.transform.setLocalX(0.0f);
        ScrollPanel.contentContainer.gameObject.transform.setLocalY(0.0f);

        shownCardsCount = currentChicletLayoutOffset;
        refreshCapacityStatus();

        ScrollPanel.Value = 0;
        recalcScrollArea();
    }

    public void UpdateShownChicletDisplayInfo()
    {
        foreach (SquadDragElement sde in m_shownChiclets)
        {
            sde.UpdateDisplayInfo();
        }
    }

    public void HideChiclet(SquadDragElement sde)
    {
        // Deactivates and moves the chiclet to the hidden list without relaying the strip, so
        // positions stay until AlignShownChiclets runs.
        if (m_shownChiclets.Contains(sde))
        {
            sde.gameObject.SetActive(false);
            m_shownChiclets.Remove(sde);
            m_hiddenChiclets.Add(sde);
            shownCardsCount--;
        }
    }

    public void ShowChiclet(SquadDragElement sde)
    {
        // A re-shown chiclet is appended, so it moves to the end of the order.
        if (m_hiddenChiclets.Contains(sde))
        {
            sde.gameObject.SetActive(true);
            m_hiddenChiclets.Remove(sde);
            m_shownChiclets.Add(sde);
            shownCardsCount++;
        }
    }

    public void ShowAllChiclets()
    {
        // Iterates over a copy because ShowChiclet removes from m_hiddenChiclets, and changing a
        // List during foreach throws.
        List<SquadDragElement> hiddenChicletsSnapshot = new List<SquadDragElement>();
        foreach (SquadDragElement chiclet in m_hiddenChiclets)
        {
            hiddenChicletsSnapshot.Add(chiclet);
        }

        foreach (SquadDragElement chiclet in hiddenChicletsSnapshot)
        {
            if (!m_shownChiclets.Contains(chiclet))
            {
                ShowChiclet(chiclet);
            }
        }
    }

    public void HideAllChiclets()
    {
        // Same copy pattern, since HideChiclet removes from m_shownChiclets.
        List<SquadDragElement> shownChicletsSnapshot = new List<SquadDragElement>();
        foreach (SquadDragElement chiclet in m_shownChiclets)
        {
            shownChicletsSnapshot.Add(chiclet);
        }

        foreach (SquadDragElement chiclet in shownChicletsSnapshot)
        {
            if (!m_hiddenChiclets.Contains(chiclet))
            {
                HideChiclet(chiclet);
            }
        }
    }

    // END OF COPY PASTA HELL

    public override bool ShowHUD
    {
        // The HUD shows exactly when the active scene has it enabled.
        get { return ServiceLocator.SceneManager.getActiveScene().HUDEnabled; }
    }
}
