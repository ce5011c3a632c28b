/*
 * Flips the pressed state on every enter and ignores exits, so an explicit press toggles it as
 * well.
 */
using UnityEngine;

public class ToggleButton : ButtonBase
{
    bool mIsPressed;

    protected override bool GetIsPressed()
    {
        return mIsPressed;
    }

    protected override void HandleEnter(GameObject go)
    {
        mIsPressed = !mIsPressed;
    }

    protected override void HandleExit(GameObject go)
    {
    }

    public override void PressDownOnceExplicit(GameObject cause)
    {
        HandleEnter(cause);
    }
}
