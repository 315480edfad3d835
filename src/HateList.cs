using System.Collections.Generic;

/// <summary>
/// Whom a battle actor wants to hit: every opponent with the hate it has earned by dealing
/// damage to the owner. The target is the living opponent with the most hate, the earliest
/// added on a tie.
/// </summary>
public class HateList
{
    public Slot Owner;
    private List<Slot> m_Actors = new List<Slot>();
    private Dictionary<Slot, double> m_Hate = new Dictionary<Slot, double>();

    public HateList(Slot owner)
    {
        Owner = owner;
    }

    /// <summary>
    /// Adds an actor at no hate. Team mates and actors already listed are ignored.
    /// </summary>
    public void AddActor(Slot actor)
    {
        if (actor == Owner || actor.Team == Owner.Team || m_Hate.ContainsKey(actor))
        {
            return;
        }
        m_Actors.Add(actor);
        m_Hate[actor] = 0;
    }

    public void AddHate(Slot actor, double amount)
    {
        if (m_Hate.ContainsKey(actor))
        {
            m_Hate[actor] += amount;
        }
    }

    public Slot GetTarget()
    {
        Slot target = null;
        foreach (Slot actor in m_Actors)
        {
            if (!actor.IsDead && (target == null || m_Hate[actor] > m_Hate[target]))
            {
                target = actor;
            }
        }
        return target;
    }
}
