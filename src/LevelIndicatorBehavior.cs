using UnityEngine;

/// <summary>
/// A hero's level badge: the level in LevelText, on a frame coloured by the hero's rarity.
/// Callers set level (and LevelColor) and then call update.
/// </summary>
public class LevelIndicatorBehavior : MonoBehaviour
{
    public tk2dTextMesh LevelText;
    public tk2dSprite Frame;
    public int level = 1;
    public Color LevelColor = Color.white;

    public void SetFrameRarity(string rarityAbbrev)
    {
        Frame.SetSprite("level_frame_" + rarityAbbrev);
    }

    /// <summary>
    /// Takes the frame from the hero's rarity and the level from its LevelUpComponent.
    /// </summary>
    public void SetupWithStats(StatisticsComponent stats)
    {
        SetFrameRarity(stats.RarityAbbrev);
        LevelUpComponent levelUp = stats.GetComponent<LevelUpComponent>();
        if (levelUp != null)
        {
            level = levelUp.CurrentLevel;
        }
        update();
    }

    public void update()
    {
        LevelText.text = level.ToString();
        LevelText.color = LevelColor;
        LevelText.Commit();
    }
}
