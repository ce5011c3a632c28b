/*
 * Event data that says whether an object is grounded. Its constructor is private.
 */
using UnityEngine;

public class GroundedEventArgs : GameEventArgs
{
    public readonly bool Grounded;

    private GroundedEventArgs(GameObject go, bool grounded) : base(go)
    {
        this.Grounded = grounded;
    }
}
