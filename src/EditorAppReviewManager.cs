/// <summary>
/// Applies the same once-per-player review rule as the device managers: at the configured commander
/// level with the review_app flag unset, it sets the flag, then either opens the rating popup or
/// goes straight to a prompt that only logs a line.
/// </summary>
public class EditorAppReviewManager : IAppReviewManager
{
    public EditorAppReviewManager()
    {
    }

    public bool PromptAppReview()
    {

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

    private void DoPlatformPrompt() {

        GameLog.info("Platform prompt goes here!");
    }
}
