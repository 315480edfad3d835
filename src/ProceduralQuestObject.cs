/*
 * Copies a quest template's id and its QuestComponent settings into one object that the quest
 * popups pass around. The reward, resource and card lists are the same list objects the component
 * holds.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A quest the player can take, made from a quest template.
/// </summary>
public class ProceduralQuestObject
{
    public string QuestName;
    public string LocPrefix;
    public QuestComponent QuestComponent;
    public List<object> BaseReward;
    public List<object> RequiredResourcesProceduralData;
    public List<object> RequiredCardProceduralData;

    public ProceduralQuestObject(GameObject questTemplate)
    {
        QuestName = questTemplate.GetEntityTemplateId();
        QuestComponent = questTemplate.GetComponent<QuestComponent>();
        // An empty LocPrefix falls back to the template id. Text keys are built from it, such as
        // LocPrefix + "_title".
        LocPrefix = string.IsNullOrEmpty(QuestComponent.LocPrefix) ? QuestName : QuestComponent.LocPrefix;
        BaseReward = QuestComponent.BaseReward;
        RequiredResourcesProceduralData = QuestComponent.RequiredResources;
        RequiredCardProceduralData = QuestComponent.RequiredCards;
    }
}
