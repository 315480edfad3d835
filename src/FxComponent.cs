/// <summary>
/// An ability's visual effect template: up to two effects and two sounds.
/// </summary>
public class FxComponent : BaseComponent
{
    public string PrimarySound = string.Empty;
    public string SecondarySound = string.Empty;
    public EffectConfiguration PrimaryEffect;
    public EffectConfiguration SecondaryEffect;
}
