/// <summary>
/// A platform's way of asking the player for a store review.
/// </summary>
public interface IAppReviewManager
{
    bool PromptAppReview();
}
