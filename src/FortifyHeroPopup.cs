/// <summary>
/// The fortify ritual on the rituals screen.
/// </summary>
public class FortifyHeroPopup : HeroRitualPopup
{
    /// <summary>
    /// The single instance is created lazily. CleanUp resets it, so a later Instance read makes a
    /// new popup.
    /// </summary>
    private static FortifyHeroPopup m_Instance;

    public static FortifyHeroPopup Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = Create<FortifyHeroPopup>("FortifyHeroPopup");
            }
            return m_Instance;
        }
    }

    protected override string RitualName
    {
        // The ritual name this subclass supplies to HeroRitualPopup.
        get { return "fortify"; }
    }

    public override void CleanUp()
    {
        base.CleanUp();
        m_Instance = null;
    }
}
