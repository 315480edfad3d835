/// <summary>
/// A named set of requirements ("Visible", "Purchase", "Consumes"...), all of which must be met.
/// </summary>
public class RequirementSet
{
    public string RequirementName;
    public Requirement[] Requirements = new Requirement[0];
}
