/*
 * Abstract base for ground enemies that steer by setting Animator parameters rather than moving
 * the body directly. Awake caches the animator, this object's colliders, the weapon and the
 * movement behaviour. Start targets the GameManager's first player, faces it, and either halts or
 * walks. The base Update reloads mOrientation from the animator each frame, so subclasses see the
 * current facing after calling it. Projectile scans fill the shared mProjectileColls cache, so
 * PlayerBulletInRange must run before ClosestBulletEvadable reads it.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(IWeapon))]
[RequireComponent(typeof(HumanoidMovementBehaviour))]
public abstract class EnemyAIController : Controller {
    [Tooltip("The minimum distance at which the AI will start to attack the player.")]
    public float DistanceThreshold;
    [Tooltip("What are the layers to ignore for collision detection when turning around and avoiding pits?")]
    public LayerMask Ignore;
    [Tooltip("The minimum distance at which the AI will start to not be idling.")]
    public float IdleThreshold = 12.0f;

    [HideInInspector]
    public GameObject Target;

    protected Animator mAnimator;
    protected Collider2D[] mOwnColliders;

    protected Transform mTargetTransform;

    protected float mOrientation;
	protected IWeapon mWeapon;
    protected HumanoidMovementBehaviour mMovementBehaviour;

    /// <summary>
    /// Holds at most 16 projectiles per query; overlaps past that are dropped.
    /// </summary>
    protected Collider2D[] mProjectileColls = new Collider2D[16];

    //These are queries other components may make on the AI.

    public float DistanceFromTarget() {
      return (transform.position - mTargetTransform.position).magnitude;
    }

    public bool WallAhead() {
      // One box enclosing all of this object's colliders is cast forward a distance of its half
      // width plus twice the physics error margin.
      var strippedBounds = ColliderUtils.ContainingBox(mOwnColliders);
      // ~Ignore inverts the mask so that every layer except the ignored ones can be hit.
      var hit = WorldUtilities.Boxcast(strippedBounds, 0.0f, mOrientation*Vector2.right, strippedBounds.extents.x + 2*WorldUtilities.PhysicsErrorMargin, ~(int)Ignore);
      return hit.collider != null;
    }

    public bool OnGround() {
		return mAnimator.GetBool(AnimatorParameterNames.Grounded);
    }

    public void FaceTarget() {
        mOrientation = (transform.position.x < mTargetTransform.position.x) ? 1f : -1f;
        MathUtils.TurnToDirection(transform, mOrientation);
		mAnimator.SetFloat(AnimatorParameterNames.Orientation, mOrientation);
    }

    public bool GroundAhead() {
	    // For each collider, a copy of its bounds shifted one full width toward the facing is cast
	    // down a little over one unit. Any hit means there is floor ahead; for a 1-unit-wide
	    // collider facing left, the probe box sits one unit to its left.
	    foreach (var c in mOwnColliders) {
		    var b = c.bounds;
		    var center = b.center;
		    center.x += b.size.x * mOrientation;
		    b.center = center;
            var hit = WorldUtilities.Boxcast(b, 0.0f, Vector2.down, WorldUtilities.PhysicsErrorMargin + 1f, ~(int)Ignore);
            if (hit.collider != null) {
                return true;
            }
        }
        // With no colliders, or no floor under any shifted box, the result reads as a ledge.
        return false;
    }

    public void MoveForward() {
		// Walking is requested by the sign of the animator's horizontal input, not by moving the
		// body directly.
		mAnimator.SetFloat(AnimatorParameterNames.HorizontalAsFloat, mOrientation);
    }

    public void Move(float direction) {
		mAnimator.SetFloat(AnimatorParameterNames.HorizontalAsFloat, direction);
    }

    public void TurnAround() {
        // Flips the facing and at once walks in the new direction.
        mOrientation *= -1f;
		mAnimator.SetFloat(AnimatorParameterNames.HorizontalAsFloat, mOrientation);
    }

    public void Halt() {
		mAnimator.SetFloat(AnimatorParameterNames.HorizontalAsFloat, 0);
	}

	public void Shoot(bool yesOrNo) {
        // Without a weapon this returns early and does not touch the animator's attack flag
        // either.
        if (mWeapon == null)
            return;

		if(yesOrNo == true) {
            mWeapon.EnterAttackState(ShootingDirection.Forward);
		}
		else {
            mWeapon.ExitAttackState();
		}
		mAnimator.SetBool(AnimatorParameterNames.PleaseAttack, yesOrNo);
    }

    public void Jump(bool yesOrNo) {
		mAnimator.SetBool(AnimatorParameterNames.PleaseJump, yesOrNo);
    }

    /** If the collisions are occurring in OntriggerXXX within a rigibody, you can just get the projectiles with IDmgResolver.Projectiles */
	public void GetProjectilesInRadius(Collider2D ownCollider, float radius, Collider2D[] projectileColliders) {
        // Clearing first makes any slot the query leaves unfilled read as null, which the scanning
        // loops rely on.
        System.Array.Clear(projectileColliders, 0, projectileColliders.Length);
        var layerMask = 1 << LayerMask.NameToLayer("Projectile");
        Physics2D.OverlapCircleNonAlloc(ownCollider.bounds.center, radius, projectileColliders, layerMask, WorldUtilities.DefaultZValue, WorldUtilities.DefaultZValue);
    }

    public void GetProjectilesInArea(Vector2 pointA, Vector2 pointB, Collider2D[] projectileColliders) {
        var layerMask = 1 << LayerMask.NameToLayer("Projectile");
        Physics2D.OverlapAreaNonAlloc(pointA, pointB, projectileColliders, layerMask, WorldUtilities.DefaultZValue, WorldUtilities.DefaultZValue);
    }

    public bool PlayerBulletInRange(float radius, Collider2D[] projectileColliders) {
        // Every collider queries into the same array. When the result is false, only the last
        // collider's hits remain; when it is true, the array holds the hits of the collider that
        // found the bullet.
        foreach (var c in mOwnColliders) {
            GetProjectilesInRadius(c, radius, projectileColliders);
            foreach (var ocoll in projectileColliders) {
                if (ocoll == null) {
                    continue;
                }
                ProjectileBehaviour projectile = ocoll.GetComponent<ProjectileBehaviour>();
                if (projectile != null) {
                    // Only projectiles owned by the current Target count.
                    if (projectile.GetOwner() == Target) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    protected bool PlayerBulletInRange(float radius) {
        return PlayerBulletInRange(radius, mProjectileColls);
    }

    protected Collider2D GetClosestColliderFromCurrentProjectileCache() {
        Collider2D lowest = null;
        var i = 0;
        // The first pass takes the first non-null slot as the starting candidate; an all-null
        // cache returns null.
        while(lowest == null && i < mProjectileColls.Length) {
            lowest = mProjectileColls[i];
            ++i;
        }

        if (lowest == null) {
            return null;
        }

        while (i < mProjectileColls.Length) {
            if (mProjectileColls[i] == null) {
                ++i;
                continue;
            }

            // Ties keep the earlier slot, since only a strictly smaller distance replaces it.
            if (ComponentUtils.DistanceTo(this, mProjectileColls[i]) < ComponentUtils.DistanceTo(this, lowest))
                lowest = mProjectileColls[i];

            ++i;
        }
        return lowest;
    }

    /** These are the signatures that a projectile/world checker should follow.
    *    The idea is to group whatever tests are performed on the closest bullet (which might be none, in which case the result is false).
    *    Ideally these would not overlap in responsibility, and be separated using a property of the system, like state-based, sinergy-based, or context based.
    *    Of course, this only works if teh bullets are physical prefabs, with colliders attached to them.
    */
    public delegate bool BulletTests(GameObject subject, GameObject bullet);

    /// <summary>
    /// Runs every test in the chain in order and stops at the first false. The chain must hold at
    /// least one test, because calling GetInvocationList on a null delegate throws.
    /// </summary>
    protected bool BulletEvadable(GameObject bullet, BulletTests tests) {
        var checkers = tests.GetInvocationList();
        foreach (BulletTests checker in checkers) {
            if (checker(gameObject, bullet) == false) {
                return false;
            }
        }
        return true;
    }

    protected bool ClosestBulletEvadable(BulletTests tests) {
        var nearestColl = GetClosestColliderFromCurrentProjectileCache();
        if (nearestColl != null) {
            return BulletEvadable(nearestColl.gameObject, tests);
        }
        return false;
    }

    public virtual void Awake() {
        mAnimator = GetComponent<Animator>();
        mOwnColliders = GetComponents<Collider2D>();
        mWeapon = GetComponent<IWeapon>();
        mMovementBehaviour = GetComponent<HumanoidMovementBehaviour>();
    }

    public virtual void Start() {
        // The target is the first registered player.
        Target = Manager<GameManager>.Instance.Players[0];
        mTargetTransform = Target.GetComponent<Transform>();

        FaceTarget();
		
        // Strictly beyond IdleThreshold the enemy halts; at or within it, it walks in the facing
        // just set.
        if (IdleThreshold < DistanceFromTarget()) {
            Halt();
        }
        else {
            MoveForward();
        }
    }

    /// <summary>
    /// Stops the weapon when the enemy is disabled so it does not keep firing.
    /// </summary>
    void OnDisable() {
        if (mWeapon != null) {
            mWeapon.ExitAttackState();
        }
    }

    protected virtual void Update() {
        // Reads the facing back from the animator's Orientation parameter, replacing whatever
        // TurnAround last wrote into mOrientation.
        mOrientation = mAnimator.GetFloat(AnimatorParameterNames.Orientation);
        if (IdleThreshold >= DistanceFromTarget()) {
            MoveForward();
        }
    }
}
