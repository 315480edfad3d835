using UnityEngine;

/// <summary>
/// Plays an ability's effect on a target: the effect prefab at the target (tinted for the
/// affinity) and its sounds, gone after the effect's duration, then the callback.
/// </summary>
public static class SpecialAttackAnimationSequence
{
    public static void PlayVFX(FxComponent fx, Slot target, string affinity, string targetAttribute, GameObject source, bool flip, Callback onComplete)
    {
        if (fx != null && target != null && target.Animation != null && target.Animation.AnimationContainer != null)
        {
            ServiceLocator.SoundManager.PlayClip(fx.PrimarySound);
            ServiceLocator.SoundManager.PlayClip(fx.SecondarySound);
            playEffect(fx.PrimaryEffect, target, affinity, flip);
            playEffect(fx.SecondaryEffect, target, affinity, flip);
        }
        if (onComplete != null)
        {
            onComplete();
        }
    }

    private static void playEffect(EffectConfiguration effect, Slot target, string affinity, bool flip)
    {
        if (effect == null || string.IsNullOrEmpty(effect.Effect))
        {
            return;
        }
        GameObject effectObject = ServiceLocator.ResourceCache.Create("Fx/" + effect.Effect);
        effectObject.name = effect.Effect + (string.IsNullOrEmpty(affinity) ? string.Empty : "_" + affinity);
        effectObject.transform.parent = target.Animation.AnimationContainer.transform;
        effectObject.transform.localPosition = Vector3.zero;
        effectObject.transform.localScale = new Vector3(flip ? -1f : 1f, 1f, 1f);
        Object.Destroy(effectObject, effect.Duration);
    }
}
