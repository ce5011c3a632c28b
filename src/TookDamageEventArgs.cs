/*
 * Damage event data: the damaged object, the damage giver, and health before and after the hit, so
 * handlers can work out the amount lost.
 */
using UnityEngine;

public class TookDamageEventArgs : GameEventArgs
{
    public readonly IDamageGiver DamageGiver;
    public readonly float OldHealth, NewHealth;

    public TookDamageEventArgs(GameObject go, IDamageGiver damageGiver, float oldHealth, float newHealth)
        : base(go)
    {
        this.DamageGiver = damageGiver;
        this.OldHealth = oldHealth;
        this.NewHealth = newHealth;
    }
}
