/*
 * Final boss that its Animator cycles through following the target, returning to the arena centre
 * and spawning goons. Each state's machine behaviour calls the matching Enter/Update/Exit methods,
 * and every state advances by setting the shared next-state trigger. mTime marks when the current
 * state began. On death it kills every active Enemy-tagged object with an infinite-damage hit and
 * finishes the level.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(EnemySpawnerBehaviour))]
[RequireComponent(typeof(IWeapon))]
public class FinalBossController : AIController {
  public float Epsilon = 0.01f;
  public float FollowForce = 500f;
  public float MoveFreelySpeed = 3f;
  public float FollowDuration = 5f;
  public float GoonSpawningDuration = 5f;

  public Transform ArenaCenter;
  public GameObject[] SpawnPrefabs;

  private Animator mAnimator;
  private Rigidbody2D mRigidbody;
  private EnemySpawnerBehaviour mSpawnerBehaviour;
  /// <summary>
  /// Hashed once so that setting the trigger avoids a string lookup.
  /// </summary>
  private static readonly int mNextState = Animator.StringToHash("next state");
  private float mTime;
  private IWeapon mMainWeapon;

  private System.Random mRand;


  protected override void Awake() {
    base.Awake();
    mAnimator = GetComponent<Animator>();
    mRigidbody = GetComponent<Rigidbody2D>();
    mSpawnerBehaviour = GetComponent<EnemySpawnerBehaviour>();
    mMainWeapon = GetComponent<IWeapon>();
    // The seed is the whole number of real seconds since startup at Awake.
    mRand = new System.Random((int)Time.realtimeSinceStartup);
  }

  protected override void Start() {
    base.Start();

    var behaviours = mAnimator.GetBehaviours<FinalBossStateMachineBehaviour>();
    foreach (var b in behaviours) {
      b.Interface = this;
    }

    mRigidbody.position = transform.position;

    var DamageResolver = GetComponent<IDamageResolver>();
    DamageResolver.Died += KillAllEnemies;
    DamageResolver.Died += FinishLevelTrigger;
  }

  private void FinishLevelTrigger(object sender, DiedEventArgs e) {
    Manager<GameManager>.Instance.FinishLevel();
  }

  private void KillAllEnemies(object sender, DiedEventArgs e) {


    var enemies = GameObject.FindGameObjectsWithTag("Enemy");
    foreach (var enemy in enemies) {
      if (enemy.activeInHierarchy) {
        var dmgResolver = enemy.GetComponent<IDamageResolver>();
        if (dmgResolver != null) {
          // Each hit carries infinite damage and is attributed to the owner of whatever last
          // damaged the boss.
          var damageGiver = new SimpleDamageGiver {
            BaseDamage = float.PositiveInfinity
          };
          damageGiver.SetOwner(e.LastDamageGiver.GetOwner());
          dmgResolver.TakeDamageFrom(damageGiver);
        }
      }
    }

  }

  void ResetSpawnPrefab() {
    // Next excludes its upper bound, so any index can be chosen; an empty SpawnPrefabs array
    // throws here.
    mSpawnerBehaviour.EnemyPrefab = SpawnPrefabs[mRand.Next(0, SpawnPrefabs.Length)];
    // Resets the goon timer so that a new prefab is drawn every InverseRate seconds.
    mGoonTime = 0f;
  }

  public void FollowingEnter()
    {
        mTime = Time.time;
        mMainWeapon.EnterAttackState(ShootingDirection.Down);
    }

    public void FollowingUpdate() {
    // When the target is at exactly the same x, the boss faces left.
    var dir = (transform.position.x < mTargetTransform.position.x) ? 1f : -1f;
    MathUtils.TurnToDirection(transform, dir);
    mRigidbody.AddForce(FollowForce * transform.right);
    if (Time.time - mTime >= FollowDuration) {
      mAnimator.SetTrigger(mNextState);
    }
  }

	public void FollowingExit() {
		mMainWeapon.ExitAttackState();
	}

	public void MoveFreelyEnter() {
	}

	public void MoveFreelyUpdate() {
		mRigidbody.MovePosition(Vector2.MoveTowards(mRigidbody.position, ArenaCenter.position, MoveFreelySpeed * Time.deltaTime));
		// The squared distance is compared to Epsilon directly, so with 0.01 the boss must be
		// within 0.1 units.
		if ((mRigidbody.position - (Vector2)ArenaCenter.position).sqrMagnitude < Epsilon) {
			mAnimator.SetTrigger(mNextState);
		}
	}

    public void MoveFreelyExit() {
    }

    float mGoonTime;

    public void SpawnGoonsEnter() {
        // Kinematic with zero velocity holds the boss still while it spawns; SpawnGoonsExit undoes
        // this.
        mRigidbody.isKinematic = true;
        mRigidbody.velocity = Vector2.zero;
        mSpawnerBehaviour.enabled = true;
        mTime = Time.time;
        ResetSpawnPrefab();
    }

    public void SpawnGoonsUpdate() {
        // Leaves after GoonSpawningDuration or as soon as the spawner reaches its cap of living
        // spawns.
        if (Time.time - mTime >= GoonSpawningDuration) {
            mAnimator.SetTrigger(mNextState);
        }
        else if (mSpawnerBehaviour.CurrentlyAliveSpawns == mSpawnerBehaviour.MaximalAliveSpawns) {
            mAnimator.SetTrigger(mNextState);
        }

        // With an InverseRate of 1, the prefab is redrawn about once a second during this state.
        if (mGoonTime >= mSpawnerBehaviour.InverseRate) {
            ResetSpawnPrefab();
        }

        mGoonTime += Time.deltaTime;
     }

    public void SpawnGoonsExit() {
        mSpawnerBehaviour.enabled = false;
        mRigidbody.isKinematic = false;
    }
}
