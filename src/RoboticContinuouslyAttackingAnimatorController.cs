/*
 * Hands this object's continuous weapon to the animator's continuous attack state once, after the
 * robotic controller's own Awake setup.
 */
using UnityEngine;

/// <summary>
/// A robotic enemy that continuously attacks.
/// </summary>
[RequireComponent(typeof(ContinuousWeaponBehaviour))]
public class RoboticContinuouslyAttackingAnimatorController : RoboticAnimatorController
{
    #region Protected Member Methods
    protected override void Awake()
    {
        base.Awake();

        // The animator must contain a ContinuousAttackStateBehaviour, or this assignment throws.
        mAnim.GetBehaviour<ContinuousAttackStateBehaviour>().Weapon = GetComponent<ContinuousWeaponBehaviour>();
    }
    #endregion
}
