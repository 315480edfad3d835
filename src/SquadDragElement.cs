using System;
using UnityEngine;

/// <summary>
/// A hero card chiclet: the card's art with its name, level, status and highlight. Used in the
/// library strip (built by Create) and as a squad slot or bench card of the squad editor (added
/// to a bare object, so it builds its own texts and outline).
/// </summary>
public class SquadDragElement : DraggableElement
{
    public tk2dTextMesh NameText;
    public tk2dTextMesh LevelText;
    public tk2dTextMesh StatusText;
    public GameObject Outline;
    public GameObject MinusButton;
    public tk2dButton InfoButton;
    public GameObject AetherContainer;
    public tk2dTextMesh AetherText;
    public GameObject ColoredAetherIcon;
    public tk2dTextMesh ColoredAetherText;

    public SlotConfiguration Configuration;
    public bool inSquad;
    public bool Selected;
    public string RowPosition;

    private GameObject m_card;
    private GameObject m_chiclet;
    private bool m_enabled = true;
    private string m_highlightState = "none";
    private int m_layoutVersion;

    public GameObject Card
    {
        get { return m_card; }
        set { m_card = value; }
    }

    public PopupBehavior ControllerPopup { get; set; }

    public string highlightState
    {
        get { return m_highlightState; }
    }

    /// <summary>
    /// The empty "hire a mercenary" entry of the quest library is a bare object, not a card.
    /// </summary>
    public bool IsMercenary
    {
        get
        {
            if (m_card == null)
            {
                return false;
            }
            HonorboundGameObjectComponent hgoc = m_card.GetComponent<HonorboundGameObjectComponent>();
            return hgoc == null || hgoc.Tags.Contains("mercenary");
        }
    }

    /// <summary>
    /// A disabled chiclet is shown grey; its owner ignores its clicks.
    /// </summary>
    public bool Enabled
    {
        get { return m_enabled; }
        set
        {
            m_enabled = value;
            updateGray();
        }
    }

    void Awake()
    {
        if (NameText == null)
        {
            NameText = createPart<tk2dTextMesh>("NameText", new Vector3(0, -60, -10));
            LevelText = createPart<tk2dTextMesh>("LevelText", new Vector3(0, 60, -10));
            StatusText = createPart<tk2dTextMesh>("StatusText", new Vector3(0, 0, -20));
            Outline = createPart<tk2dSprite>("Outline", new Vector3(0, 0, -200)).gameObject;
        }
        tk2dButton button = GetComponent<tk2dButton>();
        if (button == null)
        {
            button = gameObject.AddComponent<tk2dButton>();
        }
        button.targetObject = gameObject;
        button.messageName = "OnSDEClick";
        if (InfoButton != null)
        {
            InfoButton.targetObject = gameObject;
            InfoButton.messageName = "OnInfoButtonClicked";
        }
        if (MinusButton != null)
        {
            tk2dButton minus = MinusButton.GetComponent<tk2dButton>();
            if (minus != null)
            {
                minus.targetObject = gameObject;
                minus.messageName = "OnMinusButtonClicked";
            }
            MinusButton.SetActive(false);
        }
        if (AetherContainer != null)
        {
            AetherContainer.SetActive(false);
        }
        Outline.SetActive(false);
        StatusText.gameObject.SetActive(false);
    }

    private T createPart<T>(string partName, Vector3 localPosition) where T : Component
    {
        GameObject part = new GameObject(partName);
        part.transform.parent = transform;
        part.transform.localPosition = localPosition;
        part.layer = gameObject.layer;
        return part.AddComponent<T>();
    }

    public static SquadDragElement Create(GameObject card)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("SquadDragElement");
        SquadDragElement sde = go.GetComponent<SquadDragElement>();
        if (sde == null)
        {
            sde = go.AddComponent<SquadDragElement>();
        }
        sde.Card = card;
        if (card != null && card.GetComponent<HonorboundGameObjectComponent>() != null)
        {
            go.name = card.GetEntityId();
        }
        return sde;
    }

    public void Layout()
    {
        Layout(null);
    }

    /// <summary>
    /// Rebuilds the chiclet art for the current card; the callback runs once it is in place (at
    /// once for an empty slot). A newer Layout call supersedes an older one still loading.
    /// </summary>
    public void Layout(Action layoutCompleteCallback)
    {
        m_layoutVersion++;
        int version = m_layoutVersion;
        if (m_chiclet != null)
        {
            Destroy(m_chiclet);
            m_chiclet = null;
        }
        UpdateDisplayInfo();

        if (m_card == null || IsMercenary)
        {
            if (layoutCompleteCallback != null)
            {
                layoutCompleteCallback();
            }
            return;
        }

        m_card.GetAnimation().createChiclet(new ChicletReadyPrefab(delegate(GameObject chiclet, AnimationComponent ac)
        {
            if (this == null || version != m_layoutVersion)
            {
                if (chiclet != null)
                {
                    Destroy(chiclet);
                }
                return;
            }
            if (chiclet != null)
            {
                m_chiclet = chiclet;
                m_chiclet.transform.parent = transform;
                m_chiclet.transform.localPosition = new Vector3(0f, 0f, -5f);
                m_chiclet.SetLayerRecursively(gameObject.layer);
                updateGray();
            }
            if (layoutCompleteCallback != null)
            {
                layoutCompleteCallback();
            }
        }));
    }

    /// <summary>
    /// Shows the card's name and level; an empty slot shows neither.
    /// </summary>
    public void UpdateDisplayInfo()
    {
        bool isCard = m_card != null && !IsMercenary;
        NameText.text = isCard ? m_card.GetCardName() : string.Empty;
        NameText.Commit();
        LevelText.text = isCard ? m_card.GetComponent<LevelUpComponent>().CurrentLevel.ToString() : string.Empty;
        LevelText.Commit();
    }

    public void SetStatus(string status)
    {
        StatusText.text = status;
        StatusText.Commit();
        StatusText.gameObject.SetActive(!string.IsNullOrEmpty(status));
    }

    /// <summary>
    /// "none" hides the outline; any other state ("green", "red", "checkmark_green", ...) shows
    /// the outline in that style.
    /// </summary>
    public void SetHighlightState(string state)
    {
        m_highlightState = state;
        bool shown = !string.IsNullOrEmpty(state) && state != "none";
        Outline.SetActive(shown);
        if (shown)
        {
            Outline.GetComponent<tk2dSprite>().SetSprite("chiclet_highlight_" + state);
        }
    }

    public void SetupUIItem(tk2dUIItem parentItem)
    {
        tk2dUIItem item = GetComponent<tk2dUIItem>();
        if (item == null)
        {
            item = gameObject.AddComponent<tk2dUIItem>();
        }
        item.ManuallySetParent(parentItem);
    }

    public void OnInfoButtonClicked()
    {
        BaseScene scene = ServiceLocator.SceneManager.getActiveScene();
        if (scene != null && m_card != null && !IsMercenary)
        {
            scene.OnInfoClicked(m_card);
        }
    }

    public void OnMinusButtonClicked()
    {
        SendMessageUpwards("OnSquadDragElementMinusButtonClicked", this, SendMessageOptions.DontRequireReceiver);
    }

    private void updateGray()
    {
        if (m_chiclet == null)
        {
            return;
        }
        tk2dSprite sprite = m_chiclet.GetComponent<tk2dSprite>();
        if (sprite == null)
        {
            return;
        }
        if (m_enabled)
        {
            sprite.ResetGray();
        }
        else
        {
            sprite.LightGrayOut();
        }
    }
}
