using UnityEngine;

/// <summary>
/// One hero of the dungeon party in DungeonProgressionUI: portrait (a SquadDragElement), health
/// and XP bars, and the use of a healing potion or revive scroll on the hero.
/// </summary>
public class HeroStatusBar : MonoBehaviour
{
    public SquadDragElement ChicletPortrait;
    public tk2dClippedSprite HealthBarFill;
    public tk2dClippedSprite XPBarFill;
    public tk2dTextMesh HealthText;
    public GameObject DeathIcon;

    public Slot Slot;

    public static HeroStatusBar Create(Slot slot)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("HeroStatusBar");
        HeroStatusBar bar = go.GetComponent<HeroStatusBar>();
        bar.Slot = slot;
        bar.ChicletPortrait.Card = slot.EntityInstance;
        bar.ChicletPortrait.Layout();
        return bar;
    }

    public void UpdateHeroStatusBar()
    {
        updateHeroHealthBar();
        LevelUpComponent levelUp = Slot.EntityInstance != null ? Slot.EntityInstance.GetComponent<LevelUpComponent>() : null;
        XPBarFill.ClipRect = new Rect(0f, 0f, levelUp != null ? (float)levelUp.XPRatio : 1f, 1f);
    }

    public void updateHeroHealthBar()
    {
        int maxHp = Slot.DerivedMaxHp;
        int currentHp = Mathf.Max(0, maxHp - Slot.DamageTaken);
        HealthBarFill.ClipRect = new Rect(0f, 0f, maxHp > 0 ? (float)currentHp / maxHp : 0f, 1f);
        HealthText.text = currentHp + " / " + maxHp;
        HealthText.Commit();
        DeathIcon.SetActive(currentHp <= 0);
    }

    /// <summary>
    /// Uses one potion on a hurt, living hero; a fallen hero needs a revive scroll.
    /// </summary>
    public void UseHealingPotion(string resourceName)
    {
        if (Slot.DerivedMaxHp - Slot.DamageTaken > 0)
        {
            use(resourceName);
        }
    }

    public void UseReviveScroll(string resourceName)
    {
        if (Slot.DerivedMaxHp - Slot.DamageTaken <= 0)
        {
            use(resourceName);
        }
    }

    private void use(string resourceName)
    {
        if (GameState.Player.GetResourceValue(resourceName) <= 0)
        {
            return;
        }
        ServiceLocator.Stats.Count("Consumables." + resourceName);
        ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceName).GetComponent<ResourceComponent>().Consume(Slot.EntityId);
        UpdateHeroStatusBar();
    }
}
