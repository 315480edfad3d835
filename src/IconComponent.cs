/// <summary>
/// An entity's icon assets, by size ("Prefab" or "Bundle:Asset"; Icon100 the 100-pixel one).
/// </summary>
public class IconComponent : BaseComponent
{
    public string Default;
    public string Large;
    public string Small;
    public string Icon100;
}
