/*
 * Loads a level curve table, storing each entry at index Level minus one so level 1 lands in slot
 * 0, plus an optional list of curve names.
 */
using System;
using System.Collections.Generic;

public class LevelCurveComponent : BaseComponent
{
    public LevelCurveData[] CurveData;
    public List<string> CurveNames;

    public LevelCurveComponent()
    {
    }

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        if (componentData.ContainsKey("CurveData"))
        {
            List<object> CurveDataList = componentData["CurveData"] as List<object>;
            CurveData = new LevelCurveData[CurveDataList.Count];

            if (CurveDataList != null)
            {
                foreach (object entry in CurveDataList)
                {
                    Dictionary<string, object> LevelData = entry as Dictionary<string, object>;
                    LevelCurveData CurveEntry = new LevelCurveData();

                    CurveEntry.Level = Int32.Parse(LevelData["Level"].ToString());
                    CurveEntry.XpDistance = Int32.Parse(LevelData["XpDistance"].ToString());

                    if (LevelData.ContainsKey("XpCrystal"))
                        CurveEntry.XpCrystal = Int32.Parse(LevelData["XpCrystal"].ToString());

                    CurveEntry.DestroyEmbers = Int32.Parse(LevelData["DestroyEmbers"].ToString());
                    CurveData[(CurveEntry.Level - 1)] = CurveEntry;
                }
            }
        }

        CurveNames = new List<string>();
        if(componentData.ContainsKey("CurveNames"))
        {
            List<object> NamesList = componentData["CurveNames"] as List<object>;
            foreach (object name in NamesList)
            {
                CurveNames.Add((string)name);
            }
        }

        base.InitializeComponent(entityName, componentData);
    }
}

[Serializable]
public class LevelCurveData
{
    public int Level;                  
    public int XpDistance;              
    /// <summary>
    /// Stays 0 when an entry has no XpCrystal key.
    /// </summary>
    public int XpCrystal;               
    public int DestroyEmbers;           
}
