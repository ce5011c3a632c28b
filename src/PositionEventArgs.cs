/*
 * Event data that adds a world position to the object the event is about.
 */
using UnityEngine;

public class PositionEventArgs : GameEventArgs
{
    public readonly Vector3 position;

    public PositionEventArgs(GameObject go, Vector3 pos) : base(go)
    {
        this.position = pos;
    }
}
