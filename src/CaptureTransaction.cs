using System.Collections.Generic;

/// <summary>
/// Spends a capture item on a foe hero just defeated. The server rolls the item's chance and, on
/// success, adds the hero to the deck; it answers with "captured", the new "card" (persistent
/// form) and the item's remaining count in "resources".
/// </summary>
public class CaptureTransaction : BaseTransaction
{
    public bool Captured;
    public Dictionary<string, object> Card;
    public Dictionary<string, object> Resources;

    public CaptureTransaction(string itemName, string heroTemplateId, int level)
        : base("battle", "capture")
    {
        Args["item"] = itemName;
        Args["hero"] = heroTemplateId;
        Args["level"] = level;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        Captured = data.SafeGetBool("captured", false);
        Card = data.GetSubtree("card");
        Resources = data.GetSubtree("resources");
    }
}
