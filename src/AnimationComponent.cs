/*
 * createCharacterWithSize first clears any existing rig. It then makes a container named by the
 * entity template id, creates the RigName prefab under it, and sets up its TK2DSkeletonController
 * with slot, scale, direction and shadow before marking it loaded and calling back.
 * CreateAnimatedRig builds the same rig, then moves the container under an anchor and onto its
 * layer, and calls back only after that. X and Y read and move the container in world space.
 * ClearCharacterRig undoes it all, and DestroyCharacterRig and UnloadAssets both route to it.
 */
using UnityEngine;

/// <summary>
/// A card's look: its rig (the prefab RigName, loaded into an AnimationContainer the scene places)
/// and its portrait chiclet, with the names of its animation states.
/// </summary>
public class AnimationComponent : BaseComponent
{
    public const int BigCharacterSize = 2;

    public string RigName = "CharacterRig";
    public string ChicletName = "Chiclet";
    public float RigScaleX = 1f;
    public string IdleState = "idle";
    public string WalkState = "walk";
    public string VictoryState = "victory";
    public string AttackState = "attack";
    public string HitState = "hit";
    public string DeathState = "death";
    public bool RenderShadow = true;

    public Slot slot;
    public GameObject AnimationContainer;
    public GameObject AnimationPrefab;
    public TK2DSkeletonController Character;
    public bool CharacterLoaded;

    public float X
    {
        // Reads 0 when there is no container; the setter needs one.
        get { return AnimationContainer != null ? AnimationContainer.transform.position.x : 0f; }
        set
        {
            Vector3 position = AnimationContainer.transform.position;
            AnimationContainer.transform.position = new Vector3(value, position.y, position.z);
        }
    }

    public float Y
    {
        get { return AnimationContainer != null ? AnimationContainer.transform.position.y : 0f; }
        set
        {
            Vector3 position = AnimationContainer.transform.position;
            AnimationContainer.transform.position = new Vector3(position.x, value, position.z);
        }
    }

    public void createCharacter(float scale, int direction, ActorPrefabCreatedCallback onCreated)
    {
        createCharacterWithSize(scale, direction, 1, onCreated);
    }

    /// <summary>
    /// Builds the rig in a fresh container, sized scale times sizeMultiplier and facing direction
    /// (1 right, -1 left), then calls onCreated.
    /// </summary>
    public void createCharacterWithSize(float scale, int direction, int sizeMultiplier, ActorPrefabCreatedCallback onCreated)
    {
        ClearCharacterRig();
        AnimationContainer = new GameObject(gameObject.GetEntityTemplateId());
        AnimationPrefab = ServiceLocator.ResourceCache.Create(RigName);
        AnimationPrefab.transform.parent = AnimationContainer.transform;
        AnimationPrefab.transform.localPosition = Vector3.zero;
        // The rig prefab must carry a TK2DSkeletonController, since the following lines use it.
        Character = AnimationPrefab.GetComponent<TK2DSkeletonController>();
        Character.Slot = slot;
        // For example, scale 0.5 with sizeMultiplier 2 gives rigScale 1.
        Character.rigScale = scale * sizeMultiplier;
        Character.rigDirection = direction;
        Character.ShowShadow = RenderShadow;
        CharacterLoaded = true;
        if (onCreated != null)
        {
            onCreated(this);
        }
    }

    /// <summary>
    /// Builds the rig at its own scale under the anchor, at the given local position.
    /// </summary>
    public void CreateAnimatedRig(Vector3 localPosition, int direction, ActorPrefabCreatedCallback onCreated, Transform anchor)
    {
        // A null callback here means onCreated fires once, after the rig has been placed.
        createCharacterWithSize(RigScaleX, direction, 1, null);
        AnimationContainer.transform.parent = anchor;
        AnimationContainer.transform.localPosition = localPosition;
        // The whole rig takes the anchor's layer, so it is drawn with what sits under the anchor.
        AnimationContainer.SetLayerRecursively(anchor.gameObject.layer);
        if (onCreated != null)
        {
            onCreated(this);
        }
    }

    public void DestroyCharacterRig()
    {
        ClearCharacterRig();
    }

    public void createChiclet(ChicletReadyPrefab onReady)
    {
        // A new chiclet every call; it is not kept here, only passed to onReady with this
        // component.
        GameObject chiclet = ServiceLocator.ResourceCache.Create(ChicletName);
        if (onReady != null)
        {
            onReady(chiclet, this);
        }
    }

    public void playAnimation(string state, bool loop)
    {
        if (Character != null)
        {
            Character.PlayAnimation(state, loop);
        }
    }

    /// <summary>
    /// Removes the rig and its container.
    /// </summary>
    public void ClearCharacterRig()
    {
        // Destroying the container takes the prefab child with it. The prefab is destroyed on its
        // own only when it has no container.
        if (AnimationContainer != null)
        {
            Destroy(AnimationContainer);
        }
        else if (AnimationPrefab != null)
        {
            Destroy(AnimationPrefab);
        }
        // References are cleared at once, because Unity's Destroy takes effect later in the frame.
        AnimationContainer = null;
        AnimationPrefab = null;
        Character = null;
        CharacterLoaded = false;
    }

    public void UnloadAssets()
    {
        ClearCharacterRig();
    }
}
