using UnityEngine;

/// <summary>
/// Shows scenes by name. A scene is loaded beside the root screen, which lives for the whole
/// session with the services and templates, and replaces the scene shown before it. The shown
/// scene registers itself as the active one when it starts.
/// </summary>
public class SceneManager
{
    private BaseScene m_ActiveScene;

    /// <summary>
    /// The active scene's name.
    /// </summary>
    public string ActiveScene
    {
        get { return m_ActiveScene != null ? m_ActiveScene.name : null; }
    }

    public BaseScene getActiveScene()
    {
        return m_ActiveScene;
    }

    public void setActiveScene(BaseScene scene)
    {
        m_ActiveScene = scene;
    }

    public BaseScene getScene(string sceneName)
    {
        if (m_ActiveScene != null && m_ActiveScene.name == sceneName)
        {
            return m_ActiveScene;
        }
        return null;
    }

    /// <summary>
    /// The map the player is on (Player.CurrentMap) or asked for (CrossSceneState.ScenarioRequested),
    /// explored in the dungeon explorer; a bounty event's map in its crypt, as BountyEndSequence enters it.
    /// </summary>
    public void showMapScene()
    {
        EventsComponent ec = GameState.Player.CurrentMap != null ? GameState.Player.CurrentMap.GetLinkedEvent() : null;
        showScene(ec != null && (ec.EventType == "bounty" || ec.EventSubType == "bounties") ? "CryptScene" : "DungeonExplorerScene");
    }

    public void showScene(string sceneName)
    {
        ServiceLocator.Popups.CloseAllPopups();
        if (m_ActiveScene != null)
        {
            m_ActiveScene.OnHide();
            Object.Destroy(m_ActiveScene.gameObject);
        }
        m_ActiveScene = null;
        Application.LoadLevelAdditive(sceneName);
    }
}
