/// <summary>
/// The sound clips a character plays in battle (each loaded as "as_" + name).
/// </summary>
public class CharacterAudioComponent : BaseComponent
{
    public string Attack = string.Empty;
    public string Block = string.Empty;
    public string Run = string.Empty;
    public string Death = string.Empty;
    public string Damage = string.Empty;
    public string Select = string.Empty;
    public string SelectDialog = string.Empty;
}
