using UnityEngine;

public class HeroManagementSelection
{
	/// <summary>
	/// Used for a squad chiclet. The card is taken from the chiclet, and both arguments are
	/// asserted non-null.
	/// </summary>
	public HeroManagementSelection(SquadDragElement sde, HeroManagementTarget hmt)
	{
		GameLog.assert(sde != null, "HeroManagementSelection::HeroManagementSelection() : sde == null");
		GameLog.assert(hmt != null, "HeroManagementSelection::HeroManagementSelection() : hmt == null");

		HeroManagementTarget = hmt;
		Chiclet = sde;
		Card = Chiclet.Card;
	}
	
	/// <summary>
	/// Used for a serum or ritual bay item. There is no chiclet, so Chiclet stays null and Select
	/// and Clear skip those steps.
	/// </summary>
	public HeroManagementSelection(GameObject card, HeroManagementTarget hmt)
	{
		HeroManagementTarget = hmt;
		Card = card;
	}
	
	/******
	 * There are two constructors for this object because 
	 * we can make selections from items in the squad or items
	 * in the serum/ritual bay. When we make a selection three 
	 * things have to happen:
	 * 1. The target area has to be set to display animated card/ritual.
	 * 2. The card/ritual we are replacing in the squad has to be unselected.
	 * 3. If it's a chiclet, it has to get highlighted as the currently selected squad chiclet.
	 * 
	 * Anything that doesn't apply is left null and skipped.
	 *
	 */
	
	private HeroManagementTarget m_heroManagementTarget = null;
	public HeroManagementTarget HeroManagementTarget
	{
		get
		{
			return m_heroManagementTarget;
		}
		private set
		{
			m_heroManagementTarget = value;
		}
	}

	private SquadDragElement m_squadDragElement = null;
	public SquadDragElement Chiclet
	{
		get
		{
			return m_squadDragElement;
		}
		private set
		{
			m_squadDragElement = value;
		}
	}

	/// <summary>
	/// Highlights the chiclet, shows its minus button and hides its info button, then builds the
	/// card's rig facing rigDirection.
	/// </summary>
	public void Select(ActorPrefabCreatedCallback onSelectionCompleteCallback, string highlightState, int rigDirection = 1)
	{
		if (Chiclet != null)
		{
			Chiclet.SetHighlightState(highlightState);
			Chiclet.MinusButton.SetActive(true);
			Chiclet.InfoButton.gameObject.SetActive(false);
			Chiclet.Selected = true;
		}

		if (HeroManagementTarget != null)
		{
			HeroManagementTarget.SetTarget(Card, onSelectionCompleteCallback, rigDirection);
		}
	}

	/// <summary>
	/// Undoes Select. Effects are stopped before the target's rig is cleared.
	/// </summary>
	public void Clear()
	{
		if (Chiclet != null)
		{
			Chiclet.SetHighlightState("none");
			Chiclet.MinusButton.SetActive(false);
			Chiclet.InfoButton.gameObject.SetActive(true);
			Chiclet.Selected = false;
		}

		if (HeroManagementTarget != null)
		{
			HeroManagementTarget.StopAllEffects();
			HeroManagementTarget.Clear();
		}
	}
	
	private GameObject Card;
}
