using System.Collections.Generic;

/// <summary>
/// Data of a cutscene: its panels in order, each {"Images": [sprite names], "Captions": [text
/// keys of the "Cutscenes" table]}.
/// </summary>
public class CutsceneComponent : BaseComponent
{
    public List<Dictionary<string, List<string>>> Panels = new List<Dictionary<string, List<string>>>();
}
