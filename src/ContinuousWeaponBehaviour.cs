/*
 * A weapon that fires one lasting beam instead of separate shots. Entering the attack state takes
 * a beam from the pool, parents it to the owner's gun tip for the chosen direction and sets the
 * owner on it. Exiting closes the beam. The weapon counts as attacking only while it holds a beam
 * reference. SetOwner must be called before EnterAttackState, because the gun tip comes from the
 * owner. If this object has a damage resolver, dying leaves the attack state.
 */
using UnityEngine;

public class ContinuousWeaponBehaviour : MonoBehaviour, IWeapon
{
    public GameObject ProjectilePrefab;
    ShootingDirection mCurrentAttackDirection = ShootingDirection.Forward;

    WeaponOwner mOwner;
    ContinuousBeamBehaviour mBeamBehaviour;

    void Awake()
    {
        IDamageResolver resolver = GetComponent<IDamageResolver>();
        if (resolver != null)
        {
            resolver.Died += (sender, e) =>
            {
                Debug.LogFormat("{0}: Exiting attack state...", this.gameObject);
                ExitAttackState();
            };
        }
    }

    public void ExitAttackState()
    {
        if (IsAttacking())
        {
            mBeamBehaviour.Close();
            // Clearing the reference makes IsAttacking return false, so the next EnterAttackState
            // spawns a new beam.
            mBeamBehaviour = null;
        }
    }

    public bool IsAttacking()
    {
        return mBeamBehaviour != null;
    }

    public void EnterAttackState()
    {
        EnterAttackState(mCurrentAttackDirection);
    }

    public void EnterAttackState(ShootingDirection dir)
    {
        mCurrentAttackDirection = dir;
        GameObject beam = Manager<PoolsManager>.Instance.Instantiate(ProjectilePrefab, Vector3.zero, Quaternion.identity);
        mBeamBehaviour = beam.GetComponent<ContinuousBeamBehaviour>();
        Transform gunTransform = mOwner.GetGunTip(dir);
        // Passing false for worldPositionStays puts the beam at the tip's local origin. The zero
        // position and identity rotation given to the pool then become the gun tip's own position
        // and rotation.
        beam.transform.SetParent(gunTransform, false);
        var hasOwner = beam.GetComponent<IHasOwner<GameObject>>();
        hasOwner.SetOwner(mOwner.gameObject);
        beam.SetActive(true);
    }

    public WeaponOwner GetOwner()
    {
        return mOwner;
    }

    public void SetOwner(WeaponOwner newOwner)
    {
        mOwner = newOwner;
    }

    public ShootingDirection GetCurrentAttackDirection()
    {
        return mCurrentAttackDirection;
    }

    public void SetAttackDirection(ShootingDirection dir)
    {
        mCurrentAttackDirection = dir;
    }

    public void ResetLastShootingTime()
    {
        // We don't have that need..
    }

    public GameObject GetWeapon()
    {
        return this.gameObject;
    }
}
