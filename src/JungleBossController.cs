/*
 * A boss driven by an Animator state machine. Start gives this controller to every
 * JungleBossStateMachineBehaviour on the animator, and the public Enter, Update and Exit methods
 * are the per-state routines. States advance only through the next trigger, or through a random
 * goto trigger after reaching the arena centre. Movement uses the Rigidbody2D, while weapons on
 * tentacles still attached to the wheel fire. Speed rises as health drops. On death the tentacles
 * get physics and the level finishes.
 */
using System;
using UnityEngine;
using Random = System.Random;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(IDamageResolver))]
public class JungleBossController : AIController
{
	/// <summary>
	/// Trigger hashes are computed once and passed to SetTrigger.
	/// </summary>
	static readonly int mGotoMoveSideways = Animator.StringToHash("goto move sideways");
	static readonly int mGotoShootDown = Animator.StringToHash("goto shoot down");

	static readonly int mNext = Animator.StringToHash("next");

	public Transform ArenaCenter;
	public Transform ArenaLeft;
	public Transform ArenaRight;
	public Transform ArenaTop;

	public float RotationSpeed = 10f;
	public float MoveSpeed = 2f;

	public float ShootDownTime = 6f;

	public GameObject TentacleWheel;
	public GameObject[] Tentacles;

	private IDamageResolver mResolver;
	private Animator mAnimator;
	private Rigidbody2D mRigidBody;
	private SimpleWeaponBehaviour[] mWeapons;

	/// <summary>
	/// Holds the wheel angle in degrees, accumulated across every state.
	/// </summary>
	private float mTheta;
	private float mLocalStartTime;

	private Random mRandom = new Random();
	
	/// <summary>
	/// These are the candidates for GoToRandomState, which picks one with equal odds.
	/// </summary>
	private static readonly int[] mGotoArray = { mGotoMoveSideways, mGotoShootDown };

	private float mSpeed;

	protected override void Awake()
	{
		base.Awake();

		mResolver = GetComponent<IDamageResolver>();
		mRigidBody = GetComponent<Rigidbody2D>();
		mAnimator = GetComponent<Animator>();
		// Kept parallel to Tentacles. An entry is null where the tentacle has no
		// SimpleWeaponBehaviour, which is why every loop checks it.
		mWeapons = new SimpleWeaponBehaviour[Tentacles.Length];

		for (int i = 0; i < Tentacles.Length; i++)
		{
			mWeapons[i] = Tentacles[i].GetComponent<SimpleWeaponBehaviour>();
		}

		// Detaching children first takes the wheel and tentacles out of the boss hierarchy before
		// Died handlers run.
		mResolver.PreDied += (sender, e) =>
			{
				transform.DetachChildren();
			};

		mResolver.Died += (sender, e) =>
			{
				StopShooting();

				foreach (GameObject g in Tentacles)
				{
					// Skips destroyed tentacles and those that already have physics, such as ones
					// that fell when their own TentacleController handled their death.
					if (g == null) continue;
					if (g.GetComponent<Rigidbody2D>() != null) continue;

					Rigidbody2D rb2D = g.AddComponent<Rigidbody2D>();
					rb2D.mass = 100f;
					rb2D.gravityScale = 1f;
					g.layer = LayerMask.NameToLayer("Dead Things");
					g.transform.FindChild("ParticleEmitter").gameObject.SetActive(true);
				}

				Manager<GameManager>.Instance.FinishLevel();
			};

		mResolver.TookDamage += (sender, e) =>
			{
				IDamageResolver ir = sender as IDamageResolver;
				float percentage = ir.GetCurrentHealth()/ir.GetMaxHealth();
				// For example, at 50% health speed is 2x MoveSpeed, and at 25% it would be 4x but
				// is capped at 3x; at zero health the division gives infinity, which the cap also
				// turns into 3x.
				mSpeed = Mathf.Min(3*MoveSpeed, MoveSpeed/percentage);
			};

		// Base speed until the first hit changes it.
		mSpeed = MoveSpeed;
	}

	protected override void Start()
	{
		base.Start();

		JungleBossStateMachineBehaviour[] behaviours = mAnimator.GetBehaviours<JungleBossStateMachineBehaviour>();
		foreach (JungleBossStateMachineBehaviour behaviour in behaviours)
		{
			behaviour.Interface = this;
		}
	}

	public void EnterFight()
	{
		GoToNextState();
	}

	public void MoveFreelyEnter()
	{
		StopShooting();
	}

	public void MoveFreelyUpdate()
	{
		RotateTentacles(2f*RotationSpeed);
		// Heads for the arena centre with the wheel spinning at double speed, then picks the next
		// attack at random.
		if (MoveTowards(ArenaCenter, mSpeed))
		{
			GoToRandomState();
		}
	}

	public void MoveFreelyExit()
	{
	}

	public void MoveSidewaysEnter()
	{
		SetFireRate(0.9f);
		Shoot(ShootingDirection.Forward);

		// Jumps straight to the left edge, and then MoveSidewaysUpdate sweeps it to the right.
		transform.localPosition = ArenaLeft.position;
	}

	public void MoveSidewaysUpdate()
	{
		RotateTentacles(RotationSpeed);
		// The sweep runs at double the current speed.
		if (MoveTowards(ArenaRight, 2f*mSpeed))
		{
			GoToNextState();
		}
	}

	public void MoveSidewaysExit()
	{
		StopShooting();
	}

	public void ShootDownEnter()
	{
		SetFireRate(0.1f);
		Shoot(ShootingDirection.Down);
		// Start time for the ShootDownTime countdown in ShootDownUpdate.
		mLocalStartTime = Time.time;
	}

	public void ShootDownUpdate()
	{
		RotateTentacles(RotationSpeed);
		// Follows the target's x at a fixed height. Only the timer ends this state, never arrival.
		MoveTowards(new Vector2(mTargetTransform.position.x, mRigidBody.position.y), mSpeed);
		if (Time.time - mLocalStartTime >= ShootDownTime)
		{
			GoToNextState();
		}
	}

	public void ShootDownExit()
	{
		StopShooting();
	}

	public void PreShootDownEnter()
	{
	}

	public void PreShootDownUpdate()
	{
		RotateTentacles(3f*RotationSpeed);
		// Rises straight up to ArenaTop's height before the shoot-down state.
		if (MoveTowards(new Vector2(mRigidBody.position.x, ArenaTop.position.y), mSpeed))
		{
			GoToNextState();
		}
	}

	public void PreShootDownExit()
	{
	}

	public void PreMoveSidewaysEnter()
	{
	}

	public void PreMoveSidewaysUpdate()
	{
		RotateTentacles(3f*RotationSpeed);
		// Rises to 5 units above ArenaTop at triple speed before the sideways sweep.
		if (MoveTowards(new Vector2(mRigidBody.position.x, ArenaTop.position.y + 5f), 3f*mSpeed))
		{
			GoToNextState();
		}
	}

	public void PreMoveSidewaysExit()
	{
	}

	private void Shoot(ShootingDirection dir)
	{
		foreach (SimpleWeaponBehaviour w in mWeapons)
		{
			// Only tentacles still parented to the wheel fire. A destroyed weapon tests false and
			// is skipped.
			if (w && w.gameObject.transform.parent == TentacleWheel.transform)
				w.EnterAttackState(dir);
		}
	}

	private void StopShooting()
	{
		foreach (SimpleWeaponBehaviour w in mWeapons)
		{
			if (w && w.gameObject.transform.parent == TentacleWheel.transform)
				w.ExitAttackState();
		}
	}

	private void SetFireRate(float fireRate)
	{
		foreach (SimpleWeaponBehaviour w in mWeapons)
		{
			if (!w) continue;

			if (w.gameObject.transform.parent == TentacleWheel.transform)
			{
				w.FireRate = fireRate;
			}
		}
	}


	
	private bool MoveTowards(Vector2 position, float moveSpeed)
	{
		// Vector2.MoveTowards lands exactly on the target once it is within one step, which is
		// what makes the exact equality check below reachable.
		var next = Vector2.MoveTowards(mRigidBody.position, position, moveSpeed*Time.deltaTime);
		mRigidBody.MovePosition(next);

		// MovePosition applies at the next physics step, so arrival is reported on a later call
		// than the move that reached the target.
		if (mRigidBody.position == position)
		{
			return true;
		}

		return false;
	}

	private bool MoveTowards(Transform location, float moveSpeed)
	{
		var next = Vector2.MoveTowards(mRigidBody.position, location.position, moveSpeed*Time.deltaTime);
		mRigidBody.MovePosition(next);

		if (mRigidBody.position == (Vector2)location.position)
		{
			return true;
		}

		return false;
	}


	
	private void RotateTentacles(float thetaDeltaUpdate)
	{
		// Applies the current angle and then decreases it, so a positive speed lowers the angle.
		// For example, 3x RotationSpeed of 10 over a 0.02 s frame subtracts 0.6 degrees.
		TentacleWheel.transform.localRotation = Quaternion.AngleAxis(mTheta, Vector3.forward);
		mTheta -= thetaDeltaUpdate * Time.deltaTime;
	}

	private void GoToNextState()
	{
		mAnimator.SetTrigger(mNext);
	}

	private void GoToRandomState()
	{
		// Next(2) returns 0 or 1, indexing the two goto triggers.
		mAnimator.SetTrigger(mGotoArray[mRandom.Next(2)]);
	}
}
