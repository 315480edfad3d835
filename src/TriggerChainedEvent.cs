/*
 * Continues a scripted sequence after a short pause. TriggerEvent stores the given name and blocks
 * EasyTouch and tk2d input. Then 0.25 seconds later, RunTrigger fires the chained-event template
 * with that name as event_id, restores input and destroys its own GameObject.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TriggerChainedEvent : MonoBehaviour
{
    string EntityName;
    public void TriggerEvent(string SpawningEntityName)
    {
        EntityName = SpawningEntityName;

        GameLog.debug("triggering chained action from: " + SpawningEntityName);

        EasyTouch.SetEnabled(false);
        tk2dUIManager.Instance.InputEnabled = false;
        this.SetTimeout(0.25f, RunTrigger);
    }

    private void RunTrigger()
    {
        Dictionary<string, object> TriggerData = new Dictionary<string, object>();
        TriggerData.Add("event_id", EntityName);
        GameObject EntityDef = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_triggerevents_chained_event", false);
        TriggerEventsComponent triggerBehavior = EntityDef.GetComponent<TriggerEventsComponent>();
        triggerBehavior.ProcessActions(TriggerData);
        // Input comes back only after all the actions have been processed.
        tk2dUIManager.Instance.InputEnabled = true;
        EasyTouch.SetEnabled(true);
        Destroy(this.gameObject);
    }

}
