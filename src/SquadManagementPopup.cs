/*
 * Runs a popup where the player moves cards between formation slots and a scrolling bench, working
 * on copies that are written back to the deck only when the player confirms. Show copies the
 * deck's squad slots and bench into ProposedSquad and ProposedLibrary. layoutSquad then builds one
 * SquadDragElement per formation slot and fills them from those copies, and RenderDeck loads
 * ProposedLibrary into the scrolling container. Taps go through updateCardSelection, which holds
 * at most one pending selection and then swaps cards or rejects the move, while tween callbacks
 * block input through AnimationInFlight. OnOkayClicked checks the squad and publishes
 * entity-to-slot indices to the deck, and CleanUp destroys the popup and clears the cached
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A single popup instance that edits a proposed squad and bench, keeping the live deck untouched
/// until OnOkayClicked publishes the result.
/// </summary>
public class SquadManagementPopup : PopupBehavior {
	public GameObject ScrollingCardContainerPrefab;
	/// <summary>
	/// Fetched in Show from ScrollingCardContainerPrefab, so Show must run before any method that
	/// touches the bench.
	/// </summary>
	private ScrollingCardContainer m_sccComponent;
	
	/// <summary>
	/// The formation on screen; its Slots array decides how many squad elements layoutSquad
	/// creates, and its template id picks their screen positions.
	/// </summary>
	protected SquadConfigurationComponent m_CurrentSquadConfiguration;

	/// <summary>
	/// One element per formation slot, in the order of the configuration's Slots array;
	/// layoutSquadElementsByTemplate places them by index.
	/// </summary>
	private List<SquadDragElement> SquadCards;

	/// <summary>
	/// selectCard is only reached when both of these are null, so at most one of them holds an
	/// element at any time.
	/// </summary>
	private SquadDragElement m_selectedSquadCard;
	private SquadDragElement m_selectedBenchCard;

	public GameObject NameTagTextMesh;

	// Singletoney components
	private static SquadManagementPopup m_Instance;

	public GameObject PageText;
	public GameObject CapacityTextObject;
	public GameObject ExpandCtaTextObject;
	
	public GameObject ExpandButton;

	protected string CurrentOrientation;
	protected int m_rowsPerPage = 2;
	protected int m_columnsPerRow = 3;
    protected int PageIndex = 0;

	/// <summary>
	/// Set when any element starts tweening and cleared once none is moving; while set,
	/// updateCardSelection ignores taps.
	/// </summary>
	protected bool AnimationInFlight;
	
	protected TK2DSkeletonController character;
	
	public GameObject ExitTarget = null;
    /// <summary>
    /// Working copy of the deck's squad. layoutSquad reads its Slots to fill the formation, and
    /// SnapshotProposedConfiguration rewrites it from the elements on screen.
    /// </summary>
    public Squad ProposedSquad = null;
	public string ExitMessage = null;

	/// <summary>
	/// Holds only GameObject references, so edits change which cards are listed, not the card
	/// objects themselves.
	/// </summary>
	protected List<GameObject> ProposedLibrary; // a copy of all the users cards that can be modified before publishing to player.


	private string TestCard1;
	private string TestCard2;

	public SquadManagementPopup() {
	}
	
	public override bool ShowHUD {
		get {
			return false;
		}
	}
	
	/// <summary>
	/// Created lazily from the resource cache and left inactive; Show activates it. CleanUp sets
	/// the cache to null, so the next access builds a fresh popup.
	/// </summary>
	public static SquadManagementPopup Instance {
		get {
			if (m_Instance == null) {
				GameObject instance = ServiceLocator.ResourceCache.Create("SquadManagementPopupRevised");
				instance.SetActive(false);
				
				m_Instance = instance.GetComponent<SquadManagementPopup>();
			}
			
			return m_Instance;
		}
	}

    /// <summary>
    /// Records the current layout before the elements are destroyed, so that layoutSquad can
    /// rebuild it once a formation is picked.
    /// </summary>
    public void OnFlipSquadClicked()
    {
        // Get the spotlight and collapse it if it is still up
        // this will avoid bugs when switching between formations
        GameObject spotlight = GameObject.FindWithTag("Spotlight");
       

        // take the old snapshot and reset the icon positions based on the current instance of the squad
        // this is to make sure that we don't run into issues with overwriting configurations etc.
        this.SnapshotProposedConfiguration();
        
        // re display the pop up and setup the callbacks
        
        this.ClearDeck();
        // Both clears run after the snapshot, since the snapshot reads the card lists that these
        // calls empty.
        this.ClearSquad();
		
		SquadFormationPopup.Instance.Show(this.m_CurrentSquadConfiguration);
		// The formation popup reports back by message name; the two names below match the handler
		// methods in this class.
		SquadFormationPopup.Instance.MessageRecipient = this.gameObject;
		SquadFormationPopup.Instance.MessageName = "OnSquadFormationSelectionChanged";
        SquadFormationPopup.Instance.ClosedMessageName = "OnSquadFormationClosed";


        if (spotlight != null)
        {
            spotlight.GetComponent<SpotlightMaskPopup>().Hide(true);            
        }
    }

    // this is necessary b/c the Show method just clones the squad and sets it to a 
    // different internal object. Since the positions are not particularly stored in
    // the squad when they are saved which leads to inconsistancies if the id is not set.
    protected void SnapshotProposedConfiguration()
    {
        // Rebuilds the bench list from the container elements that currently hold a card, so cards
        // moved onto the bench during this session are kept.
        ProposedLibrary = new List<GameObject>();
        for (int i = 0; i < m_sccComponent.CardList.Count; i++)
        {
            SquadDragElement element = m_sccComponent.CardList[i];
            if (element.Card != null)
            {                
                ProposedLibrary.Add(element.Card);
            }
        }
        
        // create a snapshot of the currently displayed formation so that we can restore it after the changes are undone
        ProposedSquad.Slots = new List<Slot>();
        // Only elements that hold a card become slots. Each slot keeps its element's
        // SlotConfiguration, so an empty slot leaves no entry.
        ProposedSquad.Cards = new List<GameObject>();

        for (int i = 0; i < SquadCards.Count; i++)
        {
            SquadDragElement cElement = SquadCards[i];

            if (cElement.Card)
            {
                Slot s = new Slot();
                s.EntityId = cElement.Card.GetEntityId();
				s.EntityInstance = cElement.Card;
                s.SlotConfiguration = cElement.Configuration;
                ProposedSquad.Slots.Add(s);
                ProposedSquad.Cards.Add(cElement.Card);
            }
        }

        GameLog.info("Snapshoted a squad with length " + this.ProposedSquad.Slots.Count);
        
    }

	/// <summary>
	/// Closing the formation popup rebuilds the squad elements and the bench from the proposed
	/// data, whatever formation is current.
	/// </summary>
	protected void OnSquadFormationClosed(SquadConfigurationComponent newConfig){
		this.layoutSquad();
        this.RenderDeck();
	}
	
	/// <summary>
	/// The check compares references; the squad and bench are rebuilt on every call, even when the
	/// configuration is unchanged.
	/// </summary>
	protected void OnSquadFormationSelectionChanged(SquadConfigurationComponent newConfig){
		if(newConfig != this.m_CurrentSquadConfiguration){
			this.m_CurrentSquadConfiguration = newConfig;
			
			
		}
		this.layoutSquad();
        this.RenderDeck();
	}
    
    // Clone objects we intend to modify
    protected void CloneSquadAndLibrary()
    {
        // Copies the list contents and makes new Slot objects, so editing the proposal never
        // changes the deck's own lists. The card GameObjects are still shared.
        this.ProposedSquad = new Squad();
        this.ProposedSquad.Cards = new List<GameObject>();
        for (int i = 0; i < GameState.Deck.Squad.Cards.Count; i++)
        {
            this.ProposedSquad.Cards.Add(GameState.Deck.Squad.Cards[i]);
        }

        this.ProposedSquad.Slots = new List<Slot>();
        for (int i = 0; i < GameState.Deck.Squad.Slots.Count; i++)
        {
            Slot s = new Slot();
            s.EntityId = GameState.Deck.Squad.Slots[i].EntityId;
            s.EntityInstance = GameState.Deck.Squad.Slots[i].EntityInstance;
            s.SlotConfiguration = GameState.Deck.Squad.Slots[i].SlotConfiguration;
            this.ProposedSquad.Slots.Add(s);
        }

        this.ProposedLibrary = new List<GameObject>();
        for (int i = 0; i < GameState.Deck.Bench.Count; i++)
        {
            ProposedLibrary.Add(GameState.Deck.Bench[i]);
        }
    }
	
	/// <summary>
	/// Order matters: the proposal is cloned and the configuration set before layoutSquad reads
	/// them, and selections are cleared so no stale element survives from an earlier opening.
	/// </summary>
	public void Show()
    {
        this.CloneSquadAndLibrary();
		this.m_CurrentSquadConfiguration = GameState.Deck.Squad.SquadConfiguration;       
        this.m_selectedSquadCard = null;
        this.m_selectedBenchCard = null;

        this.SquadCards = new List<SquadDragElement>();
        
        this.gameObject.SetActive(true);
		
		// The container component is read from the referenced object on every Show, before
		// anything calls into it.
		this.m_sccComponent = this.ScrollingCardContainerPrefab.GetComponent<ScrollingCardContainer>();
                
        this.refreshCapacityStatus();
       
		// Show SCC first so that it uses the original positions to do it's init calcs.
        this.layoutSquad();
        this.RenderDeck();

        // catch up the time so that it doesn't flash on the scene since
        // the position is set to default position within the prefab
        TimeShim.CatchUp();
		
		ServiceLocator.Popups.OpenPopup(this);
	}
	
	/// <summary>
	/// Shows cards owned against library capacity. When the count reaches the limit, the expand
	/// button and its call to action appear and the text turns red.
	/// </summary>
	protected void refreshCapacityStatus() {
        double capacity = GameState.Player.GetResourceValue("e_resource_library_capacity");
        double deckCount = GameState.Deck.CardCount();
		
		// Both values are doubles printed with their default formatting; for example, 35 cards and
		// a capacity of 40 give "35/40".
		string capacityInfo = deckCount.ToString() + "/" + capacity.ToString();
		
		this.CapacityTextObject.GetComponent<tk2dTextMesh>().text = capacityInfo;
		
		// With 35 of 40 the controls stay hidden and the text is white; at 40 of 40, or above, the
		// expand controls show and the text turns red.
		if (deckCount < capacity) {
			this.ExpandButton.gameObject.SetActive(false);
			this.ExpandCtaTextObject.gameObject.SetActive(false);
			
			this.CapacityTextObject.GetComponent<tk2dTextMesh>().color = Color.white;
		} else {
			this.ExpandButton.gameObject.SetActive(true);
			this.ExpandCtaTextObject.gameObject.SetActive(true);
			
			this.CapacityTextObject.GetComponent<tk2dTextMesh>().color = Color.red;
		}
		
		this.CapacityTextObject.GetComponent<tk2dTextMesh>().Commit();
	}
	
	private void ClearSquad() {
		
		// Listeners are removed before each element is destroyed, so no handler stays bound to a
		// dead element.
		foreach (SquadDragElement sde in SquadCards) {
			this.clearClickListeners(sde);
			UnityEngine.Object.Destroy(sde.gameObject);
		}
		
		this.SquadCards = new List<SquadDragElement>();
	}
	
	private void ClearDeck() {
		// Only the listeners are removed here; the container's ClearCardList empties its own list
		// afterwards.
		foreach (SquadDragElement sde in this.m_sccComponent.CardList) {
			this.clearClickListeners(sde);
		}
		
		this.m_sccComponent.ClearCardList();
	}
	
	private void RenderDeck()
    {
		this.ClearDeck();
		
		// The container builds its own elements from ProposedLibrary, so listeners can only be
		// attached after Show has created them.
		this.m_sccComponent.AddCards(this.ProposedLibrary);
		
		this.m_sccComponent.Show();
		
		foreach  (SquadDragElement sde in this.m_sccComponent.CardList) {
			this.setupClickListeners(sde);
		}
    }
	
	
	/// <summary>
	/// Every add here is paired with a remove in clearClickListeners; both must cover the same
	/// three events, or handlers would pile up each time the bench is rebuilt.
	/// </summary>
	private void setupClickListeners(SquadDragElement elem) {
		elem.OnClick += this.OnCardClicked;
		elem.OnDoubleTap += this.OnCardDoubleClicked;
		elem.OnTweenComplete+= this.OnElementTweenComplete;
	}
	private void clearClickListeners(SquadDragElement elem) {
		elem.OnClick -= this.OnCardClicked;
		elem.OnDoubleTap -= this.OnCardDoubleClicked;
		elem.OnTweenComplete -= this.OnElementTweenComplete;
	}

	private void OnElementTweenComplete (DraggableElement element)
	{
	
		// Runs whenever any element finishes a tween, but acts only when no element in either the
		// squad or the bench is still moving.
		bool everythingIsDone = true;
		for (int i = 0; i < this.SquadCards.Count; i++) {
			if (this.SquadCards[i].isMoving) {
				everythingIsDone = false;
			}
		}
		for (int i = 0; i < this.m_sccComponent.CardList.Count; i++) {
			if (m_sccComponent.CardList[i].isMoving) {
				everythingIsDone = false;
			}
		}
		
		if (everythingIsDone) {
			allElementsFinishedTweening();
		}
	}
	
	protected void allElementsFinishedTweening() {
        // start catching up with time.
        TimeShim.CatchUp();

		this.AnimationInFlight = false;
		// deselectCard sets the matching field to null, so each loop runs at most once; afterwards
		// no card is left selected.
		while(this.m_selectedSquadCard != null) {
			deselectCard(m_selectedSquadCard);
		}
		while(this.m_selectedBenchCard != null) {
			deselectCard(m_selectedBenchCard);
		}
	}

	public void OnCardClicked (DraggableElement element)
	{
		// The element is cast to SquadDragElement; selection logic runs first, then any spotlight
		// left open is hidden.
		updateCardSelection(element as SquadDragElement);

         // Get the spotlight and collapse it if it is still up
        // this will avoid bugs when switching between formations
        GameObject spotlight = GameObject.FindWithTag("Spotlight");

        if (spotlight != null)
        {
            spotlight.GetComponent<SpotlightMaskPopup>().Hide(true);
        }
	}

	public void OnCardDoubleClicked(DraggableElement element)
    {
        updateCardSelection(element as SquadDragElement);
	}
	public void OnCardDragged(DraggableElement element)
    {
	}
	public void OnCardDragStart(DraggableElement element) {
	}
	
	public void OnCardDragEnd(DraggableElement element) {}
	
	public void OnCardTouchdown(DraggableElement element) {
	}
	/// <summary>
	/// Blocks new taps and turns off movement on every element until OnElementTweenComplete sees
	/// that all of them have stopped.
	/// </summary>
	public void anElementStartedTweening ()
   {
      this.AnimationInFlight = true;
		foreach(SquadDragElement sde in this.SquadCards){
			sde.allowMovement = false;
		}
      foreach  (SquadDragElement sde in this.m_sccComponent.CardList) {
         sde.allowMovement = false;
      }
   }
    protected void layoutSquad()
    {
        // Makes a new list without touching the old one, so callers that rebuild the squad clear
        // the previous elements first, as OnFlipSquadClicked does.
        this.SquadCards = new List<SquadDragElement>();
        // Create squad DraggableCards

        // create the drag elements
        for (int i = 0; i < this.m_CurrentSquadConfiguration.Slots.Length; i++)
        {
            SlotConfiguration config = this.m_CurrentSquadConfiguration.Slots[i];
            GameObject sdeGameObject = new GameObject();
            sdeGameObject.transform.parent = this.gameObject.transform;
            sdeGameObject.layer = this.gameObject.layer;
            SquadDragElement sde = sdeGameObject.AddComponent<SquadDragElement>();
            sdeGameObject.gameObject.name = "slot" + i.ToString();
            sde.inSquad = true;
            sde.Configuration = config;
            this.setupClickListeners(sde);
            this.SquadCards.Add(sde);
        }

        // First layout the commander because well he damn well command.
        for (int i = 0; i < this.SquadCards.Count; i++)
        {
            SquadDragElement cElement = this.SquadCards[i];

            // Start with the commander.
            if (cElement.Configuration.Commander)
            {
                for (int j = 0; j < this.ProposedSquad.Slots.Count; j++)
                {
                    if (this.ProposedSquad.Slots[j].EntityInstance != null && this.ProposedSquad.Slots[j].EntityInstance.isCommander())
                    {
                        cElement.Card = this.ProposedSquad.Slots[j].EntityInstance;
                    }
                }

            }
        }

        // Layout the deck using the configurations.
        for (int i = 0; i < this.SquadCards.Count; i++)
        {
            SquadDragElement cElement = this.SquadCards[i];

            if (cElement.Card == null)
            {
                for (int j = 0; j < this.ProposedSquad.Slots.Count; j++)
                {
                    if (this.ProposedSquad.Slots[j].EntityInstance != null && this.ProposedSquad.Slots[j].SlotIndex == cElement.Configuration.SlotIndex)
                    {
                        cElement.Card = this.ProposedSquad.Slots[j].EntityInstance;
                    }
                }
            }

        }

        // Then check for cards that are not assigned slots.
        for (int i = 0; i < this.ProposedSquad.Slots.Count; i++)
        {
            Slot s = this.ProposedSquad.Slots[i];

            if (s.EntityInstance != null)
            {
                bool cardInSquad = false;
                for (int j = 0; j < this.SquadCards.Count; j++)
                {
                    if (s.EntityInstance == this.SquadCards[j].Card)
                    {
                        cardInSquad = true;
                        break;
                    }
                }

                if (!cardInSquad)
                {
                    this.ProposedLibrary.Add(s.EntityInstance);
                }
            }
        }

        // Each element redraws after its Card is assigned; layoutSquadElementsByTemplate below
        // calls Layout again before placing them.
        for (int i = 0; i < this.SquadCards.Count; i++)
        {
            this.SquadCards[i].Layout();
        }

        // And finally layout the squad to initial look.
        this.layoutSquadElementsByTemplate();
    }
	protected void layoutSquadElementsByTemplate() {
		for (int i = 0; i < this.SquadCards.Count; i++) {
			this.SquadCards[i].Layout();
			this.SquadCards[i].RowPosition = this.SquadCards[i].Configuration.RowPosition;
			// Sets a default position first; a template id not listed below leaves every element
			// there.
			this.SquadCards[i].gameObject.transform.localPosition = new Vector3(-300.0f, 50.0f, -100.0f);
		}
		
		// The positions below index SquadCards directly, so each template must have at least as
		// many slots as the highest index it sets; tier_7 and tier_8, for instance, need five.
		string squadConfigurationId = this.m_CurrentSquadConfiguration.gameObject.GetEntityTemplateId();
		switch (squadConfigurationId) {
		    case "e_squad_configuration_tier_1":
		        this.SquadCards[0].gameObject.transform.localPosition = new Vector3(-300.0f, 0.0f, -100.0f);
		        break;
		    case "e_squad_configuration_tier_2":
		        this.SquadCards[0].gameObject.transform.localPosition = new Vector3(-300.0f, -90.0f, -100.0f);
				this.SquadCards[1].gameObject.transform.localPosition = new Vector3(-300.0f, 90.0f, -100.0f);
		        break;
		    case "e_squad_configuration_tier_3":
		        this.SquadCards[0].gameObject.transform.localPosition = new Vector3(-390.0f, 0.0f, -100.0f);
				this.SquadCards[1].gameObject.transform.localPosition = new Vector3(-240.0f, -90.0f, -100.0f);
				this.SquadCards[2].gameObject.transform.localPosition = new Vector3(-240.0f, 90.0f, -100.0f);
		        break;
		    case "e_squad_configuration_tier_4":
		        this.SquadCards[0].gameObject.transform.localPosition = new Vector3(-240.0f, 0.0f, -100.0f);
		        this.SquadCards[1].gameObject.transform.localPosition = new Vector3(-390.0f, -90.0f, -100.0f);
		        this.SquadCards[2].gameObject.transform.localPosition = new Vector3(-390.0f, 90.0f, -100.0f);
		        break;
		    case "e_squad_configuration_tier_5":
		        this.SquadCards[0].gameObject.transform.localPosition = new Vector3(-390.0f, -35.0f, -100.0f);
		        this.SquadCards[1].gameObject.transform.localPosition = new Vector3(-300.0f, -180.0f, -100.0f);
		        this.SquadCards[2].gameObject.transform.localPosition = new Vector3(-300.0f, 110.0f, -100.0f);
		        this.SquadCards[3].gameObject.transform.localPosition = new Vector3(-230.0f, -35.0f, -100.0f);
		        break;
		    case "e_squad_configuration_tier_6":
		        this.SquadCards[0].gameObject.transform.localPosition = new Vector3(-240.0f, 35.0f, -100.0f);
		        this.SquadCards[1].gameObject.transform.localPosition = new Vector3(-240.0f, -130.0f, -100.0f);
		        this.SquadCards[2].gameObject.transform.localPosition = new Vector3(-390.0f, 110.0f, -100.0f);
		        this.SquadCards[3].gameObject.transform.localPosition = new Vector3(-390.0f, -200.0f, -100.0f);
		        break;
		    case "e_squad_configuration_tier_7":
		        this.SquadCards[0].gameObject.transform.localPosition = new Vector3(-390.0f, -40.0f, -100.0f);
		        this.SquadCards[1].gameObject.transform.localPosition = new Vector3(-390.0f, 110.0f, -100.0f);
		        this.SquadCards[2].gameObject.transform.localPosition = new Vector3(-390.0f, -200.0f, -100.0f);
		        this.SquadCards[3].gameObject.transform.localPosition = new Vector3(-240.0f, 35.0f, -100.0f);
		        this.SquadCards[4].gameObject.transform.localPosition = new Vector3(-240.0f, -130.0f, -100.0f);
		        break;
		    case "e_squad_configuration_tier_8":
		        this.SquadCards[0].gameObject.transform.localPosition = new Vector3(-240.0f, -40.0f, -100.0f);
		        this.SquadCards[1].gameObject.transform.localPosition = new Vector3(-240.0f, 110.0f, -100.0f);
		        this.SquadCards[2].gameObject.transform.localPosition = new Vector3(-240.0f, -200.0f, -100.0f);
		        this.SquadCards[3].gameObject.transform.localPosition = new Vector3(-390.0f, 35.0f, -100.0f);
		        this.SquadCards[4].gameObject.transform.localPosition = new Vector3(-390.0f, -130.0f, -100.0f);
		        break;
		}
	}
    /// <summary>
    /// Counts elements that are in the squad and hold a card; every element that layoutSquad
    /// creates has inSquad set, so this is the number of filled slots.
    /// </summary>
    public int GetNumberOfCardsInSquad()
    {
        int count = 0;
        foreach(SquadDragElement element in this.SquadCards)
        {
			if (element.inSquad && element.Card != null) 
            {
                count++;
            }
        }
        return count;
    }

    public void OnExpandClicked()
    {
        GameLog.debug("Trying to expand library");
        // Expansion is sold as a consumable template; its MarketComponent decides if the purchase
        // is allowed.
        GameObject libraryCapacityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_consumable_library_capacity_10");

        MarketComponent market_component = libraryCapacityTemplate.GetComponent<MarketComponent>();
        if (market_component.RequirementsMet) {
            // Passes refreshCapacityStatus as the callback message, so the capacity label updates
            // after a purchase.
            ImpulseBuyPopup.Open("e_consumable_library_capacity_10", this.gameObject, "refreshCapacityStatus");
        } else {
            OKPopupBehavior.Open(HB.Loc("expand_library_max_title", "General"), HB.Loc("expand_library_max_body", "General"));
        }
    }

	public void OnOkayClicked()
    {	
        // check for a valid squad and save the deck if the squad is valid
        if (this.GetNumberOfCardsInSquad() <= 0)
        {
            OKPopupBehavior popup = OKPopupBehavior.Open("Invalid Squad", "You need to atleast 1 member in your squad, dummy!",
                                              this.gameObject, "OnInvalidSquadOkayClicked");
			
			// The error popup is pushed forward in z and moved onto the container's layer, so it
			// draws with the cards.
			popup.gameObject.transform.setZ(-4000.0f);
            popup.gameObject.SetLayerRecursively(this.ScrollingCardContainerPrefab.layer);

            return;
        }

	    bool validSquad = false;
		foreach (SquadDragElement element in this.SquadCards)
	    {
			if (element.Card != null) 
	        {
	            // need atleast 1 commander so just do a quick check and break then
	            // number of cards already checked above
	            StatisticsComponent statComponent = element.Card.GetComponent<StatisticsComponent>();
	            // A commander is found through the card's StatisticsComponent class type, unlike
	            // the slot checks in updateCardSelection, which use isCommander.
	            if (statComponent.ClassType == "commander")
	            {
	                validSquad = true;
	
	            }
	            // should probably loop through all the other cards and
	            // check for invalid cards, but with the board graph there
	            // should simply not be any invalid cards
	        }
	    }

        if (!validSquad)
        {
            OKPopupBehavior popup = OKPopupBehavior.Open("Invalid Squad", "A commander must be present in your squad to lead the way!",
                                              this.gameObject, "OnInvalidSquadOkayClicked");

			popup.gameObject.transform.setZ(-4000.0f);
            popup.gameObject.SetLayerRecursively(this.ScrollingCardContainerPrefab.layer);

            return;
        }

	    // Writes to the deck only after both checks pass; closing without this step discards the
	    // proposal.
	    this.publishDictionaryToDeck();
		
		this.Close();
    }
	
	public void OnCloseClicked() {
		this.Close();
		
        // Get the spotlight and collapse it if it is still up
        // this will avoid bugs when switching between formations
        GameObject spotlight = GameObject.FindWithTag("Spotlight");

        if (spotlight != null)
        {
            spotlight.GetComponent<SpotlightMaskPopup>().Hide(true);
        }
	}
	
	public override void CleanUp()
    {
		// Reactivates the object before hiding the container and sending the exit message, then
		// destroys it.
		this.gameObject.SetActive(true);
		this.m_sccComponent.Hide(true);
		
		// The exit message is sent only when both a target and a message name are set.
		if (this.ExitTarget != null && ExitMessage != null) {
	        this.ExitTarget.SendMessage(ExitMessage);
		}
	
        GameObject.DestroyObject(this.gameObject);
        // Clearing the cache makes the next Instance access build a new popup instead of returning
        // the destroyed one.
        m_Instance = null;
    }
    
    private void updateCardSelection(SquadDragElement clickedCard)
    {
        // Get the spotlight and collapse it if it is still up
        // this will avoid bugs when switching between formations
        GameObject spotlight = GameObject.FindWithTag("Spotlight");

        if (spotlight != null)
        {
            spotlight.GetComponent<SpotlightMaskPopup>().Hide(true);
        }

        // don't do anything if an animation is in flight
        if (AnimationInFlight == true)
        {
            return;
        }

        // Tapping the selected card again just deselects it.
        if (clickedCard.Selected == true)
        {
            deselectCard(clickedCard);
        }
        else if (clickedCard.Selected == false)
        {
            // With nothing selected, a tap selects the card only if the element holds one; tapping
            // an empty slot with no selection does nothing.
            if (this.m_selectedSquadCard == null && this.m_selectedBenchCard == null && clickedCard.Card != null)
            {
                selectCard(clickedCard);
            }
            else if (clickedCard.inSquad && m_selectedSquadCard != null)
            {
                if (clickedCard.Configuration.Commander)
                {
                    // trying to swap a commander to somewhere else no good
                    if (!m_selectedSquadCard.Card || !m_selectedSquadCard.Card.isCommander())
                    {
                        deselectCard(m_selectedSquadCard);
                        deselectCard(clickedCard);
                        clickedCard.gameObject.Shake();
						
						ServiceLocator.SoundManager.PlayClip("sfx_error");
						
                        m_selectedSquadCard = null;
                        return;
                    }
                }
                else if (m_selectedSquadCard.Configuration.Commander)
                {
                    // trying to swap a regular out onto a commanders slot no good
                    if (!clickedCard.Card || !clickedCard.Card.isCommander())
                    {
                        m_selectedSquadCard.gameObject.Shake();

                        deselectCard(m_selectedSquadCard);
                        deselectCard(clickedCard);
						
						ServiceLocator.SoundManager.PlayClip("sfx_error");
						
                        m_selectedSquadCard = null;
                        return;
                    }
                }
                SwapCards(clickedCard, m_selectedSquadCard);
            }
            else if (!clickedCard.inSquad && m_selectedSquadCard != null)
            {				
                if (m_selectedSquadCard.Configuration.Commander)
                {
                    // trying to swap a regular out onto a commanders slot no good
                    if (!clickedCard.Card || !clickedCard.Card.isCommander())
                    {
                        m_selectedSquadCard.gameObject.Shake();

                        deselectCard(m_selectedSquadCard);
                        deselectCard(clickedCard);
						
						ServiceLocator.SoundManager.PlayClip("sfx_error");
						
                        m_selectedSquadCard = null;
                        return;
                    }
                }
                SwapCards(clickedCard, m_selectedSquadCard);
            }
            else if (clickedCard.inSquad && m_selectedBenchCard != null)
            {
                if (clickedCard.Configuration.Commander)
                {
                    // trying to swap a commander to somewhere else no good
                    if (!m_selectedBenchCard.Card || !m_selectedBenchCard.Card.isCommander())
                    {
                        deselectCard(m_selectedBenchCard);
                        deselectCard(clickedCard);
                        clickedCard.gameObject.Shake();
						
						ServiceLocator.SoundManager.PlayClip("sfx_error");
						
                        m_selectedBenchCard = null;
                        return;
                    }
                }
                SwapCards(clickedCard, m_selectedBenchCard);
            }
            else if (!clickedCard.inSquad && m_selectedBenchCard != null)
            {
				ServiceLocator.SoundManager.PlayClip("sfx_error");
				
                deselectCard(m_selectedBenchCard);
                m_selectedBenchCard = null;
                clickedCard.gameObject.Shake(.5f, 0, 20);

            }
        }
    }

    /// <summary>
    /// Records the element in the field for its side, squad or bench, so later taps know where the
    /// move comes from.
    /// </summary>
    private void selectCard(SquadDragElement selection)
    {
        selection.SetHighlightState("green");
        selection.Selected = true;

        if (selection.inSquad == true)
        {
            m_selectedSquadCard = selection;
        }
        else if (selection.inSquad == false)
        {
            m_selectedBenchCard = selection;
        }
    }

    /// <summary>
    /// Clears whichever field points at this element, so both the swap code and the tween-end loops
    /// can rely on the fields becoming null.
    /// </summary>
    private void deselectCard(SquadDragElement selection)
    {
        selection.SetHighlightState("none");
        selection.Selected = false;

        if (selection == m_selectedSquadCard)
        {
            m_selectedSquadCard = null;
        }
        if (selection == m_selectedBenchCard)
        {
            m_selectedBenchCard = null;
        }
    }
	
	public void Update() {
	}
	
	/// <summary>
	/// Swaps only the Card references between two elements; the elements keep their slot
	/// configurations and places.
	/// </summary>
	private void SwapCards(SquadDragElement curSelectedCard, SquadDragElement prevSelectedCard)
    {        
		// SOUND - Play a swap sound
		ServiceLocator.SoundManager.PlayClip("sfx_swap");
		
        GameObject temp = curSelectedCard.Card;
        curSelectedCard.Card = prevSelectedCard.Card;
        prevSelectedCard.Card = temp;

        // If we are removing from the scrolling card container, be sure to remove them from the list.
        if (curSelectedCard.Card == null && !curSelectedCard.inSquad)
        {
            if (this.m_sccComponent.CardList.Contains(curSelectedCard))
            {
                this.m_sccComponent.RemoveCard(curSelectedCard);
            }
        }
        if (prevSelectedCard.Card == null && !prevSelectedCard.inSquad)
        {
            if (this.m_sccComponent.CardList.Contains(prevSelectedCard))
            {
                m_sccComponent.RemoveCard(prevSelectedCard);
            }
        }


        // Both elements redraw and are deselected, which also clears the selection fields.
        if (curSelectedCard != null) {
            curSelectedCard.Layout();
            deselectCard(curSelectedCard);
        }
        if (prevSelectedCard != null) {
            prevSelectedCard.Layout();
            deselectCard(prevSelectedCard);
        }
		
		// The container may have lost an element above, so it is shown again and its listeners are
		// rebound.
		this.updateSCC();
		
        // start catching up with time.
        TimeShim.CatchUp();
    }
	
	
    /// <summary>
    /// Tapping the bench area with a filled squad slot selected, and no bench card selected, moves
    /// that card back to the bench.
    /// </summary>
    public void OnScrollClicked(Gesture gesture)
    {
        if (m_selectedSquadCard != null && m_selectedSquadCard.Card != null && m_selectedBenchCard == null)
        {
            moveCardToSCC(m_selectedSquadCard);
        }
    }
    public void OnScrollDoubleClicked(Gesture gesture)
    {
        if (m_selectedSquadCard != null && m_selectedSquadCard.Card != null && m_selectedBenchCard == null)
        {
            moveCardToSCC(m_selectedSquadCard);
        }
    }

    public void OnInvalidSquadOkayClicked()
    {

    }


    private void publishDictionaryToDeck()
    {
        // Maps each placed card's entity id to its slot index; if two elements held cards with the
        // same id, the later element's index overwrites the earlier one.
        Dictionary<string, int> entityIdToSlotIndexMapping = new Dictionary<string, int>();

        foreach (SquadDragElement cElement in SquadCards)
        {
            if (cElement != null && cElement.inSquad && cElement.Card != null)
            {
                entityIdToSlotIndexMapping[cElement.Card.GetEntityId()] = cElement.Configuration.SlotIndex;
            }
        }

        GameState.Deck.persistSquadConfiguration(m_CurrentSquadConfiguration, entityIdToSlotIndexMapping);
    }

    // This is where code to acommodate changes in the new cards list goes.
    private void updateSCC()
    {

        foreach (SquadDragElement element in this.m_sccComponent.CardList)
        {
            this.clearClickListeners(element);
        }

        this.m_sccComponent.Show();

        foreach (SquadDragElement element in this.m_sccComponent.CardList)
        {
            this.setupClickListeners(element);
        }

    }

    /// <summary>
    /// Deselects before emptying so the selection field is cleared, then adds the card to the
    /// container and redraws the now empty slot.
    /// </summary>
    private void moveCardToSCC(SquadDragElement sde)
    {

        this.deselectCard(sde);
        this.m_sccComponent.AddCard(sde.Card);
        sde.Card = null;
        sde.Layout();
        this.updateSCC();
    }
	
	public override string PopupName {
		get {
			return "SquadManagementPopup";
		}
	}
}
