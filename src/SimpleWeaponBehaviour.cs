/*
 * A projectile weapon that fires while in its attack state. EnterAttackState starts a coroutine
 * that checks every frame and fires once at least FireRate seconds have passed since the last
 * shot, and ExitAttackState stops it. Each shot comes from the owner's gun tip for the current
 * direction and is taken from the pool, given the owner and recycled before activation. The
 * running coroutine reference also serves as the attacking flag. No shots fire until an owner is
 * set.
 */
using UnityEngine;
using System.Collections;

public class SimpleWeaponBehaviour : MonoBehaviour, IWeapon
{
    WeaponOwner mOwner;
    protected IEnumerator mAttackRoutine;

    public GameObject ProjectilePrefab;
    public float FireRate = 1.0f;

    // To make this mono-behaviour serializable
    [SerializeField, HideInInspector]
    protected float mLastShootTime = float.NegativeInfinity;

    ShootingDirection mCurrentAttackDirection = ShootingDirection.Forward;

    public WeaponOwner GetOwner()
    {
        return mOwner;
    }

    public void SetOwner(WeaponOwner newOwner)
    {
        mOwner = newOwner;
    }

    public void ResetLastShootingTime()
    {
        mLastShootTime = float.NegativeInfinity;
    }

    public void EnterAttackState(ShootingDirection dir)
    {
        // The routine restarts only when not attacking or when the direction changes. The same
        // direction while attacking does nothing.
        if (mAttackRoutine == null || (mAttackRoutine != null && dir != mCurrentAttackDirection))
        {
            if (mAttackRoutine != null)
            {
                StopCoroutine(mAttackRoutine);
            }
            mCurrentAttackDirection = dir;
            mAttackRoutine = AttackRoutine();
            StartCoroutine(mAttackRoutine);
        }
    }

    /// <summary>
    /// Keeps the current direction and does nothing if already attacking.
    /// </summary>
    public void EnterAttackState()
    {
        if (mAttackRoutine == null)
        {
            mAttackRoutine = AttackRoutine();
            StartCoroutine(mAttackRoutine);
        }
    }

    public void AttackOnce()
    {
        // StartCoroutine runs the routine up to its first yield before returning, so at most one
        // shot fires before the stop, and only if FireRate has passed. Example: with FireRate 1, a
        // call 0.4 s after the last shot fires nothing.
        EnterAttackState();
        ExitAttackState();
    }

    public ShootingDirection GetCurrentAttackDirection()
    {
        return mCurrentAttackDirection;
    }

    /// <summary>
    /// Changes the direction for the next shot without restarting the coroutine, unlike
    /// EnterAttackState(dir).
    /// </summary>
    public void SetAttackDirection(ShootingDirection dir)
    {
        mCurrentAttackDirection = dir;
    }

    public void ExitAttackState()
    {
        if (IsAttacking())
        {
            StopCoroutine(mAttackRoutine);
            mAttackRoutine = null;
        }
    }

    public bool IsAttacking()
    {
        return mAttackRoutine != null;
    }

    /// <summary>
    /// Fires at once and ignores FireRate, but still restarts the rate timer.
    /// </summary>
    public void AttackImmediately(ShootingDirection dir)
    {
        if (mOwner == null)
        {
            return;
        }

        mLastShootTime = Time.time;
        Transform gunTransform = mOwner.GetGunTip(dir);
        SpawnProjectile(gunTransform.position, gunTransform.rotation);
    }

    /// <summary>
    /// Virtual so that subclasses can change what one shot is. AttackRoutine calls this overload.
    /// </summary>
    public virtual void AttackImmediately()
    {
        if (mOwner == null)
        {
            return;
        }

        mLastShootTime = Time.time;
        Transform gunTransform = mOwner.GetGunTip(GetCurrentAttackDirection());
        SpawnProjectile(gunTransform.position, gunTransform.rotation);
    }

    // Gets the weapon object that can either be itself or a child
    public GameObject GetWeapon()
    {
        return this.gameObject;
    }

    void OnDestroy()
    {
        if (mAttackRoutine != null)
        {
            StopCoroutine(mAttackRoutine);
        }
    }

    protected void SpawnProjectile(Vector3 pos, Quaternion rot)
    {
        // ProjectilePrefab must carry IHasOwner<GameObject> and IPoolable components. The owner is
        // set and Recycle is called before SetActive(true).
        GameObject projectile = Manager<PoolsManager>.Instance.Instantiate(ProjectilePrefab, pos, rot);

        // Setup the projectile's data
        var hasOwner = projectile.GetComponent<IHasOwner<GameObject>>();
        var poolable = projectile.GetComponent<IPoolable>();
        hasOwner.SetOwner(mOwner.gameObject);
        poolable.Recycle();

        projectile.SetActive(true);
    }

    /// <summary>
    /// Checks once per frame, so the real interval is rounded up to whole frames. Example: FireRate
    /// 0.1 at 30 fps fires about every third frame.
    /// </summary>
    protected virtual IEnumerator AttackRoutine()
    {
        while (true)
        {
            if (Time.time - mLastShootTime >= FireRate)
            {
                AttackImmediately();
            }
            yield return null;
        }
    }
}
