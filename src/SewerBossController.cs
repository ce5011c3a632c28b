/*
 * A boss whose turret heads must all be destroyed before it attacks. Each dead turret turns its
 * slot into a spawner: while the target is within DistanceThreshold, it spawns a random
 * EnemySpawns prefab at that turret every SpawnRate seconds. Once all turrets are dead, a
 * coroutine alternates the weapon on and off. When the boss dies, every spawned ally is killed
 * with infinite damage and firing stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SewerBossController : AIController
{
	public GameObject[] TurretHeads;
	public GameObject[] EnemySpawns;
	public float SpawnRate = 4f;
	private IDamageResolver[] mTurretResolvers;
	/// <summary>
	/// These are local positions captured at Start. Update converts them to world space, so spawns
	/// follow the boss's current transform.
	/// </summary>
	private Vector2[] mTurretLocations;
	private float[] mLastSpawnTime;
	private bool[] mDoSpawning;
	private System.Random mRandom;

	private List<IDamageResolver> mSpawnedAllies;

	private IWeapon mWeapon;
	private IEnumerator mAttackRoutine;

	protected override void Awake()
	{
		base.Awake();
		mRandom = new System.Random();
		mWeapon = GetComponent<IWeapon>();
	}

	protected override void Start()
	{
		base.Start();

		mSpawnedAllies = new List<IDamageResolver>();

		mTurretResolvers = new IDamageResolver[TurretHeads.Length];
		mTurretLocations = new Vector2[TurretHeads.Length];
		mDoSpawning = new bool[TurretHeads.Length];
		mLastSpawnTime = new float[TurretHeads.Length];
		for (int i = 0; i < TurretHeads.Length; i++)
		{
			// Negative infinity lets a turret's slot spawn as soon as it dies while the target is
			// near.
			mLastSpawnTime[i] = float.NegativeInfinity;
			mDoSpawning[i] = false;
			mTurretLocations[i] = TurretHeads[i].transform.localPosition;
			mTurretResolvers[i] = TurretHeads[i].GetComponent<IDamageResolver>();
			mTurretResolvers[i].Died += TurretDiedHandler;
		}
		GetComponent<IDamageResolver>().Died += SelfDiedHandler;
	}

	private void SelfDiedHandler(object sender, DiedEventArgs e)
	{
		SimpleDamageGiver damageGiver = new SimpleDamageGiver();
		damageGiver.BaseDamage = float.PositiveInfinity;
		// The kill is credited to the owner of the blow that killed the boss.
		damageGiver.SetOwner(e.LastDamageGiver.GetOwner());

		foreach (IDamageResolver r in mSpawnedAllies)
		{
			// Unsubscribes before dealing damage so that a Died raised during the call cannot
			// change mSpawnedAllies while the foreach is iterating it.
			r.Died -= SpawnDiedHandler;
			r.TakeDamageFrom(damageGiver);
		}

		StopAllCoroutines();
		mWeapon.ExitAttackState();
	}

	private void TurretDiedHandler(object sender, DiedEventArgs e)
	{
		IDamageResolver resolver = sender as IDamageResolver;
		for (int i = 0; i < TurretHeads.Length; i++)
		{
			// A reference match finds the slot; a sender that is not a turret is ignored.
			if (resolver == mTurretResolvers[i])
			{
				mDoSpawning[i] = true;
				return;
			}
		}
	}

	private void SpawnDiedHandler(object sender, DiedEventArgs e)
	{
		mSpawnedAllies.Remove(sender as IDamageResolver);
	}
	
	private void Update()
	{
		// Counts dead turrets this frame. With no turrets the count matches zero, and the attack
		// starts at once.
		int numActive = 0;
		for (int i = 0; i < TurretHeads.Length; i++)
		{
			if (mDoSpawning[i])
			{
				++numActive;

				if (DistanceFromTarget() <= DistanceThreshold && Time.time - mLastSpawnTime[i] >= SpawnRate)
				{
					mLastSpawnTime[i] = Time.time;
					// Next(Length) picks each prefab with equal odds.
					GameObject prefab = EnemySpawns[mRandom.Next(EnemySpawns.Length)];
					Vector3 localPosition = transform.TransformPoint(mTurretLocations[i].AsVector3());
					GameObject copy = Instantiate(prefab, localPosition, Quaternion.identity);
					IDamageResolver copyResolver = copy.GetComponent<IDamageResolver>();
					copyResolver.Died += SpawnDiedHandler;
					mSpawnedAllies.Add(copyResolver);
				}
			}
		}

		// mAttackRoutine is not reset in this class, so the routine starts only once.
		if (numActive == TurretHeads.Length && mAttackRoutine == null)
		{
			mAttackRoutine = AttackRoutine();
			StartCoroutine(mAttackRoutine);
		}
	}

	private IEnumerator AttackRoutine()
	{
		// Fires for one second, then pauses for one, until the boss dies.
		while (true)
		{
			mWeapon.EnterAttackState(ShootingDirection.Forward);
			yield return new WaitForSeconds(1f);
			mWeapon.ExitAttackState();
			yield return new WaitForSeconds(1f);
		}
	}
}
