using UnityEngine;

/// <summary>
/// The HUD label under a currency showing how much of it the player can store.
/// </summary>
public class CurrencyCapBehavior : MonoBehaviour
{
    public tk2dTextMesh CapText;

    /// <summary>
    /// Shows the player's amount of the given capacity resource, e.g. "e_resource_coin_capacity".
    /// </summary>
    public void sync(string capacityResourceName)
    {
        if (GameState.Player == null)
        {
            return;
        }
        string text = HB.LocWithParams("hud_currency_cap", Hash.Create("amount", GameState.Player.GetResourceValue(capacityResourceName).ToString("N0")));
        if (CapText.text != text)
        {
            CapText.text = text;
            CapText.Commit();
        }
    }
}
