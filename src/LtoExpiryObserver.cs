/// <summary>
/// Tells how long a limited-time offer stays on sale, and has the offers checked again when one
/// runs out.
/// </summary>
public class LtoExpiryObserver
{
    /// <summary>
    /// Seconds left in the offer's current sale window; 0 or less when it is not on sale.
    /// </summary>
    public double LtoAvailableUntil(LimitedTimeOfferComponent lto)
    {
        if (lto == null || !lto.IsSurfaced)
        {
            return 0;
        }
        double remaining = lto.GetRemainingSurfaceTimeInSeconds();
        if (remaining <= 0)
        {
            ServiceLocator.LtoManager.CheckForSurfacedLtos();
        }
        return remaining;
    }
}
