/// <summary>
/// A battle item that can capture a foe hero: Chance (0 to 1) is its odds when an attack it
/// rides on kills the foe.
/// </summary>
public class CaptureComponent : BaseComponent
{
    public double Chance;
}
