using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
/// <summary>
/// Switches whether a button has been pressed or not.
/// </summary>
public class PushButton : ButtonBase
{
    HashSet<GameObject> mActiveColliders = new HashSet<GameObject>();

    protected override bool GetIsPressed()
    {
        // Pressed while at least one object rests on it.
        return mActiveColliders.Count != 0;
    }

    protected override void HandleEnter(GameObject go)
    {
        // A set, so the same object entering twice counts once.
        mActiveColliders.Add(go);
    }

    protected override void HandleExit(GameObject go)
    {
        mActiveColliders.Remove(go);
    }

    protected override void Update()
    {
        // Objects destroyed or deactivated while on the button never send an exit, so they are
        // dropped here before the pressed state is read.
        mActiveColliders.RemoveWhere(go => go == null || !go.activeInHierarchy);
        base.Update();
    }

    /// <summary>
    /// Force the trigger for a single frame.
    /// </summary>
    public override void PressDownOnceExplicit(GameObject cause)
    {
        StartCoroutine(PressOnceRoutine(cause));
    }

    private System.Collections.IEnumerator PressOnceRoutine(GameObject go)
    {
        // An object already resting on the button stays on it after the press.
        bool resting = mActiveColliders.Contains(go);
        HandleEnter(go);
        // Holds the press for 0.1 s, long enough for the base Update to see it.
        yield return new WaitForSeconds(0.1f);
        if (!resting)
            HandleExit(go); 
    }
}
