using UnityEngine;

/// <summary>
/// Details of one hero (the actor's card): name, class, rarity and level, with the hero's rig and
/// a button to the hero's gear. The caller sets actor before opening it and then calls
/// startAnimation; SetReadOnly removes the gear button.
/// </summary>
public class HeroDetailsPopup : PopupBehavior
{
    public tk2dTextMesh NameText;
    public tk2dTextMesh ClassText;
    public tk2dTextMesh RarityText;
    public tk2dTextMesh LevelText;
    public Transform RigAnchor;
    public tk2dButton CloseButton;
    public tk2dButton GearButton;

    public Slot actor;

    private AnimationComponent m_rigAnimation;

    public override void Show()
    {
        GameObject card = actor.EntityInstance;
        StatisticsComponent stats = card.GetComponent<StatisticsComponent>();
        NameText.text = card.GetCardName();
        NameText.Commit();
        ClassText.text = stats.ClassFriendlyName;
        ClassText.Commit();
        RarityText.text = stats.RarityName;
        RarityText.Commit();
        LevelText.text = HB.LocWithParams("hero_details_level", "General", Hash.Create(new object[] { "level", card.GetComponent<LevelUpComponent>().CurrentLevel.ToString() }));
        LevelText.Commit();
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        GearButton.targetObject = gameObject;
        GearButton.messageName = "OnGearClicked";
    }

    public void SetReadOnly()
    {
        GearButton.gameObject.SetActive(false);
    }

    public void OnGearClicked()
    {
        EquipGearPopup.Open(actor);
    }

    /// <summary>
    /// Builds the hero's rig on the rig anchor and plays its idle animation.
    /// </summary>
    public void startAnimation()
    {
        AnimationComponent ac = actor.Animation != null ? actor.Animation : actor.EntityInstance.GetAnimation();
        ac.createCharacterWithSize(ac.RigScaleX, 1, AnimationComponent.BigCharacterSize, onRigCreated);
    }

    protected void onRigCreated(AnimationComponent ac)
    {
        if (this == null)
        {
            ac.ClearCharacterRig();
            return;
        }
        m_rigAnimation = ac;
        ac.Character.transform.parent = RigAnchor;
        ac.Character.transform.localPosition = new Vector3(0f, 0f, -100f);
        ac.Character.gameObject.SetLayerRecursively(gameObject.layer);
        ac.playAnimation(ac.IdleState, true);
    }

    public void SetRenderLayer(string layerName)
    {
        gameObject.SetLayerRecursively(LayerMask.NameToLayer(layerName));
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override void CleanUp()
    {
        if (m_rigAnimation != null)
        {
            m_rigAnimation.ClearCharacterRig();
        }
        Destroy(gameObject);
    }

    public override bool ShowHUD
    {
        get { return true; }
    }
}
