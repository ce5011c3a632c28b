/*
 * Event data for a change in lives that carries the count before the change.
 */
using UnityEngine;

public class LivesCountChangedEventArg : GameEventArgs
{
    public readonly int PreviousValue;

    public LivesCountChangedEventArg(GameObject go, int prevCount) : base(go)
    {
        this.PreviousValue = prevCount;
    }
}
