using UnityEngine;
using System.Collections;

/*
A widget for tracking a HUD text display synced to a given resource on the player.
*/
public class CurrencyHUDElementBehavior : MonoBehaviour
{ 
	//what should our fill value be at maximum?
	public float MaxPartialFill = 0.95f; 	//some sprites will never emptied, because that would result in no valid art
	
	public GameObject Icon;				//the the icon on the left side
	public tk2dSprite VipIcon;        // VIP icon associatd with the TextMeshObject.
	public GameObject       TextMesh = null;	//place where we'll put the text
	public GameObject       Background = null;
	public GameObject		CTAButton;	// Call to action button to direct to specific menus
	public GameObject	    CurrencyFill = null;

	/// <summary>
	/// int.MinValue marks "never set": LastSetValue starting there lets the first SetCurrentValue
	/// get past the equality check.
	/// </summary>
	protected int   CurrentlyDisplayedValue = int.MinValue;		//what the player object currently says we have
	protected int	CurrentlyDisplayedFill = int.MinValue;
	protected int   LastSetValue = int.MinValue;				//next value we want to see in the text object
	protected int   OldValue = int.MinValue;					//previous value, often used by tweens
	protected bool	SetOnce;									//have we set the value at least once?
    /// <summary>
    /// Set from outside this class; while it is true, UpdateFill leaves the clip rect alone.
    /// </summary>
    public bool     IsFillTweening;                             //to prevent overlaps on clip rect changing

	public int      MaxValue;

	protected float nextEventUpdateTime = -1;					//when in the future to update.

    //get a new value from our player
	public virtual void SyncValue(string name)
	{
		if (GameState.Player != null)
		{
			double currentCount;
			bool isLeaderboard = ServiceLocator.EntityTemplates.getEntityTemplateByName(name, false).GetComponent<ResourceComponent>().Storage == "leaderboard";
			
			// We need to do this becasue we are reading it from the player it is unlabeled data and CANNOT support
			// and resource labeling, aka *guild bound is treated the same as *legacy
			if(name == "e_resource_aether_basic")
			{   
				// Without a guild there is no aether, as for a leaderboard resource below.
				currentCount = GameState.Player.Guild != null ? GameState.Player.Guild.GetResourceValue(name, true) : 0;
				MaxValue = GameState.Player.Guild != null ? GameState.Player.Guild.GetMaxValue("e_resource_aether_basic") : 0;
			}
			else if(isLeaderboard)
			{
				if(GameState.Player.Guild != null)
				{
					//guild resources are only stored on server and ClientCache, and fetched from the GuildComponent
					currentCount = (int)GameState.Player.Guild.GetResourceValue(name, true);
					// A leaderboard resource uses its own count as the maximum, so its bar reads
					// full whenever the count is nonzero.
					MaxValue = (int)currentCount;
				}
				else
				{
					currentCount = 0;
					MaxValue = (int)currentCount;
				}
			}
			else
			{
				currentCount = GameState.Player.GetResourceValue(name, true);
			}
			
			SetCurrentValue(System.Convert.ToInt32(currentCount),true);

            // If value has a max associated with it, reset that as well
            if (name == "e_resource_coin")
            {
                MaxValue = (int)GameState.Player.GetResourceValue("e_resource_coin_capacity");
            }
            else if (name == "e_resource_ember")
            {
                MaxValue = (int)GameState.Player.GetResourceValue("e_resource_ember_capacity");
            }
            else if (name == "e_resource_xp_crystal")
            {
                MaxValue = (int)GameState.Player.GetResourceValue("e_resource_xpcrystal_capacity");
            }
            else if (name == "e_resource_energy")
            {
                MaxValue = GameState.Player.GetMaxValue("e_resource_energy");
            }
            else if (name == "e_resource_pvp_energy")
            {
                MaxValue = GameState.Player.GetMaxValue("e_resource_pvp_energy");
            }
            else if (!isLeaderboard && name != "e_resource_aether_basic")
            {
                MaxValue = GameState.Player.GetMaxValue(name);
            }

			if (CurrencyFill != null)
			{
				UpdateFill();
			}
		}
		else
		{
			// With no player, this only redraws the value already on display.
			UpdateText();
		}
	}
	
	//get a new value from our player
	public virtual void SyncImmediate(string name)
	{
        if (GameState.Player != null)
        {
            bool isLeaderboard = ServiceLocator.EntityTemplates.getEntityTemplateByName(name, false).GetComponent<ResourceComponent>().Storage == "leaderboard";

            double current = GameState.Player.GetResourceValue(name, true);
			
			if(isLeaderboard && GameState.Player.Guild != null)
			{
				//guild resources are only stored on server and ClientCache, and fetched from the GuildComponent
				current = (int)GameState.Player.Guild.GetResourceValue(name, true);
			}
		
			// No tween here, so the display jumps straight to the value.
			SetCurrentValue(System.Convert.ToInt32(current), false);

            // If value has a max associated with it, reset that as well
            if (name == "e_resource_coin")
            {
                MaxValue = (int)GameState.Player.GetResourceValue("e_resource_coin_capacity");
            }
            else if (name == "e_resource_ember")
            {
                MaxValue = (int)GameState.Player.GetResourceValue("e_resource_ember_capacity");
            }
            else if (name == "e_resource_xp_crystal")
            {
                MaxValue = (int)GameState.Player.GetResourceValue("e_resource_xpcrystal_capacity");
            }
            else if (name == "e_resource_energy")
            {
                MaxValue = GameState.Player.GetMaxValue("e_resource_energy");
            }
            else if (name == "e_resource_pvp_energy")
            {
                MaxValue = GameState.Player.GetMaxValue("e_resource_pvp_energy");
            }
            else if (name == "e_resource_aether_basic")
            {
                // Aether comes from the guild and replaces the player value set above; this second
                // set only takes effect if the numbers differ. Without a guild there is none.
                current = GameState.Player.Guild != null ? GameState.Player.Guild.GetResourceValue(name, true) : 0;
                SetCurrentValue(System.Convert.ToInt32(current), false);
                MaxValue = GameState.Player.Guild != null ? GameState.Player.Guild.GetMaxValue("e_resource_aether_basic") : 0;
            }
            else if (!isLeaderboard)
            {
                MaxValue = GameState.Player.GetMaxValue(name);
            }

            if (CurrencyFill != null)
            {
                UpdateFill();
            }
        }
		else
		{
			UpdateText();
		}
	}
	
	public virtual void SetCurrentValue(int newVal)
	{
		SetCurrentValue(newVal, false);
	}
	
	public virtual void SetCurrentValue(int newVal, bool tween)
	{


		// This runs before the early return, so the button is hidden on every call, even when the
		// value is unchanged.
		if( CTAButton != null && !GameConstants.CAN_BUY_PREMIUMGEMS ) CTAButton.SetActive( false );
		//don't do any work if we don't have to
		if( newVal == LastSetValue ) 
			return;
		
		//when we're done, we'll be coming from the old value
		OldValue = CurrentlyDisplayedValue;
		
		//and moving to the new value
		LastSetValue = newVal;

		//stop whatever we're doing
		iTween.Stop(gameObject);

		// The iTween.Stop above also ends any VIP fade on this object and leaves the display at
		// its mid-tween value, which OldValue then starts from. The first set never tweens,
		// because OldValue would still hold the int.MinValue sentinel.
		if( tween && SetOnce )
		{
			//tween animates things into one another with some timing

			//set up a new tween to move us from the current to the new value
			float from = OldValue;
			float to = newVal;
			
			//counting up or down?
			Hashtable args = new Hashtable();
			
			//the two end values we want to be at 
			args["from"] = from;
			args["to"] = to;
			
			//how long, capped at a second
			float time = System.Math.Abs( (OldValue - newVal) * 0.1f );
			// Duration is 0.1 s per unit of change, capped at 1 s: a change of 3 takes 0.3 s, a
			// change of 50 takes 1 s.
			if( time > 1.0f ) 
				time = 1.0f;
			// iTween calls the OnUpdate handlers by method name, so renaming TweenTextUpdate or
			// TweenFillUpdate breaks the animation without a compile error.
			args["time"] = time;
						
			//call us with the interpolated value every frame 
			args["OnUpdate"] = "TweenTextUpdate";

			//basic a to b
			args["easetype"] = iTween.EaseType.linear;

			//make is so!
			iTween.ValueTo( gameObject, args );

			// fill is capped at 95%, that what MaxPartialFill is.
			// we have to recalculate our to and fill to that capped amount.
			int actualMaxFill = (int)(MaxPartialFill * MaxValue);

			// With MaxValue 1000 the cap is 950. Endpoints strictly between 950 and 1000 are drawn
			// at 950, while 1000 itself still fills the bar completely, so a nearly full store
			// never looks full.
			if ((OldValue > actualMaxFill) && (OldValue < MaxValue) )
			{
				from = actualMaxFill;
			}
			
			if ((newVal > actualMaxFill) && (newVal < MaxValue) )
			{
				to = actualMaxFill;
			}

			//New tween to for the fill (if we have one)
			//Will end up being a no-operation when the numbers match.
			Hashtable fillArgs = new Hashtable();
			
			//the two end values we want to be at 
			fillArgs["from"] = from;
			fillArgs["to"] = to;

			//set the time to the same as the other fill above. 
			fillArgs["time"] = time;

			//call us with the interpolated value every frame 
			fillArgs["OnUpdate"] = "TweenFillUpdate";
			
			//basic a to b
			fillArgs["easetype"] = iTween.EaseType.linear;
			
			//make is so!
			iTween.ValueTo( gameObject, fillArgs );


			

		}
		else
		{
			//just move to the new value and "update"
			CurrentlyDisplayedValue = newVal;
			// Fill is kept in resource units and divided by MaxValue in UpdateFill; this path does
			// not apply the MaxPartialFill cap.
			CurrentlyDisplayedFill = newVal;
			UpdateText();
			UpdateFill();			
		}
		
		SetOnce = true;
	}
	
	protected void UpdateFill()
	{
		// Float division: 475 of 500 gives a clip width of 0.95 of the sprite. With no maximum
		// (a leaderboard resource at zero) the bar is empty.
		float fillValue = MaxValue != 0 ? ((float)CurrentlyDisplayedFill / MaxValue) : 0f;
		
        if (CurrencyFill != null && !IsFillTweening)
        {
            CurrencyFill.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0,0,fillValue,1);
        }
	}

	// This function will jump cut to full alpha and the begin a tween using the same timings as the numeric
	// value to disappear, so we get a fabe in, and hold, and a fade out action done in parallel to the ticker.
	protected void pulseVipIcon()
	{
		// Fades in over 1 s, then fadeVipIn's OnComplete fades the icon out over another 1 s.
		fadeVipIn();
	}

	// Fade in
	protected void fadeVipIn()
	{
		Hashtable args = new Hashtable();
		
		//the two end values we want to be at 
		args["from"] = 0.0f;
		args["to"]   = 1.0f;	
		args["time"] = 1.0f;

		args["OnUpdate"] = "TweenVipAlpha";
		// Chains the fade-out; iTween looks it up by name, so this string must match the method.
		args["OnComplete"] = "fadeVipOut";
		
		//basic a to b
		args["easetype"] = iTween.EaseType.linear;

		//make is so!
		iTween.ValueTo( gameObject, args );
	}

	//  Fade out
	protected void fadeVipOut()
	{
		Hashtable args = new Hashtable();
		
		//the two end values we want to be at 
		args["from"] = 1.0f;
		args["to"]   = 0.0f;	
		args["time"] = 1.0f;
		
		args["OnUpdate"] = "TweenVipAlpha";
		
		//basic a to b
		args["easetype"] = iTween.EaseType.linear;
		
		//make is so!
		iTween.ValueTo( gameObject, args );
	}

	protected void TweenVipAlpha(float newValue) 
	{
		Color col = VipIcon.color;
		VipIcon.color = new Color(col.r, col.g, col.b, newValue);
	}

	public void TweenTextUpdate( float newValue )
	{
		//from tweening, so it's in floating has precision, which is nice for tweening, 
		//but not for considering counts of things.
		CurrentlyDisplayedValue = (int)newValue;
		
		UpdateText();
	}
	
	public void TweenFillUpdate( float newValue )
	{
		CurrentlyDisplayedFill = (int)newValue;
		
		UpdateFill();
	}

	protected void UpdateText()
	{
        // N0 adds the current culture's group separators and no decimals, so 12345 becomes
        // "12,345" under en-US.
        TextMesh.GetComponent<tk2dTextMesh>().text = CurrentlyDisplayedValue.ToString("N0");
        TextMesh.GetComponent<tk2dTextMesh>().Commit();
	}
}
