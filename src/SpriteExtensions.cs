using UnityEngine;

/// <summary>
/// Greys a sprite out to show it is unavailable, or restores it.
/// </summary>
public static class SpriteExtensions
{
    public static void GrayOut(this tk2dBaseSprite sprite)
    {
        sprite.color = new Color(0.5f, 0.5f, 0.5f, sprite.color.a);
    }

    public static void LightGrayOut(this tk2dBaseSprite sprite)
    {
        sprite.color = new Color(0.75f, 0.75f, 0.75f, sprite.color.a);
    }

    public static void ResetGray(this tk2dBaseSprite sprite)
    {
        sprite.color = new Color(1f, 1f, 1f, sprite.color.a);
    }
}
