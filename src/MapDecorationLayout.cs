using UnityEngine;

/// <summary>
/// A map's decoration asset from the game data bundle.
/// </summary>
public class MapDecorationLayout : MonoBehaviour
{
}
