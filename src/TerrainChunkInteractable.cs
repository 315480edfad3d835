/*
 * Turns a terrain map object into a tappable button that reports its MapNode to a scene object.
 * configCallback stores the node and the target, adds a tk2dButton whose message comes back to
 * handleInteractableClick on this object, and adds a BoxCollider as the touch area. Popup open and
 * close events switch the button off while any popup is shown, and OnDestroy removes those
 * handlers.
 */
using UnityEngine;

public class TerrainChunkInteractable : MonoBehaviour
{
    private MapNode Node;
    private GameObject sceneObj;
    private string sceneCallbackFunction;

    public void configCallback(GameObject targetGameObj, string targetFunction, MapNode terrainNode)
    {
        Node = terrainNode;
        sceneObj = targetGameObj;
        sceneCallbackFunction = targetFunction;

        gameObject.AddComponent<tk2dButton>().targetObject = gameObject;
        gameObject.GetComponent<tk2dButton>().messageName = "handleInteractableClick";
        if(gameObject.HasComponent<tk2dSprite>())
        {
            //If this is a sprite, use it for the button states
            string spriteName = gameObject.GetComponent<tk2dSprite>().CurrentSprite.name;
            // All three button states use the current sprite, so pressing does not change the
            // look.
            gameObject.GetComponent<tk2dButton>().buttonDownSprite = gameObject.GetComponent<tk2dButton>().buttonUpSprite = gameObject.GetComponent<tk2dButton>().buttonPressedSprite = spriteName;
        }
        // Sizes are divided by the local scale so the box covers a fixed 80 by 160 once scaled;
        // with localScale 2 it is 40 by 80 locally. A centre at y 80 with height 160 makes the box
        // run from the pivot upward.
        float touchWidth = 80 / gameObject.transform.localScale.x;
        float touchHeight = 160 / gameObject.transform.localScale.y;
        float yPosition = 80 / gameObject.transform.localScale.y;
        float xPosition = -10 / gameObject.transform.localScale.x;
        gameObject.AddComponent<BoxCollider>().size = new Vector3(touchWidth, touchHeight, 25f);
        gameObject.GetComponent<BoxCollider>().center = new Vector3(xPosition, yPosition, 0f);

        ServiceLocator.Popups.PopupOpened += Popups_PopupOpened;
        ServiceLocator.Popups.PopupClosed += Popups_PopupClosed;
        // Sets the starting state from the current popup status rather than waiting for an event.
        gameObject.GetComponent<tk2dButton>().enabled = !ServiceLocator.Popups.HasPopupOpened;
    }

    private void OnDestroy()
    {
        ServiceLocator.Popups.PopupOpened -= Popups_PopupOpened;
        ServiceLocator.Popups.PopupClosed -= Popups_PopupClosed;
    }


    private void Popups_PopupOpened()
    {
        gameObject.GetComponent<tk2dButton>().enabled = !ServiceLocator.Popups.HasPopupOpened;
    }
    private void Popups_PopupClosed()
    {
        gameObject.GetComponent<tk2dButton>().enabled = !ServiceLocator.Popups.HasPopupOpened;
    }

    public void handleInteractableClick()
    {
        if(!ServiceLocator.Popups.HasPopupOpened)
        {
            sceneObj.SendMessage(sceneCallbackFunction, Node); 
        }
    }
}    
