using UnityEngine;

/// <summary>
/// The bounty map's HUD (sigils and keys of the run); the wrap-up hides it.
/// </summary>
public class BountyHUD : MonoBehaviour
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
