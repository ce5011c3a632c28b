/*
 * Event data that carries an animator state snapshot.
 */
using System;
using UnityEngine;

public class StateEventArgs : EventArgs
{
    public readonly AnimatorStateInfo StateInfo;

    public StateEventArgs(AnimatorStateInfo stateInfo)
    {
        this.StateInfo = stateInfo;
    }
}
