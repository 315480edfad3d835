/// <summary>
/// The retire ritual on the rituals screen.
/// </summary>
public class RetireHeroPopup : HeroRitualPopup
{
    /// <summary>
    /// Holds a single instance, created on demand.
    /// </summary>
    private static RetireHeroPopup m_Instance;

    public static RetireHeroPopup Instance
    {
        get
        {
            if (m_Instance == null)
            {
                // The first read of Instance after start-up, or after CleanUp, builds a new popup
                // from its prefab.
                m_Instance = Create<RetireHeroPopup>("RetireHeroPopup");
            }
            return m_Instance;
        }
    }

    protected override string RitualName
    {
        get { return "retire"; }
    }

    public override void CleanUp()
    {
        base.CleanUp();
        // Cleared after the base cleanup, so the next Instance read creates a fresh popup.
        m_Instance = null;
    }
}
