using UnityEngine;

/// <summary>
/// The older way a battle character took taps: a tap on it sends BattleCharacterTapEventCallback
/// to the battle scene with the character's button. The scene replaces it with a tk2dButton.
/// </summary>
public class BattleCharacterTapEvent : MonoBehaviour
{
    public Slot Slot;

    void OnMouseUpAsButton()
    {
        BattleScene scene = ServiceLocator.SceneManager.getActiveScene() as BattleScene;
        tk2dButton button = GetComponent<tk2dButton>();
        if (scene != null && button != null)
        {
            scene.BattleCharacterTapEventCallback(button);
        }
    }
}
