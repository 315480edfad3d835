/*
 * Flattens the Rolls data into a list of ids: each string entry in a roll's Contents is taken as
 * is, and each dictionary entry contributes its Params EntityTemplateId.
 */
using System.Collections.Generic;

public class LootComponent : BaseComponent
{
    public const string DEFER_OPEN = "Defer";
    public const string INSTANT_OPEN = "Immediate";

    public string Icon;
    public string IconOver;
    public double IconXOffset;
    public double IconYOffset;
    /// <summary>
    /// The entries of every dictionary roll, in order.
    /// </summary>
    public List<string> Rolls;
    public string Open;

    public LootComponent()
    {
    }

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);

        if (componentData.ContainsKey("Rolls"))
        {
            List<object> rolls = componentData["Rolls"] as List<object>;
            
            if (rolls != null)
            {
                Rolls = new List<string>();

                for (int i = 0; i < rolls.Count; i++)
                {
                    if (rolls[i] is Dictionary<string, object>)
                    {
                        Dictionary<string, object> roll = rolls[i] as Dictionary<string, object>;
                        List<object> contents = roll["Contents"] as List<object>;

                        if (roll != null)
                        {
                            for (int j = 0; j < contents.Count; j++)
                            {
                                if (contents[j] is string)
                                {
                                    Rolls.Add(contents[j] as string);
                                }
                                else
                                {
                                    Dictionary<string, object> content = contents[j] as Dictionary<string, object>;

                                    if (content != null && content.ContainsKey("Params"))
                                    {
                                        Dictionary<string, object> rollParams = content["Params"] as Dictionary<string, object>;

                                        if (rollParams != null && rollParams.ContainsKey("EntityTemplateId"))
                                        {
                                            Rolls.Add(rollParams["EntityTemplateId"] as string);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
