using UnityEngine;
/// <summary>
/// Behaviour of the DirtyRail, a walker like enemy that fires a projectile every so often.
/// </summary>
public class WalkerRailAI : WalkerLauncherAI
{
    /// <summary>
    /// the duration of the DirtyRailPrefab's missile weapon attack.
    /// </summary>
    public float AttackTime = 3f;
    private float mCurrentAttackTime;

    /// <summary>
    /// Controls the end of the attack by the DirtyRail, always ends when the DirtyRail has completed its set animation
    /// </summary>
    protected override void AttackStateHandler(object sender, StateEventArgs e)
    {
        // Facing the wrong way stops the attack but keeps the timer.
        if (FacingWrongDirection)
        {
            mAnimator.PleaseAttack = false;
        }
        else if (DistanceFromTarget() <= DistanceThreshold)
        {
            mCurrentAttackTime += Time.deltaTime;

            // After AttackTime in range, one frame of no attack lets the animation end before the
            // timer restarts.
            if (mCurrentAttackTime >= AttackTime){
                mAnimator.PleaseAttack = false;
                mCurrentAttackTime = 0;
            }
            else {
                mAnimator.PleaseAttack = true;
            }
        }
        else
        {
            mAnimator.PleaseAttack = false;
        }
    }
}
