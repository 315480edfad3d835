/*
 * Offers the review prompt once per player on non-Kindle Android builds, after the commander
 * reaches the configured level. The review_app flag is set before anything is shown, so later
 * calls return false even if the player cancels. The prequalify setting decides whether a rating
 * popup opens first, with the native prompt and a cancel logger passed as its callbacks.
 */
using UnityEngine;

public class AndroidAppReviewManager : IAppReviewManager
{

	public AndroidAppReviewManager()
	{
	}

	public bool PromptAppReview(){

		if (GameConstants.IS_KINDLE){
			return false;
		}
		bool shouldPrompt = false;
		if (GameState.Deck.CommanderLevel >= GameConstants.APP_REVIEW_PROMPT_MIN_LEVEL && !GameState.Player.HasSeenFlag("review_app")){


            GameState.Player.setFlag("review_app", 1);
            if (GameConstants.APP_REVIEW_PROMPT_PREQUALIFY)
            {
                RateAppPopup.Open(DoPlatformPrompt, PromptReviewCancelled);
            } else
            {
                this.DoPlatformPrompt();
            }

			shouldPrompt = true;

		}

		return shouldPrompt;
	}

	private void PromptReviewCancelled(){

        GameLog.info("User cancelled review");

	}

	private void DoPlatformPrompt(){
		EtceteraAndroid.askForReviewNow(HB.Loc("app_review_main_title"), HB.Loc("app_review_main_body"), false);
	}

}
