/*
 * Holds a character rig's display state. Setting rigScale, rigDirection or SceneScaleModifier
 * combines all three into the transform scale. The indicator flags map straight to the active
 * state of their objects, and Awake hides all of them except the shadow. PlayAnimation and the
 * silhouette calls only record fields, and DrawColor reads them back. GetSlotByName creates one
 * Spine.Slot per name and keeps it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives a character rig: the animation it plays, its facing and size, its tint, and the
/// indicators over it (health and XP bars, selection and move markers, buff glow, shadow).
/// </summary>
public class TK2DSkeletonController : MonoBehaviour
{
    public tk2dTextMesh HealthBar;
    public GameObject SelectionIndicator;
    public GameObject MoveIndicator;
    public GameObject BuffEffect;
    public GameObject XpBar;
    public GameObject Shadow;

    public Slot Slot;
    public string CurrentAnimation = string.Empty;
    public bool Looping;
    public bool DoTownAnimation;
    public bool DoHeroRevealIdleAnimation;

    private float m_RigScale = 1f;
    private int m_RigDirection = 1;
    private float m_SceneScaleModifier = 1f;
    private Color m_Tint = Color.white;
    private bool m_Silhouetted;
    /// <summary>
    /// Filled on demand by GetSlotByName, so the same name always returns the same object.
    /// </summary>
    private Dictionary<string, Spine.Slot> m_Slots = new Dictionary<string, Spine.Slot>();

    void Awake()
    {
        // The indicators start hidden; the shadow keeps whatever state it had.
        HealthBar.gameObject.SetActive(false);
        SelectionIndicator.SetActive(false);
        MoveIndicator.SetActive(false);
        BuffEffect.SetActive(false);
        XpBar.SetActive(false);
    }

    public float rigScale
    {
        get { return m_RigScale; }
        set { m_RigScale = value; applyScale(); }
    }

    public int rigDirection
    {
        get { return m_RigDirection; }
        set { m_RigDirection = value; applyScale(); }
    }

    public float SceneScaleModifier
    {
        get { return m_SceneScaleModifier; }
        set { m_SceneScaleModifier = value; applyScale(); }
    }

    public bool healthBarVisible
    {
        // Reads activeSelf, so the bar can report visible while a parent object is inactive.
        get { return HealthBar.gameObject.activeSelf; }
        set { HealthBar.gameObject.SetActive(value); }
    }

    public bool moveIndicatorVisible
    {
        get { return MoveIndicator.activeSelf; }
        set { MoveIndicator.SetActive(value); }
    }

    public bool selectionIndicatorVisible
    {
        get { return SelectionIndicator.activeSelf; }
        set { SelectionIndicator.SetActive(value); }
    }

    public bool xpBarVisible
    {
        get { return XpBar.activeSelf; }
        set { XpBar.SetActive(value); }
    }

    public bool buffEffectVisible
    {
        get { return BuffEffect.activeSelf; }
        set { BuffEffect.SetActive(value); }
    }

    public bool ShowShadow
    {
        get { return Shadow.activeSelf; }
        set { Shadow.SetActive(value); }
    }

    public Color Tint
    {
        get { return m_Tint; }
        // The tint is kept while silhouetted, so after ResetShader, DrawColor returns to it.
        set { m_Tint = value; }
    }

    /// <summary>
    /// The colour the rig is drawn in: black while silhouetted, else its tint.
    /// </summary>
    public Color DrawColor
    {
        get { return m_Silhouetted ? Color.black : m_Tint; }
    }

    public void PlayAnimation(string animationName, bool loop)
    {
        CurrentAnimation = animationName;
        Looping = loop;
    }

    public Spine.Slot GetSlotByName(string slotName)
    {
        if (!m_Slots.ContainsKey(slotName))
        {
            m_Slots[slotName] = new Spine.Slot();
        }
        return m_Slots[slotName];
    }

    public void Silhouette()
    {
        m_Silhouetted = true;
    }

    public void ResetShader()
    {
        m_Silhouetted = false;
    }

    private void applyScale()
    {
        float scale = m_RigScale * m_SceneScaleModifier;
        // A negative direction mirrors along x only: rig scale 1.5, scene modifier 2 and direction
        // -1 give (-3, 3, 1).
        transform.localScale = new Vector3(scale * m_RigDirection, scale, 1f);
    }
}
