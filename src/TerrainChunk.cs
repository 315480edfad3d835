using UnityEngine;

/// <summary>
/// A map tile: the sprite of one map node at its grid place; tapping it tells the scene which
/// node was tapped.
/// </summary>
public class TerrainChunk : MonoBehaviour
{
    public const float TILE_WIDTH = 160f;
    public const float TILE_HEIGHT = 80f;

    public MapNode Node;

    public void Setup(MapNode node, string spriteName, GameObject sceneObject, string sceneCallback)
    {
        Node = node;
        node.TerrainChunk = this;
        transform.localPosition = new Vector3(node.XPosition * TILE_WIDTH, node.YPosition * TILE_HEIGHT, -node.RenderLayer);
        tk2dSprite sprite = gameObject.AddComponent<tk2dSprite>();
        sprite.SetSprite(spriteName);
        gameObject.AddComponent<TerrainChunkInteractable>().configCallback(sceneObject, sceneCallback, node);
    }
}
