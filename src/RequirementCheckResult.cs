/// <summary>
/// The outcome of checking a set of requirements.
/// </summary>
public class RequirementCheckResult
{
    public bool Success = true;
}
