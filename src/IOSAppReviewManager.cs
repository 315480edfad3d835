/*
 * Shows the review flow once per player after the commander reaches the configured level. The
 * review_app flag is set before anything is shown, so a later call returns false even if the
 * player cancelled, and the prequalify setting decides whether the rating popup opens first.
 */
using UnityEngine;

public class IOSAppReviewManager : IAppReviewManager
{
    public IOSAppReviewManager()
	{
	}

	public bool PromptAppReview(){

        bool shouldPrompt = false;
        if (GameState.Deck.CommanderLevel >= GameConstants.APP_REVIEW_PROMPT_MIN_LEVEL && !GameState.Player.HasSeenFlag("review_app"))
        {


            GameState.Player.setFlag("review_app", 1);
            if (GameConstants.APP_REVIEW_PROMPT_PREQUALIFY)
            {
                RateAppPopup.Open(DoPlatformPrompt, PromptReviewCancelled);
            }
            else
            {
                this.DoPlatformPrompt();
            }

            shouldPrompt = true;

        }

        return shouldPrompt;
    }

    private void PromptReviewCancelled()
    {

        GameLog.info("User cancelled review");

    }

    private void DoPlatformPrompt(){
	}
}
