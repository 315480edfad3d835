using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The limited-time offers the live settings enable, and which of them are on sale now. Each offer
/// first surfaces InitialSurfaceTime seconds after the player first saw it enabled (kept in the
/// player flag "[offer]_surface_start", unix seconds), stays SurfaceDuration seconds, and comes back
/// every ResurfaceTime seconds after that when ResurfaceTime is set. A bought offer with
/// HideWhenPurchased is not shown again (player counter "[offer]_purchased").
/// </summary>
public class LtoManager
{
    public List<LimitedTimeOfferComponent> EnabledLtos = new List<LimitedTimeOfferComponent>();

    /// <summary>
    /// The offers on sale now, highest SurfacingPriority first.
    /// </summary>
    public List<LimitedTimeOfferComponent> SurfacedLtos = new List<LimitedTimeOfferComponent>();

    /// <summary>
    /// The current limited-time offer: the first of SurfacedLtos, or null.
    /// </summary>
    public LimitedTimeOfferComponent CurrentLto;

    private LimitedTimeOfferComponent m_PurchasingLto;

    /// <summary>
    /// Works out each enabled offer's sale window (starttime/endtime in ms) and whether it is on
    /// sale now. Before the player is loaded nothing is on sale.
    /// </summary>
    public void CheckForSurfacedLtos()
    {
        SurfacedLtos.Clear();
        CurrentLto = null;
        if (GameState.Player == null)
        {
            return;
        }
        double now = ServiceLocator.time.gameTime;
        foreach (LimitedTimeOfferComponent lto in EnabledLtos)
        {
            if (lto == null)
            {
                continue;
            }
            ScheduleLto(lto, now);
            lto.IsSurfaced = now >= lto.starttime && now < lto.endtime && IsEligible(lto);
            if (lto.IsSurfaced)
            {
                lto.LastSurfaceDateInMS = lto.starttime;
                SurfacedLtos.Add(lto);
            }
        }
        SurfacedLtos.Sort(delegate(LimitedTimeOfferComponent a, LimitedTimeOfferComponent b) { return b.SurfacingPriority.CompareTo(a.SurfacingPriority); });
        if (SurfacedLtos.Count > 0)
        {
            CurrentLto = SurfacedLtos[0];
        }
    }

    private void ScheduleLto(LimitedTimeOfferComponent lto, double now)
    {
        string startFlag = lto.GetEntityTemplateId() + "_surface_start";
        int anchor = GameState.Player.GetFlagValue(startFlag);
        if (anchor == 0)
        {
            anchor = (int)(now / 1000);
            GameState.Player.setFlag(startFlag, anchor);
        }
        double firstStart = (anchor + lto.InitialSurfaceTime) * 1000;
        double duration = lto.SurfaceDuration * 1000;
        double period = duration + lto.ResurfaceTime * 1000;
        double start = firstStart;
        if (lto.ResurfaceTime > 0 && now > firstStart)
        {
            start = firstStart + Math.Floor((now - firstStart) / period) * period;
        }
        lto.starttime = start;
        lto.endtime = start + duration;
    }

    private bool IsEligible(LimitedTimeOfferComponent lto)
    {
        if (lto.HideWhenPurchased && GameState.Player.GetCounterValue(lto.GetEntityTemplateId() + "_purchased") > 0)
        {
            return false;
        }
        if (lto.Requirements != null && lto.Requirements.HasRequirements("Visible") && !lto.Requirements.Check("Visible").Success)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The offers of this config ("flashsale", "bundle", ...) that are on sale now.
    /// </summary>
    public List<LimitedTimeOfferComponent> GetLtosByConfig(string config)
    {
        List<LimitedTimeOfferComponent> ltos = new List<LimitedTimeOfferComponent>();
        foreach (LimitedTimeOfferComponent lto in SurfacedLtos)
        {
            if (lto.Config == config)
            {
                ltos.Add(lto);
            }
        }
        return ltos;
    }

    /// <summary>
    /// Buys the offer's linked product through the store; on success its contents are granted and
    /// the offer is recorded as bought. The callback, when given, gets the store's result.
    /// </summary>
    public void PurchaseLto(LimitedTimeOfferComponent lto, IAPCompleteCallback callback)
    {
        GameObject iapEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(lto.LinkedIap);
        InAppPurchaseComponent iap = iapEntity.GetComponent<InAppPurchaseComponent>();
        Dictionary<string, object> extraData = new Dictionary<string, object>();
        extraData["overrideSku"] = lto.GetEntityTemplateId();
        m_PurchasingLto = lto;
        ServiceLocator.IAP.BeginPurchase(iap, delegate(IAPResult result)
        {
            if (result.Successful)
            {
                foreach (Grant grant in iap.Contents)
                {
                    grant.DoGrant(null, "LTO");
                }
                ltoPurchased();
            }
            else
            {
                m_PurchasingLto = null;
            }
            if (callback != null)
            {
                callback(result);
            }
        }, extraData);
    }

    /// <summary>
    /// Records the offer being bought (the current offer when the purchase did not start here) and
    /// checks the offers again.
    /// </summary>
    public void ltoPurchased()
    {
        LimitedTimeOfferComponent lto = m_PurchasingLto != null ? m_PurchasingLto : CurrentLto;
        m_PurchasingLto = null;
        if (lto != null)
        {
            ServiceLocator.Stats.Count("Lto.Purchased", lto.GetEntityTemplateId());
            GameState.Player.incrementCounter(lto.GetEntityTemplateId() + "_purchased");
        }
        CheckForSurfacedLtos();
    }
}
