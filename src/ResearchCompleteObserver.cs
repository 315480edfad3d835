/*
 * Shows a one-time toaster for an active research that is close to finishing. Update counts two
 * timers down in seconds and scans the researchers every 3 seconds. It lets at most one toast
 * through every 5 seconds and remembers each research name it has toasted.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ResearchCompleteObserver : BaseUpdateable
{
    double m_toastCooldown = 0;
    double m_updateCooldown = 0;
    /// <summary>
    /// Never cleared, so each research name toasts at most once while this observer lives.
    /// </summary>
    List<string> m_toastsOnCooldown = new List<string>();
    public ResearchCompleteObserver() { }

    public void Init()
    {
        QueueForUpdates();
    }

    public override void Update(int delta)
    {
        if(m_toastCooldown > 0)
            m_toastCooldown -= Time.deltaTime;
        if (m_updateCooldown > 0)
            m_updateCooldown -= Time.deltaTime;
       
        // The 3-second scan timer restarts even when CanShowResearchToaster is false.
        if (GameState.Player != null && GameState.Player.Researchers != null && m_updateCooldown <= 0)
        {

            if (GameState.Player.CanShowResearchToaster)
            {
                foreach (KeyValuePair<int, Dictionary<string, object>> entry in GameState.Player.Researchers)
                {
                    // After a toast sets m_toastCooldown, later entries fail the first test, so
                    // one scan shows at most one toast. Example: time_end 200000 ms ahead passes
                    // (under 300000), and an end time already past gives a negative gap and also
                    // passes.
                    if (m_toastCooldown <= 0 && entry.Value.ContainsKey("status") && (string)entry.Value["status"] == "active" && entry.Value.ContainsKey("research_name") && !string.IsNullOrEmpty((string)entry.Value["research_name"]) && !m_toastsOnCooldown.Contains((string)entry.Value["research_name"]) && ServiceLocator.EntityTemplates.getEntityTemplateByName((string)entry.Value["research_name"], false) && entry.Value.ContainsKey("time_end") && Convert.ToDouble(entry.Value["time_end"]) - ServiceLocator.time.projectedServerTimeInMilliseconds < 300000)
                    {
                        ResearchComponent researchComp = ServiceLocator.EntityTemplates.getEntityTemplateByName((string)entry.Value["research_name"], false).GetComponent<ResearchComponent>();
                        if (researchComp != null)
                        {
                            m_toastsOnCooldown.Add((string)entry.Value["research_name"]);
                            m_toastCooldown = 5;
                            AchievementToaster.Create(researchComp).EnqueueSelf();
                        }
                    }
                }
            }
            m_updateCooldown = 3;
        }
    }

    public override string Name
    {
        get
        {
            return "ResearchCompleteObserver";
        }
    }

    public override int FrameFrequency
    {
        get
        {
            return 0;
        }
    }
}
