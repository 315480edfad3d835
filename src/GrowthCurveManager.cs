using UnityEngine;

/// <summary>
/// Level curves (ServiceLocator.GrowthCurveManager): each is a catalog entity with a
/// LevelCurveComponent, named as a LevelUpComponent's CurveName.
/// </summary>
public class GrowthCurveManager
{
    /// <summary>
    /// The XP needed to go from level - 1 to level; past the curve's end, the last step's.
    /// </summary>
    public int GetXpRequiredForLevel(string curveName, int level)
    {
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(curveName);
        LevelCurveComponent curve = template.GetComponent<LevelCurveComponent>();
        int index = Mathf.Clamp(level - 1, 0, curve.CurveData.Length - 1);
        return curve.CurveData[index].XpDistance;
    }
}
