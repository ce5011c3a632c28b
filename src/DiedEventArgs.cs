/*
 * Death event data: the dead object, where it died, and the damage giver recorded for it.
 */
using UnityEngine;

public class DiedEventArgs : PositionEventArgs
{
    public readonly IDamageGiver LastDamageGiver;

    public DiedEventArgs(GameObject go, Vector3 pos, IDamageGiver lastDamageGiver)
        : base(go, pos)
    {
        this.LastDamageGiver = lastDamageGiver;
    }
}
