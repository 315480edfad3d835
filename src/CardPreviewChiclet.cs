using UnityEngine;

/// <summary>
/// A preview of a hero card by template id: the card's chiclet art in a rarity rim, its name,
/// optionally its class and level, and a "new" mark unless the player has owned it before.
/// </summary>
public class CardPreviewChiclet : MonoBehaviour
{
    public GameObject Chiclet;
    public GameObject RarityRim;
    public GameObject BlackMask;
    public GameObject BlueGlow;
    public GameObject AcquireAnimation;
    public GameObject NewLabel;
    public GameObject StatsRoot;
    public tk2dTextMesh NameText;
    public tk2dTextMesh ClassText;
    public tk2dTextMesh LevelText;

    public bool ShowStats = true;
    public bool HasOwnedBefore = false;

    /// <summary>
    /// The callback runs once the art is in place, or at once when there is no such card.
    /// </summary>
    public void LoadChiclet(string entityTemplateId, Callback onLoaded)
    {
        BlueGlow.SetActive(false);
        AcquireAnimation.SetActive(false);
        NewLabel.SetActive(!HasOwnedBefore);
        StatsRoot.SetActive(ShowStats);

        GameObject card = ServiceLocator.EntityTemplates.createEntityByName(entityTemplateId);
        if (card == null)
        {
            if (onLoaded != null)
            {
                onLoaded();
            }
            return;
        }

        StatisticsComponent stats = card.GetComponent<StatisticsComponent>();
        RarityRim.GetComponent<tk2dSprite>().SetSprite("chiclet_rim_" + stats.RarityNameInternal);
        NameText.text = card.GetCardName();
        NameText.Commit();
        ClassText.text = stats.ClassFriendlyName;
        ClassText.Commit();
        LevelText.text = card.GetComponent<LevelUpComponent>().CurrentLevel.ToString();
        LevelText.Commit();

        card.GetAnimation().createChiclet(new ChicletReadyPrefab(delegate(GameObject art, AnimationComponent ac)
        {
            if (art != null)
            {
                if (this != null)
                {
                    art.transform.parent = Chiclet.transform;
                    art.transform.localPosition = Vector3.zero;
                    art.SetLayerRecursively(Chiclet.layer);
                }
                else
                {
                    Destroy(art);
                }
            }
            Destroy(card);
            if (onLoaded != null)
            {
                onLoaded();
            }
        }));
    }
}
