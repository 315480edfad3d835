using System;
using UnityEngine;

/// <summary>
/// The banner at the start of a fight or a horde wave ("Fight!", "Boss Fight!", "Ambush!",
/// "Duel!", "Wave N"). It shows for DisplayTime seconds, then sends onCompleteCallback (when set)
/// to callbackTarget.
/// </summary>
public class FightTextAnimationBehavior : MonoBehaviour
{
    public const float DisplayTime = 1.5f;

    public tk2dTextMesh FightLabel;
    [NonSerialized] public GameObject callbackTarget;
    public string onCompleteCallback = string.Empty;

    public void play(bool isBoss, bool isAmbush, bool isPvp, bool isHorde)
    {
        string key = "battle_fight";
        if (isHorde && isBoss)
        {
            key = "battle_horde_boss_wave";
        }
        else if (isHorde)
        {
            key = "battle_horde_wave";
        }
        else if (isBoss)
        {
            key = "battle_boss_fight";
        }
        else if (isAmbush)
        {
            key = "battle_ambush";
        }
        else if (isPvp)
        {
            key = "battle_duel";
        }
        gameObject.SetActive(true);
        FightLabel.text = HB.Loc(key, "Battle");
        FightLabel.Commit();
        ServiceLocator.SoundManager.PlayClip("ui_battle_start_swords_01");
        this.SetTimeout(DisplayTime, onAnimationComplete);
    }

    private void onAnimationComplete()
    {
        if (callbackTarget != null && !string.IsNullOrEmpty(onCompleteCallback))
        {
            callbackTarget.SendMessage(onCompleteCallback);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
