using UnityEngine;

/// <summary>
/// Base of the game's scenes. A scene registers itself with the SceneManager when it starts and
/// is then shown.
/// </summary>
public class BaseScene : BaseScreenController
{
    public override void OnStart()
    {
        ServiceLocator.SceneManager.setActiveScene(this);
        OnShow();
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void HandleEscapeIntent()
    {
    }

    public virtual void OnInfoClicked(GameObject card)
    {
    }

    public virtual bool ShowChat()
    {
        return true;
    }

    public void addObjectToScene(GameObject go)
    {
        go.transform.parent = transform;
    }
}
