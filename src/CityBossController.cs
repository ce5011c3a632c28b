/*
 * City boss driven by its Animator. Start registers it with every CityBossStateMachineBehaviour,
 * which call the Enter/Update/Exit methods of the following, beam, stomp and death states. mTime
 * and mLength are shared timers that each state uses differently, so every Enter method must reset
 * them before its Update reads them. While either arm is active the boss swings once it is aligned
 * with the target; with both arms gone it fires its head laser.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Animator))]
public class CityBossController : AIController {
  public GameObject ScenicDeadExplosion;
  public GameObject LeftArm;
  public GameObject RightArm;

  public float MoveSpeed = 2f;
  public float DownModifier = 0.5f;
  public float DeathExplosionRate = 0.3f;
  public float DeathTime = 4f;
  [Range(0, 1f)]
  public float DeathPositionRandomization = 1f;


  private Rigidbody2D mRigidbody;
  private Animator mAnimator;
  private IWeapon mLeftWeapon;
  private IWeapon mRightWeapon;
  private IWeapon mHeadWeapon;
  private ContinuousWeaponBehaviour mLaserWeapon;

	private float mLength;
	private float mTime;
  private float mDownMoveSpeed;
  private Vector2 mDownTargetPos;
  private Vector2 mOriginalPos;

  protected override void Awake() {
	base.Awake();
	mRigidbody = GetComponent<Rigidbody2D>();
	mAnimator = GetComponent<Animator>();
	mLeftWeapon = LeftArm.GetComponent<IWeapon>();
	mRightWeapon = RightArm.GetComponent<IWeapon>();
	mHeadWeapon = GetComponent<IWeapon>();
    mLaserWeapon = GetComponent<ContinuousWeaponBehaviour>();
    mLaserWeapon.SetOwner(GetComponent<WeaponOwner>());
  }

  protected override void Start() {
        base.Start();

        var behaviours = mAnimator.GetBehaviours<CityBossStateMachineBehaviour>();
        foreach (var b in behaviours) {
            b.Interface = this;
        }
    }

  public void FollowingEnter() {
	mTime = mLength = Time.time;
	// The head fires toward the target's side; a target at exactly the same x counts as right.
	mHeadWeapon.EnterAttackState(mTargetTransform.position.x < transform.position.x ? ShootingDirection.Left : ShootingDirection.Right);
	if (LeftArm.activeInHierarchy) mLeftWeapon.EnterAttackState(ShootingDirection.Forward);
	if (RightArm.activeInHierarchy) mRightWeapon.EnterAttackState(ShootingDirection.Forward);
  }

  private void MoveToTarget() {
    // Only x follows the target; the boss keeps its own height.
    var tp = new Vector2(mTargetTransform.position.x, mRigidbody.position.y);
    mRigidbody.MovePosition(Vector2.MoveTowards(mRigidbody.position, tp, MoveSpeed * Time.deltaTime));
  }

  public void FollowingUpdate() {
	mHeadWeapon.SetAttackDirection(mTargetTransform.position.x < transform.position.x ? ShootingDirection.Left : ShootingDirection.Right);
	MoveToTarget();
	if (LeftArm.activeInHierarchy || RightArm.activeInHierarchy) {
      // This needs near-exact alignment, which is reachable because MoveTowards lands exactly on
      // the target x once it is within one step.
      if (Mathf.Approximately(transform.position.x, mTargetTransform.position.x)) {
		mAnimator.SetTrigger("swing once");
      }
    } else {
		// mTime is set when following begins, so the beam triggers once 3 seconds have passed in
		// this state.
		if (Time.time - mTime >= 3f) {
			mAnimator.SetTrigger("shoot beam");
		}
	}
  }

  public void DeadEnter() {
	// mLength holds the time of dying; DeadUpdate measures DeathTime from it.
	mTime = mLength = Time.time;

	// Colliders on the body and on all children are disabled so the dying boss neither deals nor
	// takes hits.
	var colliders = GetComponents<Collider2D>();
	foreach (var coll in colliders) {
		coll.enabled = false;
	}

	colliders = GetComponentsInChildren<Collider2D>();
	foreach (var coll in colliders) {
		coll.enabled = false;
	}

    mOriginalPos = mRigidbody.position;
  }

  public void DeadUpdate() {
    // Each step places the body at a fresh random point within DeathPositionRandomization of the
    // death position, so it shakes in place instead of drifting.
    var randomOffset = Random.insideUnitCircle;
    mRigidbody.MovePosition(mOriginalPos + DeathPositionRandomization * randomOffset);

    // mTime resets at each explosion; with a rate of 0.3 and a DeathTime of 4, about thirteen
    // explosions spawn before PleaseDie fires.
    if (Time.time - mTime >= DeathExplosionRate) {
      mTime = Time.time;
      Manager<PoolsManager>.Instance.InstantiateAndForget(ScenicDeadExplosion, transform);
    }

    if (Time.time - mLength >= DeathTime) {
      mAnimator.SetTrigger(AnimatorParameterNames.PleaseDie);
    }
  }

  /// <summary>
  /// Hides the boss, then ends the level.
  /// </summary>
  public void DeadExit() {
    gameObject.SetActive(false);
    Manager<GameManager>.Instance.FinishLevel();
  }

	public void ShootBeamEnter() {
		Debug.LogFormat("{0}: ShootBeamEnter", gameObject);
		mTime = Time.time;
        mLaserWeapon.EnterAttackState(ShootingDirection.Down);
	}

	public void ShootBeamUpdate() {
        MoveToTarget();
		if (Time.time - mTime >= 3f) {
			mAnimator.SetTrigger("shoot beam");
		}
	}

	public void ShootBeamExit() {
        mLaserWeapon.ExitAttackState();
	}

	public void FollowingExit() {
		if (LeftArm.activeInHierarchy) mLeftWeapon.ExitAttackState();
		if (RightArm.activeInHierarchy) mRightWeapon.ExitAttackState();
		mHeadWeapon.ExitAttackState();
	}

  // Molten Stomp
	public void CommitDownMoveEnter() {
		// The current layer-0 state's length is the whole stomp: the body moves down for the first
		// half and back toward the start for the second.
		mLength = mAnimator.GetCurrentAnimatorStateInfo(0).length;
		mTime = Time.time;
		// Speed scales with the height gap; 6 units above the target with a DownModifier of 0.5
		// gives 3 units per second.
		mDownMoveSpeed = transform.position.y - mTargetTransform.position.y;
		mDownMoveSpeed *= DownModifier;
		mDownTargetPos = new Vector2(mRigidbody.position.x, mTargetTransform.position.y);
		mOriginalPos = mRigidbody.position;
	}

	public void CommitDownMoveUpdate() {
		if (Time.time - mTime < mLength * 0.5f) {
			mRigidbody.MovePosition(Vector2.MoveTowards(mRigidbody.position, mDownTargetPos, mDownMoveSpeed * Time.deltaTime));
		} else {
			mRigidbody.MovePosition(Vector2.MoveTowards(mRigidbody.position, mOriginalPos, mDownMoveSpeed * Time.deltaTime));
		}
	}

	public void CommitDownMoveExit() {
		// Snaps exactly back to the start so a short return does not build up over repeated
		// stomps.
		mRigidbody.position = mOriginalPos;
	}
}
