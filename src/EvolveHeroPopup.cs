/// <summary>
/// The evolve ritual on the rituals screen.
/// </summary>
public class EvolveHeroPopup : HeroRitualPopup
{
    /// <summary>
    /// The single instance is created lazily. CleanUp clears it, so the next Instance access builds
    /// a fresh popup.
    /// </summary>
    private static EvolveHeroPopup m_Instance;

    public static EvolveHeroPopup Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = Create<EvolveHeroPopup>("EvolveHeroPopup");
            }
            return m_Instance;
        }
    }

    protected override string RitualName
    {
        // The ritual this subclass handles, handed to HeroRitualPopup through the override.
        get { return "evolve"; }
    }

    public override void CleanUp()
    {
        base.CleanUp();
        m_Instance = null;
    }
}
