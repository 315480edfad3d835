/*
 * Setup stores the rarity and paints every tk2dSprite under this object, inactive ones included,
 * with one color chosen by that rarity.
 */
using UnityEngine;

/// <summary>
/// Tints the sprites of a card pack's reveal effect by the pack's rarity.
/// </summary>
public class RevealAnimationComponent : MonoBehaviour
{
    public string Rarity;

    public void Setup(string rarity)
    {
        Rarity = rarity;
        Color color;
        switch (rarity)
        {
            case "Common":
                color = Color.white;
                break;
            case "Uncommon":
                color = new Color(0.3f, 1f, 0.3f);
                break;
            case "Rare":
                color = new Color(0.3f, 0.6f, 1f);
                break;
            // Any other value, including null or an unknown rarity name, gets the gold tint.
            default:
                color = new Color(1f, 0.75f, 0.2f);
                break;
        }
        // Passing true includes inactive children, so sprites enabled later in the animation
        // already carry the tint.
        foreach (tk2dSprite sprite in GetComponentsInChildren<tk2dSprite>(true))
        {
            sprite.color = color;
        }
    }
}
